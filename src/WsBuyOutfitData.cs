/*
 * A reply carrying a list of player outfits and the player's DBPlayer core.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsBuyOutfitData : WsGenericData
{
    public List<DefPlayerOutfit> outfits;
    public DBPlayer core;
}
