/*
 * One avatar tile in a list, holding the avatar definition, the player's level and experience for
 * it, and whether it is selected. Each setter stores its value and requests a refresh of one kind.
 * OnRefreshRequested later applies the requested kinds to the icons, border, locked and unlocked
 * panels, level text and experience slider. Clicks go to the action given by SetAction, and
 * hovering fades a background in and out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AvatarEntry : StereoBehaviour
{
    [SerializeField] private CompletePointer pointer;
    [SerializeField] private GameObject goBgHover;
    [SerializeField] private GameObject goBorder;
    [SerializeField] private GameObject goLocked;
    [SerializeField] private GameObject goUnlocked;
    [SerializeField] private GameObject goLevel;
    [SerializeField] private GameObject goSlider;
    [SerializeField] private TextMeshProUGUI txtLevel;
    [SerializeField] private SliderControlller sliderXP;
    [SerializeField] private Image icon;
    [SerializeField] private Image iconLocked;

    /// <summary>
    /// The id property reads from this, so SetData must run before id is used.
    /// </summary>
    public DefAvatar data;

    private Sprite sprite;
    private System.Action onClick;

    public bool selected;

    public bool unlocked;
    public int level;
    public int experience;

    public override string GetLogKey()
    {
        return "AvatarEntry";
    }

    private void Awake()
    {
        pointer.SetOnClick(() => { OnClickAvatar(); });
        pointer.SetOnMouseEnter(() => { goBgHover.FadeTo(1, 0.1f); });
        // Hover raises the background to full opacity and leaving drops it to half.
        pointer.SetOnMouseExit(() => { goBgHover.FadeTo(0.5f, 0.05f); });
    }

    public int id
    {
        get
        {
            return data.id;
        }
    }

    public void SetData(DefAvatar defavatar)
    {
        data = defavatar;
        // The sprite path is built from the definition's code under UI/Avatars.
        sprite = UIX.LoadSprite("UI/Avatars/" + defavatar.code);
        RequestRefresh((int)RefreshType.SPRITE);
    }

    public void SetAction(System.Action action)
    {
        onClick = action;
    }

    public void SetSelected(bool flag)
    {
        selected = flag;
        RequestRefresh((int)RefreshType.SELECTED);
    }

    public void SetLevel(int vlevel, int vexp)
    {
        level = vlevel;
        experience = vexp;
        // Level 0 marks the avatar as locked; any level of 1 or more unlocks it.
        unlocked = level >= 1;
        RequestRefresh((int)RefreshType.LEVEL);
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        // RefreshType.SPRITE
        if (types.Contains((int)RefreshType.SPRITE))
        {
            // The locked and unlocked icons both use the same sprite.
            icon.sprite = iconLocked.sprite = sprite;
        }

        // RefreshType.SELECTED
        if (types.Contains((int)RefreshType.SELECTED))
        {
            goBorder.SetActive(selected);
        }

        // RefreshType.LEVEL, RefreshType.SELECTED
        if (types.Contains((int)RefreshType.SELECTED) || types.Contains((int)RefreshType.LEVEL))
        {
            // A selection change also redraws this block, so the locked state, level text and
            // experience slider (maximum 100) refresh together with the border.
            goUnlocked.SetActive(unlocked);
            goLocked.SetActive(!unlocked);
            txtLevel.text = level.ToString();
            sliderXP.SetValue(experience, 100);
            sliderXP.ShowPartial();
        }
    }

    private void OnClickAvatar()
    {
        // Does nothing if no action has been set.
        onClick?.Invoke();
    }

    override public void Update()
    {
        base.Update();
    }
}
