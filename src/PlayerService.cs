/*
 * Builds each player request by prefixing the action with "player." and passing an anonymous
 * object whose property names come straight from the parameter names, so renaming a parameter
 * renames the property passed on. Most calls return the reply task for the caller to await. SetVar
 * drops its task, so its reply and any failure go unobserved. OnPush works the other way: it reads
 * a pushed action and hands the decoded data to the matching MyPlayer update, ignoring actions it
 * does not know.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// Requests on the player's own things (account, items, cards, units, quests, GM commands), and the
/// pushes that change them. Routes are "player.*".
/// </summary>
public static class PlayerService {

    /// <summary>
    /// data defaults to null, so calls that have no fields pass null rather than an empty object.
    /// </summary>
    static Task<T> Request<T>(string action, object data = null) {
        return Client.Get().Request<T>("player." + action, data);
    }

    #region ACCOUNT

    /// <summary>
    /// The confirmation travels with the new password; the two are not compared here.
    /// </summary>
    public static Task<WsGenericData> ChangePassword(string old_password, string new_password, string confirm_password) {
        return Request<WsGenericData>("changePassword", new { old_password, new_password, confirm_password });
    }

    /// <summary>
    /// Returns Task rather than Task&lt;WsGenericData&gt;, so callers can await completion but
    /// cannot read the reply.
    /// </summary>
    public static Task ResetTutorials() {
        return Request<WsGenericData>("resetTutorials");
    }

    /// <summary>
    /// The returned task is not kept, so the caller cannot wait for the value to be stored or see a
    /// failure.
    /// </summary>
    public static void SetVar(string key, string value) {
        Request<WsGenericData>("setVar", new { key, value });
    }

    #endregion

    #region ITEMS

    /// <summary>
    /// player_item_id is the id of the player's own item row (PlayerItem.core.id, as TradeService
    /// sends it), not the item_id of its definition.
    /// </summary>
    public static Task<WsFallbackData> UseItem(int player_item_id) {
        return Request<WsFallbackData>("useItem", new { player_item_id });
    }

    public static Task<WsFallbackData> UseItemUnit(int unit_id, int player_item_id) {
        return Request<WsFallbackData>("useItemUnit", new { unit_id, player_item_id });
    }

    public static Task<WsFallbackData> LearnRecipe(int player_item_id) {
        return Request<WsFallbackData>("learnRecipe", new { player_item_id });
    }

    /// <summary>
    /// qty is sent as given; zero, negative or too large amounts are not stopped here.
    /// </summary>
    public static Task<WsFallbackData> DiscardItem(int player_item_id, int qty) {
        return Request<WsFallbackData>("discardItem", new { player_item_id, qty });
    }

    public static Task<WsFallbackData> SellItem(int npc_id, int player_item_id, int qty) {
        return Request<WsFallbackData>("sellItem", new { npc_id, player_item_id, qty });
    }

    /// <summary>
    /// tempIds are the ids the client gave the new rows; the reply's resolvedIds maps them to real ones.
    /// </summary>
    public static Task<WsFallbackData> BuyItem(int npc_id, int item_id, int qty, List<int> tempIds) {
        // tempIds is passed whole; its count is not checked against qty here.
        return Request<WsFallbackData>("buyItem", new { npc_id, item_id, qty, tempIds });
    }

    /// <summary>
    /// Unlike the other item calls, this returns its own reply type, WsCraftRecipeData.
    /// </summary>
    public static Task<WsCraftRecipeData> CraftRecipe(int recipe_id, int qty) {
        return Request<WsCraftRecipeData>("craftRecipe", new { recipe_id, qty });
    }

    #endregion

    #region UNITS

    /// <summary>
    /// slot is an ItemSlot enum value; how it is written into the payload is left to the request
    /// layer.
    /// </summary>
    public static Task<WsFallbackData> EquipGear(int unit_id, ItemSlot slot, int player_item_id) {
        return Request<WsFallbackData>("equipGear", new { unit_id, slot, player_item_id });
    }

    public static Task<WsFallbackData> UnequipGear(int unit_id, ItemSlot slot) {
        return Request<WsFallbackData>("unequipGear", new { unit_id, slot });
    }

    /// <summary>
    /// Unlike UnequipCard, this sends a qty along with card_id and rank under the given skill_type.
    /// </summary>
    public static Task<WsFallbackData> EquipCard(int unit_id, SkillType skill_type, int qty, int card_id, int rank) {
        return Request<WsFallbackData>("equipCard", new { unit_id, skill_type, qty, card_id, rank });
    }

    public static Task<WsFallbackData> UnequipCard(int unit_id, SkillType skill_type, int card_id, int rank) {
        return Request<WsFallbackData>("unequipCard", new { unit_id, skill_type, card_id, rank });
    }

    /// <summary>
    /// Only the unit and card are named; no rank value is sent, unlike EquipCard and UnequipCard.
    /// </summary>
    public static Task<WsFallbackData> AddCardRank(int unit_id, int card_id) {
        return Request<WsFallbackData>("addCardRank", new { unit_id, card_id });
    }

    public static Task<WsFallbackData> RemoveCardRank(int unit_id, int card_id) {
        return Request<WsFallbackData>("removeCardRank", new { unit_id, card_id });
    }

    public static Task<WsFallbackData> AddTalent(int unit_id, int talent_id) {
        return Request<WsFallbackData>("addTalent", new { unit_id, talent_id });
    }

    public static Task<WsFallbackData> RemoveTalent(int unit_id, int talent_id) {
        return Request<WsFallbackData>("removeTalent", new { unit_id, talent_id });
    }

    #endregion

    #region CARDS

    public static Task<WsFallbackData> EvolveCard(int player_card_id, int amount, int temp_id) {
        return Request<WsFallbackData>("evolveCard", new { player_card_id, amount, temp_id });
    }

    /// <summary>
    /// amount is sent as given; zero or negative values are not stopped here.
    /// </summary>
    public static Task<WsFallbackData> DisenchantCard(int player_card_id, int amount) {
        return Request<WsFallbackData>("disenchantCard", new { player_card_id, amount });
    }

    #endregion

    #region QUESTS

    /// <summary>
    /// AddQuest and TurnQuest name the quest by quest_id together with an NPC, while AbandonQuest
    /// names it only by player_quest_id.
    /// </summary>
    public static Task<WsAddQuestData> AddQuest(int quest_id, int npc_id) {
        return Request<WsAddQuestData>("addQuest", new { quest_id, npc_id });
    }

    /// <summary>
    /// picks is passed as given; a null dictionary is not replaced with an empty one.
    /// </summary>
    public static Task<WsAfterQuest> TurnQuest(int quest_id, int npc_id, Dictionary<int, int> picks) {
        return Request<WsAfterQuest>("turnQuest", new { quest_id, npc_id, picks });
    }

    public static Task<WsAfterQuest> AbandonQuest(int player_quest_id) {
        return Request<WsAfterQuest>("abandonQuest", new { player_quest_id });
    }

    #endregion

    #region GM

    /// <summary>
    /// Each GM call sends at most two fields and returns the generic fallback reply.
    /// </summary>
    public static Task<WsFallbackData> GmBattle() {
        return Request<WsFallbackData>("gmBattle");
    }

    public static Task<WsFallbackData> GmGetGold(int amount) {
        return Request<WsFallbackData>("gmGetGold", new { amount });
    }

    /// <summary>
    /// rarity is a plain string, unlike the ItemSlot and SkillType enum parameters elsewhere here,
    /// so no type limits its values.
    /// </summary>
    public static Task<WsFallbackData> GmSetGear(string rarity, int level) {
        return Request<WsFallbackData>("gmSetGear", new { rarity, level });
    }

    public static Task<WsFallbackData> GmSetLevel(int level) {
        return Request<WsFallbackData>("gmSetLevel", new { level });
    }

    public static Task<WsFallbackData> GmRest() {
        return Request<WsFallbackData>("gmRest");
    }

    public static Task<WsFallbackData> GmAddItem(int item_id, int amount) {
        return Request<WsFallbackData>("gmAddItem", new { item_id, amount });
    }

    public static Task<WsFallbackData> GmAddCard(int card_id, int amount) {
        return Request<WsFallbackData>("gmAddCard", new { card_id, amount });
    }

    public static Task<WsFallbackData> GmAddAllCards(int amount) {
        return Request<WsFallbackData>("gmAddAllCards", new { amount });
    }

    public static Task<WsFallbackData> GmWarp(int map_id) {
        return Request<WsFallbackData>("gmWarp", new { map_id });
    }

    #endregion

    #region PUSH

    /// <summary>
    /// MyPlayer.Get() is read once before the switch, even for actions that match no case.
    /// </summary>
    public static void OnPush(string action, JToken data) {
        MyPlayer myPlayer = MyPlayer.Get();
        switch (action) {
            // Whole-object pushes are converted with ToClass into the matching type first; the
            // other pushes read single int fields by name.
            case "quest": myPlayer.UpdateQuest(data.ToClass<PackPlayerQuest>()); break;
            // Of all the pushes, only this update is passed true as a second argument.
            case "alphaTask": myPlayer.UpdateAlphaTask(data.ToClass<DefPlayerAlphaTask>(), true); break;
            case "alphaTokens": myPlayer.UpdateAlphaTokens((int)data["alpha_tokens"]); break;
            case "avatar": myPlayer.UpdateAvatar(data.ToClass<DefPlayerAvatar>()); break;
            // avatarXp and itemAmount each read two int fields; an absent field makes the
            // Newtonsoft int cast throw before MyPlayer is called.
            case "avatarXp": myPlayer.AddAvatarXP((int)data["avatar_id"], (int)data["amount"]); break;
            case "item": myPlayer.UpdateItem(data.ToClass<DefPlayerItem>()); break;
            case "itemAmount": myPlayer.UpdateItemAmount((int)data["item_id"], (int)data["amount"]); break;
            case "unit": myPlayer.UpdateUnit(data.ToClass<PackPlayerUnit>()); break;
            case "profession": myPlayer.UpdateProfession(data.ToClass<DefPlayerProfession>()); break;
        }
    }

    #endregion
}
