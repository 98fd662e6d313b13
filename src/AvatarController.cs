/*
 * Shows a window that lists avatars and, for the chosen one, its name, title, description,
 * experience, level and stat bonuses. Awake wires the back button and hands DisplayAvatarData to
 * the AvatarList as its click callback, so picking a tile stores it in the avatar field and
 * redraws the detail panel. OpenWindow rebuilds the list and, if an avatar was shown before,
 * reselects and redraws it. CloseWindow hides the window and removes it from the UIX window stack.
 * Bonuses are split into a unit-only section and a party-wide section, both filled from the same
 * stat prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class AvatarController : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] private Button btnBack;
    [SerializeField] private AvatarList avatarList;
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtTitle;
    [SerializeField] private TextMeshProUGUI txtDescription;
    [SerializeField] private GameObject goBonuses;
    [SerializeField] private GameObject goStatsUnit;
    [SerializeField] private GameObject goTitleUnit;
    [SerializeField] private GameObject goStatsParty;
    [SerializeField] private GameObject goTitleParty;
    [SerializeField] private GameObject prefabStatEntry;
    [SerializeField] private GameObject goExperience;
    [SerializeField] private SliderControlller sliderExperience;
    [SerializeField] private TextMeshProUGUI txtExperience;
    [SerializeField] private TextMeshProUGUI txtLevel;

    /// <summary>
    /// Last avatar shown; it is kept across close and open so OpenWindow can restore the selection.
    /// </summary>
    private AvatarEntry avatar;

    private void Awake()
    {
        btnBack.onClick.AddListener(() => { CloseWindow(); });
        // Setup also builds the list and selects the first tile, which runs DisplayAvatarData once
        // during Awake.
        avatarList.Setup(DisplayAvatarData);
    }

    public void OpenWindow()
    {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this, true);
        // Refreshes each tile's level and experience from the player's avatars before the previous
        // selection is restored.
        avatarList.SetAvatarList();
        if (avatar != null)
        {
            // OnClickAvatar updates every tile's selection border and invokes the callback
            // registered in Awake.
            avatarList.OnClickAvatar(avatar);
            DisplayAvatarData(avatar);
        }

        TutorialController.Trigger(TutxTrigger.OPEN_AVATARS);
    }

    public bool CloseWindow()
    {
        gameObject.TryHide();
        UIX.DisableCommands();
        // The window's close result is whatever removing it from the UIX window stack returns.
        return UIX.RemoveWindowStack(this, true);
    }

    /// <summary>
    /// Closes the avatar window only if the canvas has one and it is active; otherwise it does
    /// nothing.
    /// </summary>
    public static void RequestClose()
    {
        AvatarController controller = CanvasController.Avatar();
        if (controller != null && controller.gameObject.activeSelf)
        {
            controller.CloseWindow();
        }
    }

    private void DisplayAvatarData(AvatarEntry entry)
    {
        // Stored before the null check, so a null entry clears the remembered avatar.
        avatar = entry;

        // Guard clauses
        if (avatar == null) { return; }

        // Experience and bonus panels show only for unlocked avatars, which AvatarEntry.SetLevel
        // defines as level 1 or higher.
        bool available = entry != null && entry.unlocked;
        goExperience.SetActive(available);
        goBonuses.SetActive(available);

        if (entry != null)
        {
            txtName.text = entry.data.name.ToUpper();
            txtTitle.text = entry.data.title;
            txtDescription.text = entry.data.description;
            // Experience is drawn against a fixed maximum of 100: an experience of 35 gives a
            // slider at 35 of 100 and the text "35 / 100".
            sliderExperience.SetValue(entry.experience, 100);
            txtExperience.text = entry.experience.ToString() + " / 100";
            // The number is substituted first and the "$level" key is then passed through
            // Translate.
            txtLevel.text = string.Format("$level {0}", entry.level).Translate();
        }
        else
        {
            txtName.text = "";
            txtTitle.text = "";
            txtDescription.text = "";
        }

        // The first pass lists bonuses that apply to the unit alone, the second those flagged
        // party_wide.
        DisplayAvatarStats(goStatsUnit, goTitleUnit, false);
        DisplayAvatarStats(goStatsParty, goTitleParty, true);
    }

    /// <summary>
    /// Clears the frame, then adds one slot per stat of the current avatar whose party_wide flag
    /// equals party, and hides the section title when none match.
    /// </summary>
    private void DisplayAvatarStats(GameObject frame, GameObject title, bool party)
    {
        frame.Empty();

        // Guard clauses
        if (avatar == null) { return; }

        List<DefAvatarStat> stats = avatar.data.stats.FindAll(x => x.party_wide == party);
        title.SetActive(stats.Count > 0);

        stats.ForEach(x =>
        {
            GenericSlot inst = UIX.Add(prefabStatEntry, frame).GetComponent<GenericSlot>();
            inst.SetStatIcon(x.atr);
            // Percentage bonuses are stored as fractions, so 0.15 shows "+ 15%". When a stat has
            // both kinds, both calls go to the same slot and the absolute one runs second.
            if (x.pr_bonus != 0) { inst.SetValue("+ " + (x.pr_bonus * 100).ToString() + "%"); }
            if (x.abs_bonus != 0) { inst.SetValue("+ " + x.abs_bonus.ToString()); }
        });
    }
}
