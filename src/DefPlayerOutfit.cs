/*
 * Serializable record of an outfit a player owns, with gold and token prices, the dtbuy string and
 * a show_ontop flag.
 */
using System;

[Serializable]
public class DefPlayerOutfit
{
    public int id;
    public int player_id;
    public int outfit_id;
    public int price_gold;
    public int price_token;
    public string dtbuy;
    public bool show_ontop;
}
