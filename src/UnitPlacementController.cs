/*
 * Shows units as selection boxes in a grid of qtCols columns and two rows per page, and pages
 * through them with prev and next buttons. Awake fixes the grid columns, computes the page size,
 * wires the buttons and sets ready; SetPage does nothing before that. SetUnits pads the list with
 * empty boxes to fill the last page. Lookups and GetSelects skip empty boxes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UnitPlacementController : MonoBehaviour {
	[SerializeField] private GameObject goSelects;
	[SerializeField] private GameObject goPrev;
	[SerializeField] private GameObject goNext;
	[SerializeField] private int qtCols = 3;
	private int qtRows = 2;
	private int qtPerPage;
	private int iPage;
	private int iPageMax;
	private List<UnitBox> selects = new List<UnitBox>();
	private Button btnPrev;
	private Button btnNext;
	public MutableVar<bool> ready = new MutableVar<bool>(false);

	private void Awake() {
		GridLayoutGroup grid = goSelects.GetComponent<GridLayoutGroup>();
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		grid.constraintCount = qtCols;
		// qtRows is fixed at 2 and not serialized, so only the column count is set in the
		// inspector.
		qtPerPage = qtCols*qtRows;
		btnPrev = goPrev.GetComponent<Button>();
		btnNext = goNext.GetComponent<Button>();
		btnPrev.onClick.AddListener(GoPrev);
		btnNext.onClick.AddListener(GoNext);
		ready.Set(true);
	}

	private void OnEnable() {
	}

	private void Start() {
	}

	private void OnDisable() {
	}

	private void OnDestroy() {
	}
	
	public void Show() {
		gameObject.ForceShowNormal();
	}
	
	public void Hide() {
		gameObject.TryHide();
	}
	
	public void SetUnits(List<PackBattleUnit> units, Action<UnitBox> onClickBox) {
		List<PlayerUnit> pUnits = units.ConvertAll<PlayerUnit>(raw => {
			return PlayerUnit.FromPackBattleUnit(raw);
		});
		SetUnits(pUnits, onClickBox);
	}
	
	public void SetUnits(List<PlayerUnit> pUnits, Action<UnitBox> onClickBox) {
		selects.Clear();
		goSelects.transform.Empty();
		foreach (PlayerUnit punit in pUnits) {
			GameObject goBox = UIX.Add("Prefabs/UI/SelectCharacter", true, goSelects);
			UnitBox ub_select = goBox.GetComponent<UnitBox>();
			ub_select.SetUnit(punit, onClickBox);
			selects.Add(ub_select);
		}
		int qt = selects.Count;
		// 7 units at 6 per page give 2 pages and 5 empty boxes, 12 in all. With no units there are
		// 0 pages and no boxes.
		iPageMax = Mathf.CeilToInt((float)qt / qtPerPage);
		int toCreate = iPageMax*qtPerPage;
		for (; qt<toCreate; qt++) {
			GameObject goBox = UIX.Add("Prefabs/UI/SelectCharacter", true, goSelects);
			UnitBox ub_select = goBox.GetComponent<UnitBox>();
			ub_select.SetEmpty();
			selects.Add(ub_select);
		}
		SetPage(1);
	}
	
	public UnitBox GetBoxById(int id) {
		return selects.Find(s => s.unit != null && s.unit.core.id == id);
	}
	
	public List<UnitBox> GetSelects() {
		return selects.FindAll(s => s.unit != null);
	}
	
	public bool AnyPlaced() {
		return selects.Exists(p => p.battlePlaced);
	}
	
	private void GoPrev() {
		if (iPage > 1) {
			SetPage(iPage - 1);
		}
	}
	
	private void GoNext() {
		if (iPage < iPageMax) {
			SetPage(iPage + 1);
		}
	}
	
	/// <summary>
	/// Pages are numbered from 1.
	/// </summary>
	private void SetPage(int iNewPage) {
		if (!ready.Get()) return;
		iPage = iNewPage;
		// Page 2 at 6 per page shows indices 6 to 11, and all other boxes are hidden.
		int min = qtPerPage * (iPage - 1);
		int max = min + qtPerPage;
		int index = 0;
		foreach (UnitBox box in selects) {
			bool show = (index >= min && index < max);
			box.gameObject.SetActive(show);
			index ++;
		}
		// Buttons are disabled at either end. With 0 pages both are disabled, and GoPrev and
		// GoNext recheck the bounds.
		btnPrev.interactable = iPage > 1;
		btnNext.interactable = iPage < iPageMax;
	}
}
