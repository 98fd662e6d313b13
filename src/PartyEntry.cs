/*
 * Shows one party member as a row with a name, an outfit sprite, a location text and three badges:
 * leader, combat and offline. SetCore binds the row to a DBPlayer, and SetTag and SetAux update
 * the badges and the location text afterwards. A right click while a map controller exists
 * rebuilds the shared right-click menu. The local player's own row offers leave, other rows offer
 * kick, and every row adds whisper, trade and duel entries. Leave and kick ask for confirmation
 * first, then call PartyService and show an alert if the server refuses.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PartyEntry : MonoBehaviour, IPointerClickHandler
{
	[SerializeField]
	private TextMeshProUGUI txUsername = null;
	[SerializeField]
	private TextMeshProUGUI txLocation = null;
	[SerializeField]
	private SpriteController sprCtrl = null;
	[SerializeField]
	private Image imgFrame = null;

	private DBPlayer core;
	/// <summary>
	/// Maps each badge name to its child object under "Tags". flagTags holds the last value that
	/// SetTag wrote for the same name.
	/// </summary>
	private Dictionary<string, GameObject> goTags = new Dictionary<string, GameObject>();
	private Dictionary<string, bool> flagTags = new Dictionary<string, bool>();

	private void Awake()
	{
		goTags.Clear();
		// Each name needs a child at "Tags/<name>". If the child is missing, Find returns null and
		// the .gameObject access throws. Every badge starts hidden.
		foreach (string tag in new string[] { "leader", "combat", "offline" })
		{
			flagTags.Add(tag, false);
			goTags.Add(tag, transform.Find("Tags/" + tag).gameObject);
			SetTag(tag, false);
		}
	}

	void OnEnable()
	{
	}

	void Start()
	{
	}

	void OnDisable()
	{
	}

	void OnDestroy()
	{
	}

	public void SetCore(DBPlayer core)
	{
		this.core = core;

		txUsername.text = core.name;

		sprCtrl.SetupOutfitUnit(core, null, false);
		sprCtrl.SetIdle(true);

		int myid = MyPlayer.ID();
		// Only the row whose id matches the local player's id gets the bright info color, so the
		// player can spot their own entry.
		Color nameColor = core.id == myid ? UIX.colorInfoBright : Color.white;
		txUsername.color = nameColor;
	}

	/// <summary>
	/// The tag must be one of the three names registered in Awake. Any other name is written into
	/// flagTags and then throws KeyNotFoundException on the goTags lookup.
	/// </summary>
	public void SetTag(string tag, bool flag)
	{
		flagTags[tag] = flag;
		goTags[tag].SetActive(flag);
	}

	public void SetAux(string value)
	{
		txLocation.text = value;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// The two checks are independent, so if both a map and a battle controller exist, both
		// handlers run.
		if (MapController.Get())
		{
			OnPointerClickMap(eventData);
		}

		if (BattleController.Get())
		{
			OnPointerClickBattle(eventData);
		}
	}

	private void OnPointerClickMap(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			RightClickMenuController rcCtrl = RightClickMenuController.Get();
			PartyController partyCtrl = CanvasController.Party();
			int myid = MyPlayer.ID();

			// The menu is closed and its items reset first, so entries from an earlier right click
			// never carry over.
			rcCtrl.CloseWindow();
			rcCtrl.ResetItems();

			// The kick entry's last argument is true only when the local player is the party
			// leader.
			if (core.id == myid) rcCtrl.AddItem("$rc_leave", "pictoicon_exit", OnClickLeave, true);
			else rcCtrl.AddItem("$rc_kick", "pictoicon_trash", OnClickKick, partyCtrl.leader_id == myid);

			rcCtrl.AddItem("$rc_whisper", "pictoicon_chat_1", OnClickWhisper, false);
			rcCtrl.AddItem("$rc_trade", "pictoicon_scale", OnClickTrade, false);
			rcCtrl.AddItem("$rc_duel", "pictoicon_battle", OnClickDuel, false);
			rcCtrl.ShowAtMouse(30, 30);
		}
	}

	private void OnPointerClickBattle(PointerEventData eventData)
	{
	}

	private void OnClickWhisper()
	{
	}

	private void OnClickTrade()
	{
	}

	private void OnClickDuel()
	{
	}

	private void OnClickLeave()
	{
		ModalController mdCtrl = ModalController.Get();

		MyPlayer player = MyPlayer.Get();
		// Collects the ids of the other party members, then sets progress when any of the player's
		// instances lists one of them. Progress adds the extra warning key to the confirm text.
		var partyPlayerIds = PartyService.partyData.players.ConvertAll(p => p.core.id).FindAll(id => id != player.core.id);
		bool progress = player.instances.Exists(pd => pd.playersIds.Exists(pid => partyPlayerIds.Contains(pid)));

		mdCtrl.Confirm("$party_leave", "$party_leave_description " + (progress ? "$party_leave_progress" : ""), null, null, async (bool confirmed, Modal modal) =>
		{
			if (confirmed)
			{
				MapController mapCtrl = MapController.Get();
				bool isDungeon = mapCtrl.isDungeon;
				Overlay overlay = CanvasController.Overlay();

				// Inside a dungeon, stepping is halted and a status overlay is shown before the
				// leave request. If the request fails, both are undone and an alert is shown.
				if (isDungeon)
				{
					player.HaltStep();
					await overlay.ShowMainStatus("$dungeon_left", "$dungeon_left_description", "", UIX.colorTeam1);
				}

				var result = await PartyService.SendLeaveParty();
				if (result.status is false)
				{
					overlay.HideOverlay();
					player.RestoreStep();
					mdCtrl.Alert("$party_leave_failed", result.error);
				}
			}
		});
	}

	private void OnClickKick()
	{
		ModalController mdCtrl = ModalController.Get();

		// Progress here means that one of the local player's instances includes the member being
		// kicked.
		bool progress = MyPlayer.Get().instances.Exists(pd => pd.playersIds.Exists(pid => pid == core.id));

		mdCtrl.Confirm("$party_kick", "$party_kick_description " + (progress ? "$party_kick_progress" : ""), null, null, async (bool confirmed, Modal modal) =>
		{
			if (confirmed)
			{
				var result = await PartyService.SendKickPlayer(core.id);
				if (result.status is false)
				{
					mdCtrl.Alert("$party_kick_member_failed", result.error);
				}
			}
		});
	}
}
