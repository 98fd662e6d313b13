/*
 * Shows one player unit as a clickable portrait with a level label, a resource slider, and four
 * offset glow copies that appear while the unit is focused. SetUnit subscribes UpdateSlider to the
 * unit's change notification, and OnDisable removes that subscription. A refresh loads the sprite,
 * lays out all images, sets the level text, then updates the slider and the focus state. Start
 * builds the image lists, and a refresh does nothing while they are null, so layout only happens
 * after Start.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoosterUnit : StereoBehaviour
{
    [SerializeField] private Image imgSprite;
    [SerializeField] private Image imgGlow1;
    [SerializeField] private Image imgGlow2;
    [SerializeField] private Image imgGlow3;
    [SerializeField] private Image imgGlow4;
    [SerializeField] private Image imgShadow;
    [SerializeField] private TMP_Text txtLevel;
    [SerializeField] private SliderControlller slider;
    [SerializeField] private ClickPointer pointer;
    [SerializeField] public PoolableEntry poolEntry;

    public PlayerUnit pUnit;
    private List<Image> glowList;
    private List<Image> imgList;
    private bool focused = false;
    private UnitResource resource = UnitResource.HP; 

    //
    // Unity
    //
    public void Start()
    {
        // imgList receives the sprite and base position for all five images; glowList is the
        // subset that is shifted per direction and toggled by focus.
        imgList = new List<Image> { imgSprite, imgGlow1, imgGlow2, imgGlow3, imgGlow4 };
        glowList = new List<Image> { imgGlow1, imgGlow2, imgGlow3, imgGlow4 };

        pointer.SetOnClick(() =>
        {
            // A click hands the bound unit to the units canvas controller for selection.
            CanvasController.Units().SelectUnit(pUnit);
        });
    }

    void OnDisable()
    {
        if (pUnit == null) return;

        // Drops the subscription made in SetUnit, so a disabled row stops reacting to unit
        // changes.
        pUnit.OnChangeNot(UpdateSlider);
    }

    // 
    // Public
    //
    public void SetUnit(PlayerUnit unit)
    {
        pUnit = unit;
        pUnit.OnChange(UpdateSlider);
    }

    public void SetResource(UnitResource res)
    {
        resource = res;
        // UpdateSlider dereferences pUnit, so SetUnit must come before a resource switch.
        UpdateSlider();
    }

    public void SetFocus(bool flag)
    {
        focused = flag;
        UpdateFocus();
    }


    //
    // Refresh
    //
    protected override void OnRefreshRequested(List<int> types)
    {
        if (pUnit == null) return;
        if(imgList == null) return;
        if(glowList == null) return;

        Sprite sprite = UIX.LoadSprite("Sprites/" + pUnit.image);

        // Every image starts at this anchor, and the glows are then displaced from it.
        Vector3 basePosition = new Vector3(37.0f, -70.0f, 0.0f);
        float glowSpace = 3.0f;

        imgList.ForEach(img =>
        {
            img.sprite = sprite;
            img.transform.localPosition = basePosition;
            img.SetNativeSize();
        });

        List<Vector2Int> directions = new List<Vector2Int>() {
            new Vector2Int(-1, 0),
            new Vector2Int(1, 0),
            new Vector2Int(0, -1),
            new Vector2Int(0, 1),
        };
        // Index i pairs a direction with a glow image. For example, glow 3 gets (0, 1) and lands
        // at (37, -70 + 3) = (37, -67).
        for (int i = 0; i < directions.Count; i++)
        {
            Vector2Int direction = directions[i];

            var img = glowList[i];
            img.transform.localPosition = basePosition + new Vector3(glowSpace * direction.x, glowSpace * direction.y, 0.0f);
        }

        txtLevel.text = Translator.Translate($"$lvl {pUnit.core.level}");

        UpdateSlider();
        UpdateFocus();
    }

    //
    // Control
    //
    private void UpdateSlider()
    {
        // Passing true asks for the resource's maximum, so the slider shows cur out of max in that
        // resource's colour.
        int cur = pUnit.GetResource(resource);
        int max = pUnit.GetResource(resource, true);
        slider.SetValue(cur, max);
        slider.SetColor(UIX.colorResources[resource]);
        slider.ShowCurrent();
    }

    private void UpdateFocus()
    {
        // Guards calls such as SetFocus made before Start has built the list.
        if(glowList == null) return;

        glowList.ForEach(img => {
            img.gameObject.SetActive(focused);
        });
    }
}
