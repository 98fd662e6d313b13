/*
 * PermBuff pairs a Stat with a fixed amount, while TempBuff holds an item definition, a duration
 * and that item's effect rows. Both TempBuff constructors set item before calling GetEffects,
 * which needs it for the lookup.
 */
using System.Collections.Generic;

// Permanent buffing
public class PermBuff
{

    // References
    public Stat stat;
    public int value;

    //--------------------------------

    // Constructor
    public PermBuff(Stat stat, int value)
    {
        this.stat = stat;
        this.value = value;
    }
    
}

// Timed buff
public class TempBuff
{

    // Key and duration
    public DefItem item;
    public List<DefItemEffect> effects;
    public int duration;

    //-------------------------------

    // Constructor
    public TempBuff(Item item)
    {

        // References
        this.item = item.core;
        // Duration comes from the item definition here, whereas the second constructor takes it
        // from the caller.
        duration = item.core.effect_duration;

        // Raw buffs
        GetEffects();

    }

    // Constructor 2
    public TempBuff(DefItem item, int duration)
    {

        // References
        this.item = item;
        this.duration = duration;

        // Raw buffs
        GetEffects();

    }

    // Find effects
    void GetEffects()
    {
        // Gives an empty list, not null, when the item has no matching effects.
        effects = Client.DB.item_effect.FindAll(x => x.item_id == item.id);
    }

}
