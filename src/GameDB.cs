/*
 * Holds every static game data table as a list of row definitions and builds them in steps.
 * LoadTables fills each list from a bundled asset whose version must match the running build.
 * ApplyHotfixes then merges rows from a second GameDB by id, and UpdateTranslator copies the
 * client_string rows into the Translator for both languages. The row types' lazy getters search
 * lists reached through Client.DB and cache what they find, so a getter read before a table is
 * loaded or patched keeps its earlier result. A separate part hands out negative temporary ids to
 * locally created player items and later swaps in real ids.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class GameDB
{
    #region props

    //DEFAULT
    public List<DefAvatar> avatar;
    public List<DefAvatarStat> avatar_stat;
    public List<DefAlphaTask> alpha_task;
    public List<DefCard> card;
    public List<DefCardAnimation> card_animation;
    public List<DefCardEffect> card_effect;
    public List<DefClientString> client_string;
    public List<DefCurrency> currency;
    public List<DefDungeon> dungeon;
    public List<DefCardRank> card_rank;
    public List<DefItem> item;
    public List<DefItemCard> item_card;
    public List<DefItemEffect> item_effect;
    public List<DefItemStat> item_stat;
    public List<DefJob> job;
    public List<DefJobSkill> job_skill;
    public List<DefMap> map;
    public List<DefOutfit> outfit;
    public List<DefProfession> profession;
    public List<DefProfessionRecipe> profession_recipe;
    public List<DefProfessionRecipeMaterial> profession_recipe_material;
    public List<DefProfessionResource> profession_resource;
    public List<DefQuest> quest;
    public List<DefQuestChain> quest_chain;
    public List<DefQuestGoal> quest_goal;
    public List<DefQuestReward> quest_reward;
    public List<DefQuestScript> quest_script;
    public List<DefResource> resource;
    public List<DefResourceLoot> resource_loot;
    public List<DefUnitTalent> unit_talent;

    #endregion
    #region purge

    public void PurgeTables()
    {
    }

    #endregion
    #region load_tables

    /// <summary>
    /// Tables load one after another in the order listed. A table whose asset is missing, stale or
    /// empty becomes an empty list rather than null, which matters because ApplyHotFix walks the
    /// current rows.
    /// </summary>
    public async Task LoadTables()
    {
        this.avatar = await this.CreateTable<DBAvatar, DefAvatar>("avatar");
        this.avatar_stat = await this.CreateTable<DBAvatarStat, DefAvatarStat>("avatar_stat");
        this.alpha_task = await this.CreateTable<DBAlphaTask, DefAlphaTask>("alpha_task");
        this.card = await this.CreateTable<DBCard, DefCard>("card");
        this.card_effect = await this.CreateTable<DBCardEffect, DefCardEffect>("card_effect");
        this.card_animation = await this.CreateTable<DBCardAnimation, DefCardAnimation>("card_animation");
        this.card_rank = await this.CreateTable<DBCardRank, DefCardRank>("card_rank");
        this.client_string = await this.CreateTable<DBClientString, DefClientString>("client_string");
        this.currency = await this.CreateTable<DBCurrency, DefCurrency>("currency");
        this.dungeon = await this.CreateTable<DBDungeon, DefDungeon>("dungeon");
        this.item = await this.CreateTable<DBItem, DefItem>("item");
        this.item_effect = await this.CreateTable<DBItemEffect, DefItemEffect>("item_effect");
        this.item_stat = await this.CreateTable<DBItemStat, DefItemStat>("item_stat");
        this.item_card = await this.CreateTable<DBItemCard, DefItemCard>("item_card");
        this.job = await this.CreateTable<DBJob, DefJob>("job");
        this.job_skill = await this.CreateTable<DBJobSkill, DefJobSkill>("job_skill");
        this.map = await this.CreateTable<DBMap, DefMap>("map");
        this.outfit = await this.CreateTable<DBOutfit, DefOutfit>("outfit");
        this.profession = await this.CreateTable<DBProfession, DefProfession>("profession");
        this.profession_recipe = await this.CreateTable<DBProfessionRecipe, DefProfessionRecipe>("profession_recipe");
        this.profession_recipe_material = await this.CreateTable<DBProfessionRecipeMaterial, DefProfessionRecipeMaterial>("profession_recipe_material");
        this.profession_resource = await this.CreateTable<DBProfessionResource, DefProfessionResource>("profession_resource");
        this.quest = await this.CreateTable<DBQuest, DefQuest>("quest");
        this.quest_script = await this.CreateTable<DBQuestScript, DefQuestScript>("quest_script");
        this.quest_goal = await this.CreateTable<DBQuestGoal, DefQuestGoal>("quest_goal");
        this.quest_reward = await this.CreateTable<DBQuestReward, DefQuestReward>("quest_reward");
        this.quest_chain = await this.CreateTable<DBQuestChain, DefQuestChain>("quest_chain");
        this.resource = await this.CreateTable<DBResource, DefResource>("resource");
        this.resource_loot = await this.CreateTable<DBResourceLoot, DefResourceLoot>("resource_loot");
        this.unit_talent = await this.CreateTable<DBUnitTalent, DefUnitTalent>("unit_talent");
    }
    /// <summary>
    /// J is the asset type stored under Resources/DB, and K is its row type. Rows are returned only
    /// if the asset exists, its version string equals Application.version exactly, reload is false
    /// and it has at least one row. Otherwise an empty list comes back, so passing reload true
    /// always yields an empty table.
    /// </summary>
    private async Task<List<K>> CreateTable<J, K>(string name, bool reload = false) where J : DBGeneric<K> where K : DefGeneric
    {
        var clientVersion = Application.version;
        J table = Resources.Load<J>("DB/" + name);
        if (table != null && table.version == clientVersion && !reload && table.rows.Count > 0)
        {
            // Empty strings in the rows become null before the rows are handed out. The list
            // returned is the asset's own rows object, so ApplyHotFix later edits that object in
            // place.
            table.NullStrings();
            return table.rows;
        }

        return new List<K>();
    }

    #endregion
    #region hotfixes

    /// <summary>
    /// Merges every table of the argument into this instance by id; a null argument leaves all
    /// tables unchanged. Each incoming list that is null or empty is skipped, so the second GameDB
    /// only needs the tables it patches.
    /// </summary>
    public void ApplyHotfixes(GameDB hotfixes)
    {
        Debug.Log("ApplyHotfixes()");
        if (hotfixes == null)
        {
            return;
        }
        this.avatar = ApplyHotFix<DefAvatar>(this.avatar, hotfixes.avatar);
        this.avatar_stat = ApplyHotFix<DefAvatarStat>(this.avatar_stat, hotfixes.avatar_stat);
        this.alpha_task = ApplyHotFix<DefAlphaTask>(this.alpha_task, hotfixes.alpha_task);
        this.card = ApplyHotFix<DefCard>(this.card, hotfixes.card);
        this.card_effect = ApplyHotFix<DefCardEffect>(this.card_effect, hotfixes.card_effect);
        this.card_animation = ApplyHotFix<DefCardAnimation>(this.card_animation, hotfixes.card_animation);
        this.card_rank = ApplyHotFix<DefCardRank>(this.card_rank, hotfixes.card_rank);
        this.dungeon = ApplyHotFix<DefDungeon>(this.dungeon, hotfixes.dungeon);
        this.client_string = ApplyHotFix<DefClientString>(this.client_string, hotfixes.client_string);
        this.currency = ApplyHotFix<DefCurrency>(this.currency, hotfixes.currency);
        this.job = ApplyHotFix<DefJob>(this.job, hotfixes.job);
        this.job_skill = ApplyHotFix<DefJobSkill>(this.job_skill, hotfixes.job_skill);
        this.item = ApplyHotFix<DefItem>(this.item, hotfixes.item);
        this.item_effect = ApplyHotFix<DefItemEffect>(this.item_effect, hotfixes.item_effect);
        this.item_card = ApplyHotFix<DefItemCard>(this.item_card, hotfixes.item_card);
        this.item_stat = ApplyHotFix<DefItemStat>(this.item_stat, hotfixes.item_stat);
        this.map = ApplyHotFix<DefMap>(this.map, hotfixes.map);
        this.outfit = ApplyHotFix<DefOutfit>(this.outfit, hotfixes.outfit);
        this.profession = ApplyHotFix<DefProfession>(this.profession, hotfixes.profession);
        this.profession_recipe = ApplyHotFix<DefProfessionRecipe>(this.profession_recipe, hotfixes.profession_recipe);
        this.profession_resource = ApplyHotFix<DefProfessionResource>(this.profession_resource, hotfixes.profession_resource);
        this.profession_recipe_material = ApplyHotFix<DefProfessionRecipeMaterial>(this.profession_recipe_material, hotfixes.profession_recipe_material);
        this.quest = ApplyHotFix<DefQuest>(this.quest, hotfixes.quest);
        this.quest_goal = ApplyHotFix<DefQuestGoal>(this.quest_goal, hotfixes.quest_goal);
        this.quest_reward = ApplyHotFix<DefQuestReward>(this.quest_reward, hotfixes.quest_reward);
        this.quest_chain = ApplyHotFix<DefQuestChain>(this.quest_chain, hotfixes.quest_chain);
        this.quest_script = ApplyHotFix<DefQuestScript>(this.quest_script, hotfixes.quest_script);
        this.resource = ApplyHotFix<DefResource>(this.resource, hotfixes.resource);
        this.resource_loot = ApplyHotFix<DefResourceLoot>(this.resource_loot, hotfixes.resource_loot);
        this.unit_talent = ApplyHotFix<DefUnitTalent>(this.unit_talent, hotfixes.unit_talent);
    }

    /// <summary>
    /// Works in place on dataNow and returns the same list. First, each current row whose _id
    /// appears in newData is replaced by the first matching new row. Then each new row whose _id is
    /// still absent is appended. For example, current ids 1,2 and new ids 2,3 give 1, new 2, 3. A
    /// duplicate id in newData is added once, since the second copy finds the first after it was
    /// appended. Each step searches linearly, so the cost grows with the product of the two list
    /// sizes.
    /// </summary>
    private List<T> ApplyHotFix<T>(List<T> dataNow, List<T> newData) where T : DefGeneric
    {
        if (newData == null || newData.Count == 0)
        {
            return dataNow;
        }
        for (int i = 0; i < dataNow.Count; i++)
        {
            T vnow = dataNow[i];
            T upd = newData.Find(x => x._id == vnow._id);
            if (upd != null)
            {
                dataNow[i] = upd;
            }
        }

        foreach (var vnew in newData)
        {
            T found = dataNow.Find(x => x._id == vnew._id);
            if (found == null)
            {
                dataNow.Add(vnew);
            }
        }

        return dataNow;
    }

    #endregion
    #region translator

    /// <summary>
    /// Pushes both language values of each client string into Translator under its code; a null
    /// client_string list does nothing. Running this after ApplyHotfixes lets patched strings reach
    /// the translator.
    /// </summary>
    public void UpdateTranslator()
    {
        this.client_string?.ForEach(x =>
        {
            Translator.UpsertString(Language.pt_BR, x.code, x.value_ptbr);
            Translator.UpsertString(Language.en_US, x.code, x.value_enus);
        });
    }

    #endregion
    #region temp_items

    /// <summary>
    /// Registry of temporary ids for other entries, kept separate from tempPlayerItems below.
    /// </summary>
    public TempDB tempPlayerCards = new TempDB();
    System.Random tempRandom = new System.Random();

    /// <summary>
    /// Maps each pending negative id to the player item holding it until the real id arrives.
    /// </summary>
    Dictionary<int, PlayerItem> tempPlayerItems = new Dictionary<int, PlayerItem>();
    /// <summary>
    /// Gives the item an id that no other pending item holds and writes it into pItem.core.id.
    /// Next(100000, 200000) yields 100000 to 199999, so ids run from -199999 to -100000 and are
    /// never 0. The loop repeats only when the drawn id is already pending.
    /// </summary>
    public int RegisterTempPlayerItem(PlayerItem pItem)
    {
        int id = 0;
        while (id == 0)
        {
            int tempId = tempRandom.Next(100000, 200000) * -1;            
            if (!tempPlayerItems.ContainsKey(tempId))
            {
                tempPlayerItems[tempId] = pItem;
                id = tempId;
            }
        }
        pItem.core.id = id;
        Debug.Log($"TEMP PLAYER ITEM REGISTERED ... {pItem.id} : {pItem.name}");
        return id;
    }
    /// <summary>
    /// Applies each temporary-to-real id pair in the map; a null map does nothing.
    /// </summary>
    public void ResolveTempPlayerItems(Dictionary<int, int> resolvedIds)
    {
        if (resolvedIds == null)
        {
            return;
        }
        foreach (var entry in resolvedIds)
        {
            int temp_id = entry.Key;
            int real_id = entry.Value;
            ResolveTempPlayerItem(temp_id, real_id);
        }
    }
    /// <summary>
    /// On a hit, the item's core.id becomes real_id and the temp id is released, so resolving it
    /// again only logs a failure. An unknown temp id leaves every item untouched.
    /// </summary>
    public void ResolveTempPlayerItem(int temp_id, int real_id)
    {
        if (tempPlayerItems.TryGetValue(temp_id, out var pItem))
        {
            pItem.core.id = real_id;
            Debug.Log($"TEMP PLAYER ITEM RESOLVED ... {temp_id} : {pItem.name} : {real_id}");
            tempPlayerItems.Remove(temp_id);
        }
        else
        {
            Debug.Log($"FAILED TO RESOLVE PLAYER ITEM ... {temp_id} : {real_id}");
        }
    }

    #endregion
}
