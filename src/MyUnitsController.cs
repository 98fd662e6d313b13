/*
 * Main units screen. Awake wires the buttons and toggles, then fills the roster. SetUnits sorts
 * the player's units and binds them to pooled RoosterUnit rows. ShowCurrentUnit redraws the
 * selected unit's header, resource bars, stats, gear slots, buffs, card listings and deck size,
 * and passes the unit to the talents and grimoire popups if they are open. SelectUnit moves the
 * UpdateBars change subscription to the new unit, and disabling or destroying the screen removes
 * it. Card icons are pooled by key and shared with the three card listings through
 * GetOrCreateNewCardIcon.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using System.Linq;
using UnityEngine.UI;
using Newtonsoft.Json;
using Sirenix.Utilities;

public class MyUnitsController : StereoBehaviour, IClosableWindow
{
    [SerializeField] private Button btnBack;
    [SerializeField] private Button btnPrev;
    [SerializeField] private Button btnNext;
    [SerializeField] private GameObject goRoosterList;
    [SerializeField] private GameObject goMainStats;
    [SerializeField] private GameObject goBattleStats;
    [SerializeField] private GameObject goExtraStats;
    [SerializeField] private GameObject goBuffs;
    [SerializeField] private Image imgArt;
    [SerializeField] private Image imgElementFrame;
    [SerializeField] private TMP_Text txtName;
    [SerializeField] private TMP_Text txtLevel;
    [SerializeField] private SliderControlller sliderHP;
    [SerializeField] private SliderControlller sliderAP;
    [SerializeField] private SliderControlller sliderMP;
    [SerializeField] private SliderControlller slideExp;
    [SerializeField] private List<GearSlotMini> gearSlots = new List<GearSlotMini>();
    [SerializeField] private TMP_Text txtDeckSize;
    [SerializeField] private TMP_Text txtDeckMax;
    [SerializeField] private GameObject goGearSkillsList;
    [SerializeField] private GameObject goClassSkillsList;
    [SerializeField] private GameObject goPlayerSkillsList;

    [SerializeField] private GameObject goTxtGearSkills;
    [SerializeField] private GameObject goTxtClassSkills;
    [SerializeField] private GameObject goTxtPlayerSkills;

    [SerializeField] private GearChangerController gearChangerCtrl;
    [SerializeField] private ClickPointer talentPointer;
    [SerializeField] private ClickPointer grimoirePointer;
    [SerializeField] private UnitTalentsController unitTalentsCtrl;
    [SerializeField] private GrimoirePopup unitGrimoireCtrl;

    [SerializeField] private StatToggle statToggle;
    [SerializeField] private OrderToggle orderToggle;
    [SerializeField] public UnitCardsListing fromGearListing;
    [SerializeField] public UnitCardsListing fromClassListing;
    [SerializeField] public UnitCardsListing fromGrimoireListing;

    /// <summary>
    /// minCards only decides the deck-count colour in UpdateDeckAmount. maxCards is only displayed
    /// there.
    /// </summary>
    public static int minCards = 10;
    public static int maxCards = 30;
    private List<RoosterUnit> roosterUnits = new List<RoosterUnit>();
    UnitResource displayResource = UnitResource.HP;
    private GenericOrdering displayOrdering;
    PlayerUnit pUnit;
    private List<BuffEntry> buffEntries;

    Dictionary<Stat, string> mainIcons = new Dictionary<Stat, string>()
    {
        { Stat.VIT, "vit" },
        { Stat.HP_REGEN, "hp_regen" },
        { Stat.HP_STEAL, "hp_steal" },
        { Stat.STA, "sta" },
        { Stat.AP_REGEN, "ap_regen" },
        { Stat.AP_STEAL, "ap_steal" },
        { Stat.WIS, "wis" },
        { Stat.MP_REGEN, "mp_regen" },
        { Stat.MP_STEAL, "mp_steal" },
    };
    Dictionary<Stat, string> battleIcons = new Dictionary<Stat, string>()
    {
        { Stat.STR, "str" },
        { Stat.DEX, "dex" },
        { Stat.INT, "int" },
        { Stat.SPR, "spr" },
        { Stat.MOVE, "move" },
        { Stat.SPD, "spd" },
        { Stat.HITCHANCE, "hitchance" },
        { Stat.DODGE, "dodge" },
        { Stat.RESIST, "resist" },
    };
    Dictionary<Stat, string> extraIcons = new Dictionary<Stat, string>()
    {
        { Stat.WEAPON, "dmgdone" },
        { Stat.ARMOR, "armor" },
        { Stat.HITBACK, "hitback" },
        { Stat.CRITCHANCE, "critchance" },
        { Stat.AGGRO, "aggro" },
        { Stat.BONUSDMG, "bonusdmg" },
        { Stat.BONUSHEAL, "bonusheal" },
        { Stat.MAX_CT, "ct" },
        { Stat.HAND_SIZE, "hand_size" },
    };

    /// <summary>
    /// Only these stats get a leading "+" when positive. Every other stat shows its bare number.
    /// </summary>
    List<Stat> plusStats = new List<Stat>()
    {
        { Stat.HAND_SIZE },
        { Stat.RANGE_CONSUMABLE },
        { Stat.RANGE_BLADE },
        { Stat.RANGE_SPEAR },
        { Stat.RANGE_BOW },
        { Stat.RANGE_STAFF },
    };

    /// <summary>
    /// Records which stat groups have had their container emptied, so any existing children are
    /// cleared once per group and never again.
    /// </summary>
    private Dictionary<string, bool> groupInit = new Dictionary<string, bool>();
    /// <summary>
    /// One stat slot per Stat, created on first plot and reused for every unit shown afterwards.
    /// </summary>
    private Dictionary<Stat, GenericSlot> statSlots = new Dictionary<Stat, GenericSlot>();
    public Dictionary<string, CardIcon> cardIcons = new Dictionary<string, CardIcon>();

    void Awake()
    {
        btnBack.onClick.AddListener(delegate
        {
            CloseWindow();
        });
        talentPointer.SetOnClick(OnClickTalentsHandler);
        grimoirePointer.SetOnClick(OnClickGrimoireHandler);

        btnPrev.onClick.AddListener(GoPrevUnit);
        btnNext.onClick.AddListener(GoNextUnit);

        statToggle.mValue.OnChange(SetDisplayResource);
        orderToggle.mValue.OnChange(SetDisplaySorting);

        // Fills the roster and, with no unit selected yet, shows the first one.
        SetUnits(true);
    }
    internal override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the bar-update subscription so the unit no longer calls back into this screen.
        pUnit?.OnChangeNot(UpdateBars);
    }
    internal override void OnDisable()
    {
        base.OnDisable();
        pUnit?.OnChangeNot(UpdateBars);
    }
    public void SetUnits(bool setunit = false)
    {
        List<PlayerUnit> units = MyPlayer.Get().units;
        // comp flips the comparison: DESC returns -1 where ascending order would return 1.
        int comp = displayOrdering == GenericOrdering.DESC ? -1 : 1;
        units.Sort((PlayerUnit a, PlayerUnit b) =>
        {
            float valueA = a.core.id;
            float valueB = b.core.id;
            // With ordering NONE the sort uses core id. Otherwise it uses the chosen resource, or
            // prlevel for EXP. For example, ascending with HP 30 against 50 returns -1, putting
            // the 30-HP unit first. Because the player's own units list is sorted in place,
            // GoPrevUnit and GoNextUnit follow the displayed order.
            if (displayOrdering != GenericOrdering.NONE)
            {
                if (displayResource == UnitResource.HP)
                {
                    valueA = a.HP;
                    valueB = b.HP;
                }
                if (displayResource == UnitResource.MP)
                {
                    valueA = a.MP;
                    valueB = b.MP;
                }
                if (displayResource == UnitResource.AP)
                {
                    valueA = a.AP;
                    valueB = b.AP;
                }
                if (displayResource == UnitResource.EXP)
                {
                    valueA = a.prlevel;
                    valueB = b.prlevel;
                }
            }
            return valueA > valueB ? comp : (valueA < valueB ? comp * -1 : 0);
        });
        // The container is emptied only before the first row exists, clearing any children already
        // in it.
        if (roosterUnits.Count == 0)
        {
            goRoosterList.transform.Empty();
        }
        // All rows are idled first. Each unit then claims one in sorted order, and rows left over
        // stay idle.
        roosterUnits.ForEach((RoosterUnit x) => { x.poolEntry.SetIdle(); });

        units.ForEach((PlayerUnit pUnit) =>
        {
            var rUnit = GetOrCreateNewRoosterUnit();
            rUnit.SetUnit(pUnit);
            rUnit.SetResource(displayResource);
            rUnit.poolEntry.SetInUse();
        });
        if (setunit)
        {
            // Keeps any current selection. Otherwise it takes the first unit, so this path expects
            // at least one unit.
            if (this.pUnit == null)
            {
                this.pUnit = units[0];
            }
            ShowCurrentUnit();
            return;
        }
        // Without setunit only the focus highlight is refreshed. The detail panels are left as
        // they are.
        UpdateRoosterSelection();
    }
    private RoosterUnit GetOrCreateNewRoosterUnit()
    {
        var rUnit = roosterUnits.Find((x) => { return x.poolEntry.available; });
        if (rUnit == null)
        {
            rUnit = UIX.Add("Prefabs/UI/Units/RoosterUnit", true, goRoosterList).GetComponent<RoosterUnit>();
            roosterUnits.Add(rUnit);
        }
        else
        {
            // A reused row is moved to the end, so after the loop the rows' sibling order matches
            // the sorted units.
            rUnit.gameObject.SetParent(goRoosterList);
            rUnit.gameObject.transform.SetAsLastSibling();
        }
        return rUnit;
    }
    public void SelectUnit(PlayerUnit playerUnit)
    {
        // Unsubscribes the previous unit before subscribing the new one, so only the selected unit
        // triggers UpdateBars.
        pUnit?.OnChangeNot(UpdateBars);
        pUnit = playerUnit;
        playerUnit.OnChange(UpdateBars);
        ShowCurrentUnit();
    }
    public void FallbackData(WsFallbackData result)
    {
        MyPlayer.Get().FallbackData(result);
        ShowCurrentUnit();
    }

    public void OpenWindow()
    {
        // The screen is brought to the front and shown before ShowCurrentUnit draws it.
        // Translation runs after the content is filled.
        base.transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this);

        ShowCurrentUnit();
        Translator.Translate(gameObject);
        TutorialController.Trigger(TutxTrigger.OPEN_MYUNITS);
    }
    public bool CloseWindow()
    {
        gameObject.TryHide();
        UIX.DisableCommands();
        return UIX.RemoveWindowStack(this);
    }

    protected override void OnRefreshRequested(List<int> types) { }
    public void UpdateRoosterSelection()
    {
        roosterUnits.ForEach((rc) => { rc.SetFocus(rc.pUnit == pUnit); });
    }

    public void ShowCurrentUnit()
    {
        UpdateRoosterSelection();
        if (pUnit == null)
        {
            return;
        }
        UpdateMain();
        UpdateBars();
        UpdateStats();
        UpdateGear();
        UpdateBuffs();
        UpdateCards();
        UpdateDeckAmount();

        unitTalentsCtrl.SetPlayerUnitIfActive(pUnit);
        unitGrimoireCtrl.SetPlayerUnitIfActive(pUnit);
    }

    private void UpdateMain()
    {
        if (pUnit == null)
        {
            return;
        }
        txtName.text = pUnit.name;
        imgArt.sprite = UIX.LoadSprite("Sprites/" + pUnit.image + "-full-art");
        imgArt.SetNativeSize();
        pUnit.job.SetElementFrame(imgElementFrame, 2);
        txtLevel.text = ("$lvl " + pUnit.core.level).Translate();
        // Experience is shown against GetExpLevel of the current level as the bar maximum.
        slideExp.SetValue(pUnit.core.experience, pUnit.GetExpLevel(pUnit.core.level), false, false);
        slideExp.ShowPartial();
    }
    private void UpdateBars()
    {
        SetBar(sliderHP, UnitResource.HP);
        SetBar(sliderAP, UnitResource.AP);
        SetBar(sliderMP, UnitResource.MP);
    }

    private void UpdateBuffs()
    {
        // On the first call the buff container is emptied and the entry list created. Entries are
        // kept and reused from then on.
        if (buffEntries == null)
        {
            goBuffs.Empty();
            buffEntries = new List<BuffEntry>();
        }
        // Every entry is marked unused. Entries that match a current buff through BuffEntry.Equals
        // are marked used again, and unmatched buffs get new entries. ShowUsed then applies the
        // final state, so entries without a buff are kept but not shown as used.
        buffEntries.ForEach((be) => { be.SetInUse(false); });
        pUnit.tempBuffs.ForEach((tBuff) =>
        {
            BuffEntry buffEntry = buffEntries.Find(x => x.Equals(tBuff));
            if (buffEntry != null)
            {
                buffEntry.SetInUse(true);
                return;
            }
            buffEntry = UIX.Add("Prefabs/UI/Units/BuffEntry", goBuffs).Unclone().GetComponent<BuffEntry>();
            buffEntry.SetBuff(tBuff);
            buffEntry.SetInUse(true);
            buffEntries.Add(buffEntry);
        });
        buffEntries.ForEach((be) => { be.ShowUsed(); });
    }
    private void UpdateGear()
    {
        // SetEmpty() clears slot state without redrawing, so slots that are filled next are not
        // drawn as empty in between.
        gearSlots.ForEach(g => { g.SetEmpty(); });
        foreach (var gear in pUnit.gears)
        {
            var slot = gearSlots.Find(x => x.itemSlot == gear.slot);
            if (slot != null)
            {
                slot.SetPlayerItem(pUnit, gear.pItem);
            }

            // A two-handed item also fills HAND2, which is then marked disabled.
            if (gear.pItem.item.core.twohanded)
            {
                var slot2 = gearSlots.Find(x => x.itemSlot == ItemSlot.HAND2);
                if (slot2 != null)
                {
                    slot2.SetPlayerItem(pUnit, gear.pItem);
                    slot2.SetDisabled();
                }
            }
        }
        // Only slots that received no item are reset fully, which drops their tooltip and redraws
        // them as empty.
        gearSlots.FindAll(g => g.pUnit == null).ForEach(g => { g.SetEmpty(true); });
    }
    private void UpdateStats()
    {
        PlotStats("main", mainIcons, goMainStats);
        PlotStats("battle", battleIcons, goBattleStats);
        PlotStats("extra", extraIcons, goExtraStats);
    }

    private void PlotStats(string group, Dictionary<Stat, string> atr2icon, GameObject goList)
    {
        // Runs on the first plot of each group only.
        if (!groupInit.ContainsKey(group))
        {
            goList.Empty();
            groupInit[group] = true;
        }

        foreach (KeyValuePair<Stat, string> entry in atr2icon)
        {
            var atr = entry.Key;
            var icon = entry.Value;

            GenericSlot statSlot;
            // The slot and its icon are created once per stat. Later calls only update the value
            // and colour.
            if (!statSlots.TryGetValue(atr, out statSlot))
            {
                statSlot = UIX.Add("Prefabs/UI/Battle/StatSlot", true, goList).GetComponent<GenericSlot>();
                statSlots[atr] = statSlot;
                statSlot.SetStatIcon(icon);
            }
            int value = pUnit.GetStat(atr);
            // For example, HAND_SIZE 2 shows "+2" but STR 2 shows "2". Zero and negative values
            // never get a prefix.
            var prefix = value > 0 ? "+" : "";
            var text = value.ToString();
            if (plusStats.Contains(atr))
            {
                text = prefix + text;
            }
            statSlot.SetValue(text);
            // Zero values are faded to 20% alpha, and all other values are white.
            statSlot.SetColor(value == 0 ? new Color(1, 1, 1, .2f) : Color.white);
        }
    }

    public void UpdateCards()
    {
        // Every pooled icon is marked unused. Icons the listings reclaim through
        // GetOrCreateNewCardIcon are marked used again, and ShowUsed then applies the result.
        cardIcons.Values.ForEach(cIcon => { cIcon.SetInUse(false); });
        
        fromGearListing.SetUnit(pUnit);
        fromClassListing.SetUnit(pUnit);
        fromGrimoireListing.SetUnit(pUnit);

        // The player-cards listing and its heading are shown only when the player owns at least
        // one card.
        bool showPlayerListing = MyPlayer.Get().cards.Count > 0;
        goPlayerSkillsList.SetActive(showPlayerListing);
        goTxtPlayerSkills.SetActive(showPlayerListing);

        cardIcons.Values.ForEach(cIcon => { cIcon.ShowUsed(); });

        if (showPlayerListing)
        {
            TutorialController.Trigger(TutxTrigger.OPEN_MYUNITS_WITH_PCARDS);
        }
    }
    public void ReleaseIcon(CardIcon cardIcon)
    {
        cardIcon.ResetData();
        cardIcon.poolEntry.SetIdle();
    }
    public CardIcon GetOrCreateNewCardIcon(string key, GameObject goParent)
    {
        CardIcon cardIcon;
        // An icon is created under goParent only the first time its key is seen. Later calls
        // return the existing icon wherever it sits and mark it in use.
        if (!cardIcons.TryGetValue(key, out cardIcon))
        {
            cardIcon = UIX.Add("Prefabs/UI/Cards/CardIcon", goParent).Unclone().GetComponent<CardIcon>();
            cardIcon.pointer.onClickSound = UISoundCode.CARD_ADD;
            cardIcon.pointer.onRightClickSound = UISoundCode.CARD_REMOVE;
            cardIcons[key] = cardIcon;
        }
        cardIcon.SetInUse(true);
        return cardIcon;
    }
    public void UpdateDeckAmount()
    {
        int totalCards = pUnit.currentDeckSize;
        // For example, a deck of 7 leaves 3 missing and shows the negative colour, while a deck of
        // 12 leaves 0 and shows white.
        int missingCards = Mathf.Max(0, minCards - totalCards);
        txtDeckSize.text = totalCards.ToString();
        txtDeckSize.color = missingCards > 0 ? UIX.colorNegativeBright : Color.white;
        txtDeckMax.text = maxCards.ToString();
    }

    private void SetDisplaySorting(GenericOrdering newvalue, GenericOrdering oldvalue)
    {
        // Picking the ordering that is already active (new equals old) switches to NONE, which
        // returns the roster to id order.
        displayOrdering = newvalue != oldvalue ? newvalue : GenericOrdering.NONE;
        SetUnits();
    }
    private void SetDisplayResource(UnitResource resource)
    {
        displayResource = resource;
        SetUnits();
    }

    public void OnClickGearSlot(GearSlotMini gearSlot)
    {
        // A HAND2 click is redirected to HAND1 when HAND1 holds a two-handed item, so the gear
        // changer works on the slot that owns the item.
        if (gearSlot.itemSlot == ItemSlot.HAND2)
        {
            var hand1 = gearSlots.Find(x => x.itemSlot == ItemSlot.HAND1);
            if (hand1.pItem != null && hand1.pItem.item.core.twohanded)
            {
                gearSlot = hand1;
            }
        }
        gearChangerCtrl.SetItemsForSlot(gearSlot, pUnit);
    }
    private void OnClickTalentsHandler()
    {
        unitTalentsCtrl.ShowPlayerUnit(pUnit);
    }

    private void OnClickGrimoireHandler()
    {
        unitGrimoireCtrl.ShowPlayerUnit(pUnit);
    }

    public void SetBar(SliderControlller slider, UnitResource resource)
    {
        if (pUnit == null)
        {
            return;
        }
        int value = pUnit.GetResource(resource);
        // The second GetResource call, with true, gives the bar's maximum.
        int max = pUnit.GetResource(resource, true);
        slider.SetColor(UIX.colorResources[resource]);
        slider.SetValue(value, max, false, false);
        slider.ShowPartial();
    }

    public void GoPrevUnit()
    {
        GoUnitByAddIndex(-1);
    }
    public void GoNextUnit()
    {
        GoUnitByAddIndex(1);
    }
    void GoUnitByAddIndex(int add)
    {
        if (pUnit == null)
        {
            return;
        }
        MyPlayer mp = MyPlayer.Get();
        // The index wraps around. With 5 units, Prev from index 0 goes to 4 and Next from index 4
        // goes to 0. A unit not in the list (IndexOf -1) moves to index 0 on Next and to the last
        // unit on Prev.
        int select = mp.units.IndexOf(pUnit) + add;
        int max = mp.units.Count - 1;
        if (select < 0)
        {
            select = max;
        }
        if (select > max)
        {
            select = 0;
        }
        PlayerUnit newPlayerUnit = mp.units[select];
        SelectUnit(newPlayerUnit);
    }

    /// <summary>
    /// Closes the window only when the screen exists and is active, so calling this while it is
    /// closed does nothing.
    /// </summary>
    public static void RequestClose()
    {
        var myUnitsController = CanvasController.Units();
        if (myUnitsController != null && myUnitsController.gameObject.activeSelf)
        {
            myUnitsController.CloseWindow();
        }
    }
    /// <summary>
    /// Explicit interface member that exposes the component's gameObject to IClosableWindow.
    /// </summary>
    GameObject IClosableWindow.gameObject => gameObject;
}
