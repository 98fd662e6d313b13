/*
 * Wraps a player's item stack with its Item definition and derives from them the equipped state,
 * free quantity, and sell, trade and bind rules. GCONSUMABLE items count as equipped through
 * MyPlayer's per-item totals, while gear counts as equipped when equipped_unit_id is nonzero.
 * Clones keep a link to their source, so an id given to a clone is passed back up the chain.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerItem
{
    /// <summary>
    /// Set by Clone to point back to the copied item; the constructors leave it null.
    /// </summary>
    public PlayerItem sourceItem;

    public DefPlayerItem core;
    public Item item;

    /// <summary>
    /// Once fakeEquipped is set, equipped returns fakeEquippedValue instead of computing it;
    /// nothing shown here resets it.
    /// </summary>
    private bool fakeEquipped = false;
    private bool fakeEquippedValue = false;
    public PlayerItem() { }

    public PlayerItem(DefPlayerItem core)
    {
        this.core = core;
        var rawItem = Client.DB.item.Find(x => x.id == core.item_id);
        item = new Item(rawItem);
    }

    /// <summary>
    /// Builds an entry with id 0 from a definition and quantity.
    /// </summary>
    public PlayerItem(DefItem rawItem, int qty)
    {
        this.core = new DefPlayerItem() { item_id = rawItem.id, qty = qty };
        this.item = new Item(rawItem);
    }

    /// <summary>
    /// With idless true the clone keeps id 0. The clone gets a new DefPlayerItem, so quantity
    /// changes on one do not reach the other, but it shares the same Item instance.
    /// </summary>
    public PlayerItem Clone(bool idless = true)
    {
        var clone = new PlayerItem() { core =  new DefPlayerItem(), sourceItem = this };
        if(!idless) clone.core.id = core.id;
        clone.core.item_id = core.item_id;
        clone.core.qty = core.qty;
        clone.core.bound = core.bound;
        clone.core.equipped_unit_id = core.equipped_unit_id;
        clone.item = this.item;
        return clone;
    }

    /// <summary>
    /// Walks the sourceItem chain, so a clone of a clone passes the id to every ancestor.
    /// </summary>
    public void UpdateId(int id)
    {
        core.id = id;
        sourceItem?.UpdateId(id);
    } 

    /// <summary>
    /// Takes the other entry's core and item by reference, so both objects then share the same
    /// records.
    /// </summary>
    public void ApplyFromPlayerItem(PlayerItem pItem)
    {
        this.core = pItem.core;
        this.item = pItem.item;
    }

    /// <summary>
    /// Refreshes only quantity, quest flag and equipping unit; id, item_id and bound are kept.
    /// </summary>
    public void ApplyFromRaw(DefPlayerItem raw)
    {
        core.qty = raw.qty;
        core.quest_item = raw.quest_item;
        core.equipped_unit_id = raw.equipped_unit_id;
    }

    /// <summary>
    /// Consumables report MyPlayer's equipped count for this item id. Gear reports 1 when assigned
    /// to a unit and 0 otherwise, and other categories report 0.
    /// </summary>
    public int GetQtyEquipped()
    {
        if (gConsumable) { 
            return MyPlayer.Get().GetCountEquipped(core.item_id);
        } 
        else if (item.core.category == ItemCategory.GEAR) {
            if(core.equipped_unit_id == 0)
                return 0;
            return 1;
        }
        return 0;
    }

    public int id => core.id;
    public string name => item?.core.name;
    /// <summary>
    /// A consumable stack counts as equipped only when its equipped count reaches the whole qty,
    /// e.g. 2 of 3 equipped gives false.
    /// </summary>
    public bool equipped {
        get {
            if(fakeEquipped)
                return fakeEquippedValue;

            int qtyEquipped = GetQtyEquipped();
            if (gConsumable)
            {
                return qtyEquipped >= core.qty;
            } else if (item.core.category == ItemCategory.GEAR)
            {
                return qtyEquipped != 0;
            }
            return false;
        }
        set //Used to set a temporary state when u equip an item while closing the item dlg
        {
            fakeEquipped = true;
            fakeEquippedValue = value; 
        }
    }
    public bool pureGearEquipped => equipped && item.isPureGear;

    /// <summary>
    /// Consumables give the unequipped remainder, e.g. qty 5 with 2 equipped gives 3. A
    /// non-consumable counts as one free piece when not equipped.
    /// </summary>
    public int freeqty
    {
        get
        {
            if(gConsumable)
            {
                return core.qty - GetQtyEquipped();
            }
            else if(!equipped) {
                return 1;
            }
            return 0;
        }
    }
    /// <summary>
    /// Any type other than QTY or FREE yields 0.
    /// </summary>
    public int GetAmount(PlayerItemAmountType type)
    {
        switch (type)
        {
            case PlayerItemAmountType.QTY:
                return core.qty;
            case PlayerItemAmountType.FREE:
                return freeqty;            
        }
        return 0;
    }

    public bool questItem => item.core.category == ItemCategory.QUEST;
    public bool gConsumable => item.core.type == ItemType.GCONSUMABLE;

    /// <summary>
    /// tradeable requires sellable, so equipped and quest items never trade, and bound items are
    /// excluded as well.
    /// </summary>
    public bool tradeable => sellable && !bound && core.qty > 0;
    public bool sellable => !equipped && !questItem && core.qty > 0;

    /// <summary>
    /// bound is true if the definition has bound type BOP or the entry's own flag is set. willbound
    /// is true for a BOE item whose flag is still off.
    /// </summary>
    public bool bound => (item.core.bound_type == BoundType.BOP) || core.bound;
    public bool willbound => (item.core.bound_type == BoundType.BOE) && !core.bound;
    /// <summary>
    /// Stacks are grouped by item id plus equipped and bound markers, e.g. item 12 equipped but
    /// unbound gives "12-E-".
    /// </summary>
    public string stackKey {
        get {
            var strequipped = equipped ? "E" : "";
            var strbound = bound ? "B" : "";
            return $"{core.item_id}-{strequipped}-{strbound}";
        }
    }

}
