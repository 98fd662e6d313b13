using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The battle scene: shows what the server decides. It loads the battle, builds its grid and units,
/// runs the placement phase and the player's turns (card selection with range and area, cast,
/// discard, pass with a facing), plays the server's pushes one after another and shows the result
/// until the player leaves back to the map.
/// </summary>
public class BattleController : MonoBehaviour {
	[SerializeField] private TurnActionsController turnActions;
	[SerializeField] private TurnOrderController turnOrder;
	[SerializeField] private UnitPlacementController unitPlacement;
	[SerializeField] private BattleUnitPanel unitPanel;
	[SerializeField] public BattleCardListing cardListingController;
	[SerializeField] private List<FacingArrow> facingArrows = new List<FacingArrow>();
	[SerializeField] private GameObject goPlacement;
	[SerializeField] private TextMeshProUGUI txtPlaceTime;
	[SerializeField] private TextMeshProUGUI txtPlaced;
	[SerializeField] private Button btnEndPlacement;
	[SerializeField] private GameObject goTurn;
	[SerializeField] private TextMeshProUGUI txtTurnTime;
	[SerializeField] private Button btnPassTurn;
	[SerializeField] private GameObject goResult;
	[SerializeField] private TextMeshProUGUI txtResult;
	[SerializeField] private GameObject goExp;
	[SerializeField] private GameObject goRolls;
	[SerializeField] private PVPlayerResult pvpResult;
	[SerializeField] private Button btnLeave;

	public string battle_id;
	public BattleConfig battleConfig;
	public BattleTeam myTeam;

	static BattleController _this;
	private GridController gCtrl;
	private ActionsInput.BattleActions actions;
	private Dictionary<int, PlayerUnit> units = new Dictionary<int, PlayerUnit>();
	private List<Vector3Int> placementCells = new List<Vector3Int>();
	private Queue<Func<Task>> todo = new Queue<Func<Task>>();
	private bool loaded;
	private bool playing;
	private bool placing;
	private bool placementDone;
	private bool ended;
	private bool busy;
	private bool choosingFacing;
	private float placeTimeLeft;
	private float turnTimeLeft;
	private UnitBox selectedBox;
	private PlayerUnit currentUnit;
	private bool myTurn;
	private BattleCard selectedCard;
	private List<Vector3Int> rangeCells = new List<Vector3Int>();
	private List<Vector3Int> areaCells = new List<Vector3Int>();
	private Dictionary<Vector3Int, Vector3Int> moveReach;
	private List<RollEntry> rollEntries = new List<RollEntry>();
	private Color placementColor = new Color(0.3f, 0.6f, 1f);

