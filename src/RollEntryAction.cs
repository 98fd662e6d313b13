/*
 * One action button of a RollEntry, showing how many players chose it and a shadow once actions
 * are locked and this one was not picked; clicks go to the owning entry unless locked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RollEntryAction : StereoBehaviour {
	[SerializeField] public RollActionType action;
	[SerializeField] private Button btnAction;
	[SerializeField] private TextMeshProUGUI txtCount;
	[SerializeField] private GameObject goShadow;

	RollEntry entry;
	int count = 0;
	bool locked = false;
	bool picked = false;

	public override string GetLogKey() {
		return "RollEntryAction";
	}

	void Awake() {
		btnAction.onClick.AddListener(OnClickAction);
	}

	public void SetEntry(RollEntry value) {
		entry = value;

		// Without counts, or without a list for this action, the count stays 0.
		if (entry.data.counts == null) return;
		if (!entry.data.counts.TryGetValue(action, out var vlist)) return;

		SetCount(vlist.Count);
	}

	public void SetCount(int value) {
		count = value;
		RequestRefresh();
	}

	public void Lock() {
		locked = true;
		RequestRefresh();
	}

	public void SetPicked(bool flag) {
		picked = flag;
		RequestRefresh();
	}

	protected override void OnRefreshRequested(List<int> types) {
		// A count of 0 shows as empty text.
		txtCount.text = count > 0 ? count.ToString() : "";
		goShadow.SetActive(locked && !picked);
	}

	void OnClickAction() {
		if (locked) return;
		
		entry.OnClickAction(action);
	}
}
