/*
 * Defines card rows and their runtime helpers. The helpers set element icons and frames on UI
 * images, turn the range colour into a Color, and build ranked copies by applying card_rank rows.
 * They also find the items that grant the card, plus that item's slot order for sorting. Ranked
 * copies, the item list, the item order and the parsed colour are cached on the instance after
 * first use.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System;

public class DBCard : DBGeneric<DefCard> { }
[Serializable()]
public class DefCard : DefGeneric
{
    public int id;
    public string name_ptbr;
    public string name_enus;
    public string code;
    public int focused;
    public string main_type;
    public int cost_ct;
    public string stat;
    public string stat_atk;
    public string stat_def;
    public int range_min;
    public int range_max;
    public string cost_type;
    public float cost_value;
    public RangeStyle range_style;
    public TalentSkill talent_skill;
    public RangeMode range_mode;
    public RangeColor range_color;
    public int cooldown;
    public string cells_affected;
    public float aggro_multi;
    public bool hit_empty;
    public bool hit_unit;
    public List<CardMechanic> mods;
    public CoreElement element;
    Color color;
    /// <summary>
    /// HTML colour strings that ColorUtility parses for each range colour; SUMMON uses a hex value.
    /// </summary>
    Dictionary<RangeColor, string> colorColors = new Dictionary<RangeColor, string>() {
            { RangeColor.ATTACK, "red" },
            { RangeColor.MIXED, "yellow" },
            { RangeColor.BUFF, "green" },
            { RangeColor.SUMMON, "#ffa07a" },
            { RangeColor.MOVE, "blue" }
        };

    public string name { get { return GameData.LG(name_ptbr, name_enus); } }
    /// <summary>
    /// The stat "card" uses the "card_alt" icon; every other stat names its own icon.
    /// </summary>
    public string icon_stat { get { return stat == "card" ? "card_alt" : stat; } }

    public void SetIconElement(Image img)
    {        
        img.gameObject.SetActive(element != CoreElement.NONE);
        if (element != CoreElement.NONE)
            img.sprite = UIX.LoadSprite("UI/Icons/Elements/" + element.ToString(), true);
    }

    public void SetElementFrame(Image img)
    {
        string variation = element == CoreElement.NONE ? "NONE" : element.ToString();
        // With no element the path becomes "UI/Windows/Cards/FrameNONE3".
        img.sprite = UIX.LoadSprite("UI/Windows/Cards/Frame" + variation + "3", true);
    }

    public void SetIconShadow(Image img)
    {
        img.gameObject.SetActive(element != CoreElement.NONE);
    }

    public Color GetRangeColor()
    {
        var colorHtml = colorColors[range_color];
        // Parses once and stores the result in color. Later calls skip the parse while color
        // differs from default(Color).
        if (this.color == default(Color))
            ColorUtility.TryParseHtmlString(colorHtml, out color);

        return this.color;
    }

    Dictionary<string, DefCard> rankedVersions = new Dictionary<string, DefCard>();

    public DefCard GetRankedVersion(UnitTag? unitTag, int rank)
    {
        DefCard ranked;
        // The key includes the localized name, so switching language builds and stores a separate
        // copy.
        string key = string.Format("{0}-{1}-{2}-{3}", id, name, unitTag, rank);
        if (!rankedVersions.TryGetValue(key, out ranked))
        {
            ranked = this.Clone<DefCard>();
            var rankRows = Client.DB.card_rank.FindAll(x =>
                (x.card_id == id) && (x.rank <= rank)
                && (x.unit == unitTag || x.unit == null)
            );

            // Rows are applied rank by rank from 1 upward. For rank 3, rank-1 changes are applied
            // first and rank-3 changes last. Only rows with card_effect_id 0 are applied, so rows
            // tied to an effect are left to DefCardEffect.
            for (int i = 1; i <= rank; i++)
            {
                rankRows.FindAll(x => x.rank == i && x.card_effect_id == 0).ForEach(cr =>
                {
                    ranked.ChangeValue(cr.field_name, cr.method, cr.value);
                });
            }

            rankedVersions.Add(key, ranked);
        }

        return ranked;
    }

    public int maxRank
    {
        get
        {
            List<DefCardRank> crs = Client.DB.card_rank.FindAll(x =>
                x.card_id == id
            );
            // Uses the rank of the last matching row in table order, or 1 when the card has none.
            // It equals the highest rank only when rows are stored in ascending rank.
            return crs.Count == 0 ? 1 : crs[crs.Count - 1].rank;
        }
    }


    List<DefItem> _items;
    public List<DefItem> items
    {
        get
        {
            if (_items == null)
            {
                // Maps each item_card link for this card to its item row. A link whose item_id has
                // no item row yields a null entry.
                _items = 
                Client.DB.item_card.FindAll(x => x.card_id == id).ConvertAll(x =>
                    Client.DB.item.Find(y => y.id == x.item_id)
                );
            }    


            return _items;
        }
    }

    int _itemOrder = -1;
    static List<ItemType> itemTypeOrder = new List<ItemType>()
    {
        ItemType.HAND1, ItemType.HAND2, ItemType.HEAD,
        ItemType.BODY, ItemType.FEET, ItemType.ACCESSORY,
        ItemType.GCONSUMABLE
    };
    /// <summary>
    /// Cached sort key: 999 when the card has no item. Otherwise it is the first item's type index
    /// in itemTypeOrder, from HAND1 = 0 to GCONSUMABLE = 6. A type not in the list gives IndexOf's
    /// -1.
    /// </summary>
    public int itemOrder
    {
        get
        {
            if (_itemOrder < 0)
            {
                var item =  items.Count > 0 ? items[0] : null; 
                if (item == null)
                    _itemOrder = 999;
                else
                    _itemOrder = itemTypeOrder.IndexOf(item.type);
            }
            return _itemOrder;
        }
    }
}
