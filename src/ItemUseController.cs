/*
 * Runs the window for using an owned item on a unit. SetPlayerItem shows the item in the embedded
 * tooltip, rebuilds one icon per player unit and opens the window on the window stack. Clicking a
 * unit applies the item locally first and, if that succeeds, sends the same use to the player
 * service. Either result is fed back through ProcessResult, which rebuilds the units and refreshes
 * the inventory and tooltip. maxStat holds each considered stat's highest value across all units
 * and is used to scale stat sliders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Sirenix.Utilities;

public class ItemUseController : MonoBehaviour, IClosableWindow
{
    [SerializeField] private ClickPointer pointerOverlay;
    [SerializeField] private ItemTooltip itemTooltip;
    [SerializeField] private TextMeshProUGUI txtNameUnit;
    [SerializeField] private GameObject goUnitList;
    [SerializeField] private ClickPointer pointerClose;
    private PlayerItem pItem;

    /// <summary>
    /// Maps each unit to its icon so SetUnitValues can find it; rebuilt by every SetUnits call.
    /// </summary>
    private Dictionary<PlayerUnit, UnitIcon> unitIcons = new Dictionary<PlayerUnit, UnitIcon>();
    private Dictionary<Stat, int> maxStat = new Dictionary<Stat, int>();
    
    GameObject IClosableWindow.gameObject { get { return gameObject; } }

    void Start()
    {
        // Both the background overlay and the close button close the window.
        pointerOverlay.SetOnClick(() => CloseWindow());
        pointerClose.SetOnClick(() => CloseWindow());
    }

    private void OnEnable()
    {
        RightClickMenuController.RequestClose();
        CanvasController.Inventory().transform.EmptyClones(false);
    }

    public void OpenWindow()
    {
        Translator.Translate(gameObject, true);
        gameObject.ForceShowFast();
        UIX.AddWindowStack(this);
    }
    public bool CloseWindow()
    {
        pItem = null;
        gameObject.TryHide();
        return UIX.RemoveWindowStack(this);
    }

    public void SetPlayerItem(PlayerItem pItem)
    {
        this.pItem = pItem;
        UpdateTooltip();
        SetUnits();
        OpenWindow();

        TutorialController.Trigger(TutxTrigger.OPEN_ITEMUSE);
    }

    private void SetUnits()
    {
        goUnitList.transform.Empty();
        unitIcons.Clear();
        maxStat.Clear();

        var units = MyPlayer.Get().units;
        // Maxima are collected over all units before any icon is built, because SetUnitValues
        // reads them while building.
        units.ForEach(GetMaxStats);
        units.ForEach(SetUnit);
    }

    private void UpdateTooltip()
    {
        itemTooltip.SetPlayerItem(pItem);
        itemTooltip.Show(true);
    }

    private void GetMaxStats(PlayerUnit unit)
    {
        List<Stat> consider = new List<Stat>();
        consider.Add(Stat.MAX_HP);
        consider.Add(Stat.MAX_AP);
        consider.Add(Stat.MAX_MP);

        consider.ForEach(stat => {
            int valueNow = unit.GetStat(stat);
            // A missing entry reads as 0, so the first unit sets the value; max HP values of 120
            // and 90 leave 120.
            maxStat.TryGetValue(stat, out int maxBefore);
            maxStat[stat] = Mathf.Max(valueNow, maxBefore);
        });
    }

    private void SetUnit(PlayerUnit unit)
    {
        GameObject unitObj = UIX.Add("Prefabs/UI/Units/UnitIcon", true, goUnitList);
        UnitIcon unitIcon = unitObj.GetComponent<UnitIcon>();
        CompletePointer pointer = unitIcon.pointer;

        pointer.triggerExitOnClick = false;
        pointer.SetOnMouseEnter(() => ShowUnitTooltip(unit));
        pointer.SetOnMouseExit(() => HideUnitTooltip());
        pointer.SetOnClick(() => UseItemOnUnit(unit));

        unitIcons.Add(unit, unitIcon);
        SetUnitValues(unit);
    }

    private void SetUnitValues(PlayerUnit unit)
    {
        if (pItem == null) return;

        UnitIcon unitIcon = unitIcons[unit];
        unitIcon.SetUnit(unit);
        unitIcon.ResetSlider();

        Dictionary<string, int>.KeyCollection itemEffectNames = pItem.item.effects.Keys;
        // Recovery items get a slider for each resource whose name appears in an effect key, and
        // one key can match more than one resource.
        if (pItem.item.core.type == ItemType.RECOVER)
        {
            itemEffectNames.ForEach(key => {
                string k = key.ToUpper();
                if (k.Contains("HP"))
                {
                    unitIcon.AddSlider(UnitResource.HP);
                }
                if (k.Contains("AP"))
                {
                    unitIcon.AddSlider(UnitResource.AP);
                }
                if (k.Contains("MP"))
                {
                    unitIcon.AddSlider(UnitResource.MP);
                }
            });
            return;
        }

        // Fixed buffs show an EXP slider for EXP keys, and the return inside the lambda skips only
        // that key. Other keys map to a stat whose slider is scaled by maxStat, or by the highest
        // value among units for stats outside the three considered. Item types other than these
        // two get no sliders.
        if (pItem.item.core.type == ItemType.BUFF_FIXED)
        {
            itemEffectNames.ForEach(key => {
                string k = key.ToUpper();
                if (k.Contains("EXP"))
                {
                    unitIcon.AddSlider(UnitResource.EXP);
                    return;
                }

                Stat stat = Stats.FromAtr(k);
                if (stat != Stat.NONE)
                {
                    Debug.Log("stat=" + stat.ToString());
                    unitIcon.AddSlider(stat, maxStat.TryGetValue(stat, out int max) ? max : MyPlayer.Get().units.Max(u => u.GetStat(stat)));
                }
            });
            return;
        }
    }

    private void ShowUnitTooltip(PlayerUnit unit)
    {
        txtNameUnit.text = Translator.Translate(unit.name);
    }

    private void HideUnitTooltip()
    {
        txtNameUnit.text = "/TODO";
    }

    private async void UseItemOnUnit(PlayerUnit unit)
    {
        int unit_id = unit.core.id;
        int player_item_id = pItem.core.id;

        // An item with a quantity of zero is not used.
        if (pItem.core.qty == 0) return;

        // The local apply comes first; when its status is false, the remote request is never sent.
        WsFallbackData localResult = await MyPlayer.Get().UseItem(unit_id, player_item_id);
        localResult.AfterSend(() => {
            ProcessResult(unit, localResult);
        }, onErrorMessage:"$using_item_failed (local)");
        if (localResult.status == false) return;

        WsFallbackData remoteResult = await PlayerService.UseItemUnit(unit_id, player_item_id);
        remoteResult.AfterSend(null, () => {
            ProcessResult(unit, remoteResult);
        }, "$using_item_failed (remote)");
    }

    private void ProcessResult(PlayerUnit unit, WsFallbackData result)
    {
        // Applies the returned data to the local player before the unit icons and tooltip are
        // rebuilt from it.
        MyPlayer.Get().FallbackData(result);
        SetUnits();

        CanvasController.Inventory().RequestRefresh();
        UpdateTooltip();
    }
}
