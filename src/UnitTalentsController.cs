/*
 * Window where a unit spends rank points on its class skills and talent points on talents. The
 * single live instance is registered in Awake and returned by Get until OnDestroy clears it.
 * SetPlayerUnit stores the unit and asks for a refresh, and the refresh rebuilds only while the
 * window is active and a unit is set. Every add or remove first applies the change to the local
 * PlayerUnit and stops if that is refused. It then plays a sound and sends the change through
 * PlayerService; if the server refuses, MyPlayer.FallbackData gets the result and a full refresh
 * is requested.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitTalentsController : StereoBehaviour, IClosableWindow
{

	[SerializeField]
	private GameObject goClose = null;
	[SerializeField]
	private GameObject goClassSkills = null;
	[SerializeField]
	private GameObject goTalentList = null;
	[SerializeField]
	private TMP_Text txtClassPoints = null;
	[SerializeField]
	private TMP_Text txtTalentPoints = null;

	private static UnitTalentsController _this;
	private PlayerUnit pUnit;
	private List<SkillRankRow> rankRows = new List<SkillRankRow>();
	private List<TalentIcon> talentIcons = new List<TalentIcon>();
	/// <summary>
	/// Set on each SetPlayerUnit and cleared once the fill-deck prompt is reached. The prompt
	/// therefore appears at most once per unit selection.
	/// </summary>
	private bool askFill = false;

	public static UnitTalentsController Get()
	{
		return _this;
	}

	private void Awake()
	{
		_this = this;

		goClose.GetComponent<ClickPointer>().SetOnClick(OnCloseClick);
	}

	override internal void OnDestroy()
	{
		_this = null;
		rankRows.ForEach(rr => rr.gameObject.SetActive(false));
	}

	public void SetPlayerUnitIfActive(PlayerUnit unit)
	{
		// Lets callers pass a new unit without opening or refreshing a hidden window.
		if (gameObject.activeSelf) SetPlayerUnit(unit);
	}

	public void SetPlayerUnit(PlayerUnit unit)
	{
		pUnit = unit;
		askFill = true;
		RequestRefresh(0);
	}

	public void ShowPlayerUnit(PlayerUnit unit)
	{
		SetPlayerUnit(unit);
		OpenWindow();
	}

	public void OpenWindow()
	{
		gameObject.Translate();
		gameObject.ForceShowFast();
		UIX.AddWindowStack(this);

		TutorialController.Trigger(TutxTrigger.OPEN_RANKTALENTS);
	}

	public bool CloseWindow()
	{
		gameObject.TryHide();
		// Closing hands the display back to the current unit in the units panel.
		CanvasController.Units().ShowCurrentUnit();
		return UIX.RemoveWindowStack(this);
	}

	override protected void OnRefreshRequested(List<int> types)
	{
		if (gameObject.activeSelf is false) return;
		if (pUnit is null) return;

		RefreshRanks();
		RefreshTalents();
	}

	private void RefreshRanks()
	{
		// Exactly three rank rows are built once and then reused. A unit with more than three
		// class skills would index past rankRows.
		if (rankRows.Count == 0)
		{
			goClassSkills.Empty();
			CreateNewRankRow();
			CreateNewRankRow();
			CreateNewRankRow();
		}

		var cards = pUnit.GetSkillsByType(SkillType.CLASS);
		int i = 0;
		cards.ForEach(sk =>
		{
			SkillRankRow rRow = rankRows[i];
			rRow.SetSkill(pUnit, sk.card);
			rRow.gameObject.SetActive(true);
			i++;
		});

		UpdateRanksTotal();
	}

	private void RefreshRanksValue()
	{
		rankRows.ForEach(x => x.RefreshValues());
	}

	private void UpdateRanksTotal()
	{
		// Picks the plural key: 1 point gives "$point_available@1", and 3 points give
		// "$points_available@3".
		string pc = pUnit.rank_points == 1 ? "" : "s";
		txtClassPoints.text = string.Format("$point{0}_available@{1}", pc, pUnit.rank_points).Translate();
	}

	private SkillRankRow CreateNewRankRow()
	{
		SkillRankRow rRow = UIX.Add("Prefabs/UI/Units/SkillRankRow", true, goClassSkills).GetComponent<SkillRankRow>();
		rankRows.Add(rRow);
		return rRow;
	}

	public void RefreshTalents()
	{
		// Talent icons are created once from Client.DB.unit_talent. Later refreshes only rebind
		// them to the current unit.
		if (talentIcons.Count == 0) CreateTalents();
		else talentIcons.ForEach(ti => ti.SetUnit(pUnit));
		UpdateTalentsTotal();
	}

	private void CreateTalents()
	{
		goTalentList.transform.Empty();
		Client.DB.unit_talent.ForEach(delegate (DefUnitTalent config)
		{
			TalentIcon ti = UIX.Add("Prefabs/UI/Units/TalentIcon", true, goTalentList).GetComponent<TalentIcon>();
			talentIcons.Add(ti);
			ti.SetTalent(pUnit, config);

		});
	}

	private void RefreshRankTexts()
	{
		talentIcons.ForEach(x => x.RefreshRankText());
	}

	private void UpdateTalentsTotal()
	{
		string pc = pUnit.talent_points == 1 ? "" : "s";
		txtTalentPoints.text = string.Format("$point{0}_available@{1}", pc, pUnit.talent_points).Translate();
	}

	private void OnTalentChanged(WsFallbackData result, TalentIcon ti)
	{
		// On success only the affected texts and totals are refreshed. On failure the fallback
		// data is applied and everything is rebuilt.
		if (result.status)
		{
			ti.RefreshPoints();
			RefreshRankTexts();
			RefreshRanksValue();
			UpdateTalentsTotal();
		}
		else
		{
			MyPlayer.Get().FallbackData(result);
			RequestRefresh();
		}
	}

	private void OnRankChanged(WsFallbackData result, SkillRankIcon si)
	{
		if (result.status)
		{
			RefreshRanks();
		}
		else
		{
			MyPlayer.Get().FallbackData(result);
			RequestRefresh();
		}
	}

	public async void TryAddCardRank(SkillRankIcon si)
	{
		// The local check's handler goes in AfterSend's first slot and the server result's handler
		// in its second, so each reaches OnRankChanged through a different slot.
		WsFallbackData localResult = pUnit.AddCardRank(si.card);
		localResult.AfterSend(() => OnRankChanged(localResult, si), null, "$add_rank_failed");
		if (localResult.status is false) return;

		AudioController.Get().PlayUISound(UISoundCode.SKILL_LEARN);

		WsFallbackData result = await PlayerService.AddCardRank(pUnit.core.id, si.card.core.id);
		result.AfterSend(null, () => OnRankChanged(result, si), "$add_rank_failed");

		// The deck-fill offer is considered only after the server accepted the rank.
		if (result.status is false) return;

		int count = pUnit.puCards.Count;
		// Counts the cards still needed to reach the minimum. For example, a minimum of 20 with 14
		// cards gives 6, and that 6 is passed to OnClickEquip as the amount to equip.
		int missing = MyUnitsController.minCards - count;

		if (missing <= 0) return;
		if (askFill is false) return;

		askFill = false;

		bool confirmed = await ModalController.Get().WaitConfirm("$fill_deck_option", "$fill_deck_description");
		if (confirmed is false) return;

		WsHelper.BeforeSend("$filling_deck");

		await CanvasController.Units().fromClassListing.OnClickEquip(si.card, missing);

		// The overlay is hidden only after the equip call has finished.
		CanvasController.Overlay().HideOverlay();
	}

	public async void TryRemoveCardRank(SkillRankIcon si)
	{
		WsFallbackData localResult = pUnit.RemoveCardRank(si.card);
		localResult.AfterSend(() => OnRankChanged(localResult, si), null, "$remove_rank_failed");
		if (localResult.status is false) return;

		AudioController.Get().PlayUISound(UISoundCode.SKILL_FORGET);
		WsFallbackData result = await PlayerService.RemoveCardRank(pUnit.core.id, si.card.core.id);
		result.AfterSend(null, () => OnRankChanged(result, si), "$remove_rank_failed");
	}

	public async void TryAddTalent(TalentIcon ti)
	{
		WsFallbackData localResult = pUnit.AddTalent(ti.config);
		localResult.AfterSend(() => OnTalentChanged(localResult, ti), null, "$add_talent_failed");
		if (localResult.status is false) return;

		AudioController.Get().PlayUISound(UISoundCode.SKILL_LEARN);

		WsFallbackData result = await PlayerService.AddTalent(pUnit.core.id, ti.config.id);
		result.AfterSend(null, () => OnTalentChanged(result, ti), "$add_talent_failed");
	}

	public async void TryRemoveTalent(TalentIcon ti)
	{
		WsFallbackData localResult = pUnit.RemoveTalent(ti.config);
		localResult.AfterSend(() => OnTalentChanged(localResult, ti), null, "$remove_talent_failed");
		if (localResult.status is false) return;

		AudioController.Get().PlayUISound(UISoundCode.SKILL_FORGET);
		WsFallbackData result = await PlayerService.RemoveTalent(pUnit.core.id, ti.config.id);
		result.AfterSend(null, () => OnTalentChanged(result, ti), "$remove_talent_failed");
	}

	private void OnCloseClick()
	{
		CloseWindow();
	}
	UnityEngine.GameObject IClosableWindow.gameObject => gameObject;
}