	static readonly string[] facings = { "BR", "FL", "FR", "BL" };
	static readonly Vector3Int[] facingCells = { new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, -1, 0), new Vector3Int(0, 1, 0) };

	public static BattleController Get() {
		return _this;
	}

	private void Awake() {
		_this = this;
	}

	private async void Start() {
		gCtrl = GridController.Get();
		btnEndPlacement.onClick.AddListener(AskEndPlacement);
		btnPassTurn.onClick.AddListener(AskPassTurn);
		btnLeave.onClick.AddListener(AskLeaveBattle);
		goPlacement.SetActive(false);
		goTurn.SetActive(false);
		goResult.SetActive(false);
		facingArrows.ForEach(arrow => arrow.gameObject.SetActive(false));

		await Client.Get().WaitOpen();
		UIX.SetLoading("$loading_battle...");
		WsBattleData data = await BattleService.LoadBattle();
		if (!data.status) {
			await ModalController.Get().WaitAlert("$start_battle_failed", data.error);
			Logz.TryUnsetBattle();
			MyPlayer.Get().GoToCurrentMap();
			return;
		}
		battle_id = data.battle_id;
		battleConfig = data.config;
		myTeam = new BattleTeam { id = data.team_id };
		placementCells = data.placement ?? new List<Vector3Int>();

		UIX.SetLoading("$creating_map_from_data...");
		gCtrl.Build(data.dictFloor, data.dictOvers, data.dictProps, data.cells, data.rgbColor);
		UIX.SetLoading("$spawning_player...");
		data.units.ForEach(raw => AddUnit(raw, data.positions[raw.core.id], true));
		CameraBattle.Get().SnapToCell(GetMiddleCell());

		gCtrl.hoveredMcell.OnChange((MCell now, MCell before) => OnHoverCell(now, before));
		SetupActions();
		CanvasController.Party().SetupPartyBattle();
		CanvasController.Chat().Show();
		CanvasController.Overlay().FadeOverlay(0);
		TutorialController.Trigger(TutxTrigger.OPEN_BATTLE);

		if (data.turn != null) {
			placementDone = true;
			await StartTurn(data.turn);
		}
		else if (!battleConfig.running) {
			StartPlacement();
		}
		loaded = true;
		ProcessQueue();
	}

	private void OnDestroy() {
		if (_this == this) {
			_this = null;
		}
	}

	async void SetupActions() {
		Controls controls = await Controls.GetWait();
		actions = controls.actionsInput.Battle;
		actions.Numbers.performed += context => ClickShortcut(GetPressedNumber());
		actions.Discard.performed += context => ClickDiscard(turnActions.bCardHovered ?? selectedCard);
		actions.LeftItem.performed += context => turnActions.ClickLeftItem();
		actions.RightItem.performed += context => turnActions.ClickRightItem();
		actions.PassTurn.performed += context => OnPassPerformed();
		actions.Cancel.performed += context => OnCancelPerformed();
		controls.SetMode(ControlsMode.BATTLE);
	}

	private void Update() {
		if (!loaded) return;
		GridController.OnLeftMouseDown(shift => ClickCell(gCtrl.hoveredMcell.Get()));
		UpdateTimers();
	}

	/// <summary>
	/// When the placement time runs out the placement ends as it stands; when the turn time runs
	/// out the turn passes with the unit's facing.
	/// </summary>
	void UpdateTimers() {
		if (placing && !placementDone) {
			placeTimeLeft -= Time.deltaTime;
			txtPlaceTime.text = Mathf.Max(0, Mathf.CeilToInt(placeTimeLeft)).ToString();
			if (placeTimeLeft <= 0) {
				placeTimeLeft = float.PositiveInfinity;
				EndPlacement();
			}
		}
		if (myTurn && !busy && !ended) {
			turnTimeLeft -= Time.deltaTime;
			txtTurnTime.text = Mathf.Max(0, Mathf.CeilToInt(turnTimeLeft)).ToString();
			if (turnTimeLeft <= 0) {
				turnTimeLeft = float.PositiveInfinity;
				PassTurn(currentUnit.battleData.facing);
			}
		}
	}

	#region UNITS

	public PlayerUnit GetUnitById(int id) {
		units.TryGetValue(id, out PlayerUnit unit);
		return unit;
	}

	public List<PlayerUnit> GetSummonsById(int summonJobId, int summonerUnitId) {
		return units.Values.Where(u => u.core.job_id == summonJobId && u.core.summoner_id == summonerUnitId && u.alive).ToList();
	}

	PlayerUnit GetUnitAt(Vector3Int cell) {
		return units.Values.FirstOrDefault(u => u.gridPos != null && u.gridPos.cell.x == cell.x && u.gridPos.cell.y == cell.y && !u.battleData.vanished);
	}

	/// <summary>
	/// A unit new to the field gets its sprite; a known one is updated and moved to the cell.
	/// </summary>
	PlayerUnit AddUnit(PackBattleUnit raw, Vector3Int cell, bool rejoining = false) {
		PlayerUnit unit = GetUnitById(raw.core.id);
		if (unit == null) {
			unit = PlayerUnit.FromPackBattleUnit(raw, rejoining);
			unit.SetInBattle(true);
			SpriteController spr = gCtrl.AddSprite("Prefabs/Characters/BasicUnit").GetComponent<SpriteController>();
			spr.SetupPlayerUnit(unit);
			spr.SetInBattle();
			unit.sprCtrl = spr;
			units[unit.core.id] = unit;
			unit.gridPos = gCtrl.GetMCell(cell.x, cell.y, true);
			spr.SpawnAt(unit.gridPos.cell, true, unit.battleData.facing);
		}
		else {
			unit.ApplyPackBattleUnit(raw);
			unit.gridPos = gCtrl.GetMCell(cell.x, cell.y, true);
			unit.sprCtrl.SetByCell(unit.gridPos.cell);
		}
		if (!unit.alive) unit.sprCtrl.MakeDeath();
		return unit;
	}

	void RemoveUnit(int unit_id) {
		PlayerUnit unit = GetUnitById(unit_id);
		if (unit == null) return;
		units.Remove(unit_id);
		turnOrder.RemoveEntry(unit_id);
		unit.sprCtrl.Despawn(true);
	}

	Vector3Int GetMiddleCell() {
		List<Vector3Int> list = placementCells.Count > 0 ? placementCells : gCtrl.mcells.ConvertAll(x => x.cell);
		int x = Mathf.RoundToInt((float)list.Average(c => c.x));
		int y = Mathf.RoundToInt((float)list.Average(c => c.y));
		return new Vector3Int(x, y, 0);
	}

	#endregion

	#region PLACEMENT

	void StartPlacement() {
		placing = true;
		placeTimeLeft = battleConfig.place_time;
		goPlacement.SetActive(true);
		unitPlacement.Show();
		unitPlacement.SetUnits(battleConfig.units, OnClickBox);
		unitPlacement.GetSelects().ForEach(box => {
			if (units.ContainsKey(box.unit.core.id)) box.SetPlaced(true);
		});
		placementCells.ForEach(cell => gCtrl.GetMCell(cell)?.SetRange(MCell.RangeType.PLACEMENT, placementColor));
		UpdatePlaced();
	}

	void UpdatePlaced() {
		txtPlaced.text = $"{unitPlacement.GetSelects().Count(box => box.battlePlaced)}/{battleConfig.picksPerPlayer}";
	}

	/// <summary>
	/// A placed unit's box takes it back off the field; another box is picked for placing, unless
	/// the limit of units is reached.
	/// </summary>
	void OnClickBox(UnitBox box) {
		if (!placing || placementDone) return;
		if (box.battlePlaced) {
			UnplaceUnit(box);
			return;
		}
		if (unitPlacement.GetSelects().Count(b => b.battlePlaced) >= battleConfig.picksPerPlayer) {
			ModalController.Get().Alert("$placement_place", "$placement_limit@" + battleConfig.picksPerPlayer);
			return;
		}
		selectedBox = box;
		TutorialController.Trigger(TutxTrigger.OPEN_POSITIONING);
	}

	async void PlaceUnit(MCell mcell) {
		if (!placementCells.Exists(c => c.x == mcell.cell.x && c.y == mcell.cell.y)) return;
		if (GetUnitAt(mcell.cell) != null) return;
		UnitBox box = selectedBox;
		selectedBox = null;
		WsGenericData result = await BattleService.PlaceUnit(box.unit.core.id, mcell.cell);
		if (!result.status) {
			ModalController.Get().Alert("$failed_to_place_unit", result.error);
			return;
		}
		box.SetPlaced(true);
		UpdatePlaced();
	}

	async void UnplaceUnit(UnitBox box) {
		WsGenericData result = await BattleService.UnplaceUnit(box.unit.core.id);
		if (!result.status) {
			ModalController.Get().Alert("$failed_to_place_unit", result.error);
			return;
		}
		box.SetPlaced(false);
		UpdatePlaced();
	}

	async void AskEndPlacement() {
		if (!placing || placementDone) return;
		if (!unitPlacement.AnyPlaced()) return;
		if (!await ModalController.Get().WaitConfirm("$end_placement", "$do_you_want_to_end_placement")) return;
		EndPlacement();
	}

	/// <summary>
	/// Ending with no unit placed loses the battle; the server decides it.
	/// </summary>
	async void EndPlacement() {
		placementDone = true;
		selectedBox = null;
		WsGenericData result = await BattleService.EndPlacement();
		if (!result.status) {
			placementDone = false;
			ModalController.Get().Alert("$end_placement", result.error);
			return;
		}
		txtPlaceTime.text = Translator.Translate("$waiting_everyone");
	}

	void StopPlacement() {
		if (!placing) return;
		placing = false;
		placementDone = true;
		goPlacement.SetActive(false);
		unitPlacement.Hide();
		placementCells.ForEach(cell => gCtrl.GetMCell(cell)?.UnsetRange(MCell.RangeType.PLACEMENT));
	}

	#endregion

	#region TURN

	async Task StartTurn(WsStartTurnData data) {
		StopPlacement();
		UnselectCard();
		HideFacingArrows();
		currentUnit = GetUnitById(data.unit_id);
		myTurn = currentUnit.core.player_id == MyPlayer.ID();
		currentUnit.ResetCardMechanics();
		data.order.ForEach(entry => GetUnitById(entry.unit_id)?.SetCT(entry.ct));
		turnOrder.Show();
		turnOrder.SetTurns(data.order.OrderBy(entry => entry.order).Select(entry => GetUnitById(entry.unit_id)).Where(u => u != null).ToList());
		turnActions.SetUnit(currentUnit, myTurn);
		turnActions.SetStartTurn(currentUnit, data, myTurn);
		unitPanel.SetUnit(currentUnit);
		turnTimeLeft = data.turn_time;
		goTurn.SetActive(myTurn);
		// The player may act while the camera still pans; others' turns wait for it.
		Task pan = CameraBattle.Get().PanToCell(currentUnit.gridPos.cell, true);
		if (myTurn) {
			TutorialController.Trigger(TutxTrigger.OPEN_TURN);
			return;
		}
		await pan;
	}

	/// <summary>
	/// The digit of this frame's key press; 0 stands for the tenth card.
	/// </summary>
	int GetPressedNumber() {
		Keyboard k = Keyboard.current;
		List<KeyControl> digits = new List<KeyControl> { k.digit0Key, k.digit1Key, k.digit2Key, k.digit3Key, k.digit4Key, k.digit5Key, k.digit6Key, k.digit7Key, k.digit8Key, k.digit9Key };
		return digits.FindIndex(key => key.wasPressedThisFrame);
	}

	void ClickShortcut(int shortcut) {
		BattleCard bCard = turnActions.GetCardByShortcut(shortcut);
		if (bCard != null) {
			ClickBattleCard(bCard);
		}
	}

	/// <summary>
	/// Selects a card of the hand or a consumable, or drops the one selected. A card that can't be
	/// cast stays as it is, showing why on its cover. A meta card that picks cards opens the listing
	/// of the hand.
	/// </summary>
	public void ClickBattleCard(BattleCard bCard) {
		if (!myTurn || busy || playing || choosingFacing || bCard == null) return;
		if (selectedCard == bCard) {
			ClickCancelCard();
			return;
		}
		UnselectCard();
		if (!bCard.canCast) return;
		if (bCard.card.isMeta && bCard.card.core.range_max > 0) {
			cardListingController.SetMetaCard(bCard, turnActions.handCards, picks => {
				if (picks.Count > 0) Cast(bCard, currentUnit.gridPos.cell, picks.ConvertAll(x => x.id));
			});
			return;
		}
		SelectCard(bCard);
	}

	void SelectCard(BattleCard bCard) {
		selectedCard = bCard;
		bCard.location = BattleCardLocation.SELECTED;
		bCard.fCard?.SetLocation(BattleCardLocation.SELECTED);
		bCard.ToggleSelection(true);
		turnActions.LockHover(true);
		ShowRange();
		OnHoverCell(gCtrl.hoveredMcell.Get(), null);
	}

	/// <summary>
	/// A move card shows the cells the unit walks to; any other its range from the card's data.
	/// </summary>
	void ShowRange() {
		Vector3Int from = currentUnit.gridPos.cell;
		Card card = selectedCard.card;
		if (card.isMove) {
			moveReach = BattleRange.GetReach(from, currentUnit.GetStat(Stat.MOVE), CanStep);
			rangeCells = moveReach.Keys.ToList();
		}
		else {
			rangeCells = BattleRange.GetRange(card.core, from).FindAll(c => gCtrl.GetMCell(c.x, c.y, true) != null);
		}
		MCell.RangeType type = card.isMove ? MCell.RangeType.TURN : MCell.RangeType.CARD;
		rangeCells.ForEach(c => gCtrl.GetMCell(c.x, c.y, true).SetRange(type, card.GetRangeColor()));
	}

	bool CanStep(Vector3Int from, Vector3Int to) {
		MCell a = gCtrl.GetMCell(from.x, from.y);
		MCell b = gCtrl.GetMCell(to.x, to.y);
		if (b == null || !b.walkable || Math.Abs(a.cell.z - b.cell.z) > 1) return false;
		PlayerUnit unit = GetUnitAt(to);
		return unit == null;
	}

	void UnselectCard() {
		ClearArea();
		rangeCells.ForEach(c => gCtrl.GetMCell(c.x, c.y, true)?.UnsetRange());
		rangeCells.Clear();
		moveReach = null;
		if (selectedCard == null) return;
		BattleCard bCard = selectedCard;
		selectedCard = null;
		BattleCardLocation location = bCard.location == BattleCardLocation.SELECTED ? BattleCardLocation.HAND : bCard.location;
		bCard.location = location;
		bCard.fCard?.SetLocation(location);
		bCard.card.SetTempTarget(null);
		bCard.ToggleSelection(false);
		turnActions.LockHover(false);
	}

	public void ClickCancelCard() {
		UnselectCard();
	}

	void ClearArea() {
		areaCells.ForEach(c => gCtrl.GetMCell(c.x, c.y, true)?.UnsetRange(MCell.RangeType.CARD_AROUND));
		areaCells.Clear();
	}

	List<Vector3Int> GetArea(Vector3Int target) {
		if (selectedCard.card.isMove) return new List<Vector3Int> { target };
		return BattleRange.GetArea(selectedCard.card.core, currentUnit.gridPos.cell, target);
	}

	/// <summary>
	/// Over a cell in range, the card's area shows and the card previews its effect on the first
	/// unit there; over a unit, the panel shows it.
	/// </summary>
	void OnHoverCell(MCell now, MCell before) {
		before?.ClearBattleCursor();
		now?.SetCursor(true, 1f, false);
		ClearArea();
		PlayerUnit hovered = now != null ? GetUnitAt(now.cell) : null;
		if (!placing && !ended) {
			unitPanel.SetUnit(hovered ?? currentUnit);
		}
		if (selectedCard == null || now == null) return;
		if (!rangeCells.Exists(c => c.x == now.cell.x && c.y == now.cell.y)) {
			selectedCard.card.SetTempTarget(null);
			selectedCard.RefreshElements();
			return;
		}
		areaCells = GetArea(now.cell).FindAll(c => gCtrl.GetMCell(c.x, c.y, true) != null);
		areaCells.ForEach(c => gCtrl.GetMCell(c.x, c.y, true).SetRange(MCell.RangeType.CARD_AROUND, selectedCard.card.GetRangeColor()));
		PlayerUnit target = areaCells.Select(GetUnitAt).FirstOrDefault(u => u != null);
		selectedCard.card.SetTempTarget(target);
		selectedCard.RefreshElements();
	}

	void ClickCell(MCell mcell) {
		if (mcell == null || busy || playing || ended) return;
		if (placing && selectedBox != null) {
			PlaceUnit(mcell);
			return;
		}
		if (selectedCard != null && rangeCells.Exists(c => c.x == mcell.cell.x && c.y == mcell.cell.y)) {
			AskCast(mcell);
		}
	}

	/// <summary>
	/// Asks before casting, warning when the card would hit allies or nobody.
	/// </summary>
	async void AskCast(MCell mcell) {
		BattleCard bCard = selectedCard;
		List<PlayerUnit> targets = GetArea(mcell.cell).Select(GetUnitAt).Where(u => u != null).ToList();
		string warning = "";
		if (!bCard.card.isMove && !bCard.card.core.hit_empty && targets.Count == 0) {
			warning = "$cast_confirm_notargets";
		}
		if (bCard.card.effects.Exists(fx => fx.dealsDamage && fx.data.team_only != 2) && targets.Exists(u => u != currentUnit && u.battleData.team == myTeam)) {
			warning = "$cast_confirm_friendlyfire";
		}
		busy = true;
		bool ok = await ModalController.Get().WaitConfirm("$use_card", $"$use_card_confirm@{bCard.card.name}@{warning}", null, null, warning == "" ? ConfirmMode.NORMAL : ConfirmMode.DANGER);
		busy = false;
		if (!ok || selectedCard != bCard) return;
		Cast(bCard, mcell.cell, null);
	}

	async void Cast(BattleCard bCard, Vector3Int cell, List<int> picks) {
		busy = true;
		WsGenericData result = await BattleService.UseCard(bCard.id, cell, picks);
		busy = false;
		if (!result.status) {
			ModalController.Get().Alert("$card_failed", result.error);
			return;
		}
		if (selectedCard == bCard) UnselectCard();
		currentUnit.ApplyCardMechanics(bCard);
		if (bCard.location != BattleCardLocation.CONSUMABLES) {
			turnActions.RemoveFromHand(bCard);
			turnActions.UpdatePositions();
		}
	}

	/// <summary>
	/// Discards the card given, or the one selected; the first discard of each hand costs no CT.
	/// </summary>
	public async void ClickDiscard(BattleCard bCard = null) {
		bCard = bCard ?? selectedCard;
		if (!myTurn || busy || playing || bCard == null || !bCard.canDiscard) return;
		if (bCard.location == BattleCardLocation.CONSUMABLES) return;
		string cost = turnActions.freeDiscard ? "$first_one_is_free" : "$discard_cost_ct@" + bCard.discardCost;
		busy = true;
		bool ok = await ModalController.Get().WaitConfirm("$discard_card", "$are_you_sure_discard " + cost);
		if (!ok) {
			busy = false;
			return;
		}
		WsGenericData result = await BattleService.Discard(bCard.id);
		busy = false;
		if (!result.status) {
			ModalController.Get().Alert("$failed_to_discard", result.error);
			return;
		}
		if (selectedCard == bCard) UnselectCard();
		turnActions.freeDiscard = false;
		turnActions.RemoveFromHand(bCard);
		turnActions.UpdatePositions();
	}

	void OnPassPerformed() {
		if (placing) AskEndPlacement();
		else AskPassTurn();
	}

	/// <summary>
	/// Passing asks first, then the unit's facing, shown as arrows around it.
	/// </summary>
	async void AskPassTurn() {
		if (!myTurn || busy || playing || choosingFacing) return;
		busy = true;
		bool ok = await ModalController.Get().WaitConfirm("$pass_turn", "$are_you_sure_you_want_to_pass");
		busy = false;
		if (!ok || !myTurn) return;
		UnselectCard();
		ShowFacingArrows();
	}

	/// <summary>
	/// An arrow points at the neighbour cell of its facing; facings off the grid get none.
	/// </summary>
	void ShowFacingArrows() {
		choosingFacing = true;
		for (int i = 0; i < facingArrows.Count && i < facings.Length; i++) {
			FacingArrow arrow = facingArrows[i];
			string facing = facings[i];
			Vector3Int next = currentUnit.gridPos.cell + facingCells[i];
			if (gCtrl.GetMCell(next.x, next.y) == null) continue;
			arrow.gameObject.SetActive(true);
			arrow.SetDirection(facing);
			arrow.SetCell(currentUnit.gridPos);
			arrow.SetOnClick(() => PassTurn(facing));
		}
	}

	void HideFacingArrows() {
		choosingFacing = false;
		facingArrows.ForEach(arrow => arrow.gameObject.SetActive(false));
	}

	/// <summary>
	/// The turn is over for the client as soon as it is passed, so the next turn's push may come
	/// before the reply; a refused pass gives it back.
	/// </summary>
	async void PassTurn(string facing) {
		HideFacingArrows();
		UnselectCard();
		myTurn = false;
		goTurn.SetActive(false);
		WsGenericData result = await BattleService.PassTurn(facing);
		if (!result.status) {
			myTurn = true;
			goTurn.SetActive(true);
			ModalController.Get().Alert("$pass_turn", "$failed_to_pass_turn");
		}
	}

	/// <summary>
	/// Esc: closes the tutorial, the facing choice, the placing or the selected card, in that order;
	/// with nothing of these it opens the settings.
	/// </summary>
	public void OnCancelPerformed() {
		if (CanvasController.Tutorial().TryClosingCurrentTutorial()) return;
		if (choosingFacing) {
			HideFacingArrows();
			return;
		}
		if (selectedBox != null) {
			selectedBox = null;
			return;
		}
		if (selectedCard != null) {
			UnselectCard();
			return;
		}
		CanvasController.Settings().OpenWindow();
	}

	#endregion

	#region PUSHES

	/// <summary>
	/// Battle pushes are played in the order they came, each after the one before has finished its
	/// animations; the ones that come while the battle loads wait for it.
	/// </summary>
	public void OnPush(string action, JToken data) {
		todo.Enqueue(() => PlayPush(action, data));
		ProcessQueue();
	}

	async void ProcessQueue() {
		if (!loaded || playing) return;
		playing = true;
		while (todo.Count > 0) {
			try {
				await todo.Dequeue()();
			}
			catch (Exception e) {
				Debug.LogError(e);
			}
		}
		playing = false;
	}

	async Task PlayPush(string action, JToken data) {
		switch (action) {
			case "placed": AddUnit(data["unit"].ToClass<PackBattleUnit>(), WsParser.GetVector3Int(data["cell"])); break;
			case "unplaced": RemoveUnit((int)data["unit_id"]); break;
			case "turn": await StartTurn(data.ToClass<WsStartTurnData>()); break;
			case "cards": turnActions.SetCards(data.ToClass<WsCardListData>(), false); break;
			case "action": await PlayAction(data.ToClass<WsBattleActionData>()); break;
			case "end": EndBattle((bool)data["win"], data["rewards"]?.ToClass<RewardData>()); break;
			case "roll": rollEntries.Find(r => r.data.id == (string)data["roll_id"])?.CountPlayer(data["action"].ToClass<RollActionType>(), (int)data["player_id"]); break;
			case "rollEnd": EndRoll((string)data["roll_id"], data["winner"]?.ToClass<PackRollWinner>()); break;
		}
	}

	/// <summary>
	/// The card's animations run by priority, lowest first, as TestSFX plays them; after each group
	/// the outcomes of the effects it shows are applied, then the rest, then the units' new state.
	/// </summary>
	async Task PlayAction(WsBattleActionData data) {
		PlayerUnit caster = GetUnitById(data.caster_id);
		List<ActionData> acts = data.actions ?? new List<ActionData>();
		if (data.card_id != 0 && caster != null) {
			List<DefCardAnimation> animations = Client.DB.card_animation.FindAll(x => x.card_id == data.card_id);
			List<SpriteController> sprs = acts.Select(a => GetUnitById(a.unit_id)?.sprCtrl).Where(s => s != null).Append(caster.sprCtrl).Distinct().ToList();
			if (caster.gridPos.cell.x != data.cell.x || caster.gridPos.cell.y != data.cell.y) {
				caster.sprCtrl.SetFacingCell(data.cell);
			}
			sprs.ForEach(spr => spr.SetZFocus(true));
			UIX.Tint(sprs, true);
			while (animations.Count > 0) {
				animations.Sort((a, b) => a.priority - b.priority);
				int forPriority = animations[0].priority;
				List<DefCardAnimation> group = animations.FindAll(a => a.priority == forPriority);
				int totalWait = group.Max(a => a.wait_before + a.wait_after);
				group.ForEach(ani => PlayAnimation(ani, caster, acts));
				animations.RemoveAll(a => a.priority == forPriority);
				await Task.Delay(totalWait);
				List<int> shown = group.ConvertAll(a => a.card_effect_id);
				List<ActionData> now = acts.FindAll(a => a.card_effect_id != 0 && shown.Contains(a.card_effect_id));
				foreach (ActionData act in now) await ApplyAction(act);
				acts = acts.Except(now).ToList();
			}
			UIX.CancelTint();
			sprs.ForEach(spr => {
				spr.SetZFocus(false);
				spr.ResumeState();
			});
		}
		foreach (ActionData act in acts) await ApplyAction(act);
		data.results?.ForEach(result => GetUnitById(result.unit.core.id)?.ApplyActionResult(result));
		unitPanel.UpdateData(true);
		turnActions.CheckCards();
	}

	async void PlayAnimation(DefCardAnimation ani, PlayerUnit caster, List<ActionData> acts) {
		if (ani.wait_before > 0) {
			await Task.Delay(ani.wait_before);
		}
		List<SpriteController> lstSpr = new List<SpriteController>();
		if (ani.unit == "caster") {
			lstSpr.Add(caster.sprCtrl);
		}
		if (ani.unit == "cell" || ani.unit == "target") {
			lstSpr = acts.FindAll(a => ani.card_effect_id == 0 || a.card_effect_id == ani.card_effect_id)
				.Select(a => GetUnitById(a.unit_id)?.sprCtrl).Where(s => s != null).Distinct().ToList();
		}
		AudioController.Get().PlaySFX(ani.sfx);
		lstSpr.ForEach(spr => {
			if (ani.type == "state") spr.SetStateAnimated(ani.code);
			if (ani.type == "vfx") spr.ShowVFX(ani.code, ani.flags, ani.vfx_delay, caster.sprCtrl.facing);
		});
	}

	/// <summary>
	/// One effect's outcome on one unit. The cells given are where it walks to (position), is
	/// pushed to (relocate) or appears at (teleport, summon); type tells a miss, a block, a status
	/// effect or a vanish count; damage and heal carry the server's amount and the fraction left.
	/// </summary>
	async Task ApplyAction(ActionData act) {
		if (act.summon != null) {
			PlayerUnit summon = AddUnit(act.summon, act.position ?? Vector3Int.zero);
			turnOrder.AddSummon(summon);
			return;
		}
		PlayerUnit unit = GetUnitById(act.unit_id);
		if (unit == null) return;
		if (act.position != null) {
			List<Vector3Int> path = BattleRange.GetPath(BattleRange.GetReach(unit.gridPos.cell, 99, CanStep), act.position.Value);
			if (path.Count == 0) path.Add(act.position.Value);
			unit.gridPos = gCtrl.GetMCell(act.position.Value.x, act.position.Value.y, true);
			await unit.sprCtrl.WaitExecPath(path, true);
		}
		if (act.relocate != null) {
			unit.gridPos = gCtrl.GetMCell(act.relocate.Value.x, act.relocate.Value.y, true);
			unit.sprCtrl.ExecMovement(unit.gridPos.cell, null, SpriteMovementType.FORCED);
		}
		if (act.teleport != null) {
			unit.gridPos = gCtrl.GetMCell(act.teleport.Value.x, act.teleport.Value.y, true);
			unit.sprCtrl.SetByCell(unit.gridPos.cell);
		}
		if (!string.IsNullOrEmpty(act.facing)) {
			unit.SetFacing(act.facing);
		}
		string atr = string.IsNullOrEmpty(act.atr) ? "hp" : act.atr;
		if (act.damage > 0) {
			unit.TakeDamage(atr, act.damage, act.prAfter, true, act.crit);
			if (!unit.alive) unit.sprCtrl.MakeDeath();
		}
		if (act.heal > 0) {
			bool wasDead = !unit.alive;
			unit.TakeHeal(atr, act.heal, act.prAfter, true, act.crit);
			if (wasDead && unit.alive) unit.sprCtrl.UndoDeath();
		}
		switch (act.type) {
			case "miss": unit.ShowMiss(); break;
			case "block": unit.ShowBlocked(); break;
			case "status": unit.AddStatusEffect(act); break;
			case "vanish":
				if (act.value > 0) {
					unit.ShowVanishCount(act.value);
				}
				else {
					unit.battleData.vanished = true;
					turnOrder.RemoveEntry(unit.core.id);
					unit.Vanish();
				}
				break;
		}
	}

	#endregion

	#region END

	/// <summary>
	/// The result window: victory or defeat, each unit's experience, the loot rolls and, after a
	/// PVP match, the fame.
	/// </summary>
	void EndBattle(bool win, RewardData rewards) {
		ended = true;
		myTurn = false;
		UnselectCard();
		HideFacingArrows();
		StopPlacement();
		goTurn.SetActive(false);
		turnActions.Hide();
		MyPlayer.Get().SetLastBattleResult(win);
		goResult.SetActive(true);
		txtResult.text = Translator.Translate(win ? "$result_victory" : "$result_defeat");
		goExp.Empty();
		goRolls.Empty();
		rollEntries.Clear();
		rewards?.exp?.ForEach(exp => {
			PlayerUnit unit = GetUnitById(exp.unit_id);
			if (unit == null) return;
			UIX.Add("Prefabs/UI/Battle/UnitExpResult", true, goExp).GetComponent<UnitExpResult>().SetData(unit, exp);
		});
		rewards?.rolls?.ForEach(roll => {
			RollEntry entry = UIX.Add("Prefabs/UI/Battle/RollEntry", true, goRolls).GetComponent<RollEntry>();
			entry.SetData(roll);
			rollEntries.Add(entry);
		});
		pvpResult.gameObject.SetActive(rewards?.pvp != null);
		if (rewards?.pvp != null) {
			pvpResult.SetCore(rewards.pvp.core, true, rewards.pvp.added);
		}
	}

	void EndRoll(string roll_id, PackRollWinner winner) {
		RollEntry entry = rollEntries.Find(r => r.data.id == roll_id);
		if (entry == null) return;
		if (winner == null) entry.SetSkipped();
		else entry.SetWinner(winner.action, winner.charname, winner.roll);
	}

	/// <summary>
	/// Asks before leaving a battle still running (which loses it) or one with rolls still open
	/// (which passes on them), then goes back to the map.
	/// </summary>
	public async void AskLeaveBattle() {
		if (rollEntries.Exists(r => !r.done)) {
			if (!await ModalController.Get().WaitConfirm("$battle_rolls_ongoing", "$battle_rolls_ongoing_description")) return;
		}
		else if (!ended) {
			if (!await ModalController.Get().WaitConfirm("$leave_battle", "$leave_battle_confirm", null, null, ConfirmMode.DANGER)) return;
			MyPlayer.Get().SetLastBattleResult(false);
		}
		await CanvasController.Overlay().FadeOverlay(1, "$leaving_battle...");
		await BattleService.LeaveBattle();
		Logz.TryUnsetBattle();
		Controls.Get().UnsetMode(ControlsMode.BATTLE);
		MyPlayer.Get().GoToCurrentMap();
	}

	public void RestartBattle() {
		SceneManager.LoadScene("Scenes/ReBattle");
	}

	#endregion
}
