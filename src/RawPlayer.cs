/*
 * Serializable snapshot of a player's full data in one object: the core record, auth data and
 * stats, plus lists of items, cards, professions, recipes, units, avatars, tasks, outfits, maps,
 * vars, quests, currencies and instance progress.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RawPlayer
{
    public DBPlayer core;
    public PlayerAuthData auth;
    public Player.StatsData stats;
    public List<DefPlayerItem> items;
    public List<DefPlayerCard> cards;
    public List<DefPlayerProfession> professions;
    public List<DefPlayerRecipe> recipes;
    public List<PackPlayerUnit> units;
    public List<DefPlayerAvatar> avatars;
    public List<DefPlayerAlphaTask> tasks;
    public List<DefPlayerOutfit> outfits;
    public List<DefPlayerMap> maps;
    public List<PlayerVar> vars;
    public List<PackPlayerQuest> quests;
    public List<DefPlayerCurrency> currencies;
    public List<InstanceProgress> instances;
}
