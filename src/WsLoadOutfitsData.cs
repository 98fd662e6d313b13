/*
 * Holds a list of DefOutfit; unlike most replies, it has no status or error.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsLoadOutfitsData
{
    public List<DefOutfit> list;
}
