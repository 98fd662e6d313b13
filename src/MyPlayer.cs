/*
 * Holds the local player's client-side state: the core record, units, items, cards, quests,
 * currencies, professions and more. It also drives that player on the map, covering keyboard
 * input, movement, interaction, gathering, portals, warps and the hand-off to battle scenes.
 * CreateFromPlayerAuth fills the lists from the login payload, and CreateSprite then calls
 * SetupMe, which hooks sprite-controller callbacks so each cell change updates the core record,
 * checks portals and monsters and moves the camera. Many methods apply a change locally and return
 * a WsFallbackData or AddItemResult status, while the async ones call PlayerService or
 * WorldService and apply the server's answer. Movement is gated by movementHalt: HaltStep sets it
 * and suspends controls, RestoreStep clears it, and the portal and battle paths call HaltStep
 * first.
 */
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using Newtonsoft.Json.Linq;

/// <summary>
/// The Set* methods replace the per-player lists below wholesale from server payloads. During play,
/// the Update*, Add* and Remove* methods edit them in place, and the local lists are what the UI
/// and the checks in this class read.
/// </summary>
public class MyPlayer : Player
{
    public PlayerAuthData auth;
    public List<PlayerUnit> units;
    public List<PlayerProfession> professions;
    public List<PlayerRecipe> recipes;
    public List<PlayerItem> items;
    public List<PlayerCard> cards;
    public List<PlayerAvatar> avatars;
    public List<PlayerAlphaTask> tasks;
    public List<PlayerOutfit> outfits;
    public List<PlayerMap> maps;
    public List<PlayerVar> vars;
    public List<PlayerCurrency> currencies;
    public List<InstanceProgress> instances;
    /// <summary>
    /// Quests sit in a MutableVar so listeners can react when the list is set. Code that edits it
    /// gets the list with Get, changes it, and hands it back through Set.
    /// </summary>
    public MutableVar <List<PlayerQuest>> quests;
    public WorldData world;
    /// <summary>
    /// Backing instance for the lazy singleton returned by Get and dropped by Destroy.
    /// </summary>
    static MyPlayer _this;
    /// <summary>
    /// Movement speed multiplier for GM use; it starts at 1 and is only read back from saved
    /// settings when godmode is on.
    /// </summary>
    public int gmSpeed;
    /// <summary>
    /// Id of the NPC whose battle is pending; UnsetNPCBattle puts it back to 0.
    /// </summary>
    public int npcBattleId;

    #region CONSTRUCTOR

    /// <summary>
    /// Every list starts empty, so lookups such as Find and Any work before login data arrives. The
    /// regen interval of 5 and the four directional action names are fixed here. keyDirs stays
    /// empty until UpdateKeyDirs runs from SetupMe, so the IsTopLeft family would throw on lookup
    /// before that.
    /// </summary>
    public MyPlayer() {
        auth = new();
        units = new();
        professions = new();
        recipes = new();
        items = new();
        cards = new();
        avatars = new();
        tasks = new();
        outfits = new();
        maps = new();
        vars = new();
        currencies = new();
        instances = new();
        quests = new();
        gmSpeed = 1;
        dtRegenDuration = 5f;
        keysDir = new List<string>() {"W", "A", "S", "D"};
        pressedKeys = new();
        pressedDirs = new();
        keyDirs = new();
        // Maps two-letter direction codes to KeyDir values; GetLetterByDir uses it to find which
        // movement key currently produces that direction.
        dirKeyDir = new(){
            {"BR", KeyDir.TOP_RIGHT},
            {"BL", KeyDir.TOP_LEFT},
            {"FR", KeyDir.DOWN_RIGHT},
            {"FL", KeyDir.DOWN_LEFT}
        };
    }

    #endregion

    #region SINGLETON

    /// <summary>
    /// Creates the instance on first call and returns the same object afterwards, until Destroy
    /// clears it.
    /// </summary>
    public static MyPlayer Get() {
        if (_this == null) {
            _this = new MyPlayer();
        }
        return _this;
    }

    /// <summary>
    /// Shorthand for the singleton's core id; it reads core, so it needs SetCore or a Create* call
    /// to have run.
    /// </summary>
    public static int ID() {
        return Get().core.id;
    }

    /// <summary>
    /// Only drops the static reference, so the next Get builds a fresh player with empty lists; any
    /// object still holding the old instance keeps using it.
    /// </summary>
    public static void Destroy() {
        if (_this == null) return;
        _this = null;
    }

    #endregion

    #region CONTEXT

    /// <summary>
    /// Registers a fixed test account through Client.ExecRegister and builds this player from the
    /// returned data. CreateFromJson sends the client back to login if that data is null.
    /// </summary>
    public async Task Fake() {
        Hashtable qr = new Hashtable() {
            { "username", "testplayer" },
            { "password", "PASSWORD_PLACEHOLDER" },
            { "body", 2 }, // 1-5... respect player_avatar_sprites keys
            { "hair_style", 1 }, // 1-5 for now.. variations are keys
            { "hair_color", 60 }, // orange? not sure. its row 5 on spritesheet (used to be 30 but out of bounds)
            { "hair_shade", 2 } // index of the item on that row. from 1..max
        };

        var result = await Client.Get().ExecRegister(qr);
        CreateFromJson(result.data);
    }
    /// <summary>
    /// Replaces the core reference itself, so anything holding the previous DBPlayer keeps the
    /// stale record.
    /// </summary>
    public void SetCore(DBPlayer raw) {
        core = raw;
    }

    /// <summary>
    /// Order matters here. SetCards runs before SetUnits because SetUnits calls RecountCards, which
    /// counts each unit's equipped cards against the cards list. If the order were swapped, the
    /// counts would be taken against an empty list.
    /// </summary>
    public void CreateFromPlayerAuth(RawPlayer rawPlayer) {
        SetCore(rawPlayer.core);
        auth = rawPlayer.auth;
        stats = rawPlayer.stats;
        SetAlphaTasks(rawPlayer.tasks);
        SetOutfits(rawPlayer.outfits);
        SetMaps(rawPlayer.maps);
        SetItems(rawPlayer.items);
        SetAvatars(rawPlayer.avatars);
        SetProfessions(rawPlayer.professions);
        SetRecipes(rawPlayer.recipes);
        SetCards(rawPlayer.cards);
        SetUnits(rawPlayer.units);
        SetCurrencies(rawPlayer.currencies);
        SetInstances(rawPlayer.instances);
        // vars is assigned as-is with no null check, unlike the list setters around it, which keep
        // the old list when given null.
        vars = rawPlayer.vars;
        SetQuests(rawPlayer.quests);
        loaded = true;
        isMe = true;
        // The handler is registered after SetQuests has loaded the initial list. Later quest sets
        // refresh the NPCs when a MapController exists, so quest markers on NPCs follow quest
        // changes.
        quests.OnSet((newvalue, oldvalue) => {
            var mp = MapController.Get();
            if (mp != null) {
                mp.RefreshNPCs();
            }
        });
        // LoadGMspeed only changes gmSpeed in godmode. StartRegenUnits zeroes the regen timer so
        // the first regen tick comes a full interval after login.
        LoadGMspeed();
        StartRegenUnits();
    }

    /// <summary>
    /// A null payload aborts creation and sends the client to the login flow instead of building a
    /// half-filled player.
    /// </summary>
    public override void CreateFromJson(JToken data) {
        if (data == null) {
            Client.Get().GoLogin();
            return;
        }
        base.CreateFromJson(data);
        isMe = true;
    }

    #endregion

    #region ME

    /// <summary>
    /// After the base class builds the sprite, SetupMe hooks its events, and CheckInteractAcross
    /// immediately shows a prompt for whatever the player faces on arrival.
    /// </summary>
    public override void CreateSprite(bool fade) {
        base.CreateSprite(fade);
        SetupMe();
        CheckInteractAcross();
    }

    /// <summary>
    /// Needs a scene object at Canvas/PlayerCoords with a TextMeshProUGUI child; Find returning
    /// null here would make the next line throw.
    /// </summary>
    private void SetupMe() {
        var objTxCoords = GameObject.Find("Canvas/PlayerCoords");
        var txCoords = objTxCoords.GetComponentInChildren<TMPro.TextMeshProUGUI>();

        // On each cell change, the core cell and the coordinate label are updated first. Then
        // CheckCurrenctStep can trigger portals or battles, and dungeon monsters turn to face the
        // new cell.
        sprCtrl._mcell.OnChange((value) => {
            core.current_cell = value.cell;
            txCoords.text = value.cell.ToString();
            CheckCurrenctStep();
            MakeDungeonsMonstersFaceMe();
        });
        txCoords.text = core.current_cell.ToString();

        // A change with a missing previous or new cell carries no step, so it is ignored. Other
        // changes go to PathMovingChanged, which reports path moves to the server.
        sprCtrl._mnextCell.OnChange((value, before) => {
            if (before == null || value == null) return;
            PathMovingChanged(before.cell, value.cell);
        });

        sprCtrl._position.OnSet((value) => {
            CameraFollow.instance.SetPosition(value);
        });

        CameraFollow.instance.SetPosition(sprCtrl.position);
        // SetupActions is async and attaches input bindings once controls are available.
        // UpdateKeyDirs fills keyDirs, which CheckDiretionals indexes on every directional key.
        SetupActions();
        UpdateKeyDirs();
    }
    /// <summary>
    /// A true status means the server accepted the action, so there is nothing to undo. Otherwise
    /// each non-null part of the payload overwrites local state, and the map controller gets the
    /// same data last.
    /// </summary>
    public void FallbackData(WsFallbackData data) {
        if (data.status) {
            return;
        }
        if (data.pItem != null) {
            UpdateItem(data.pItem);
        }
        // The item list is cleared before the payload entries go through UpdateItem. Items missing
        // from the payload disappear, and entries with qty at or below zero are not kept.
        if (data.items != null) {
            items.Clear();
            data.items.ForEach(UpdateItem);
        }
        if (data.cards != null) {
            SetCards(data.cards);
        }
        if (data.currencies != null) {
            SetCurrencies(data.currencies);
        }
        if (data.unit != null) {
            UpdateUnit(data.unit);
        }
        // UpdateUnit only touches units already in the list; payload units with unknown ids are
        // ignored.
        if (data.units != null) {
            data.units.ForEach(UpdateUnit);
        }
        if (data.core != null) {
            SetCore(data.core);
        }
        MapController.Get().FallbackData(data);
    }
    /// <summary>
    /// Averages the four highest unit levels and truncates the result. For example, levels 10, 8,
    /// 7, 5, 3 average 30/4 = 7.5, which gives 7. With fewer than four units it averages all of
    /// them, and with none it returns -1.
    /// </summary>
    public int GetLevel() {
        if (units == null || units.Count == 0) return -1;

        var level = units
            .OrderByDescending(u => u.core.level)
            .Take(4)
            .Average(x => x.core.level);
        
        return (int) level;
    }

    /// <summary>
    /// dslevel is parsed with int.Parse, which throws on non-numeric text. A player with no units
    /// scores -1, so any requirement of 0 or more fails.
    /// </summary>
    public bool CheckLevel(string dslevel) {
        int unitlvl = GetLevel();
        int level = int.Parse(dslevel);
        return unitlvl >= level;
    }

    #endregion

    #region GM
    /// <summary>
    /// Reports an error in chat when godmode is off, and returns the flag so callers can bail out.
    /// </summary>
    private bool CheckGM() {
        if (Client.godmode != true) {
            ChatController.Error("$cant_run_gm_command");
        }
        return Client.godmode;
    }
    /// <summary>
    /// The new speed is also saved under the GM prefix, so LoadGMspeed restores it at the next
    /// login while godmode is on.
    /// </summary>
    public void GmSetSpeed(int speed) {
        if (!CheckGM()) return;
        gmSpeed = speed;
        GameData.SetInt(DataPrefix.GM, "speed", gmSpeed);
    }

    /// <summary>
    /// Asks the server for a test battle and, on success, loads the battle scene with the returned
    /// id.
    /// </summary>
    public async void GmBattle() {
        var result = await PlayerService.GmBattle();
        if (result.status == true) {
            GoBattle(result.battle_id);
        }
    }

    /// <summary>
    /// Outside godmode the saved speed is ignored and gmSpeed keeps its current value.
    /// </summary>
    public void LoadGMspeed() {
        if (Client.godmode != true) return;
        gmSpeed = GameData.GetInt(DataPrefix.GM, "speed", 1);
    }

    /// <summary>
    /// The server returns the new gold total, which replaces the local value; the chat line shows
    /// the requested amount, not the total.
    /// </summary>
    public async void GmGetGold(int amount) {
        if (!CheckGM()) return;
        var res = await PlayerService.GmGetGold(amount);
        if (res.status == true) {
            SetGold(res.gold);
            CanvasController.Chat().AddGold(amount);
        }
    }

    /// <summary>
    /// Shows a status overlay while the server rewrites unit gear. On success the client logs out,
    /// so the next login reloads the changed units.
    /// </summary>
    public async void GmSetGear(string rarity, int level) {
        Debug.Log(string.Format("GmSetGear({0}, {1})",rarity,level));
        if (!CheckGM()) return;
        Overlay cOverlay = CanvasController.Overlay();
        cOverlay.SetOverlayText("");
        cOverlay.ShowMainStatus("Setting gear", "Wait a bit while the server adjust your units...", "", UIX.colorTeam1);
        var res = await PlayerService.GmSetGear(rarity,level);
        if (res.status == true) {
            Client.Get().ExecLogout();
        }
    }

