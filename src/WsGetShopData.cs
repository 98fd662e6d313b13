/*
 * A reply whose items list holds the DefShopItem entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WsGetShopData : WsGenericData
{
    public List<DefShopItem> items;
}
