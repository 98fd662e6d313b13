using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

public class MapController : MonoBehaviour
{
    public int map_id;
    public DefMap core;
    private GridController gCtrl;
    private bool loaded;
    static MapController _this;
    private ActionsInput.MapActions actions;

    List<Player> players = new List<Player>();
    public List<MapMonster> monsters = new List<MapMonster>();
    List<Vector3Int> lastAggro = new List<Vector3Int>();
    public List<Portal> portals = new List<Portal>();
    public List<MapResource> resources = new List<MapResource>();
    List<MapResource> fadingResources = new List<MapResource>();
    List<NPC> npcs = new List<NPC>();

    public static MapController Get()
    {
        return _this;
    }

    private void Awake()
    {
        _this = this;
        gCtrl = GridController.Get();
        map_id = gCtrl.map_id;
        core = Client.DB.map.Find(x => x.id == map_id);
    }
    
    private void OnEnable()
    {
    }
	
	async void Start()
    {
        // force POSITIVE on first position check, to avoid problems with nearby portals
        if (!await MyPlayer.Get().SafecheckPosition())
        {
            UIX.SetLoading("safecheck position failed");
            return;
        }

        CanvasController.ZoneTitle().SetMap(core);
        UIX.SetLoading("$loading_players...");
        await LoadPlayers();
        UIX.SetLoading("$loading_monsters...");
        await LoadMonsters();
        UIX.SetLoading("$loading_npcs...");
        await LoadNPCs();
        UIX.SetLoading("$loading_resources...");
        await LoadResources();
        UIX.SetLoading("$loading_portals...");
        await LoadPortals();
        
        UIX.SetLoading("$entering_map...");
        MyPlayer.Get().EnterMap();

        UIX.SetLoading("$have_fun!");
        CanvasController.Overlay().FadeOverlay(0);

        SetupActions();
        EnableCommands();
        CanvasController.Chat().Show();
        CanvasController.Party().SetupPartyMap();
        CanvasController.ZoneTitle().Show();
        CanvasController.Get().GetComponentInChildren<BroadcastController>(true).CheckAlert();

        CheckBattleStatus();

        TutorialController.Trigger(TutxTrigger.MAP_LOADED);
        if (map_id != 4 && map_id != 10) // not Nucleo, not Summercity
        {
            TutorialController.Trigger(TutxTrigger.WILDERNESS_LOADED);
        }

        loaded = true;
    }  

    private void OnDestroy()
    {
        _this = null;
    }

    async void SetupActions ()
    {
        var controls = await Controls.GetWait();
        actions = controls.actionsInput.Map;
        actions.MyUnits.performed += context => CanvasController.Units().OpenWindow();
        actions.MyInventory.performed += context => CanvasController.Inventory().OpenWindow();
        actions.MyCards.performed += context => CanvasController.MyCards().OpenWindow();
        actions.WorldMap.performed += context => CanvasController.WorldMap().OpenWindow();
        actions.Professions.performed += context => CanvasController.Professions().OpenWindow();
        actions.AlphaTasks.performed += context => CanvasController.AlphaTasks().OpenWindow();
        actions.QuestLog.performed += context => CanvasController.QuestLog().OpenWindow();
        actions.PVP.performed += context => CanvasController.PVPArena().OpenWindow();
        actions.Avatars.performed += context => CanvasController.Avatar().OpenWindow();

        actions.Enter.performed += context => CanvasController.Chat().FocusChat();
        actions.Cancel.performed += context => OnCancelPerformed();
    }

    public void EnableCommands()
    {
        Controls.Get().SetMode(ControlsMode.MAP, true);
    }

    public void DisableCommands()
    {
        Controls.Get().UnsetMode(ControlsMode.MAP);
    }

    void OnCancelPerformed()
    {
        #if UNITY_EDITOR
        Debug.Log("MapController.OnCancelPerformed()");
        #endif

        if (RightClickMenuController.Get().CloseWindow())
        {
            return;
        }

        // close current tutorial
        if (CanvasController.Tutorial().TryClosingCurrentTutorial())
        {
            return;
        }

        CanvasController.Settings().OpenWindow();
    }

    async Task LoadPlayers()
    {
        var data = await WorldService.LoadPlayers();
        if (!data.status)
        {
            return;
        }
        foreach (Player p in data.players)
        {
            SpawnPlayer(p, false);
        }
        ChatController.UpdateCountChannel("1", players);
        ChatController.UpdateCountChannel("2", data.global);
    }