    /// <summary>
    /// Like GmSetGear, a successful server change is followed by a logout so fresh unit data is
    /// loaded.
    /// </summary>
    public async void GmSetLevel(int amount) {
        if (!CheckGM()) return;
        var res = await PlayerService.GmSetLevel(amount);
        if (res.status == true) {
            Client.Get().ExecLogout();
        }
    }
    /// <summary>
    /// Units are rested locally only after the server confirms.
    /// </summary>
    public async void GmRest() {
        if (!CheckGM()) return;
        var res = await PlayerService.GmRest();
        if (res.status == true) {
            RestUnits();
        }
    }

    /// <summary>
    /// Granted items arrive as a result list and go through ProcessResultList with chat output, the
    /// same path quest rewards use.
    /// </summary>
    public async void GmAddItem(int reference_id, int amount) {
        if (!CheckGM()) return;
        var res = await PlayerService.GmAddItem(reference_id, amount);
        if (res.status == true) {
            ProcessResultList(res.addedItems, true);
        }
    }
    public async void GmAddCard(int reference_id, int amount) {
        if (!CheckGM()) return;
        var res = await PlayerService.GmAddCard(reference_id, amount);
        if (res.status == true) {
            ProcessResultList(res.addedItems, true);
        }
    }
    public async void GmAddAllCards(int amount) {
        if (!CheckGM()) return;
        var res = await PlayerService.GmAddAllCards(amount);
        if (res.status == true) {
            ProcessResultList(res.addedItems, true);
        }
    }
    /// <summary>
    /// The player is warped to the cell the server picked on the target map, not to a locally
    /// chosen one.
    /// </summary>
    public async void GmWarpTo(int map_id) {
        if (!CheckGM()) return;
        var res = await PlayerService.GmWarp(map_id);
        if (res.status == true) {
            WarpPlayer(map_id, res.cell, "gm");
        }
    }
    #endregion

    #region VARS

    /// <summary>
    /// A missing key compares as an empty string, so CheckVar(key, "") is true both for an unset
    /// key and for one set to "".
    /// </summary>
    public bool CheckVar(string key, string value) {
        var pvar = vars.Find(x => x.key == key);
        var strvar = pvar != null ? pvar.value : "";
        return strvar == value;
    }

    /// <summary>
    /// Creates the entry on first use, updates the local value, then sends the pair to the server;
    /// the local change is not rolled back if the call fails.
    /// </summary>
    public void SetVar(string key, string value) {
        var pvar = vars.Find(x => x.key == key);
        if (pvar == null) {
            pvar = new PlayerVar() {
                key = key
            };
            vars.Add(pvar);
        }
        pvar.value = value;
        PlayerService.SetVar(key, value);
    }

    #endregion

    #region QUESTS

    /// <summary>
    /// Returns a new list filtered on core.completed, so adding to or removing from it does not
    /// affect quests.
    /// </summary>
    public List<PlayerQuest> RunningQuests() {
        return quests.Get().FindAll(x => x.core.completed == false);
    }

    /// <summary>
    /// A null list leaves the current quests untouched; otherwise each packed quest is wrapped and
    /// the whole list is set at once.
    /// </summary>
    private void SetQuests(List<PackPlayerQuest> list) {
        if (list == null) return;
        quests.Set(list.ConvertAll(raw => new PlayerQuest(raw)));
    }

    /// <summary>
    /// Having at least one quest unlocks the quest log panel and fires the quest-added tutorial
    /// trigger.
    /// </summary>
    private void CheckTriggersQuestLog() {
        if (quests.Get().Count <= 0) return;
        PanelsBarController.Unlock(PanelBarKey.QUESTLOG);
        TutorialController.Trigger(TutxTrigger.QUEST_ADDED);
    }

    /// <summary>
    /// Matches core.id, the player's quest record id. GetQuestByQuestId matches core.quest_id, the
    /// quest definition id, and the two must not be mixed.
    /// </summary>
    private PlayerQuest GetQuestById(int id) {
        return quests?.Get()?.Find(x => x.core.id == id);
    }

    public PlayerQuest GetQuestByQuestId(int quest_id) {
        return quests?.Get()?.Find(x => x.core.quest_id == quest_id);
    }

    /// <summary>
    /// Unknown status strings, and statuses whose condition fails, return false. For example,
    /// "ifready" is false both when the quest is missing and when it is not ready.
    /// </summary>
    public bool CheckQuest(int quest_id, string status) {
        var pQuest = GetQuestByQuestId(quest_id);
        
        if (status == "noquest" && pQuest == null) return true;
        if (status == "ifquest" && pQuest != null) return true;
        if (status == "ifready" && pQuest?.IsReady() == true) return true;
        if (status == "ifdone"  && pQuest?.IsDone() == true) return true;
        return false;
    }

    // used for red/blue exclamation marks on NPC heads
    public bool CanInteractQuest(int quest_id) {
        PlayerQuest pQuest = GetQuestByQuestId(quest_id);
        if (pQuest != null) return !pQuest.IsDone();
        return CanStartQuest(quest_id, true);
    }
    
    /// <summary>
    /// Unknown quest ids return false rather than throwing.
    /// </summary>
    public bool CanStartQuest(int quest_id, bool ignoreLevel = false) {
        DefQuest quest = Client.DB.quest.Find(x => x.id == quest_id);
        if (quest == null) return false;
        return CanStartQuest(quest, ignoreLevel);
    }

    /// <summary>
    /// Level is the GetLevel average compared with reqlevel. Every quest_chain row naming this
    /// quest lists a prerequisite, and each one must be held and done; a quest with no chain rows
    /// only needs the level.
    /// </summary>
    public bool CanStartQuest(DefQuest quest, bool ignoreLevel = false) {
        if (!ignoreLevel && GetLevel() < quest.reqlevel) {
            return false;
        }
        List<DefQuestChain> qcsBefore = Client.DB.quest_chain
            .FindAll(x => x.quest_id == quest.id);
        
        foreach(var qcBefore in qcsBefore) {
            PlayerQuest pQuest = GetQuestByQuestId(qcBefore.before_id);
            if (pQuest == null || !pQuest.IsDone()) return false;
        }
        return true;
    }
    
    /// <summary>
    /// The local checks for a known quest and enough level run before any network call and return
    /// null on failure. Otherwise the server result is returned after WsHelper.AfterSend has run
    /// AfterAddQuest with it.
    /// </summary>
    public async Task<WsAddQuestData> AddQuest(int quest_id, int npc_id, bool alertSuccess = false) {
        Debug.Log($"AddQuest({quest_id}, {npc_id}, {alertSuccess})");

        var quest = Client.DB.quest.Find(x => x.id == quest_id);
        if (quest == null) {
            ModalController.Get().Alert("$add_quest_failed (local)", "$quest_not_found");
            return null;
        }
        if (GetLevel() < quest.reqlevel) {
            ModalController.Get().Alert("$add_quest_failed (local)", "$quest_not_enough_level");
            return null;
        }
        WsHelper.BeforeSend("$adding_quest...");
        var remote = await PlayerService.AddQuest(quest_id, npc_id);
        await WsHelper.AfterSend(remote, () => AfterAddQuest(remote, alertSuccess), "$add_quest_failed (remote)");
        return remote;
    }

    /// <summary>
    /// The overlay is hidden before the status check, so a failed add still clears the busy
    /// overlay.
    /// </summary>
    private void AfterAddQuest(WsAddQuestData result, bool alertSuccess) {
        CanvasController.Overlay().HideOverlay();
        if (!result.status) return;

        PlayerQuest newOne = new PlayerQuest(result.data);
        // The list is written back through Set after the append so that the OnSet handler
        // registered at login can react to the new quest.
        var quests_array = this.quests.Get();
        quests_array.Add(newOne);
        this.quests.Set(quests_array);
        ChatController.AddNewQuest(newOne);
        // Items granted when a quest starts are added under their server player_item_id, with chat
        // output.
        result.grants?.ForEach(g => {
            AddItem(g.item_id, g.amount, true, null, g.player_item_id);
        });
        if (alertSuccess) {
            ModalController.Get().Alert("$chat_add_quest", newOne.quest.name);
        }
        AudioController.Get().PlayUISound(UISoundCode.QUEST_ADDED);
        CheckTriggersQuestLog();
    }

    // intercepts turn quest, auto add then turn if hasnt started (goalless quests)
    public async void BeginTurnQuest(int quest_id, int npc_id) {
        Debug.Log($"BeginTurnQuest({quest_id}, {npc_id})");

        if (GetQuestByQuestId(quest_id) == null) {
            var quest = Client.DB.quest.Find(x => x.id == quest_id);
            if (quest != null && quest.goalless == true) {
                var result = await AddQuest(quest_id, npc_id);
                if (result?.status == true) {
                    TurnQuest(quest_id, npc_id, new Dictionary<int, int>());
                }
                return;
            }
        }   
        ShowQuestTurnIn(quest_id, npc_id);
    }
    /// <summary>
    /// Needs the quest to be held already; otherwise it alerts and never opens the picker.
    /// </summary>
    public void ShowQuestTurnIn(int quest_id, int npc_id) {
        Debug.Log($"ShowQuestTurnIn({quest_id}, {npc_id})");
        
        var pQuest = GetQuestByQuestId(quest_id);
        if (pQuest == null) {
            ModalController.Get().Alert("$quest_rewards_failed", "$quest_not_found");
            return;
        }
        CanvasController.RewardPicker().SetPlayerQuest(pQuest, npc_id);
    }

    /// <summary>
    /// picks is passed straight to the server; it must be non-null because its Count is logged
    /// first.
    /// </summary>
    public async void TurnQuest(int quest_id, int npc_id, Dictionary<int, int> picks) {
        Debug.Log($"TurnQuest({quest_id}, {npc_id}, {picks.Count})");
        WsHelper.BeforeSend("$turning_quest...");
        var result = await PlayerService.TurnQuest(quest_id, npc_id, picks);
        await WsHelper.AfterSend(result, () => AfterTurnQuest(result), "$turn_quest_failed (remote)");
    }

    /// <summary>
    /// The NPC talk controller is fetched up front so its flow can resume after rewards. On failure
    /// the overlay is hidden and the flow is not resumed.
    /// </summary>
    private void AfterTurnQuest(WsAfterQuest result) {
        Debug.Log($"AfterTurnQuest({result.status} {result.error})");
        var npcntk = CanvasController.NPCTalk();
        CanvasController.Overlay().HideOverlay();
        if (!result.status) return;
        ProcessResultList(result.addedItems, true);
        ProcessRemovedItemsList(result.removedItems, true);
        if (result.completed == true) {
            // The server reports the player quest record id, so lookup is by core.id. The quest is
            // marked completed in place and NPCs are refreshed so their markers update.
            PlayerQuest pQuest = GetQuestById(result.player_quest_id);
            pQuest.core.completed = true;
            ChatController.RemoveQuest(pQuest, QuestRemoveType.DONE);
            MapController.Get().RefreshNPCs();
        }
        AudioController.Get().PlayUISound(UISoundCode.QUEST_COMPLETED);
        CanvasController.RewardPicker().CloseWindow();
        npcntk.ResumeFlow();
    }

    /// <summary>
    /// Sends the player quest record id, not the quest definition id.
    /// </summary>
    public async void AbandonQuest(PlayerQuest pQuest) {
        WsHelper.BeforeSend("abandoning_quest...");
        var result = await PlayerService.AbandonQuest(pQuest.core.id);
        await WsHelper.AfterSend(result, () => AfterAbandonQuest(result, pQuest), "$abandon_quest_failed (remote)");
    }

    /// <summary>
    /// The quest object itself is removed and the list is set again. Server-side removals, such as
    /// quest items, are then applied with chat output.
    /// </summary>
    private void AfterAbandonQuest(WsAfterQuest result, PlayerQuest pQuest) {
        Debug.Log("AfterAbandonQuest()");
        CanvasController.Overlay().HideOverlay();
        if (!result.status) return;
        var quests_array = this.quests.Get();
        quests_array.Remove(pQuest);
        this.quests.Set(quests_array);
        
        Debug.Log($"result.removedItems? {result.removedItems?.Count}");
        ProcessRemovedItemsList(result.removedItems, true);
        ChatController.RemoveQuest(pQuest, QuestRemoveType.ABANDON);
    }

    /// <summary>
    /// Looks up by the player quest record id. Unknown ids are logged along with every held id and
    /// then ignored. Otherwise the progress is applied and the list is set again to signal the
    /// change.
    /// </summary>
    public void UpdateQuest(PackPlayerQuest raw) {
        var pquests = this.quests.Get();
        
        PlayerQuest pQuest = GetQuestById(raw.core.id);
        if (pQuest == null) {
            Debug.LogError("FAILED TO FIND QUEST "+raw.core.id);
            pquests?.ForEach(q => {
                Debug.LogError("- "+q.core.id);
            });
            return;
        }

        pQuest.SetProgress(raw.progress);
        this.quests.Set(pquests);
    }

    #endregion

    #region GATHERING
    /// <summary>
    /// A resource tied to a quest is only usable while that quest is held and not done. A resource
    /// with a null or zero part_quest_id is always usable, and a null resource never is.
    /// </summary>
    public bool CanInteractWith(MapResource mapResource) {
        if (mapResource == null) return false;
        var quest_id = mapResource.resource.part_quest_id;
        if (quest_id != null && quest_id > 0) {
            var pQuest = GetQuestByQuestId((int)quest_id);
            if (pQuest == null || pQuest.IsDone()) {
                return false;
            }
        }
        return true;
    }
    #endregion


    #region UNITS

    /// <summary>
    /// npcQuestId and npcBattleCode are set together with npcBattleId by SetNPCBattle and cleared
    /// together by UnsetNPCBattle.
    /// </summary>
    public int? npcQuestId;
    public string npcBattleCode;

