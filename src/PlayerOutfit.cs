/*
 * Pairs a player's outfit record with its outfit definition, looked up from Client.DB by outfit_id
 * at construction.
 */
using UnityEngine;

public class PlayerOutfit
{
    public DefPlayerOutfit core;
    public DefOutfit outfit;

    public PlayerOutfit(DefPlayerOutfit core)
    {
        this.core = core;
        outfit = Client.DB.outfit.Find(x => x.id == core.outfit_id);
    }
}