    public void SpawnPlayer (Player player, bool fade)
    {
        // already exists, no need to create
        if (GetPlayerById(player.core.id) != null)
        {
            return;
        }
        PlacePlayer(player, fade);
        players.Add(player);

        if (fade)
        {
            ChatController.UpdateCountChannel("1", players);
        }
    }

    public async void DespawnPlayer(JToken entry)
    {
        var id = (int)entry["pid"];
        var player = GetPlayerById(id);
        if (player == null)
        {
            return;
        }

        await player.sprCtrl.Despawn(true);
        players.Remove(player);
        ChatController.UpdateCountChannel("1", players);
    }

    void UpdateMapPlayers ()
    {
        ChatController.UpdateCountChannel("1", players.ConvertAll<string>(p => p.core.charname));
    }

    public void PlacePlayer (Player player, bool fade)
    {
        player.CreateSprite(fade);
    }

    public Player GetPlayerById (int id)
    {
        var myPlayer = MyPlayer.Get();
        if (id == myPlayer.core.id)
        {
            return myPlayer;
        }
        return players.Find(p => p.core.id == id);
    }
    
    Player GetPlayerByMCell (MCell mcell, bool includeSelf = false)
    {
        var myPlayer = MyPlayer.Get();
        if (includeSelf && myPlayer.isAtCell(mcell.cell))
        {
            return myPlayer;
        }
        return players.Find(p => p.isAtCell(mcell.cell));
    }

    void ShowPlayerRightClickMenu (Player player)
    {
        var rootCtrl = RightClickMenuController.Get();
        rootCtrl.ResetItems();
        rootCtrl.AddItem("$rc_invite", "pictoicon_friend", () => OnClickInvitePlayer(player), true, "dark");
        rootCtrl.AddItem("$rc_whisper", "pictoicon_chat_1", () => OnclickWhisperPlayer(player), false, "dark");
        rootCtrl.AddItem("$rc_trade", "pictoicon_scale", () => OnClickTradePlayer(player), true, "dark");
        rootCtrl.AddItem("$rc_duel", "pictoicon_battle", () => OnClickDuelPlayer(player), true, "dark");
        rootCtrl.ShowAtCell(player.sprCtrl.cell);
    }

    public void ShowPlayerRightClickMenu(DBPlayer playerCore)
    {
        var player = GetPlayerById(playerCore.id);
        if (player != null)
        {
            ShowPlayerRightClickMenu(player);
        }
    }

    void OnclickWhisperPlayer (Player player)
    {
    }

