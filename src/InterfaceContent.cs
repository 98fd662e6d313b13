/*
 * Interface settings page. A slider sets the interface scale percent, which SettingsController
 * stores and CanvasController applies at once. The four name toggles only trigger redraws of the
 * player's name and of the map's NPCs, monsters and portals, so their labels follow the new state.
 * Two buttons reset tutorials after a confirmation modal. The general reset also clears the server
 * side and logs out, while the battle reset only deletes local prefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class InterfaceContent : SettingsContent
{
    [SerializeField] Slider sliderInterfaceSize;
    [SerializeField] ToggleButton tgOwnName;
    [SerializeField] ToggleButton tgNPCsName;
    [SerializeField] ToggleButton tgMonstersName;
    [SerializeField] ToggleButton tgPortalsName;
    [SerializeField] TMPro.TextMeshProUGUI txtInterfaceSize;
    [SerializeField] Button btnResetTutorials;
    [SerializeField] Button btnResetBattleTutorials;

    void Awake()
    {
        sliderInterfaceSize.onValueChanged.AddListener((float value) => {
            // The slider value is rounded to a whole percent before it is stored, so 87.6 becomes
            // 88 and the label reads "88%".
            SettingsController.interfaceSize = Mathf.RoundToInt(value);
            txtInterfaceSize.text = SettingsController.interfaceSize+"%";
            CanvasController.Get().UpdateScaleFactor(true);
        });
        tgOwnName.selected.OnChange(OnOwnNameChanged);
        tgNPCsName.selected.OnChange(OnNPCsNameChanged);
        tgMonstersName.selected.OnChange(OnMonstersNameChanged);
        tgPortalsName.selected.OnChange(OnPortalsNameChanged);
        btnResetTutorials.onClick.AddListener(OnClickResetTutorials);
        // An unassigned Unity object reference tests false, so this page still works when the
        // battle tutorial button is absent.
        if (btnResetBattleTutorials)
            btnResetBattleTutorials.onClick.AddListener(OnClickResetBattleTutorials);
    }

    protected override void OnDisplay()
    {
        // Assigning the slider fires onValueChanged when the value differs, which stores the same
        // value again and rescales the canvas.
        sliderInterfaceSize.value = SettingsController.interfaceSize;
        txtInterfaceSize.text = SettingsController.interfaceSize+"%";
        RequestTranslate();
    }

    void OnOwnNameChanged()
    {
        MyPlayer.Get().sprCtrl.UpdateName();
    }

    void OnNPCsNameChanged()
    {
        MapController.Get().RefreshNPCs();
    }

    void OnMonstersNameChanged()
    {
        MapController.Get().RefreshMonsters();
    }

    void OnPortalsNameChanged()
    {
        MapController.Get().RefreshPortals();
    }

    async void OnClickResetTutorials()
    {
        var confirm = await ModalController.Get().WaitConfirm("$reset_tutorials_title", "$reset_tutorials_description", null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION);

        if (!confirm)
            return;

        // The server reset is awaited before local tutorial prefs are deleted and the session logs
        // out, so logout only follows a completed call.
        await PlayerService.ResetTutorials();

        GameData.DeleteTutorialPrefs(false);

        Client.Get().ExecLogout();
    }

    async void OnClickResetBattleTutorials()
    {
        var confirm = await ModalController.Get().WaitConfirm("$reset_battle_tutorials_title", "$reset_battle_tutorials_description", null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION);

        if (!confirm)
            return;

        GameData.DeleteBattleTutorialPrefs();
    }
}