    public void SetNPCBattle(int npc_id, string battlecode, int? quest_id) {
        npcBattleId = npc_id;
        npcQuestId = quest_id;
        npcBattleCode = battlecode;
    }

    public void UnsetNPCBattle() {
        npcBattleId = 0;
        npcQuestId = null;
        npcBattleCode = "";
    }

    /// <summary>
    /// Chest and legs fall back to fixed default outfit ids when the core fields are null, so those
    /// defaults count as equipped. A match needs both the section and the id to agree.
    /// </summary>
    public bool IsEquipped(OutfitItem oItem) {
        Dictionary<OutfitSectionCode, int?> equipped = new() {
            {OutfitSectionCode.HEAD, core.hat_id},
            {OutfitSectionCode.FACE, core.face_id},
            {OutfitSectionCode.CHEST, core.chest_id ?? 20},
            {OutfitSectionCode.LEGS, core.legs_id ?? 19},
            {OutfitSectionCode.BACK, core.cloak_id},
            {OutfitSectionCode.PETS, core.pet_id}
        };

        foreach(var elem in equipped) {
            if (oItem.core.section == elem.Key
            && elem.Value == oItem.core.id) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An outfit counts as owned when a player outfit references it or when its token price is
    /// zero.
    /// </summary>
    public bool IsBought(OutfitItem oItem) {
        return this.outfits.Find(x => x.core.outfit_id == oItem.core.id) != null
        || oItem.core.price_token == 0;
    }

    /// <summary>
    /// Dispatches to the section-specific equip method, then resets the sprite to idle so the new
    /// outfit shows. Sections not listed only reset the sprite.
    /// </summary>
    public void EquipOutfit(OutfitItem oItem) {
        Debug.Log($"EquipOutfit({oItem?.core?.code})");

        switch (oItem.core.section) {
            case OutfitSectionCode.HEAD: EquipHat(oItem); break;
            case OutfitSectionCode.FACE: EquipFace(oItem); break;
            case OutfitSectionCode.CHEST: EquipChest(oItem); break;
            case OutfitSectionCode.LEGS: EquipLegs(oItem); break;
            case OutfitSectionCode.BACK: EquipBack(oItem); break;
            case OutfitSectionCode.PETS: EquipPet(oItem); break;
        }
        sprCtrl.SetIdle(true);
    }

    /// <summary>
    /// Passing -1 to the section's equip method clears that slot.
    /// </summary>
    public void UnequipOutfit(OutfitItem oItem) {
        switch (oItem.core.section) {
            case OutfitSectionCode.HEAD: EquipHat(-1); break;
            case OutfitSectionCode.FACE: EquipFace(-1); break;
            case OutfitSectionCode.CHEST: EquipChest(-1); break;
            case OutfitSectionCode.LEGS: EquipLegs(-1); break;
            case OutfitSectionCode.BACK: EquipBack(-1); break;
            case OutfitSectionCode.PETS: EquipPet(-1); break;
        }
    }

    /// <summary>
    /// Returns the previous on-top flag, or false when the outfit is not owned. For the equipped
    /// face, the core flag is also set and the face re-equipped so the sprite redraws.
    /// </summary>
    public bool UpdateOutfitOnTop(OutfitItem oItem, bool ontop) {
        var pOutfit = this.outfits.Find(x => x.core.outfit_id == oItem.core.id);
        if (pOutfit == null) return false;
        var old = pOutfit.core.show_ontop;
        pOutfit.core.show_ontop = ontop;
        if (oItem.core.id == core.face_id) {
            core.face_ontop = ontop; // quick token fix
            EquipOutfit(oItem);
        }
        return old;
    }

    /// <summary>
    /// Clears all six slots before dropping every owned outfit, so nothing stays equipped that the
    /// player no longer owns.
    /// </summary>
    public void RefundOutfits() {
        EquipHat(-1); EquipFace(-1); EquipChest(-1); 
        EquipLegs(-1); EquipBack(-1); EquipPet(-1); 
        outfits = new ();
    }
    
    public void SetOutfits(List<DefPlayerOutfit> list) {
        if (list == null) return;
        outfits = list.ConvertAll(raw => new PlayerOutfit(raw));
    }

    public PlayerOutfit GetOutfit(int outfit_id) {
        return outfits.Find(x => x.core.outfit_id == outfit_id);
    }
    
    private void SetMaps(List<DefPlayerMap> list)
    {
        if (list == null) return;
        maps = list.ConvertAll(raw => new PlayerMap(raw));
    }
    /// <summary>
    /// Adds a record for the current map when none exists, so IsFastTravelActive and
    /// ActivateFastTravel can find it.
    /// </summary>
    private void AddCurrentMap() {
        if (maps.Find(x => x.core.map_id == core.current_map) != null) {
            return;
        }
        maps.Add(new PlayerMap(core.current_map));
    }

    /// <summary>
    /// Builds one task per alpha-task definition in Client.DB, so tasks the player never touched
    /// still appear. They are sorted by definition id, highest first; ids 1, 2, 3 become 3, 2, 1.
    /// Saved quantities are then applied without firing triggers.
    /// </summary>
    private void SetAlphaTasks(List<DefPlayerAlphaTask> list) {
        if (list == null) return;

        tasks = Client.DB.alpha_task.ConvertAll(atask => new PlayerAlphaTask(atask));
        tasks.Sort((a, b) => (b.alphaTask.id - a.alphaTask.id));

        list.ForEach(raw => UpdateAlphaTask(raw, false));
    }

    #endregion

    #region ALPHATASKS

    /// <summary>
    /// Ids with no matching definition are ignored. checkValues is passed to UpdateQty and also
    /// decides whether the unlock and tutorial triggers run.
    /// </summary>
    public void UpdateAlphaTask(DefPlayerAlphaTask raw, bool checkValues) {
        PlayerAlphaTask task = GetAlphaTaskById(raw.alpha_task_id);
        if (task == null) return;
        task.UpdateQty(raw.qty, checkValues);
        if (checkValues) {
            CheckTriggersAlphaTasks();
        }
    }

    private PlayerAlphaTask GetAlphaTaskById(int alpha_task_id) {
        return tasks.Find(t => t.alphaTask.id == alpha_task_id);
    }

    // considered done when player has any amount as progress
    private void CheckTriggersAlphaTasks() {
        // An ADD-type task with any quantity, or any completed task, counts as progress.
        bool anyProgress = tasks.Any(pTask =>
            (pTask.alphaTask.tp_event == AlphaTaskTpEvent.ADD && pTask.core.qty > 0)
            || pTask.completed == true
        );
        if (!anyProgress) return;
        TutorialController.Trigger(TutxTrigger.ALPHATASK_PROGRESS);
        PanelsBarController.Unlock(PanelBarKey.ALPHATASKS);
    }

    /// <summary>
    /// Stores the new balance, then re-checks whether the cash shop should unlock.
    /// </summary>
    public void UpdateAlphaTokens(int value) {
        core.alpha_tokens = value;
        CheckTriggersCashShop();
    }

    private void CheckTriggersCashShop() {
        // A zero or negative balance, and the one token count and player id pair tested next,
        // unlock nothing.
        if (core.alpha_tokens <= 0) return;
        if (core.alpha_tokens == 9999 && core.id == 1) return;
        TutorialController.Trigger(TutxTrigger.ALPHATOKEN_ADDED);
        PanelsBarController.Unlock(PanelBarKey.CASHSHOP);
    }
    #endregion

    #region PLAYERUNITS

    /// <summary>
    /// Recounting right after the swap keeps each card's equipped count in line with the new units.
    /// </summary>
    public void SetUnits(List<PlayerUnit> list) {
        units = list;
        RecountCards();
    }

    public void SetUnits(List<PackPlayerUnit> list) {
        SetUnits(list.ConvertAll(raw => PlayerUnit.FromPackPlayerUnit(raw)));
    }

    /// <summary>
    /// Applies the packed data to the unit with the same id; unknown ids do nothing.
    /// </summary>
    public void UpdateUnit(PackPlayerUnit raw) {
        units.Find(u => u.core.id == raw.core.id)
            ?.ApplyPackPlayerUnit(raw);
    }

    private PlayerUnit GetUnitById(int unit_id) {
        return units.Find(x => x.core.id == unit_id);
    }

    /// <summary>
    /// Finds the unit that has the item equipped, or null when equipped_unit_id matches no unit.
    /// </summary>
    public PlayerUnit GetUnitByPlayerItem(PlayerItem pItem) {
        return GetUnitById(pItem.core.equipped_unit_id);
    }

    public void RestUnits() {
        units.ForEach(pUnit => pUnit.Rest());
    }

    private void UnsetUnitsBattle() {
        units.ForEach(pUnit => pUnit.SetInBattle(false));
    }

    public void SetUnitInBattle(int id, bool flag) {
        var pUnit = GetUnitById(id);
        if (pUnit != null) {
            pUnit.SetInBattle(flag);
        }
    }

    /// <summary>
    /// Zeroes the accumulator only; regen itself happens in DeltaRegenUnits.
    /// </summary>
    private void StartRegenUnits() {
        dtRegen = 0;
    }
    private void ApplyRegenUnits() {
        units.ForEach(pUnit => pUnit.Regen());
    }
    /// <summary>
    /// Seconds accumulated toward the next regen tick, and the tick length set to 5 in the
    /// constructor.
    /// </summary>
    private float dtRegen;
    private float dtRegenDuration;
    /// <summary>
    /// Carries the remainder across calls and can tick more than once per call. For example, with
    /// 4.5 stored and a delta of 11, the total 15.5 ticks three times (10.5, 5.5, 0.5) and keeps
    /// 0.5.
    /// </summary>
    public void DeltaRegenUnits(float delta) {
        dtRegen += delta;
        while (dtRegen >= dtRegenDuration) {
            dtRegen -= dtRegenDuration;
            ApplyRegenUnits();
        }
    }
    #endregion

    #region PROFESSION

    /// <summary>
    /// A null list keeps the current professions.
    /// </summary>
    public void SetProfessions(List<DefPlayerProfession> list) {
        
        if (list == null) return;
        professions = list.ConvertAll(raw => new PlayerProfession(raw));
    }

    /// <summary>
    /// Any profession past level 1, or with experience, unlocks the professions panel.
    /// </summary>
    private void CheckTriggersProfessions() {
        bool anyProgress = professions.Any(pProf => 
            (pProf.core.level > 1 || pProf.core.experience > 0)
        );
        if (!anyProgress) return;
        PanelsBarController.Unlock(PanelBarKey.PROFESSIONS);
        TutorialController.Trigger(TutxTrigger.PROFESSION_PROGRESS);
    }

    /// <summary>
    /// Unknown profession ids are logged and skipped; otherwise the data is applied and the unlock
    /// check runs.
    /// </summary>
    public void UpdateProfession(DefPlayerProfession raw) {
        PlayerProfession pProf = GetProfessionByProfessionId(raw.profession_id);
        if (pProf == null) {
            Debug.Log("PROFESSION NOT FOUND "+raw.profession_id);
            return;
        }
        pProf.SetData(raw, 0);
        CheckTriggersProfessions();
    }

    /// <summary>
    /// Returns the first profession that can gather the resource, or null when none can.
    /// </summary>
    private PlayerProfession GetProfessionByResourceId(int resource_id) {
        return professions.Find(p => p.CanGather(resource_id));
    }

    /// <summary>
    /// Resources tied to no profession, or with no profession entry, are always gatherable.
    /// Otherwise the profession level must be at least the resource level, so a level 3 resource
    /// needs level 3 or higher.
    /// </summary>
    private bool CanGather(int resource_id) {
        var pProf = GetProfessionByResourceId(resource_id);
        if (pProf == null) return true;
        var res = pProf.GetProfessionResource(resource_id);
        if (res == null) return true;
        return (res.level <= pProf.core.level);
    }

    /// <summary>
    /// Returns null for resources outside every profession, so callers can tell 'no requirement'
    /// apart from 'cannot gather'.
    /// </summary>
    public ResourceGatherInfo GetResourceGatherInfo(int resource_id) {
        var pProf = GetProfessionByResourceId(resource_id);
        if (pProf == null) return null;
        var res = pProf.GetProfessionResource(resource_id);
        if (res == null) return null;
        return new ResourceGatherInfo() {
            professionName = pProf.name,
            levelRequired = res.level,
            canGather = res.level <= pProf.core.level
        };
    }

    public PlayerProfession GetProfessionByProfessionId(int profession_id) {
        return professions.Find(x => x.core.profession_id == profession_id);
    }

    #endregion

    #region RECIPES
    public void SetRecipes(List<DefPlayerRecipe> list) {
        if (list == null) return;
        recipes = list.ConvertAll(raw => new PlayerRecipe(raw));
    }

    public PlayerRecipe GetPlayerRecipeByRecipeId(int recipe_id) {
        return recipes.Find(pRecipe => pRecipe.core.recipe_id == recipe_id);
    }

    /// <summary>
    /// A recipe is locked only when its definition is flagged locked and the player has not learned
    /// it.
    /// </summary>
    public bool IsRecipeLocked(DefProfessionRecipe rawrecipe) {
        var lock_flag = rawrecipe.locked;
        var pRecipe = GetPlayerRecipeByRecipeId(rawrecipe.id);
        return lock_flag && pRecipe == null;
    }

    /// <summary>
    /// Checks the item's recipe id in this order: the item unlocks a recipe, the recipe exists, and
    /// it is still locked for this player. Each failure sets its own error key.
    /// </summary>
    public WsFallbackData CanLearnRecipe(PlayerItem pItem) {

        WsFallbackData result = new WsFallbackData() {
            status = true
        };
        int recipe_id = pItem.item.core.unlock_recipe_id;
        if (recipe_id == 0) {
            result.status = false;
            result.error = "$recipe_bad_item";
            return result;
        }
        var one = Client.DB.profession_recipe.Find(x => x.id == recipe_id);
        if (one == null) {
            result.status = false;
            result.error = "$recipe_not_found";
            return result;
        }
        PlayerRecipe pRecipe = GetPlayerRecipeByRecipeId(recipe_id);
        if (one.locked == false || pRecipe != null) {
            result.status = false;
            result.error = "$recipe_already_unlocked";
            return result;
        }
        return result;
    }

    /// <summary>
    /// Expects CanLearnRecipe to have passed. It records the recipe and consumes one of the item,
    /// with chat output.
    /// </summary>
    public void ApplyLearnRecipe(PlayerItem pItem) {
        int recipe_id = pItem.item.core.unlock_recipe_id;
        recipes.Add(new PlayerRecipe(recipe_id));
        RemoveItemQty(pItem.core.id, 1, true);
    }
    #endregion

    #region AVATARS
    /// <summary>
    /// The list is rebuilt through UpdateAvatar, so duplicate ids in the payload merge into one
    /// entry.
    /// </summary>
    public void SetAvatars(List<DefPlayerAvatar> list) {
        if (list == null) return;
        avatars = new ();
        list.ForEach(UpdateAvatar);
    }
    /// <summary>
    /// Matches on the raw record id and either creates or refreshes the entry; the unlock check
    /// runs on every call.
    /// </summary>
    public void UpdateAvatar(DefPlayerAvatar newRaw) {
        var pAvatar = avatars.Find(x => x.core.id == newRaw.id);
        if (pAvatar == null) {
            pAvatar = new PlayerAvatar(newRaw);
            avatars.Add(pAvatar);
        } else {
            pAvatar?.ApplyFromRaw(newRaw);
        }
        CheckTriggersAvatars();
    }

    private void CheckTriggersAvatars() {
        if (avatars.Count <= 0) return;
        PanelsBarController.Unlock(PanelBarKey.AVATARS);
        TutorialController.Trigger(TutxTrigger.AVATAR_ADDED);
    }

    public PlayerAvatar GetAvatar(int avatar_id) {
        return avatars.Find(x => x.core.avatar_id == avatar_id);
    }

    /// <summary>
    /// Matches on avatar_id, unlike UpdateAvatar. An avatar not yet owned is created on the spot
    /// before the experience is added.
    /// </summary>
    public void AddAvatarXP(int avatar_id, int amount) {
        Debug.Log($"AddAvatarXP({avatar_id}, {amount})");
        var pAvatar = avatars.Find(x => x.core.avatar_id == avatar_id);
        if (pAvatar == null) {
            Debug.Log("pAvatar not found. create a new one");
            pAvatar = new PlayerAvatar(avatar_id);
            avatars.Add(pAvatar);
            CheckTriggersAvatars();
        }
        Debug.Log("add xp!");
        pAvatar.AddXP(amount);
    }

    #endregion

    #region ITEMS
    /// <summary>
    /// Rebuilt through UpdateItem, so zero-quantity entries are dropped.
    /// </summary>
    public void SetItems(List<DefPlayerItem> list) {
        if (list == null) return;
        items = new ();
        list.ForEach(UpdateItem);
    }

    /// <summary>
    /// A new entry with qty at or below zero is added and then removed at once, so the net effect
    /// is nothing. An existing one is removed.
    /// </summary>
    public void UpdateItem(DefPlayerItem newRaw) {
        var pItem = items.Find(x => x.core.id == newRaw.id);
        if (pItem == null) {
            pItem = new PlayerItem(newRaw);
            items.Add(pItem);
        }
        if (newRaw.qty <= 0) {
            items.Remove(pItem);
            return;
        }
        pItem?.ApplyFromRaw(newRaw);
    }

    /// <summary>
    /// Unlocks the inventory panel once any unequipped item exists.
    /// </summary>
    private void CheckTriggersInventory() {
        bool anyProgress = items.Any(pItem => 
            pItem.equipped != true
        );
        if (!anyProgress) return;
        PanelsBarController.Unlock(PanelBarKey.ITEMS);
        TutorialController.Trigger(TutxTrigger.ITEM_ADDED);
    }

    /// <summary>
    /// Checks run in a fixed order: unit, item, already equipped, then level. An item already
    /// equipped fails silently, while a level failure carries the required level after '@' for the
    /// message.
    /// </summary>
    public WsFallbackData EquipGear(int unit_id, ItemSlot itemSlot, int player_item_id) {
        WsFallbackData result = new();

        PlayerUnit unit = GetUnitById(unit_id);
        if (unit == null) {
            result.status = false;
            result.error = "$unit_not_found";
            return result;
        }
        PlayerItem pGear = GetItemById(player_item_id);
        if (pGear == null) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }

        if (pGear.pureGearEquipped) {
            result.status = false;
            result.silent = true; // just silently refuse, means equipped already
            return result;
        }
        if (!unit.RequiredLevel(pGear.item)) {
            result.status = false;
            result.error = "$unit_not_level@"+pGear.item.core.required_level;
            return result;
        }
        unit.EquipItem(itemSlot, pGear);
        // Consumable gear also equips the card from each of the item's skills onto the unit.
        if (pGear.gConsumable) {
            pGear.item.skills.ForEach(sk => {
                unit.EquipCardGear(sk.card);
            });
        }
        // Items that bind when equipped are marked bound locally.
        if (pGear.willbound) {
            pGear.core.bound = true;
        }
        result.status = true;
        return result;
    }

    /// <summary>
    /// An empty slot fails silently, before the unit is looked up.
    /// </summary>
    public WsFallbackData UnequipGear(int unit_id, GearSlotMini gearSlot) {
        Debug.Log($"UnequipGear({unit_id}, {gearSlot})");
        WsFallbackData result = new();
        if (gearSlot.pItem.item == null) {
            result.status = false;
            result.silent = true; // silenty fail
            return result;
        }

        PlayerUnit unit = GetUnitById(unit_id);
        if (unit == null) {
            result.status = false;
            result.error = "$unit_not_found";
            return result;
        }
        EquippedItem gear = unit.gears.Find(x => x.slot == gearSlot.itemSlot);
        if (gear?.pItem?.core == null) {
            result.status = false;
            result.error = "$gear_not_found";
            return result;
        }
        // The gear must still be in the inventory list; only then is it unequipped from the unit.
        PlayerItem pItem = items.Find(x => x.core.id == gear.pItem.core.id);
        if (gear == null || pItem == null) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }
        unit.UnequipItem(gear);
        result.status = true;
        return result;
    }