    void OnClickInvitePlayer (Player player)
    {
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION, false);
        PartyService.SendPartyInvite(player);
    }

    void OnClickTradePlayer (Player player)
    {
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION, false);
        Debug.Log("OnClickTradePlayer() " + player.core.charname);
        TradeService.Invite(player);
    }

    void OnClickDuelPlayer (Player player)
    {
        AudioController.Get().PlayUISound(UISoundCode.CLICK_ACTION, false);
        DuelService.SendDuelInvite(player);
    }

    public void UpdatePlayerCore (DBPlayer core)
    {
        var player = GetPlayerById(core.id);
        if (player == null)
        {
            return;
        }
        player.EquipHat(core.hat_id);
        player.EquipFace(core.face_id);
        player.EquipBack(core.cloak_id);
        player.EquipChest(core.chest_id);
        player.EquipLegs(core.legs_id);
    }

    async Task LoadMonsters()
    {
        var data = await WorldService.LoadMonsters();
        if (!data.status)
        {
            return;
        }
        CanvasController.ZoneTitle().SetLevels(data.level_min, data.level_max);
        foreach (DefMapMonster m in data.monsters)
        {
            SpawnMonster(m, false);
        }
    }

    public MapMonster SpawnMonster (DefMapMonster data, bool fade)
    {
        var prev = monsters.Find(x => x.core.id == data.id);
        if (prev != null)
        {
            DespawnMonster(prev);
        }
        var monster = new MapMonster(data);
        monster.CreateSprite(fade);
        monsters.Add(monster);
        return monster;
    }

    public void RefreshMonsters ()
    {
        monsters.ForEach(m =>
        {
            m.Refresh();
        });
    }

    public void DespawnMonster (JToken entry)
    {
        var id = (string)entry["mid"];
        var monster = GetMonster(id);
        DespawnMonster(monster);
    }

    public void DespawnMonster (MapMonster monster)
    {
        if (monster == null)
        {
            return;
        }
        monsters.Remove(monster);
        monster.sprCtrl.Despawn(true);
    }

    MapMonster GetMonster (string id)
    {
        return monsters.Find(m => m.core.id == id);
    }

    public bool AnyMonster ()
    {
        return monsters.Count > 0;
    }
    
    public void MoveMonster (string id, Vector3Int source, Vector3Int target)
    {
        if (map_id <= 0 || !loaded || !gCtrl.loaded || gCtrl.mcells.Count == 0)
        {
            return;
        }
        var monster = GetMonster(id);
        if (monster == null)
        {
            return;
        }
        monster.sprCtrl.SetByCell(source, true, true);
        monster.sprCtrl.StartTileMoving(target);
    }

    async Task LoadPortals()
    {
        var data = await WorldService.LoadPortals();
        if (!data.status)
        {
            Debug.LogError("Failed to load portals. " + data.error);
            return;
        }

        portals.Clear();
        var grid = GameObject.Find("Grid");
        foreach (var pdata in data.portals)
        {
            var obj = UIX.Add("Prefabs/Maps/BasicPortal", grid);
            var port = obj.GetComponent<Portal>();
            port.SetData(pdata);
            port.SetMap(this, gCtrl.grid_type);
            port.UpdatePosition();
            portals.Add(port);
        }
        gCtrl.CreateFastTravel();
    }

    public void RefreshPortals()
    {
        portals.ForEach(p => p.Refresh());
    }

    public void TogglePortals (List<string> ids, bool flag)
    {
        Debug.Log(string.Format("MapController.TogglePortals({0}, {1})", ids, flag));
        ids.ForEach(id =>
        {
            var port = portals.Find(x => x.core.id == id);
            if (port != null)
            {
                port.SetWorking(flag);
            }
        });
    }

    public bool IsFastTravel(Vector3Int pos)
    {
        return core.warp_cell == pos && core.fast_travel;
    }

    public bool IsFastTravel(SpriteController sprCtrl)
    {
        return IsFastTravel(sprCtrl.cell);
    }

    public async void ActivateFastTravel()
    {
        var myPlayer = MyPlayer.Get();
        WsHelper.BeforeSend("$fasttravel_modals_activating");
        WsFallbackData remote = await WorldService.ActivateFastTravel(map_id);

        await WsHelper.AfterSend(remote, () =>
        {
            ProcessRegisterFastTravel(remote);
        }, "$fasttravel_modals_activation_failed (remote)");
    }

    void ProcessRegisterFastTravel(WsFallbackData result)
    {
        var myPlayer = MyPlayer.Get();

        if (result.status)
        {
            ChatController.AddSystemMessage("$fasttravel_modals_activated_title $fasttravel_modals_activated_message", 0);
            myPlayer.ActivateFastTravel(map_id);
            gCtrl.CreateFastTravel();
            myPlayer.CheckFastTravelHere(false);
        }
        CanvasController.Overlay().HideOverlay();
    }

    public int GetWorldDistanceTo (DefMap destination)
    {
        Vector3Int from = core.world_pos;
        Vector3Int to = destination.world_pos;
        return Mathf.Abs(to.x - from.x) + Mathf.Abs(to.y - from.y);
    }

    async Task LoadResources ()
    {
        var data = await WorldService.LoadResources();
        if (!data.status)
        {
            return;
        }
        foreach (PackMapResource raw in data.resources)
        {
            SpawnResource(raw, false);
        }
    }

    void SpawnResource(PackMapResource raw, bool fade)
    {
        var res = new MapResource(raw);
        res.CreateSprite();
        resources.Add(res);
    }

    void UpdateResource (PackMapResource raw)
    {
        GetResourceById(raw.core.id)?.ApplyFromRaw(raw);
    }

    public void EmptyResource(int map_resource_id)
    {
        var res = GetResourceById(map_resource_id);
        if (res == null)
        {
            return;
        }
        res.SetGathered();
        FadeOutResource(res);
        MyPlayer.Get().CancelGatheringIf(res);
    }

    void FadeOutResource(MapResource resource)
    {
        resource.StartFade(1, 0);
        fadingResources.Add(resource);
    }

    void FadeInResource(MapResource resource)
    {
        resource.StartFade(0, 1);
        fadingResources.Add(resource);
    }

    public void SetGathering (int player_id, int map_resource_id)
    {
        var player = GetPlayerById(player_id);
        var resource = GetResourceById(map_resource_id);

        resource?.SetGathering(true);

        if (player == null)
        {
            return;
        }
        player.ShowGathering(resource);
    }

    public void CancelGathering (int player_id, int map_resource_id)
    {
        var player = GetPlayerById(player_id);
        var resource = GetResourceById(map_resource_id);

        if (player == null)
        {
        } else
        {
            player.StopGathering();
        }

        resource?.SetGathering(false);
    }

    public void RespawnResource (DefMapResource raw)
    {
        var res = GetResourceById(raw.id);
        if (res == null)
        {
            return;
        }
        res.SetPos(raw.map_pos);
        res.SetFull();
        FadeInResource(res);
    }

    public MapResource GetResourceAcross (SpriteController sprCtrl, bool checkInteract)
    {
        var cell = sprCtrl.cell;
        var facing = sprCtrl.facing;
        var target = Vector3Int.zero;
        if (facing == "BR")
        {
            target.x = 1;
        }
        if (facing == "FL")
        {
            target.x = -1;
        }
        if (facing == "BL")
        {
            target.y = 1;
        }
        if (facing == "FR")
        {
            target.y = -1;
        }
        var dest = cell + target;
        return GetResourceAt(dest, checkInteract);
    }

    public MapResource GetResourceAt (Vector3Int cell, bool checkInteract)
    {
        var res = resources.Find(x => x.IsAt(cell.x, cell.y) && !x.gathered);
        if (!checkInteract)
        {
            return res;
        }
        if (!MyPlayer.Get().CanInteractWith(res))
        {
            return null;
        }
        return res;
    }

    public MapResource GetResourceById (int map_resource_id)
    {
        return resources.Find(x => x.core.id == map_resource_id);
    }

    async Task LoadNPCs()
    {
        var data = await WorldService.LoadNPCs();
        if (!data.status)
        {
            return;
        }
        npcs.Clear();
        foreach (DBNPC core in data.npcs)
        {
            SpawnNPC(core, false);
        }
    }

    public void RefreshNPCs()
    {
        npcs.ForEach(npc =>
        {
            npc.CheckSpawn(false);
            npc.CheckPlayerQuests();
        });
    }

    void CheckBattleStatus ()
    {
        npcs.ForEach(npc =>
        {
            npc.CheckBattleStatus();
        });
    }

    void SpawnNPC(DBNPC raw, bool fade)
    {
        var npc = new NPC(raw);
        npc.CheckSpawn(fade);
        npcs.Add(npc);

        npc.CheckPlayerQuests();
    }

    public NPC GetNPC (Vector3Int cell)
    {
        return npcs.Find(npc => npc.IsAt(cell.x, cell.y));
    }

    internal NPC GetNPCAcross(SpriteController sprCtrl)
    {
        var cell = sprCtrl.cell;
        var facing = sprCtrl.facing;
        var target = Vector3Int.zero;
        if (facing == "BR")
        {
            target.x = 1;
        }
        if (facing == "FL")
        {
            target.x = -1;
        }
        if (facing == "BL")
        {
            target.y = 1;
        }
        if (facing == "FR")
        {
            target.y = -1;
        }
        var dest = cell + target;
        return npcs.Find(npc => npc.IsAt(dest.x, dest.y));
    }

    public void UpdateAggroTiles()
    {
        GridController.Get().SetColorCells(lastAggro, Color.white);
        lastAggro.Clear();
        var aggroCells = new List<Vector3Int>();
        foreach (var monster in monsters)
        {
            foreach (var area in monster.aggroArea)
            {
                aggroCells.Add(area);
            }
        }
        GridController.Get().SetColorCells(aggroCells, Color.red);
        lastAggro = aggroCells;
    }

    public bool isDungeon
    {
        get => core.dungeon_id != 0;
    }

    public void FallbackData (WsFallbackData data)
    {
        if (data.status)
        {
            return;
        }
        if (data.resource != null)
        {
            UpdateResource(data.resource);
        }
    }

    private void Update()
    {
        // fading
        var done = new List<MapResource>();
        foreach (var fadingResource in fadingResources)
        {
            if (fadingResource.UpdateAlpha(Time.deltaTime))
            {
                done.Add(fadingResource);
            }
        }
        foreach (var res in done)
        {
            res.mcell.walkable = true;
            fadingResources.Remove(res);
        }

        // movement
        GridController.OnLeftMouseDown((modifier) => {
            var mcell = gCtrl.hoveredMcell.Get();
            if (mcell == null)
            {
                return;
            }
            RightClickMenuController.RequestClose();
            MyPlayer.Get().SmartMoveTo(mcell.cell);
        });
    }
}
