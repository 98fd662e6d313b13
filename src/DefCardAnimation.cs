/*
 * Data row for one animation step of a card. It holds the unit, effect code, sound, visual delay
 * and wait times, plus the card effect it is linked to.
 */
using System;
using UnityEngine;

public class DBCardAnimation : DBGeneric<DefCardAnimation> { }
[Serializable()]
public class DefCardAnimation : DefGeneric
{
    public int id;
    public int card_id;
    public int priority;
    public string unit;
    public string type;
    public string code;
    public string sfx;
    public string flags;
    public float vfx_delay;
    public int wait_before;
    public int wait_after;
    public int wait_between;
    public int card_effect_id;
}