    public PlayerItem GetItemById(int player_item_id) {
        return items.Find(x => x.core.id == player_item_id);
    }

    /// <summary>
    /// Prefers the given item when it is in the list and unequipped; otherwise returns the first
    /// unequipped item with that item id.
    /// </summary>
    public PlayerItem GetUnequippedItemByItemId(int item_id, PlayerItem pItem = null) {
        if (items.Contains(pItem) && pItem.equipped == false) {
            return pItem;
        }
        return items.Find(x => x.core.item_id == item_id && x.equipped == false);
    }
    public List<PlayerItem> GetUnequippedItems(int item_id) {
        return items.FindAll(x => x.core.item_id == item_id && x.equipped == false);
    }

    /// <summary>
    /// Counts equipped gear entries across all units whose item matches item_id.
    /// </summary>
    public int GetCountEquipped(int item_id) {
        int count = 0;
        units.ForEach(pUnit => {
            pUnit.gears.ForEach(equip => {
                if (equip.pItem.item.core.id == item_id) {
                    count += 1;
                }
            });
        });
        return count;
    }

    public PlayerItem GetItemByItemId(int item_id) {
        return items.Find(x => x.core.item_id == item_id);
    }

    /// <summary>
    /// Checks for a buff replacement first and asks the player to confirm. Declining fails
    /// silently.
    /// </summary>
    public async Task<WsFallbackData> UseItem(int unit_id, int player_item_id) {
        WsFallbackData result = new();
        PlayerUnit unit = units.Find(x => x.core.id == unit_id);
        if (unit == null) {
            result.status = false;
            result.error = "$unit_not_found";
            return result;
        }
        PlayerItem pItem = GetItemById(player_item_id);
        if (pItem == null || pItem.core.qty <= 0) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }
        
        bool willReplace = unit.WillReplaceBuff(pItem.item);
        bool confirm = true; // ok if no replace
        if (willReplace) {
            confirm = await ModalController.Get().WaitConfirm(
                "$using_item",
                "$use_item_buff_replace");
        }
        if (confirm == false) {
            result.status = false;
            result.silent = true; // no error, player changed their mind
            return result;
        }

