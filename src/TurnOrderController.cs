/*
 * Keeps one turn-order UI entry per unit, made from a prefab under goTurns and found by unit id.
 * SetTurns walks units in turn order, skipping vanished ones. It gives each unit the next slot,
 * creating missing entries and reordering existing ones. Entries are removed only by RemoveEntry
 * or Empty. Get returns the instance set in Awake, which is cleared on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class TurnOrderController : MonoBehaviour {
	[SerializeField] private GameObject goTurns;
	private List<TurnOrderEntry> entries = new List<TurnOrderEntry>();
	private static TurnOrderController _this;
	
	public static TurnOrderController Get() {
		return _this;
	}
	
	public void Awake() {
		_this = this;
	}
	
	public void Start() {
		goTurns.transform.Empty();
	}
	
	public void Show() {
		gameObject.TryForceShow();
	}
	
	public void Hide() {
		gameObject.TryHide();
	}
	
	public void Destroy() {
		Destroy(gameObject);
	}
	
	void OnDestroy() {
		_this = null;
	}
	
	public void Empty() {
		goTurns.transform.Empty();
		// Entries drop their units before clearing, so they stop listening to unit changes.
		entries.ForEach(entry => { entry.SetUnit(null); } );
		entries.Clear();
	}
	
	private TurnOrderEntry GetEntry(int unit_id) {
		return entries.Find(x => x.IsUnit(unit_id));
	}
	
	private void CreateEntry(PlayerUnit pUnit, int order) {
		GameObject goEntry = UIX.Add("Prefabs/UI/Battle/TurnEntry", true, goTurns);
		TurnOrderEntry entry = goEntry.GetComponent<TurnOrderEntry>();
		entry.SetUnit(pUnit);
		entries.Add(entry);
		entry.SetOrder(order);
	}
	
	public void AddSummon(PlayerUnit pUnit) {
		// The new entry takes slot Count - 1; with 4 entries that is slot 3.
		CreateEntry(pUnit, entries.Count - 1);
	}
	
	public void SetTurns(List<PlayerUnit> units) {
		int order = -1;
		units.ForEach(pUnit => {
			// A unit with no battleData counts as not vanished.
			if (pUnit.battleData?.vanished??false) return;
			order++;
			TurnOrderEntry entry = GetEntry(pUnit.core.id);
			if (entry == null) {
				CreateEntry(pUnit, order);
			}
			else {
				entry.SetOrder(order);
			}
		});
	}
	
	public void RemoveEntry(int unit_id) {
		TurnOrderEntry entry = GetEntry(unit_id);
		if (entry == null) return;
		entries.Remove(entry);
		Destroy(entry.gameObject);
	}
}
