/*
 * Runtime state for an NPC from the database: whether it is spawned, its sprite, its name label
 * and its quest marker. CheckSpawn evaluates the condition script against the player to decide
 * visibility. It creates the sprite on the first spawn and despawns it when the condition turns
 * false. Refresh, the quest icon methods and CheckPlayerQuests all read sprCtrl, so they rely on
 * CheckSpawn having built it. CheckPlayerQuests picks one quest icon by a fixed priority, and
 * CheckBattleStatus reopens dialogue at a win or lose label after a battle with this NPC.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Threading.Tasks;

public class NPC {
	public List<Vector3Int> aggroArea;
	public DBNPC core;
	private SpriteController sprCtrl;
    private bool spawned;
    private List<String> currentScript = new List<string>();
    private int stepIndex;


    public NPC (DBNPC raw) {
		core = raw;
	}

	public bool canGossip {
		get {
			return core.gossip?.Count != 0;
		}
	}

	public bool isInn {
		get {
			return core.inn_price > 0;
		}
	}

	/// <summary>
	/// A shop needs at least one shop id. When a shop quest is set, the player must also hold that
	/// quest and have finished it.
	/// </summary>
	public bool isShop {
		get {
			if (core.shop_ids.Count == 0) { return false; }
			if (core.shop_quest_id != 0) {
				var pQuest = MyPlayer.Get().GetQuestByQuestId( core.shop_quest_id );
				if (pQuest == null || !pQuest.IsDone()) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Inn takes precedence over shop when both apply; otherwise there is no icon.
	/// </summary>
	public CanvasStringIcon? icontype {
		get {
			if (isInn) { return CanvasStringIcon.REST; }
			if (isShop) { return CanvasStringIcon.GEAR; }
			return null;
		}
	}

    public void RunScript() {
        NPCTalkController texts = CanvasController.NPCTalk();
        texts.SetNPC(this);
        texts.OpenWindow();
    }

    public List<string> GetQuestScript(int quest_id) {
        return Client.DB.quest_script.Find(x => x.quest_id == quest_id && x.npc_id == core.id)?.script;
    }

    public void CheckSpawn(bool fade=false) {
        if (MapController.Get() == null) {
            return;
        }

        bool shouldBeSpawned = CheckCondition();
        // When visibility is unchanged nothing is created or removed.
        if (shouldBeSpawned == spawned) {
            if (shouldBeSpawned) {
                // when game loads npc has an stray ref to destroyed canvasObject
                Refresh();
            }
            return;
        }

        if (shouldBeSpawned) {
            // The sprite is built once and kept. In still mode a single frame is cut from the
            // image; any other image_mode is used as the animation state name.
            if ( sprCtrl == null ) {
                GameObject goSprite = GridController.Get().AddSprite("Prefabs/Characters/BasicUnit");
                sprCtrl = goSprite.GetComponent<SpriteController>();
                if ( core.image_mode == "still" ) {
                    sprCtrl.SetupNPC( core.image_path, core.image_pos, core.image_flip );
                    sprCtrl.SpawnAt(core.map_pos, fade);
                    sprCtrl.sprShadow.HideBorder();
                } else {
                    sprCtrl.SetupBasicUnit( core.image_path );
                    sprCtrl.sprShadow.HideBorder();
                    sprCtrl.SpawnAt(core.map_pos, fade, core.image_facing);
                    sprCtrl.SetStateAnimated(core.image_mode, true);
                }
            }
            Refresh();
        } else if ( sprCtrl != null ) {
            Despawn();
        }
       spawned = shouldBeSpawned;
    }

	public void Refresh() {
        if (SettingsController.GetSetting(BooleanSetting.SHOW_NPC_NAMES)) {
            WorldSpaceController.AddNPC(sprCtrl.gameObject, core.shortname, icontype, core.name_color);
			return;
		}
		WorldSpaceController.RemoveEntry(sprCtrl.gameObject, CanvasObjectType.NAME);
    }

	public void OnDestroy() {
		sprCtrl = null;
		spawned = false;
	}

    /// <summary>
    /// No condition lines means the NPC is always shown. Otherwise the lines are evaluated in order
    /// and the first decisive one wins.
    /// </summary>
    private bool CheckCondition() {
        if (core.condition == null) { return true; }
        if (core.condition.Count == 0) { return true; }
        currentScript = core.condition;
        stepIndex = 0;
        return CheckConditionStep();
    }

    /// <summary>
    /// Each line is '|'-separated, with the action first. Example: 'ifquest|12|show' shows the NPC
    /// when CheckQuest(12, "ifquest") holds. ifvar passes two arguments to CheckVar and reads the
    /// result in the third. A failed check, or a result that is neither show nor hide, moves to the
    /// next line; running past the last line means hidden.
    /// </summary>
    private bool CheckConditionStep() {
        if (stepIndex >= currentScript.Count) {
            return false;
        }

        List<string> parts = currentScript[stepIndex].Split('|').ToList();
        string action = parts[0];
        parts.RemoveAt(0);

        MyPlayer player = MyPlayer.Get();
        if (action == "show") {
            return true;
        }
        if (action == "hide") {
            return false;
        }

        if (action == "ifvar") {
            if (player.CheckVar( parts[0], parts[1]) ) {
                if (parts[2] == "show") {return true;}
                if (parts[2] == "hide") {return false;}
            }
        }

        if (action == "noquest" || action == "ifready" || action == "ifquest" || action == "ifdone") {
            int questId = int.Parse(parts[0]);
            if (player.CheckQuest( questId, action )) {
                if (parts[1] == "show") {return true;}
                if (parts[1] == "hide") {return false;}
            }
        }
        
        stepIndex++;
        return CheckConditionStep();
    }

    public void Despawn() {
        this.sprCtrl.Despawn();
        this.spawned = false;
    }

    /// <summary>
    /// An unspawned NPC never matches a position; only x and y are compared.
    /// </summary>
    public bool IsAt( int x, int y) {
        return spawned && core.map_pos.x == x && core.map_pos.y == y;
    }

    public void CheckPlayerQuests() {
        RemoveQuestIcon();
        if (!spawned) {
            return;
        }
        MyPlayer player = MyPlayer.Get();
        List<PlayerQuest> pQuests = player.quests.Get();
        if (pQuests == null) {
            return;
        }

        // Start candidates are quests whose start NPC is this one; end candidates are the player's
        // own quests that end here.
        List<DefQuest> canStartQuests = Client.DB.quest.FindAll(quest => quest.start_npc_id == this.core.id);
        List<PlayerQuest> canEndQuests = pQuests.FindAll(pQuest => pQuest.quest.end_npc_id == this.core.id );
        // A quest counts as available when it is absent from the player's quest list and passes
        // CanStartQuest with true as the second argument.
        var availableForPlayer = canStartQuests.FindAll( quest => {
            PlayerQuest pQuest = pQuests.Find( x => x.core.quest_id == quest.id );
            bool canStart = player.CanStartQuest( quest, true );
            return (pQuest == null && canStart);
        });
        var endQuestReady = canEndQuests.FindAll( pQuest => !pQuest.IsDone() && pQuest.IsReady() );
        // Priority: a ready turn-in first, then a startable quest, then a disabled-colour end
        // marker for an unfinished quest, then a disabled-colour start marker. Ready turn-ins
        // prefer repeatable quests, while new starts prefer non-repeatable ones.
        if (endQuestReady.Count > 0) {
            PlayerQuest pQuest = endQuestReady.Find( x => x.quest.repeatable) ?? endQuestReady[0];
            ShowQuestIcon( QuestIcon.END, pQuest.quest.color );
            return;
        }

        // Filters with the level, which availableForPlayer ignores.
        var startReady = availableForPlayer.FindAll( x => player.CanStartQuest(x));
        if ( startReady.Count > 0 ) {
            DefQuest quest = startReady.Find( x => !x.repeatable) ?? startReady[0];
            ShowQuestIcon( QuestIcon.START, quest.color );
            return;
        }

        if (canEndQuests.Find( pQuest => !pQuest.IsDone() && !pQuest.IsReady()) != null) {
            ShowQuestIcon( QuestIcon.END, UIX.colorQuestDisabled );
            return;            
        }

        if (availableForPlayer.Count > 0) {
            ShowQuestIcon( QuestIcon.START, UIX.colorQuestDisabled );
            return;                        
        }
    }

    public async Task RemoveQuestIcon(bool fade=false) {
        await WorldSpaceController.RemoveEntry( sprCtrl.gameObject, CanvasObjectType.QUESTICON, fade );
    }

    public void ShowQuestIcon( QuestIcon icon, Color color) {
        WorldSpaceController.AddQuestIcon( sprCtrl.gameObject, icon, color);
    }

    /// <summary>
    /// Runs only when the player's recorded battle NPC id is this NPC's id.
    /// </summary>
    public void CheckBattleStatus() {
        if (!spawned) { return; }
        MyPlayer player = MyPlayer.Get();
        if (player.npcBattleId != core.id ) { return; }

        // Example: battle code 'duel' and a won battle give the label 'duel-win'.
        string str_win = player.GetLastBattleResult() ? "win" : "lose";
        string code = player.npcBattleCode +"-"+ str_win;
        NPCTalkController texts = CanvasController.NPCTalk();
        texts.SetNPC(this, player.npcQuestId);
        texts.GoToLabel(code);
        // The window opens only if the talk controller still holds an NPC after jumping to the
        // label. The battle record is cleared either way.
        if (texts.npc != null) {
            texts.OpenWindow();
        }

        player.UnsetNPCBattle();
    }
}
