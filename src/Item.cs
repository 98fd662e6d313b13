/*
 * Wraps a static item definition together with its stats, effects and cards, all looked up in the
 * client database by item id. It derives game values from that data: weapon damage from a unit's
 * stats, the stat list shown for gear, rarity when the definition leaves it on automatic, sort
 * order, and whether the item fits an inventory filter or an equipment slot. It also paints its
 * icon, name and rarity colour onto UI elements. CalculateDamage stores its result in unit_damage,
 * which GetGearStats reads straight after calling it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System;

public class Item
{
    public DefItem core;
    public Dictionary<Stat, float> stats = new Dictionary<Stat, float>();
    public Dictionary<string, int> effects = new Dictionary<string, int>();
    public List<ItemCard> skills = new List<ItemCard>();

    /// <summary>
    /// Holds the last result of CalculateDamage, which is reset to 0 for non-weapons or when no
    /// unit is given.
    /// </summary>
    public int unit_damage;

    /// <summary>
    /// These item types report true from ShouldApplyValues, while BUFF_TEMP is handled separately
    /// by ShouldCreateBuffs.
    /// </summary>
    private static List<ItemType> typeApply = new List<ItemType>
    {
        ItemType.RECOVER,
        ItemType.BUFF_FIXED,
        ItemType.GCONSUMABLE
    };

    /// <summary>
    /// This constructor leaves core null, and most members dereference core, so it must be assigned
    /// before use.
    /// </summary>
    public Item()
    {
    }

    public Item(int item_id)
    {
        core = Client.DB.item.Find(x => x.id == item_id);
        LoadSubTables();
    }

    public Item(DefItem raw)
    {
        core = raw;
        LoadSubTables();
    }

    private void LoadSubTables()
    {
        // Each item may have at most one row per attribute in item_stat and in item_effect,
        // because ToDictionary throws on a repeated key. These assignments replace the empty
        // collections created by the field initializers.
        stats = Client.DB.item_stat.FindAll(x => x.item_id == core.id).ToDictionary(x => Stats.FromAtr(x.atr), x => x.value);
        effects = Client.DB.item_effect.FindAll(x => x.item_id == core.id).ToDictionary(x => x.atr, x => x.value);
        skills = Client.DB.item_card.FindAll(x => x.item_id == core.id).ConvertAll(x => new ItemCard(x));
    }

    public bool ShouldApplyValues()
    {
        return typeApply.Contains(core.type);
    }

    public bool ShouldCreateBuffs()
    {
        return core.type == ItemType.BUFF_TEMP;
    }

    public int CalculateDamage(PlayerUnit pUnit, bool isolatedStats = false)
    {
        if (pUnit != null)
        {
            if (core.type == ItemType.HAND1 || core.type == ItemType.HAND2)
            {
                // For weapons, damage is base_value plus 5% of base_value per point of the
                // governing stat, rounded up. For example, a sword with base 20 and STR 10 gives
                // 20 + 20 * 0.05 * 10 = 30, and a spear adds both the STR and the DEX terms.
                int baseValue = core.base_value;
                float damage = baseValue;
                float bonus = 0.05f;
                Stats iStats = pUnit.GetIsolatedStats(this, isolatedStats);
                float str = iStats.Get(Stat.STR);
                float dex = iStats.Get(Stat.DEX);
                float intStat = iStats.Get(Stat.INT);
                float spr = iStats.Get(Stat.SPR);
                // Staves and books scale with whichever of INT and SPR is higher.
                float magicStat = Mathf.Max(intStat, spr);
                if (core.subtype == ItemSubType.SWORD)
                {
                    damage += baseValue * bonus * str;
                }
                if (core.subtype == ItemSubType.BOW)
                {
                    damage += baseValue * bonus * dex;
                }
                if (core.subtype == ItemSubType.SPEAR)
                {
                    damage += baseValue * bonus * str;
                    damage += baseValue * bonus * dex;
                }
                if (core.subtype == ItemSubType.STAFF)
                {
                    damage += baseValue * bonus * magicStat;
                }
                if (core.subtype == ItemSubType.BOOK)
                {
                    damage += baseValue * bonus * magicStat;
                }
                // Weapon subtypes not listed above keep the plain base value.
                unit_damage = Mathf.CeilToInt(damage);
                return unit_damage;
            }
        }
        unit_damage = 0;
        return unit_damage;
    }

    public Dictionary<Stat, float> GetGearStats(PlayerUnit pUnit, bool isolatedStats = false)
    {
        Dictionary<Stat, float> gearStats = new Dictionary<Stat, float>();
        // POWER shows the raw base value. WEAPON is added only when the computed damage is
        // positive, so non-weapon gear never shows it.
        if (core.base_value > 0)
        {
            gearStats.Add(Stat.POWER, core.base_value);
        }

        if (CalculateDamage(pUnit, isolatedStats) > 0)
        {
            gearStats.Add(Stat.WEAPON, unit_damage);
        }

        foreach (KeyValuePair<Stat, float> pair in stats)
        {
            // The item's own stats must not contain a POWER or WEAPON key that was already added
            // above, because Dictionary.Add throws on a duplicate key.
            gearStats.Add(pair.Key, pair.Value);
        }
        return gearStats;
    }

    public int GetStat(Stat stat)
    {
        // A missing stat leaves value at 0, so absent stats read as 0 after JSround.
        stats.TryGetValue(stat, out float value);
        return value.JSround();
    }

    public RarityQuality GetRarity()
    {
        if (core.rarity != RarityQuality.AUTO)
        {
            return core.rarity;
        }
        if (core.category == ItemCategory.QUEST)
        {
            return RarityQuality.COMMON;
        }
        if (core.category == ItemCategory.MATERIAL)
        {
            return RarityQuality.COMMON;
        }
        if (core.category == ItemCategory.CONSUMABLE)
        {
            return RarityQuality.COMMON;
        }
        // Automatic rarity for categories other than quest, material and consumable counts
        // attribute sources: each stat, each effect, a positive base value, and being an
        // accessory. For example, two stats, one effect and a base of 10 give 4, which is cast
        // directly to RarityQuality, so the result depends on the enum's numeric order.
        int count = stats.Keys.Count + effects.Keys.Count;
        if (core.base_value > 0)
        {
            count++;
        }
        if (core.type == ItemType.ACCESSORY)
        {
            count++;
        }
        return (RarityQuality)count;

    }

    public bool isQuestItem
    {
        get { return core.category == ItemCategory.QUEST; }
    }

    public bool isMaterial
    {
        get { return core.category == ItemCategory.MATERIAL; }
    }

    public bool isGear
    {
        get { return core.category == ItemCategory.GEAR; }
    }

    public bool isPureGear
    {
        get { return core.category == ItemCategory.GEAR && core.type != ItemType.GCONSUMABLE; }
    }

    public bool startsQuest
    {
        get { return core.start_quest_id != 0; }
    }

    public void SetIconTo(Image image)
    {
        image.sprite = core.sprite;
    }

    public void SetNameTo(TextMeshProUGUI tmp)
    {
        tmp.text = Translator.Translate(core.name);
    }

    public void SetRarityTo(Image image, bool forceActive = false)
    {
        image.color = UIX.colorRarities[GetRarity()];
        if (forceActive)
        {
            image.SetActive(true);
        }
    }

    public void SetRarityTo(List<Image> images, bool forceActive = false)
    {
        images.ForEach(image => {
            SetRarityTo(image, forceActive);
        });
    }

    public void SetRarityTo(TextMeshProUGUI text)
    {
        text.color = UIX.colorRarities[GetRarity()];
    }

    public int OrderTo(Item other, int? p1 = null, int? p2 = null)
    {
        // The comparison works as a ladder: category, then gear tier (for gear only), type,
        // subtype, the caller-supplied pair, and finally id. A negative result sorts this item
        // first.
        if (core.category != other.core.category)
        {
            return core.category - other.core.category;
        }
        if (core.category == ItemCategory.GEAR)
        {
            if (core.gtier != other.core.gtier)
            {
                return core.gtier - other.core.gtier;
            }
        }
        if (core.type != other.core.type)
        {
            return core.type - other.core.type;
        }
        if (core.subtype != other.core.subtype)
        {
            return core.subtype - other.core.subtype;
        }
        if (p1 != null && p2 != null)
        {
            // When both p1 and p2 are given, their difference is final even when it is zero, so id
            // is never consulted.
            return p1.Value - p2.Value;
        }
        if (core.id != other.core.id)
        {
            return core.id - other.core.id;
        }
        return 0;
    }

    public bool MatchesFilter(ItemFilterFilter filtered)
    {
        // NONE matches everything. The gear filters test only the type, while CONSUMABLE, MATERIAL
        // and QUEST test the category, and any other filter value matches nothing.
        if (filtered == ItemFilterFilter.NONE)
        {
            return true;
        }
        if (filtered == ItemFilterFilter.GEAR_HAND1)
        {
            return core.type == ItemType.HAND1;
        }
        if (filtered == ItemFilterFilter.GEAR_HAND2)
        {
            return core.type == ItemType.HAND2;
        }
        if (filtered == ItemFilterFilter.GEAR_HEAD)
        {
            return core.type == ItemType.HEAD;
        }
        if (filtered == ItemFilterFilter.GEAR_BODY)
        {
            return core.type == ItemType.BODY;
        }
        if (filtered == ItemFilterFilter.GEAR_FEET)
        {
            return core.type == ItemType.FEET;
        }
        if (filtered == ItemFilterFilter.GEAR_ACCESSORY)
        {
            return core.type == ItemType.ACCESSORY;
        }
        if (filtered == ItemFilterFilter.GEAR_CONSUMABLE)
        {
            return core.type == ItemType.GCONSUMABLE;
        }
        if (filtered == ItemFilterFilter.CONSUMABLE)
        {
            return core.category == ItemCategory.CONSUMABLE;
        }
        if (filtered == ItemFilterFilter.MATERIAL)
        {
            return core.category == ItemCategory.MATERIAL;
        }
        if (filtered == ItemFilterFilter.QUEST)
        {
            return core.category == ItemCategory.QUEST;
        }
        return false;
    }

    public bool MatchesSlot(GearSlotMini gSlot)
    {
        return MatchesSlot(gSlot.itemSlot);
    }

    public bool MatchesSlot(ItemSlot itemSlot)
    {
        // Non-gear items never fit a slot. Both accessory slots accept the same type, as do both
        // consumable slots.
        if (core.category != ItemCategory.GEAR)
        {
            return false;
        }
        if (itemSlot == ItemSlot.HAND1)
        {
            return core.type == ItemType.HAND1;
        }
        if (itemSlot == ItemSlot.HAND2)
        {
            return core.type == ItemType.HAND2;
        }
        if (itemSlot == ItemSlot.HEAD)
        {
            return core.type == ItemType.HEAD;
        }
        if (itemSlot == ItemSlot.BODY)
        {
            return core.type == ItemType.BODY;
        }
        if (itemSlot == ItemSlot.FEET)
        {
            return core.type == ItemType.FEET;
        }
        if (itemSlot == ItemSlot.ACCESSORY1)
        {
            return core.type == ItemType.ACCESSORY;
        }
        if (itemSlot == ItemSlot.ACCESSORY2)
        {
            return core.type == ItemType.ACCESSORY;
        }
        if (itemSlot == ItemSlot.CONSUMABLE1)
        {
            return core.type == ItemType.GCONSUMABLE;
        }
        if (itemSlot == ItemSlot.CONSUMABLE2)
        {
            return core.type == ItemType.GCONSUMABLE;
        }
        return false;
    }

}
