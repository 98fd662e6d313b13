/*
 * Displays one player unit as a clickable box, showing art, name, level, job, element and a row of
 * stat slots, or a dimmed empty frame. SetUnit stores the unit and an optional click handler,
 * clears the placed state, rebuilds the stat slots and fills in every visual. SetPlaced greys the
 * art, shows the remove marker and records the unit's battle membership on the player. Clicks on
 * the frame reach the handler only while a unit is set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitBox : FloatingPanel
{
    public class PowerStat
    {
        public string code;
        public int value;

        public PowerStat(string powercode, int powervalue)
        {
            code = powercode;
            value = powervalue;
        }
    }

    /// <summary>
    /// Maps each shown stat to its icon code and is rebuilt by SetStats alongside statSlots.
    /// </summary>
    private Dictionary<Stat, string> mainStats = new Dictionary<Stat, string>();
    /// <summary>
    /// Holds the slot instances keyed by stat, which UpdateAll reads to write the current values.
    /// </summary>
    private Dictionary<Stat, GenericSlot> statSlots = new Dictionary<Stat, GenericSlot>();

    public PlayerUnit unit;
    public bool battlePlaced;

    [SerializeField]
    private Image imgArt;
    [SerializeField]
    private Image imgBackground;
    [SerializeField]
    private Image imgElementIcon;
    [SerializeField]
    private TextMeshProUGUI txtMain;
    [SerializeField]
    private TextMeshProUGUI txtAux;

    [SerializeField]
    private GameObject goStats;
    [SerializeField]
    private GameObject goRemove;
    [SerializeField]
    private GameObject goBottomInfo;

    [SerializeField]
    private Button btnFrame;
    private Action<UnitBox> onClickBox;

    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    override internal void Start()
    {
        // The listener is registered once here, and OnClickFrame filters out clicks while the box
        // is empty.
        btnFrame.onClick.AddListener(OnClickFrame);

    }

    private void OnDisable()
    {
    }

    public void SetEmpty()
    {
        goStats.transform.Empty();
        goBottomInfo.SetActive(false);
        goRemove.SetActive(false);

        imgBackground.SetAlpha(0.5f);
        imgBackground.sprite = UIX.LoadSprite("UI/Windows/stage_frame_dim");
        imgElementIcon.gameObject.SetActive(false);
        imgArt.gameObject.SetActive(false);
        // Clearing the unit turns frame clicks into no-ops. SetEmpty does not touch battlePlaced,
        // the stored handler or the player's battle record.
        this.unit = null;
    }

    public void SetUnit(PlayerUnit unit, Action<UnitBox> onClick = null)
    {
        this.unit = unit; 
        // A null handler keeps the one registered earlier instead of clearing it.
        if (onClick != null)
        {
            onClickBox = onClick;
        }
        // This runs after unit is assigned because it reads unit.core.id, and it means every
        // SetUnit call records the unit as out of battle.
        SetPlaced(false);

        imgArt.gameObject.SetActive(true);
        imgElementIcon.gameObject.SetActive(true);
        goBottomInfo.SetActive(true);

        SetStats();
        UpdateAll();
    }

    private void SetStats()
    {
        // Old slots and both dictionaries are cleared first, so repeated SetUnit calls do not
        // stack slots or throw on duplicate keys.
        goStats.transform.Empty();

        mainStats.Clear();
        statSlots.Clear();
        mainStats.Add(Stat.HP, "hp");
        mainStats.Add(Stat.AP, "ap");
        mainStats.Add(Stat.MP, "mp");

        mainStats.Add(Stat.STR, "str");
        mainStats.Add(Stat.DEX, "dex");
        mainStats.Add(Stat.INT, "int");

        mainStats.Add(Stat.SPR, "spr");
        mainStats.Add(Stat.MOVE, "move");
        mainStats.Add(Stat.SPD, "spd");

        foreach (KeyValuePair<Stat, string> pair in mainStats)
        {
            Stat st = pair.Key;
            string code = pair.Value;
            // One StatSlot prefab is instantiated under goStats for each mainStats entry.
            GenericSlot slot = UIX.Add("Prefabs/UI/Battle/StatSlot", true, goStats).GetComponent<GenericSlot>();
            slot.SetStatIcon(code);
            statSlots.Add(st, slot);
        }

    }



    private void UpdateAll()
    {
        // A named unit shows its name, with level and job below. An unnamed unit falls back to the
        // job name as its title.
        if (unit.core.name != null)
        {
            txtMain.text = unit.core.name;
            txtAux.text = $"Lvl {unit.core.level} {unit.job.name}";
        }
        else
        {
            txtMain.text = unit.job.name;
            txtAux.text = $"Lvl {unit.core.level}";
        }

        // SetNativeSize resizes the image to the loaded sprite's own dimensions.
        imgArt.sprite = UIX.LoadSprite("Sprites/" + unit.image + "-full-art");
        imgArt.SetNativeSize();

        unit.job.SetElementIcon(imgElementIcon);
        unit.job.SetElementFrame(imgBackground, 2);

        foreach (KeyValuePair<Stat, GenericSlot> pair in statSlots)
        {
            Stat st = pair.Key;
            pair.Value.SetValue(unit.GetStat(st));
        }

        Translator.Translate(gameObject);
    }

    public void SetPlaced(bool flag)
    {
        battlePlaced = flag;
        // Placed units have their art tinted grey, while unplaced units get the white, untinted
        // colour.
        imgArt.color = UIX.GetColor(flag ? "#505050" : "#FFFFFF");
        goRemove.SetActive(flag);

        // This needs a unit to be set, because it reads unit.core.id.
        MyPlayer.Get().SetUnitInBattle(unit.core.id, flag);
    }

    private void OnClickFrame()
    {
        if (unit == null)
        {
            return;
        }
        onClickBox?.Invoke(this);
    }

}
