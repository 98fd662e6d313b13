/*
 * Lets the player pick an avatar and a unit before entering a portal, previews how the avatar's
 * stat bonuses would change that unit, and offers a story mode entry. Choices from the avatar list
 * and unit list arrive in SetAvatar and SetPlayerUnit, and each of these rebuilds the preview and
 * button states through UpdateResults. The portal and the spawn list come from outside through
 * SetPortal and SetSpawns. UpdateButtonsState walks spawns whenever the player is not in a party,
 * so a list must be set before the window is enabled. Confirming goes through a modal and then
 * activates the portal with the chosen avatar and unit ids, while story mode activates it with
 * zero ids.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AvatarDungeonController : ImprovedMonoBehavior, IClosableWindow
{
    [SerializeField] private Button btnBack;
    [SerializeField] private AvatarList avatarList;
    [SerializeField] private UnitList unitList;
    [SerializeField] private GameObject goResults;
    [SerializeField] private GameObject prefabResult;
    [SerializeField] private Button btnConfirm;
    [SerializeField] private Button btnStoryMode;

    [SerializeField] private SimpleTooltipHandler ttStoryModeNotAvailable;

    private AvatarEntry avatar;
    private PlayerUnit pUnit;
    private Portal portal;
    private List<DungeonSpawn> spawns = null;

    private void Awake()
    {
        // Only avatars the player owns are listed here; this is set before Setup runs in OnEnable,
        // so the first build already skips locked ones.
        avatarList.SetShowLocked(false);
        unitList.SetOnClick(SetPlayerUnit);
        btnBack.onClick.AddListener(() => { CloseWindow(); });
        btnConfirm.onClick.AddListener(() => { OnClickConfirm(); });
        btnStoryMode.onClick.AddListener(() => { OnClickHistoryMode(); });
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Setup selects the first listed avatar, so SetAvatar runs each time the window is
        // enabled.
        avatarList.Setup(SetAvatar);
        unitList.SetUnits();

        UpdateButtonsState();
    }

    public void OnDisable()
    {
        avatarList.Empty();
        unitList.Empty();
        goResults.Empty();
        // Resetting the unit keeps Confirm disabled until a unit is chosen again after reopening.
        pUnit = null;
    }

    public void OpenWindow()
    {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this, true);

        TutorialController.Trigger(TutxTrigger.OPEN_AVATARSDUNGEON);
        if (!PartyService.inParty)
        {
            TutorialController.Trigger(TutxTrigger.OPEN_AVATARSDUNGEON_SOLO);
        }
    }

    public bool CloseWindow()
    {
        gameObject.TryHide();
        UIX.DisableCommands();
        // RestoreStep runs on every close, including one from the back button.
        MyPlayer.Get().RestoreStep();
        return UIX.RemoveWindowStack(this, true);
    }

    private void SetAvatar(AvatarEntry value)
    {
        avatar = value;
        UpdateResults();
    }

    private void SetPlayerUnit(PlayerUnit value)
    {
        pUnit = value;
        UpdateResults();
    }

    public void SetPortal(Portal value)
    {
        portal = value;
    }

    /// <param name="list">List of historic spawn names. null not allowed.</param>
    public void SetSpawns(List<DungeonSpawn> list)
    {
        Debug.Log($"SetSpawns() {list?.Count}");
        // Button state is recalculated at once so the story mode tooltip reflects the new list.
        spawns = list;
        UpdateButtonsState();
    }

    private void UpdateResults()
    {
        // The preview is cleared first, so it stays empty whenever either choice is missing, while
        // the buttons are still updated.
        goResults.Empty();
        UpdateButtonsState();
        // Guard clauses
        if (avatar == null || pUnit == null) { return; }

        TutorialController.Trigger(TutxTrigger.AVATARDUNGEON_UNITSELECTED);

        // One preview row per avatar stat, both unit-only and party-wide, showing the unit's value
        // before and after.
        avatar.data.stats.ForEach(st =>
        {
            AvatarUnitStat inst = UIX.Add(prefabResult, goResults).GetComponent<AvatarUnitStat>();
            inst.SetStat(st.atr);
            int before = pUnit.GetStat(st.atr);
            int after = before;
            if (st.abs_bonus != 0) { after = before + st.abs_bonus; }
            // When both bonus kinds exist, the percentage result replaces the absolute one because
            // it is computed from before: before 200 with pr_bonus 0.1 gives 200 * 1.1 = 220,
            // rounded by JSround.
            if (st.pr_bonus != 0) { after = (before * (1 + st.pr_bonus)).JSround(); }
            inst.SetValues(before, after);
        });
    }

    private void UpdateButtonsState()
    {
        // Confirm is enabled only when both an avatar and a unit are chosen.
        btnConfirm.interactable = avatar != null && pUnit != null;

        // Story mode history
        if (PartyService.inParty)
        {
            btnStoryMode.interactable = false;
            ttStoryModeNotAvailable.SetCode("story_mode_disabled");
        }
        else
        {
            btnStoryMode.interactable = true;

            string description = "";
            // Builds one coloured line per spawn, with recent spawns in the negative colour and
            // the rest in the positive colour; two spawns A and B give
            // "<color=..>A</color>\n<color=..>B</color>".
            spawns.ForEach(spawn =>
            {
                if (description != "") { description += "\n"; }
                string hexcolor = spawn.recent ? UIX.hexNegativeBright : UIX.hexPositiveBright;
                description += $"<color={hexcolor}>{spawn.name}</color>";
            });
            // The same tooltip holds either the party-disabled code or this progress message,
            // depending on the branch.
            ttStoryModeNotAvailable.SetMessage("$solo_mode_progress", description);
        }
    }

    private void OnClickConfirm()
    {
        ModalController.Get().Confirm(
            "$avatar_confirm", "$avatar_confirm_description",
            null, null,
            OnResultConfirm
        );
    }

    private void OnResultConfirm(bool confirmed, Modal modal)
    {
        if (!confirmed) { return; }

        // Reached only from Confirm, which is interactable only with both avatar and pUnit set.
        MyPlayer.Get().TryActivatePortal(portal, avatar.data.id, pUnit.core.id);
    }

    private void OnClickHistoryMode()
    {
        Debug.Log($"OnClickHistoryMode(): inParty={PartyService.inParty}");
        // The button is disabled while in a party; this check still stops a click that reaches
        // here and shows an alert instead.
        if (PartyService.inParty)
        {
            ModalController.Get().WaitAlert("$instance_entering_failed", "$instance_story_party AAAA");
            return;
        }


        // Story mode enters with zero for both the avatar id and the unit id.
        MyPlayer.Get().TryActivatePortal(portal, 0, 0, false, true);
    }
}