        // On success one unit of the stack is consumed, and the stack is removed at zero. The
        // returned core lets the caller see the new quantity.
        result.status = unit.UseItem(pItem.item);
        if (result.status == true) {
            result.pItem = pItem.core;
            pItem.core.qty--;

            if (pItem.core.qty <= 0) {
                items.Remove(pItem);
            }
        } else {
            result.silent = true; // silent because it was already alerted on item popup (trying to useitem that was not handled before, like exp, teleports, ...)
        }
        return result;
    }

    /// <summary>
    /// A negative qty subtracts; there is no lower bound on gold.
    /// </summary>
    public void AddGold(int qty, bool showInChat = false) {
        core.currency_gold += qty;
        if (showInChat) {
            CanvasController.Chat().AddGold(qty);
        }
    }

    /// <summary>
    /// Adds in the first way that applies. The stack named by player_item_id grows if it is
    /// stackable. Otherwise any stackable stack with the same item id grows. Otherwise new entries
    /// are created. Only the new-entry path runs the inventory unlock check.
    /// </summary>
    private AddItemResult AddItem(int item_id, int qty, int player_item_id = 0) {
        AddItemResult result = new();
        DefItem refi = Client.DB.item.Find(x => x.id == item_id);
        if (refi == null) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }

        var newItem = new NewItem(){
            item = new Item(item_id),
            qty = qty
        };
        result.newItem = newItem;

        if (player_item_id != 0) {
            PlayerItem pItem = GetItemById(player_item_id);
            if (pItem != null && pItem.item?.core.stackable == true) {
                pItem.core.qty += qty;
                return result;
            }
        }
        // merge to existing one
        var sameItemStack = GetItemByItemId(item_id);
        if (sameItemStack != null && sameItemStack.item?.core.stackable == true) {
            sameItemStack.core.qty += qty;
            return result;
        }
        // adding a new one
        List<int> newQtys;
        // Non-stackable items become one entry per unit: qty 3 gives three entries of 1. A
        // stackable item becomes a single entry holding all of qty.
        if (refi.stackable == false) {
            newQtys = Enumerable.Repeat(1, qty).ToList();
        } else {
            newQtys = new () { qty };
        }

        foreach (var singleQty in newQtys)
        {
            PlayerItem npItem = new PlayerItem(refi, singleQty);
            // Without a server id, each new entry gets a temporary id from Client.DB, returned in
            // tempIds; with one, the server id is used.
            if (player_item_id == 0) {
                var tempid = Client.DB.RegisterTempPlayerItem(npItem);
                result.tempIds.Add(tempid);
            } else {
                npItem.core.id = player_item_id;
            }
            npItem.core.qty = singleQty;
            items.Add(npItem);
        }
        CheckTriggersInventory();
        return result;
    }

    /// <summary>
    /// newItem.pItem is looked up by item id, so it is the first inventory entry with that id, not
    /// necessarily the one just created.
    /// </summary>
    public AddItemResult AddItem(int item_id, int qty, bool showOnChat = false, Vector3Int? showFloatingIcon = null, int player_item_id = 0) {
        AddItemResult result = AddItem(item_id, qty, player_item_id);
        if (result.status == true) {
            result.newItem.pItem = this.GetItemByItemId(item_id);
            if (showOnChat == true) {
                CanvasController.Chat().AddNewItem(result.newItem);
            }
            if (showFloatingIcon != null) {
                UIX.ShowFloatingLootIcon(showFloatingIcon.Value, result.newItem.item, result.newItem.qty);
            }
        }
        return result;
    }
    /// <summary>
    /// dsitems is a JSON object of item id to quantity, such as {"5": 2}. Items are added in key
    /// order without chat, and the loop stops before the next item once a result reports failure.
    /// </summary>
    public AddItemResult AddItems(string dsitems, out List<NewItem> newItems) {
        Dictionary<int, int> dict = JObject.Parse(dsitems)
            .ToObject<Dictionary<int, int>>();
        AddItemResult result = new AddItemResult();
        newItems = new();
        foreach (var item_id in dict.Keys)
        {
            if (!result.status) break;
            int qty = dict[item_id];
            result = AddItem(item_id, qty, false);
            newItems.Add(result.newItem);
        }
        return result;
    }

    /// <summary>
    /// Same JSON shape as AddItems. Only items whose quantity actually rose are reported, and the
    /// loop stops after the first failure.
    /// </summary>
    public WsFallbackData EnsureItem(string dsitems, out List<NewItem> newItems) {
        Dictionary<int, int> dict = JObject.Parse(dsitems)
            .ToObject<Dictionary<int, int>>();
        WsFallbackData result = new() {
            status = true
        };
        newItems = new();
        foreach (var item_id in dict.Keys)
        {
            if (!result.status) break;
            int qty = dict[item_id];
            result = EnsureItem(item_id, qty, out NewItem nIt);
            if (nIt != null && nIt.qty > 0) {
                newItems.Add(nIt);
            }
        }
        return result;
    }
    /// <summary>
    /// Raises an existing stack to at least qty and reports only the increase. With 3 held and 5
    /// asked, the stack becomes 5 and 2 is reported; with 7 held it stays 7 and 0 is reported. A
    /// missing item creates a new entry holding qty.
    /// </summary>
    public WsFallbackData EnsureItem(int item_id, int qty, out NewItem newItem) {
        WsFallbackData result = new();
        newItem = new();

        // check existing
        PlayerItem pItem = GetItemByItemId(item_id);
        if (pItem != null) {
            var qtyKeep = pItem.core.qty;
            pItem.core.qty = Math.Max(pItem.core.qty, qty);
            newItem.item = pItem.item;
            newItem.qty = pItem.core.qty - qtyKeep; // new ones added to inventory
            result.status = true;
            return result;
        }
        var refi = Client.DB.item.Find(x => x.id == item_id);
        if (refi == null) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }
        pItem = new PlayerItem(refi, qty);
        pItem.core.qty = qty;
        items.Add(pItem);
        newItem.item = pItem.item;
        newItem.qty = qty;
        result.status = true;
        return result;
    }
    
    /// <summary>
    /// Sets the quantity of the first entry with this item id; zero or below removes it.
    /// </summary>
    public void UpdateItemAmount(int item_id, int amount) {
        PlayerItem pItem = GetItemByItemId(item_id);
        if (pItem == null)  return;
        pItem.core.qty = amount;
        if (amount <= 0) {
            items.Remove(pItem);
        }
    }

    /// <summary>
    /// Same as UpdateItemAmount but targets one entry by its player item id.
    /// </summary>
    public void UpdatePlayerItemAmount(int player_item_id, int amount) {
        PlayerItem pItem = GetItemById(player_item_id);
        if (pItem == null)  return;
        pItem.core.qty = amount;
        if (amount <= 0) {
            items.Remove(pItem);
        }
    }

    public int GetGold() {
        return core.currency_gold;
    }
    public int GetTokens() {
        return core.alpha_tokens;
    }

    private void SetGold(int gold) {
        core.currency_gold = gold;
    }

    /// <summary>
    /// The cost is buy_value times qty; for example, 12 × 3 = 36 must not exceed the current gold.
    /// Gold is deducted only after the item was added.
    /// </summary>
    public AddItemResult BuyItem(int item_id, int qty) {
        AddItemResult result = new();
        DefItem refi = Client.DB.item.Find(x => x.id == item_id);
        if (refi == null) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }
        int totalCost = refi.buy_value * qty;
        if (totalCost > GetGold()) {
            result.status = false;
            result.error = "$not_enough_gold";
            return result;
        }
        result = AddItem(item_id, qty, false);
        if (result.status == true) {
            CanvasController.Chat().AddNewItem(result.newItem);
            AddGold(totalCost * -1); // -1 means subtract, just to be clear that it will fake a BUY transaction
        }
        return result;
    }

    /// <summary>
    /// The item is fetched before removal because removal may drop it from the list. Gold paid is
    /// the count actually removed times sell_value, so a partial removal pays partially.
    /// </summary>
    public WsFallbackData SellItem(int player_item_id, int qty) {
        PlayerItem pItem = GetItemById(player_item_id);
        WsGenericData result = RemoveItemQty(player_item_id, qty);

        WsFallbackData qResult = new WsFallbackData{
            status = true
        };
        qResult.status = result.status;
        qResult.error = result.error;
        qResult.ivalue = result.ivalue;
        if (qResult.status) {
            AddGold(qResult.ivalue * pItem.item.core.sell_value);
        }
        return qResult;
    }

    /// <summary>
    /// Removes with chat output and returns only the status.
    /// </summary>
    public WsFallbackData DiscardItem(int player_item_id, int qty) {
        var result = RemoveItemQty(player_item_id, qty, true);
        return new WsFallbackData(){
            status = result.status
        };
    }

    /// <summary>
    /// qty is made positive, so negative amounts from result lists remove items. Non-stackable gear
    /// is removed across separate entries. For example, with three unequipped entries of 1,
    /// removing 2 takes the given entry, then another unequipped one. A non-gear stack never gives
    /// more than it holds. ivalue reports the count actually removed.
    /// </summary>
    public WsGenericData RemoveItemQty(int player_item_id, int qty, bool showOnChat = false) {
        
        Debug.Log($"RemoveItemQty({player_item_id}, {qty}, {showOnChat})");
        qty = Math.Abs(qty);
        WsGenericData result = new WsGenericData {
            status = true,
            ivalue = 0
        };

        PlayerItem pItemBase = GetItemById(player_item_id);
        if (pItemBase == null) {
            result.status = false;
            result.error = "$item_not_found";
            return result;
        }
        Debug.Log($"pItemBase.core.qty={pItemBase.core.qty}");
        if (pItemBase.core.qty <= 0) {
            result.status = false;
            result.error = "$item_notenough";
            return result;
        }
        var item_id = pItemBase.core.item_id;
        while (qty > 0) {
            Debug.Log($"while {qty} > 0");
            // Once the requested amount exceeds the base stack, gear switches to any unequipped
            // entry with the same item id; everything else keeps draining the base stack.
            PlayerItem pItem = (pItemBase.item.isGear == true && qty > pItemBase.core.qty)
                ? GetUnequippedItemByItemId(item_id, pItemBase)
                : pItemBase;
            if (pItem == null) {
                Debug.Log("pItem not found");
                break;
            }
            Debug.Log($"pItem.core.qty={pItem.core.qty}");
            int qtRemove = Math.Min(qty, pItem.core.qty);
            Debug.Log($"qtRemove={qtRemove}");
            // A drained base stack gives zero here, which ends the loop instead of spinning.
            if (qtRemove == 0) break;
            pItem.core.qty -= qtRemove;
            Debug.Log($"pItem.core.qty is now {pItem.core.qty}");
            if (pItem.core.qty <= 0) {
                items.Remove(pItem);
            }
            result.ivalue += qtRemove;
            qty -= qtRemove;
        }
        // The result succeeds if anything at all was removed, even less than asked.
        result.status = result.ivalue > 0;
        if (result.status && showOnChat == true) {
            ShowChatItem(item_id, -result.ivalue);
        }
        return result;
    }

    /// <summary>
    /// Builds a chat entry from the item definition; negative quantities show as losses.
    /// </summary>
    private void ShowChatItem(int item_id, int qty) {
        Debug.Log($"ShowChatItem({item_id}, {qty})");
        DefItem refi = Client.DB.item.Find(x => x.id == item_id);
        if (refi == null) {
            Debug.LogError($"ShowChatItem() failed to find item_id={item_id}");
            return;
        }
        Item item = new Item(refi);
        NewItem nItem = new NewItem {qty = qty, item = item};
        CanvasController.Chat().AddNewItem(nItem);
    }
    
    /// <summary>
    /// Zero amounts are skipped. Positive item amounts are added under their server player_item_id;
    /// negative ones are removed from that entry. Gold always goes to chat, and avatar amounts are
    /// experience.
    /// </summary>
    public void ProcessResultList(List<PlayerThingAmount> list, bool showOnChat = false) {
        Debug.Log($"ProcessResultList({list.Count}, {showOnChat})");
        list.ForEach(i => {
            Debug.Log($"rtype={i.rtype}, player_item_id={i.player_item_id}, item_id={i.item_id}, avatar_id={i.avatar_id}, amount={i.amount}");
            if (i.amount == 0) return; // zero addition, dont do anything
            if (i.rtype == QuestRewardType.GOLD) {
                AddGold(i.amount, true);
                return;
            }
            if (i.rtype == QuestRewardType.CARD) {
                AddCard(i.player_card, i.amount);
            }
            if (i.rtype == QuestRewardType.ITEM) {
                if (i.amount > 0) {
                    AddItem(i.item_id, i.amount, showOnChat, null, i.player_item_id);
                }
                else {
                    // its REMOVING stuff
                    RemoveItemQty(i.player_item_id, i.amount, showOnChat);
                }
            }
            if (i.rtype == QuestRewardType.AVATAR) {
                AddAvatarXP(i.avatar_id, i.amount);
            }
        });
    }

    /// <summary>
    /// For items, amount is the new quantity, not a change. For example, 5 held with an amount of 2
    /// sets the stack to 2 and shows -3 in chat, while an amount of 0 removes the entry. Gold
    /// amounts are added as deltas.
    /// </summary>
    public void ProcessRemovedItemsList(List<PlayerThingAmount> list, bool showOnChat = false) {
        Debug.Log($"ProcessRemovedItemsList({list.Count}, {showOnChat})");
        list.ForEach(i => {
            Debug.Log($"rtype={i.rtype}, player_item_id={i.player_item_id}, item_id={i.item_id}, amount={i.amount}");
            if (i.rtype == QuestRewardType.ITEM) {
                PlayerItem pItem = GetItemById(i.player_item_id);
                if (pItem == null) {
                    Debug.LogError($"ProcessRemovedItemsList() failed to find player_item_id={i.player_item_id}");
                    return;
                }
                int oldQty = pItem.core.qty;
                UpdatePlayerItemAmount(i.player_item_id, i.amount);
                if (showOnChat == true && i.amount < oldQty) {
                    ShowChatItem(i.item_id, i.amount - oldQty);
                }
                return;
            }
            if (i.rtype == QuestRewardType.GOLD) {
                AddGold(i.amount, true);
            }
        });
    }

    #endregion

    #region CARDS

    public void SetCards(List<DefPlayerCard> list) {
        if (list == null) return;
        cards = list.ConvertAll(raw => new PlayerCard(raw));
    }

    /// <summary>
    /// Owning any card unlocks the cards panel.
    /// </summary>
    private void CheckTriggersGrimoire() {
        if (cards.Count <= 0) return;
        PanelsBarController.Unlock(PanelBarKey.CARDS);
        TutorialController.Trigger(TutxTrigger.CARD_ADDED);
    }

    /// <summary>
    /// Resets every card's equipped count, then adds one per unit card matching on both card id and
    /// rank. Unit cards with no matching player card are skipped.
    /// </summary>
    private void RecountCards() {
        cards.ForEach(pCard => pCard.ResetCount());
        units.ForEach(pUnit => {
            int unit_id = pUnit.core.id;
            pUnit.puCards.ForEach(puCard => {
                int card_id = puCard.core.card_id;
                int rank = puCard.core.rank;
                var pCard = GetPCardByCardIdRank(card_id, rank);
                if (pCard != null) {
                    pCard.CountEquipped(unit_id, 1);
                }
            });
        });
    }


    public void SortCards(List<PlayerCard> list) {
        list.Sort((a, b) => a.CompareTo(b));
    }

    public PlayerCard GetPCardByCardId(int card_id) {
        return cards.Find(x => x.core.card_id == card_id);
    }

    public PlayerCard GetPCardByCardIdRank(int card_id, int rank) {
        return cards.Find(x => x.core.card_id == card_id && x.core.rank == rank);
    }

    /// <summary>
    /// Cards stack by card id and rank together. An existing stack simply grows. A new one needs
    /// the card definition to exist and takes qty as its quantity.
    /// </summary>
    public AddCardResult AddCard(DefPlayerCard raw, int qty) {
        AddCardResult result = new();

        NewCard newone = new();
        PlayerCard pCard = GetPCardByCardIdRank(raw.card_id, raw.rank);
        if (pCard != null) {
            newone.pCard = pCard;
            newone.card = pCard.card;
            newone.qty = qty;
            pCard.core.qty += qty;
            result.newCard = newone;
            return result;
        }

        var refi = Client.DB.card.Find(x => x.id == raw.card_id);
        if (refi == null) {
            result.status = false;
            result.error = "$card_not_found";
            return result;
        }

        // The caller's raw object is changed so the new PlayerCard starts at qty.
        raw.qty = qty; // player card qty
        pCard = new PlayerCard(raw);
        cards.Add(pCard);
        newone.pCard = pCard;
        newone.card = pCard.card;
        newone.qty = qty;
        result.newCard = newone;
        CheckTriggersGrimoire();
        return result;
    }

    /// <summary>
    /// Passes when the unit exists and, if card_id is above zero, the unit has a skill for that
    /// card.
    /// </summary>
    public WsFallbackData AnyActionCard(int unit_id, int card_id = 0) {
        WsFallbackData result = new() {
            status = true
        };

        PlayerUnit unit = GetUnitById(unit_id);
        if (unit == null) {
            result.status = false;
            result.error = "$unit_not_found";
            return result;
        }
        if (card_id > 0 && unit.GetSkillByCardId(card_id) == null) {
            result.status = false;
            result.error = "$skill_not_found";
            return result;
        }
        return result;
    }

    public WsFallbackData CheckUnitCard(PlayerUnit pUnit) { // already checked pCard stuff
        WsFallbackData result = new() {
            status = true
        };

        if (!units.Contains(pUnit)) {
            result.status = false;
            result.error = "$unit_not_found";
            return result;
        }
        return result;
    }
    
    /// <summary>
    /// The unit must belong to this player; the card work itself is left to the unit.
    /// </summary>
    public WsFallbackData EquipCardGear(PlayerUnit pUnit, Card card) {
        var checkback = CheckUnitCard(pUnit);
        if (!checkback.status) return checkback;
        return pUnit.EquipCardGear(card);
    }

    public WsFallbackData EquipCardClass(PlayerUnit pUnit, Card card, int qty) {
        var checkback = CheckUnitCard(pUnit);
        if (!checkback.status) return checkback;
        return pUnit.EquipCardClass(card, qty);
    }

    public WsFallbackData EquipCardGrimoire(PlayerUnit pUnit, Card card) {
        var checkback = CheckUnitCard(pUnit);
        if (!checkback.status) return checkback;
        return pUnit.EquipCardGrimoire(card);
    }
    public WsFallbackData UnequipCardGeneric(PlayerUnit pUnit, Card card) {
        var checkback = CheckUnitCard(pUnit);
        if (!checkback.status) return checkback;
        return pUnit.UnequipCardGeneric(card);
    }
    
    /// <summary>
    /// The player must own the card and hold at least qty, with qty not negative and the held count
    /// above zero. The card must also have an element, since grimoire actions turn elements into
    /// currency.
    /// </summary>
    public WsFallbackData CheckCardForGrimoireAction(PlayerCard pCard, int qty) {
        Debug.Log($"CheckCardForGrimoireAction({pCard?.name}, {qty})");
        WsFallbackData result = new() {
            status = true
        };

        if (!cards.Contains(pCard)) {
            result.status = false;
            result.error = "$pcard_not_found";
            return result;
        }

        if (pCard.core.qty < qty || qty < 0 || pCard.core.qty <= 0) {
            result.status = false;
            result.error = "$pcard_not_enough";
            return result;
        }

        if (pCard.card.core.element == CoreElement.NONE) {
            result.status = false;
            result.error = "$pcard_not_elemental";
            return result;
        }

        return result;
    }

    /// <summary>
    /// Only the shortfall beyond the free copies is pulled from units, one copy per pass. Each pass
    /// takes it from the unit with the lowest id that still has the card. For example, needing 5
    /// with 3 free unequips 2.
    /// </summary>
    public WsFallbackData UnequipCardsForGrimoireAction(PlayerCard pCard, int qty) {
        Debug.Log($"UnequipCardsForGrimoireAction({pCard?.name}, {qty})");
        WsFallbackData result = new() {
            status = true
        };

        int fromunits = qty - pCard.GetAmountAvailable();
        Debug.Log($"fromunits={fromunits}");
        for (; fromunits > 0; fromunits--) {
            Debug.Log($"fromunits={fromunits}");
            // get units with this card
            var pUnits = units.FindAll(u => u.HasCard(pCard));
            if (pUnits.Count == 0) {
                Debug.Log("fromunits is set but pUnits.Count is zero");
                result.status = false;
                result.error = "$pcard_not_enough";
                return result;
            }
            Debug.Log($"pUnits.Count={pUnits.Count}");
            // sort by lower id unit
            pUnits.Sort((a, b) => a.core.id - b.core.id);
            // do it
            var pUnit = pUnits[0];
            Debug.Log($"pUnit={pUnit?.name}");
            pUnit.UnequipCardGeneric(pCard.card);
        }
        return result;
    }

    /// <summary>
    /// Frees the needed copies from units, credits the element currency with the server's ivalue,
    /// then removes the cards.
    /// </summary>
    public void ApplyDisenchantResult(PlayerCard pCard, int qty, WsFallbackData result) {
        UnequipCardsForGrimoireAction(pCard, qty);
        AddCurrency(result.element.ToCurrency(), result.ivalue);
        RemoveCardAmount(pCard, qty);
    }

    /// <summary>
    /// Each copy of the next rank costs rankUpCost copies of this rank. With a cost of 3, evolving
    /// 2 consumes 6 and adds 2 at rank plus one. The new card is registered in Client.DB's temp
    /// list, and the source copies are removed last.
    /// </summary>
    public WsFallbackData EvolveCard(PlayerCard pCard, int qty) {
        Debug.Log($"EvolveCard({pCard?.name}, {qty})");
        int qtTotal = qty * MyCardsController.rankUpCost.ToInt();
        var result = CheckCardForGrimoireAction(pCard, qtTotal);
        if (!result.status) return result;
        result = UnequipCardsForGrimoireAction(pCard, qtTotal);
        if (!result.status) return result;
        
        DefPlayerCard raw = new DefPlayerCard {
            card_id = pCard.core.card_id,
            rank = pCard.card.rank + 1
        };
        AddCardResult addResult = AddCard(raw, qty);
        result.pCard = addResult.newCard.pCard;
        Client.DB.tempPlayerCards.RegisterEntry(result.pCard);

        if (!addResult.status) {
            result.status = false;
            result.error = addResult.error;
            return result;
        }
        RemoveCardAmount(pCard, qtTotal);
        return result;
    }
    /// <summary>
    /// Drops the card from the list once its quantity reaches zero or below.
    /// </summary>
    private void RemoveCardAmount(PlayerCard pCard, int qtyremove) {
        pCard.core.qty -= qtyremove;
        if (pCard.core.qty <= 0) {
            cards.Remove(pCard);
        }
    }

    #endregion

    #region CURRENCIES
    public void SetCurrencies(List<DefPlayerCurrency> list) {
        if (list == null) return;
        currencies = list.ConvertAll(raw => new PlayerCurrency(raw));
    }

    /// <summary>
    /// Maps the element to its currency before the lookup.
    /// </summary>
    public PlayerCurrency GetCurrency(CoreElement element) {
        return currencies.Find(x => x.currency == element.ToCurrency());
    }

    public PlayerCurrency GetCurrency(GameCurrency currency) {
        return currencies.Find(x => x.currency == currency);
    }
    
    /// <summary>
    /// A currency the player does not have reads as 0.
    /// </summary>
    public int GetCurrencyQty(CoreElement element) {
        return GetCurrency(element)?.core.qty ?? 0;
    }

    public int GetCurrencyQty(GameCurrency currency) {
        return GetCurrency(currency)?.core.qty ?? 0;
    }

    /// <summary>
    /// Creates the currency at 0 on first use; negative qty subtracts with no floor.
    /// </summary>
    public bool AddCurrency(GameCurrency currency, int qty) {
        Debug.Log($"AddCurrency({currency}, {qty})");
        var pCurrency = GetCurrency(currency);
        if (pCurrency == null) {
            pCurrency = new PlayerCurrency(currency, 0);
            currencies.Add(pCurrency);
        }
        pCurrency.core.qty += qty;
        return true;
    }

    #endregion

    #region HANDLE_INPUT
    /// <summary>
    /// The directional action names, the keys currently held in press order, and the held subset
    /// that are directions.
    /// </summary>
    private List<string> keysDir;
    private List<string> pressedKeys;
    private List<string> pressedDirs;
    public ActionsInput.PlayerActions actions;
    
    /// <summary>
    /// Waits for the controls to be ready, then binds each direction's start and cancel and the
    /// Interact perform. Calling it twice would attach duplicate handlers.
    /// </summary>
    private async void SetupActions() {
        var _controls = await Controls.GetWait();
        actions = _controls.actionsInput.Player;
        var map = actions.Get();

        foreach(var key in keysDir) {
            map.FindAction(key).started += _ => ActionStarted(key);
            map.FindAction(key).canceled += _ => ActionCanceled(key);
        }
        string[] performables = {
            "Interact"
        };
        foreach(var key in performables) {
            map.FindAction(key).performed += _ => ActionPerformed(key);
        }
    }

    /// <summary>
    /// Clears held keys and the last move key so no movement carries over after a halt or warp.
    /// </summary>
    public void EmptyKeys() {
        lastMoveKey = null;
        pressedKeys.Clear();
        pressedDirs.Clear();
    }
    
    /// <summary>
    /// Interact tries an NPC across, then a resource across, then a fast-travel point here, and
    /// stops at the first that handles it.
    /// </summary>
    private void ActionPerformed(string action) {
        if (action == "Interact") {
            if (InteractNPCAcross()) return;
            if (InteractResourceAcross()) return;
            if (InteractFastTravelHere()) return;
            return;
        }
    }
    /// <summary>
    /// Cancelling first removes any earlier copy, so a re-pressed key moves to the end and becomes
    /// the newest direction.
    /// </summary>
    private void ActionStarted(string key) {
        ActionCanceled(key);
        pressedKeys.Add(key);
        if (keysDir.Contains(key)) {
            pressedDirs.Add(key);
        }
    }
    private void ActionCanceled(string key) {
        pressedKeys.RemoveAll(d => d == key);
        pressedDirs.RemoveAll(d => d == key);
    }

    Dictionary<string, KeyDir> keyDirs;
    Dictionary<string, KeyDir> dirKeyDir;

    /// <summary>
    /// By default W moves top-left, S down-right, A down-left and D top-right. TOP_RIGHT mode turns
    /// each key one step clockwise, so W becomes top-right.
    /// </summary>
    public void UpdateKeyDirs() {
        var baseMode = SettingsController.directionalMode;

        keyDirs.Clear();
        keyDirs["W"] = KeyDir.TOP_LEFT;
        keyDirs["S"] = KeyDir.DOWN_RIGHT;
        keyDirs["A"] = KeyDir.DOWN_LEFT;
        keyDirs["D"] = KeyDir.TOP_RIGHT;

        if (baseMode == ControlDirectional.TOP_RIGHT) {
            keyDirs.Clear();
            keyDirs["W"] = KeyDir.TOP_RIGHT;
            keyDirs["S"] = KeyDir.DOWN_LEFT;
            keyDirs["A"] = KeyDir.TOP_LEFT;
            keyDirs["D"] = KeyDir.DOWN_RIGHT;
        }
    }

    /// <summary>
    /// Unmapped letters give NONE instead of throwing.
    /// </summary>
    public KeyDir GetKeyDirByLetter(string letter) {
        if (!keyDirs.ContainsKey(letter)) return KeyDir.NONE;
        return keyDirs[letter];
    }
    /// <summary>
    /// Turns a direction code into a KeyDir, then finds the letter mapped to it. Unknown codes
    /// become NONE, which no letter maps to, so "" is returned.
    /// </summary>
    public string GetLetterByDir(string dir) {
        var theDir = dirKeyDir.ContainsKey(dir) ? dirKeyDir[dir] : KeyDir.NONE;
        foreach (KeyValuePair<string, KeyDir> k in keyDirs) {
            if (k.Value == theDir) {
                return k.Key;
            }
        }
        return "";
    }
    /// <summary>
    /// These helpers index keyDirs directly, so the key must be one of the mapped letters.
    /// </summary>
    private bool IsTopLeft(string key) {
        return keyDirs[key] == KeyDir.TOP_LEFT;
    }
    private bool IsDownRight(string key) {
        return keyDirs[key] == KeyDir.DOWN_RIGHT;
    }
    private bool IsDownLeft(string key) {
        return keyDirs[key] == KeyDir.DOWN_LEFT;
    }
    private bool IsTopRight(string key) {
        return keyDirs[key] == KeyDir.TOP_RIGHT;
    }

    /// <summary>
    /// The key of the current run; a new key hides the help message once per change rather than per
    /// step.
    /// </summary>
    string lastMoveKey;

    /// <summary>
    /// movementHalt blocks keyboard and click movement while set. pathMoveDiff is the last step
    /// direction reported to the server.
    /// </summary>
    bool movementHalt;
    Vector3Int pathMoveDiff;
    /// <summary>
    /// Only the most recently pressed direction counts. It is skipped while halted, without a
    /// sprite, or mid-step.
    /// </summary>
    public void CheckDiretionals() {
        if (movementHalt) return;
        if (sprCtrl == null) return;
        // it the sprite is moving, ignore all inputs
        if (sprCtrl.isMoving) return;

        int total = pressedDirs.Count;
        string key;
        if (total > 0) {
            // get last key pressed
            key = pressedDirs[(total - 1)];

            // apply directional mode if needed
            int addX = 0;
            int addY = 0;
            // With the default mapping, W adds 1 to y, S subtracts 1 from y, A subtracts 1 from x
            // and D adds 1 to x; exactly one branch applies per key.
            if (IsTopLeft(key)) {
                addY += 1;
            }
            if (IsDownRight(key)) {
                addY -= 1;
            }
            if (IsDownLeft(key)) {
                addX -= 1;
            }
            if (IsTopRight(key)) {
                addX += 1;
            }

            if (TryMoveCell(addX, addY, key)) return;
        }

        // Reached when no key is held or the move failed. If the sprite was running, the stop is
        // reported to the server, fast travel and facing prompts are checked, and the step
        // direction resets.
        if (sprCtrl.StopRunning()) {
            lastMoveKey = null;
            EndMovementAtCurrentCell();
            CheckInteractAcross();
            pathMoveDiff = new();
        }
    }
    /// <summary>
    /// Facing turns toward the target even when the move then fails, except while gathering.
    /// </summary>
    private bool TryMoveCell(int addX, int addY, string key) {
        Eventor.Get().TriggerEvent(GameEvent.PLAYER_STARTED_MOVING);

        Vector3Int currCell = sprCtrl.cell;
        Vector3Int predCell = new Vector3Int(currCell.x + addX, currCell.y + addY, currCell.z);

        if (gatheringResource == null) { // not allow change face if engaged in gathering
            sprCtrl.SetFacingCell(predCell);
            CheckInteractAcross();
        }


        Vector3Int destCell;
        // A blocked cell is still enterable if a monster stands there and the move is otherwise
        // possible, so walking into a monster starts a fight. Any other block returns false.
        if (!sprCtrl.CanMoveFromAdd(currCell, addX, addY, out destCell)) {
            MCell mcell = GridController.Get().GetMCell(predCell.x, predCell.y);
            if (mcell == null) return false;
            var monster = MapController.Get().monsters?.Find(m => m.sprCtrl.cell == mcell.cell);
            if (monster == null) return false;
            // cant continue, cell is going to be occupied anyway
            if (!sprCtrl.CanMoveFromTo(currCell, predCell, predCell)) {
                return false;
            }
            // can continue!
            destCell = mcell.cell;
        }
        // at this point, theres some space. 
        // but if we are gathering stuff, stop and ask to try again
        if (gatheringResource != null) {
            // Moving while gathering cancels the gather and reports failure, so this key press
            // does not move the player.
            CancelGathering(false);
            return false;
        }
        // start + record
        sprCtrl.GetMap();
        // The destination's tilemap is looked up so the movement uses the right layer.
        Tilemap tilemap = GridController.Get().GetTilemapByCell(destCell);
        sprCtrl.ExecMovement(destCell, tilemap);

        // maybe trigger interact?
        CheckInteractAcross();

        if (key != lastMoveKey) {
            HideHelpMessage("started moving");
            lastMoveKey = key;
        }
        return true;
    }

    #endregion

    /// <summary>
    /// Places the sprite, restores input, clears stale battle flags on units, records the map as
    /// visited and re-runs every unlock check.
    /// </summary>
    public void EnterMap() {
        MapController.Get().PlacePlayer(this, false);
        CanvasController.Settings().SetPlayer(this);
        RestoreStep();
        UnsetUnitsBattle();
        AddCurrentMap();
        CheckAllTriggers();
    }

    /// <summary>
    /// Re-runs every unlock and tutorial check from current data, so panels opened earlier stay
    /// open after a map change.
    /// </summary>
    private void CheckAllTriggers() {
        // trigger all checks stuff based on player core vars
        CheckTriggersInventory();
        CheckTriggersGrimoire();
        CheckTriggersQuestLog();
        CheckTriggersProfessions();
        CheckTriggersAlphaTasks();
        CheckTriggersCashShop();
        CheckTriggersAvatars();
    }
    /// <summary>
    /// Compares only the map id with the server's. A mismatch logs both positions, halts input and
    /// warps to the server's map and cell, then returns false.
    /// </summary>
    public async Task<bool> SafecheckPosition() {
        var current_map = core.current_map;
        var current_cell = core.current_cell;
        var pos = await WorldService.GetPosition();
        if (current_map == pos.map_id) {
            return true;
        }
        var ds = "Current map="+current_map+" cell="+current_cell;
        Debug.LogError(ds);
        ds = "Server map="+pos.map_id+" cell="+pos.cell;
        Debug.LogError(ds);

        HaltStep();
        WarpPlayer(pos.map_id, pos.cell, "safecheck");
        return false;
    }
    /// <summary>
    /// Clears the halt before loading the scene of core.current_map.
    /// </summary>
    public void GoToCurrentMap() {
        Debug.Log("GoToCurrentMap() "+core.current_map);
        movementHalt = false;
        ChangeMapSceneTo(core.current_map);
    }
    #region INTEND_TO_MOVE
    /// <summary>
    /// Runs on every cell change. While a path is being followed, portals and monsters are left to
    /// TryInteractMCell at the path's end. Portals are checked before monsters.
    /// </summary>
    public void CheckCurrenctStep() {
        core.current_cell = sprCtrl.cell;
        if (this.sprCtrl.isPathMoving) {
            return;
        }
        MapController mapCtrl = MapController.Get();
        // check for portals
        Portal portal = mapCtrl.portals?.Find(p => p.core.source_cell == core.current_cell);
        if (portal != null && portal.isWorking) {
            TryActivatePortal(portal);
            return;
        }
        // check for monsters? (only on dungeons they move/spawn)
        MapMonster monster = mapCtrl.monsters?.Find(m => m.sprCtrl.cell == core.current_cell);
        if (monster != null) {
            TryStartBattle(monster);
            return;
        }
    }
    #endregion

    #region DUNGEON_MONSTERS
    /// <summary>
    /// Only in dungeons do the monsters turn to face the player's new cell.
    /// </summary>
    private void MakeDungeonsMonstersFaceMe() {
        MapController mapCtrl = MapController.Get();
        if (!mapCtrl.isDungeon) return;
        Vector3Int me = this.sprCtrl._mcell.Get().cell;
        mapCtrl.monsters.ForEach(monster => {
            monster.sprCtrl.SetFacingCell(me);
        });
    }
    #endregion

    #region INTERACT_NPC
    /// <summary>
    /// Runs the NPC script and hides the help prompt when an NPC is across.
    /// </summary>
    private bool InteractNPCAcross() {
        MapController mapCtrl = MapController.Get();
        NPC npc = mapCtrl.GetNPCAcross(sprCtrl);
        if (npc != null) {
            HideHelpMessage("action performed on npc");
            npc.RunScript();
            return true;
        }
        return false;
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Stops input and movement together. Halts run audio, clears held keys, stops the sprite and
    /// suspends controls; RestoreStep undoes it.
    /// </summary>
    public void HaltStep() {
        Debug.Log("HaltStep()");
        movementHalt = true;
        AudioController.Get().StopRunning();
        EmptyKeys();
        sprCtrl.Stop();
        Controls.Get().SetMode(ControlsMode.SUSPENDED);
        pathMoveDiff = new();
    }

    /// <summary>
    /// Reports the final cell and facing, then may open fast travel if standing on a point.
    /// </summary>
    public void EndMovementAtCurrentCell() {
        WorldService.MovementEnded(sprCtrl.cell, sprCtrl.facing);
        CheckFastTravelHere(true);
    }

    /// <summary>
    /// Only does anything on a fast-travel cell. With interact set it tries to open or activate the
    /// point directly; otherwise it shows a prompt to use or activate it.
    /// </summary>
    public void CheckFastTravelHere(bool interact = false) {
        if (!MapController.Get().IsFastTravel(sprCtrl)) {
            return;
        }
        var dsmode = IsFastTravelActive() ? "use" : "activate";
        if (interact && InteractFastTravelHere()) {
            return;
        }
        ShowHelpMessage("$press_interact@$fasttravel_interact_"+dsmode);
    }

    // used on warps (for example, elevators with a number picker)
    public void CancelWarp() {
        // Saves the current cell and facing to the server before handing input back.
        CanvasController.Overlay().HideOverlay();
        WorldService.MovementEnded(core.current_cell, core.map_facing); // to save last pos
        RestoreStep();
    }

    /// <summary>
    /// Clears the halt, removes the UI and suspended modes, and fades out the overlay.
    /// </summary>
    public void RestoreStep() {
        movementHalt = false;
        Controls.Get().UnsetMode(ControlsMode.UI);
        Controls.Get().UnsetMode(ControlsMode.SUSPENDED);
        CanvasController.Overlay().FadeOverlay(0,null,-1);
    }

    // collides and find a way to the destination
    // could become anywhere as it happens the collisions
    public void SmartMoveTo(Vector3Int coords) {
        // Clicking while halted is ignored, and an active gather is cancelled before moving.
        if (movementHalt) {
            Debug.Log("Cant SmartMoveTo "+coords+", movement is halted");
            return;
        }
        if (gatheringResource != null) {
            CancelGathering(false);
        }
        HideHelpMessage("smart moving to");

        SpriteController sprCtrl = this.sprCtrl;
        // A null path falls back to DumbMoveTo; an empty path means the player is already on the
        // target, so only the interaction runs.
        List<Vector3Int> path = PathFinder.GetPath(sprCtrl, coords); // assume max steps = 7
        if (path == null) {
            DumbMoveTo(coords);
            return;
        }
        if (path.Count > 0) {
            Eventor.Get().TriggerEvent(GameEvent.PLAYER_STARTED_MOVING);
            sprCtrl.ExecPath(path, false, () => {
                // check if should interact with something
                TryInteractMCell(coords);
            },coords);
        } else {
            // same cell
            TryInteractMCell(coords);
        }
    }

    // quick movement useful for level transitions (incredibly unoptmized in map scenarios)
    public void DumbMoveTo(Vector3Int coords) {
        // Builds a path one cell at a time toward the target. Each step moves one along x or y
        // toward it, picked at random when both are legal, and building stops when neither is.
        // From (0,0) to (2,1), the first step is (1,0) or (0,1).
        if (movementHalt) {
            Debug.Log("Cant DumbMoveTo "+coords+", movement is halted");
            return;
        }
        HideHelpMessage("dumb moving to");

        SpriteController sprCtrl = this.sprCtrl;
        Vector3Int currCell = sprCtrl.effectiveCell;
        List<Vector3Int> path = new List<Vector3Int>();

        bool ok = true;

        // The loop ends at the target or once no step toward it is possible, so the path may stop
        // short.
        while(currCell != coords && ok) {
            ok = false;

            int dirx = 0;
            int diry = 0;

            int diffx = coords.x - currCell.x;
            int diffy = coords.y - currCell.y;

            if (diffx != 0) {
                dirx = diffx / Math.Abs(diffx); // div per module....... gets sign
            }
            if (diffy != 0) {
                diry = diffy / Math.Abs(diffy);
            }

            var opts = new List<Vector3Int>();
            
            Vector3Int destCell;
            if (diffx != 0 && sprCtrl.CanMoveFromAdd(currCell, dirx, 0, out destCell)) opts.Add(destCell);
            if (diffy != 0 && sprCtrl.CanMoveFromAdd(currCell, 0, diry, out destCell)) opts.Add(destCell);

            if (opts.Count > 0) {
                // The random choice gives varied paths to the same target.
                var sel = opts.GetRandom();
                path.Add(sel);
                ok = true;
                currCell = sel;
            }
        }
        if (path.Count > 0) {
            Eventor.Get().TriggerEvent(GameEvent.PLAYER_STARTED_MOVING);
            sprCtrl.ExecPath(path, false, () => {
                // check if should interact with something
                TryInteractMCell(coords);
            });
        } else {
            // failsafe
            TryInteractMCell(coords);
        }
    }
    /// <summary>
    /// Faces the target, then acts by Manhattan distance. At two or more nothing happens. At one or
    /// zero an NPC script runs and gathering starts on a resource. Only at zero are portals,
    /// monsters and fast travel checked.
    /// </summary>
    public void TryInteractMCell(Vector3Int coords) {
        SpriteController sprCtrl = this.sprCtrl;
        sprCtrl.SetFacingCell(coords);
        HideHelpMessage("trying interact mcell");

        // interact events that can happen in the middle
        MapController mapCtrl = MapController.Get();
        var diffx = Mathf.Abs(coords.x - sprCtrl.cell.x);
        var diffy = Mathf.Abs(coords.y - sprCtrl.cell.y);

        // For example, a target at (+1, +1) is distance 2, so nothing is triggered.
        if (diffx+diffy > 1) {
            // no more interaction - its at least 2-cells of distances
            return;
        }
        NPC npc = mapCtrl.GetNPC(coords);
        if (npc != null) {
            npc.RunScript();
        }
        MapResource mapRes = mapCtrl.GetResourceAt(coords, true);
        if (mapRes != null) {
            StartGathering(mapRes);
        }
        
        // distance is one cell
        // hitting a portal/monster/item?
        if (diffx+diffy > 0) {
            return;
        }
        // no interaction!!!! ON the cell, but before moving
        // dumb movement ignores these!
        Portal portal = mapCtrl.portals
            ?.Find(p => p.core.source_cell == coords);
        if (portal != null && portal.isWorking) {
            TryActivatePortal(portal);
            return;
        }
        MapMonster monster = mapCtrl.monsters
            ?.Find(m => m.sprCtrl.cell == coords);
        if (monster != null) {
            TryStartBattle(monster);
            return;
        }
        InteractFastTravelHere();
    }

    /// <summary>
    /// The given from is replaced with the sprite's current cell. Jumps larger than one cell on x
    /// or y are ignored. The server is told only when the step direction changes or z moves, so
    /// (3,4) to (4,4) then (4,4) to (5,4) sends one message.
    /// </summary>
    private void PathMovingChanged(Vector3Int from, Vector3Int to) {
        from = sprCtrl.cell; // shabby

        var diff = to - from;
        var moduleX = Math.Abs(diff.x);
        var moduleY = Math.Abs(diff.y);
        
        if (moduleX > 1 || moduleY > 1) return;

        if (diff != pathMoveDiff || diff.z != 0) {
            WorldService.MovementStarted(from, to);
            pathMoveDiff = diff;
        }
    }
    #endregion

    #region INTERACT_KEY

    /// <summary>
    /// A resource across takes precedence over an NPC. A resource whose profession level is too low
    /// shows the required level as an error instead of the gather prompt.
    /// </summary>
    private void CheckInteractAcross() {
        MapController mapCtrl = MapController.Get();
        NPC npc = mapCtrl.GetNPCAcross(sprCtrl);
        MapResource res = mapCtrl.GetResourceAcross(sprCtrl, true);
        if (res != null) {
            int resource_id = res.resource.id;
            var pprofession = GetProfessionByResourceId(resource_id);
            if (pprofession != null && !CanGather(resource_id)) {
                var pr = pprofession.GetProfessionResource(resource_id);
                ShowHelpMessage($"$profession_level_required@{pprofession.name}@{pr.level}", HelpMessageType.ERROR);
                return;
            }
            ShowHelpMessage("$press_interact@$interact_gather");
            return;
        }
        else if (npc != null) {
            ShowHelpMessage("$press_interact@$interact_talk");
            return;
        }
    }

    /// <summary>
    /// Messages are passed through Translate before display, and nothing happens when no help
    /// message UI exists.
    /// </summary>
    private void ShowHelpMessage(string message, HelpMessageType type = HelpMessageType.NORMAL) {
        HelpMessage helpMessage = CanvasController.HelpMessage();
        if (helpMessage != null) {
            helpMessage.Show(message.Translate(), type);
        }
    }
    /// <summary>
    /// The reason string is not used in the body.
    /// </summary>
    public void HideHelpMessage(string reason) {
        HelpMessage helpMessage = CanvasController.HelpMessage();
        if (helpMessage != null) {
            helpMessage.Hide();
        }
    }
    /// <summary>
    /// On a fast-travel cell, an active point opens the travel window and an inactive one is
    /// activated through the map controller. Either way the interaction counts as handled.
    /// </summary>
    public bool InteractFastTravelHere() {
        MapController mapCtrl = MapController.Get();
        if (mapCtrl.IsFastTravel(sprCtrl)) {
            if (IsFastTravelActive()) {
                HideHelpMessage("opening fasttravel window");
                CanvasController.FastTravel().OpenWindow();
            } else {
                mapCtrl.ActivateFastTravel();
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Reads the fast-travel flag from the current map's record; an unvisited map counts as
    /// inactive.
    /// </summary>
    public bool IsFastTravelActive() {
        var map = this.maps.Find(x => x.core.map_id == core.current_map);
        if (map == null) return false;
        return map.core.fast_travel;
    }
    /// <summary>
    /// Only marks maps already recorded; unknown ids are ignored.
    /// </summary>
    public void ActivateFastTravel(int map_id) {
        var map = this.maps.Find(x => x.core.map_id == map_id);
        if (map == null) return;
        map.core.fast_travel = true;
    }
    /// <summary>
    /// A resource across that cannot be gathered still returns true, so Interact stops here rather
    /// than falling through to fast travel.
    /// </summary>
    private bool InteractResourceAcross() {
        MapResource res = MapController.Get().GetResourceAcross(sprCtrl, true);
        if (res != null && res.gathered == false) {
            if (!CanGather(res.resource.id)) return true;
            HideHelpMessage("started gathering resource");
            StartGathering(res);
            return true;
        }
        return false;
    }
    /// <summary>
    /// The resource being gathered and its floating progress bar; both are null when idle.
    /// </summary>
    MapResource gatheringResource;
    SliderControlller gatheringBar;

    /// <summary>
    /// Gathering starts only when nothing else is being gathered, the profession level allows it,
    /// and CheckResource passes.
    /// </summary>
    private async void StartGathering(MapResource mapResource) {
        int resource_id = mapResource.resource.id;
        if (gatheringResource != null) return; // do nothing already doing stuff...

        if (!CanGather(resource_id)) return;

        var result = CheckResource(mapResource.core.id);
        if (!result.status) return;

        int time = mapResource.gatherTime;

        var pProf = GetProfessionByResourceId(resource_id);
        if (pProf != null) {
            var pr = pProf.GetProfessionResource(resource_id);
            if (pr.level > pProf.core.level) return; // level too high to gather it
            // Profession resources replace the default time with gather × 1000, so 2.5 gives 2500.
            time = UnityEngine.Mathf.FloorToInt(pr.gather * 1000);
            var profDef = Client.DB.profession.Find(x => x.id == pProf.core.profession_id);
            AudioController.Get().StartGathering(profDef.code);
        }
    
        ShowGathering(mapResource);
        // The resource is recorded before the await, so a second call during the request returns
        // early.
        gatheringResource = mapResource;
        gatheringBar = UIX.ShowFloatingGatheringBar(mapResource, time);

        // A server refusal cancels the gather and passes the payload to FallbackData to resync
        // local state.
        result = await WorldService.GatherResource(mapResource.core.id);
        if (!result.status) {
            CancelGathering(false);
            FallbackData(result);
        }
    }

    /// <summary>
    /// Adds each loot item with chat output and a floating icon at the resource's cell, then ends
    /// the gather as completed.
    /// </summary>
    public void CompleteGathering(int map_resource_id, List<PlayerThingAmount> addedItems) {
        var mapRes = MapController.Get().GetResourceById(map_resource_id);
        foreach(var item in addedItems) {
            AddItem(item.item_id, item.amount, true, mapRes.mcell.cell, item.player_item_id);
        }
        CancelGathering(true);
    }
    /// <summary>
    /// Clears the gathering state whether the gather finished or was cut short; completed only
    /// changes the audio and bar handling.
    /// </summary>
    private void CancelGathering(bool completed) {
        StopGathering();
        AudioController.Get().StopGathering(completed);
        gatheringBar?.Remove(completed);
        gatheringResource = null;
        gatheringBar = null;
    }
    /// <summary>
    /// Cancels only when the given resource is the one being gathered.
    /// </summary>
    public void CancelGatheringIf(MapResource resource) {
        if (gatheringResource == resource) {
            CancelGathering(false);
        }
    }
    /// <summary>
    /// Fails when the resource is missing, already gathered or being gathered. It also fails when
    /// every loot item is at its inventory cap.
    /// </summary>
    private WsFallbackData CheckResource(int map_resource_id) {
        WsFallbackData result = new () { status = true };
        MapResource mapResource = MapController.Get().GetResourceById(map_resource_id);
        if (mapResource == null) {
            return result.SetError("$resource_not_found");
        }
        if (mapResource.gathered) {
            return result.SetError("$resource_already_gathered");
        }
        if (mapResource.gathering) {
            return result.SetError("$resource_already_gathering");
        }

        // A loot entry stays open when its item has no cap (0) or the player holds less than the
        // cap. With a cap of 10 and 10 held, that entry is closed.
        var openLootIndex = mapResource.resource.loot.FindIndex(x => {
            int max = x.item.core.max_inventory;
            if (max != 0) {
                var pItem = GetItemByItemId(x.item_id);
                if (pItem != null && pItem.core.qty >= max) {
                    return false;
                }
            }
            return true;
        });
        if (openLootIndex == -1) {
            return result.SetError("$resource_max_inventory");
        }
        return result;
    }

    #endregion

    #region INSTANCE_LOG    
    /// <summary>
    /// Resets the list and merges through AddDungeon, so duplicate ids keep the last one.
    /// </summary>
    public void SetInstances(List<InstanceProgress> list) {
        instances = new ();
        list.ForEach(AddDungeon);
    }

    /// <summary>
    /// Replaces an entry with the same id in place; otherwise appends.
    /// </summary>
    public void AddDungeon(InstanceProgress progress) {
        int i = instances.FindIndex(x => x.core.id == progress.core.id);
        if (i != -1) {
            instances[i] = progress;
            return;
        }
        instances.Add(progress);
    }

    #endregion

    #region TELEPORT_SCROLL
    /// <summary>
    /// Re-reads the item by id so a stale reference cannot be used. The definition must allow
    /// teleporting, and then one scroll is consumed without chat output.
    /// </summary>
    public WsFallbackData UseTeleportScroll(PlayerItem pItem) {
        WsFallbackData result = new() {
            status = true
        };
        pItem = GetItemById(pItem.core.id);
        if (pItem == null) {
            return result.SetError("$item_not_found");
        }
        DefItem iCore = pItem.item.core;
        if (!iCore.canTeleport) {
            return result.SetError(iCore.teleportError);
        }
        RemoveItemQty(pItem.core.id, 1);
        return result;
    }
    #endregion

    /// <summary>
    /// Halts input and saves the position before asking the server. Success records any dungeon
    /// progress and warps through the portal. The redirects either open the avatar picker or ask to
    /// leave the dungeon.
    /// </summary>
    public async void TryActivatePortal(Portal portal, int avatar_id = 0, int player_unit_id = 0, bool leave_dungeon = false, bool story_mode = false) {
        HaltStep();
        WorldService.MovementEnded(sprCtrl.cell, sprCtrl.facing);

        Overlay cOverlay = CanvasController.Overlay();
        await cOverlay.FadeOverlay(0.5f,"$activating_portal...", 0.3f);
        var serverPortal = await WorldService.CheckPosition("portal", portal.core.id, avatar_id, player_unit_id, leave_dungeon, story_mode);
        if (serverPortal.status) { // OK
            if (serverPortal.instance_progress != null) {
                AddDungeon(serverPortal.instance_progress);
            }
            WarpPlayer(portal);
            return;
        }
        if (serverPortal.redirect == "select_avatar") {
            // dungeon = true means thats a dungeon, bring the avatar select window!
            cOverlay.HideOverlay();
            AvatarDungeonController avatarSelect = CanvasController.AvatarDungeon();
            avatarSelect.OpenWindow();
            avatarSelect.SetPortal(portal);
            avatarSelect.SetSpawns(serverPortal.dungeon_spawns);

        } else if (serverPortal.redirect == "leave_dungeon") {
            // Declining restores input; confirming asks again with leave_dungeon set.
            var confirmed = await ModalController.Get().WaitConfirm("$leave_dungeon", "$leave_dungeon_description");
            if (!confirmed) {
                CancelWarp();
                return;
            }
            TryActivatePortal(portal, 0, 0, true, false);
            
        } else {
            cOverlay.HideOverlay();
            await ModalController.Get().WaitAlert("$activate_portal_failed", serverPortal.error);
            RestoreStep();
        }
    }

    /// <summary>
    /// Halts input and fades in before the server call. The local gold deduction and the warp
    /// happen only after the server accepts.
    /// </summary>
    public async void TryActivateFastTravel(FastTravelEntry entry) {
        HaltStep();
        
        Overlay cOverlay = CanvasController.Overlay();
        await cOverlay.FadeOverlay(1,"$fasttravel_ui_starting", 0.3f);
        var result = await WorldService.UseFastTravel(entry.map.id);
        if (result.status) {
            // The travel cost is taken locally and shown in chat; it is not re-read from the
            // server.
            AddGold(-entry.travelCost, true);
            WarpPlayer(entry.map.id, entry.map.warp_cell, "fasttravel");
        } else {
            cOverlay.HideOverlay();
            await ModalController.Get().WaitAlert("$fasttravel_ui_failed", result.error);
            RestoreStep();
        }
    }

    /// <summary>
    /// Portals that are not working do nothing.
    /// </summary>
    private void WarpPlayer(Portal portal) {
        if (portal.isWorking) {
            WarpPlayer(portal.core.target_map, portal.core.target_cell, "portal");
        }
    }

    /// <summary>
    /// Clears held keys and fades to black. It keeps the current facing for the next scene, then
    /// updates the core map and cell before loading, so the new scene reads the destination.
    /// </summary>
    public async void WarpPlayer(int map_id, Vector3Int cell, string mode) {
        EmptyKeys();
        await CanvasController.Overlay().FadeOverlay(1, "$changing_map...", 0.3f);
        // new map, so save the facing so the nextMap can render in
        // correct face / idle animation from the start
        lastFacing = sprCtrl?.facing;
        core.current_cell = cell;
        core.current_map = map_id;
        ChangeMapSceneTo(map_id);
    }

    /// <summary>
    /// Music changes only when the map is known. The scene path is Scenes/Maps/{id} for overworld
    /// maps; for dungeon maps it is Scenes/Dungeons/{code}/{id}, or Scenes/Dungeons/{id} when the
    /// dungeon is unknown.
    /// </summary>
    public void ChangeMapSceneTo(int map_id) {
        Debug.Log($"ChangeMapSceneTo({map_id})");
        DefMap map = Client.DB.map.Find(x => x.id == map_id);
        if (map == null) {
            Debug.Log("could not find map on DB");
        }
        Debug.Log($"id={map?.id}, name={map?.name}, dungeon_id={map?.dungeon_id}");

        AudioController music = AudioController.Get();
        if (map != null) {
            if (map.music_code == MusicCode.NONE) {
                music.FadeOutMusic(1f);
            } else {
                music.ChangeMusic(map.music_code, true, 1f);
            }
        }
        music.StopRunning(); // just in case

        string folder = "Maps";
        if (map != null && map.dungeon_id != 0) {
            folder = "Dungeons";
            var refi = Client.DB.dungeon.Find(x => x.id == map.dungeon_id);
            if (refi != null) {
                folder += "/"+refi.code;
            }
        }
        Debug.Log("folder="+folder);
        SceneManager.LoadScene($"Scenes/{folder}/{map_id}");
    }

    /// <summary>
    /// Halts input and shows the battle overlay; used before asking the server to start a fight.
    /// </summary>
    public async Task PreBattle() {
        HaltStep();
        await CanvasController.Overlay().FadeOverlay(1,"$preparing_battle...", -1);
    }

    /// <summary>
    /// The monster id is checked with the server. A battle action with success loads the battle;
    /// anything else alerts and restores input.
    /// </summary>
    public async void TryStartBattle(MapMonster monster) {
        await PreBattle();
        var rMonster = await WorldService.CheckPosition("monster", monster.core.id, 0, 0, false, false);
        if (rMonster.action == "battle" && rMonster.status) {
            GoBattle(rMonster.id);
        } else {
            BattleFailed(rMonster.error);
        }
    }

    /// <summary>
    /// Waits for the alert to close before handing input back.
    /// </summary>
    public async void BattleFailed(string error) {
        // REMEMBER: initial preload => we are already on the map scene, but Hiding overlays and modals
        await ModalController.Get().WaitAlert("$start_battle_failed", error);
        RestoreStep();
    }

    /// <summary>
    /// Starts battle music, stops run audio, tags logs with the battle id and loads the battle
    /// scene.
    /// </summary>
    public async void GoBattle(string battle_id) {
        await CanvasController.Overlay().FadeOverlay(1, "$loading_battle...", -1);
        AudioController audioCtrl = AudioController.Get();
        audioCtrl.ChangeMusic(MusicCode.BATTLE_GENERIC_001, true, 3f);
        audioCtrl.StopRunning();
        Logz.TrySetBattle(battle_id);
        SceneManager.LoadScene("Scenes/Battle");
    }

    /// <summary>
    /// Halts input and shows the joining overlay.
    /// </summary>
    public async Task ShowJoiningBattleOverlay() {
        HaltStep();
        await CanvasController.Overlay().FadeOverlay(1, "$joining_battle...", -1);
    }


    /// <summary>
    /// Outcome of the last battle, kept here for reading after returning from the battle scene.
    /// </summary>
    bool lastBattleResult;
    public bool GetLastBattleResult() {
        return lastBattleResult;
    }
    public void SetLastBattleResult(bool flag) {
        lastBattleResult = flag;
    }
}
