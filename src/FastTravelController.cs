/*
 * Runs the fast travel window. It keeps one FastTravelEntry for each of the player's maps flagged
 * for fast travel. Entries are created on first sight and kept across openings. Each refresh sorts
 * them by map id and recomputes distance, price and whether travel is possible. A click is passed
 * to MyPlayer only when the entry allows travel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FastTravelController : StereoBehaviour, IClosableWindow
{
	[SerializeField]
	private GameObject goList;
	/// <summary>
	/// Price per unit of world distance, read by FastTravelEntry.SetDistance; a distance of 3 costs
	/// 150.
	/// </summary>
	public static int costByDistance = 50;
	/// <summary>
	/// Lives as long as the component, so later openings reuse the entries already created.
	/// </summary>
	private List<FastTravelEntry> list = new List<FastTravelEntry>();
	#region StereoController
	public override string GetLogKey()
	{
		return nameof(FastTravelController);
	}
	#endregion
	#region MonoBehaviour
	private void Start()
	{
		
	}
	#endregion
	#region IClosableWindow
	public void OpenWindow()
	{
		// Every other window is closed first, so this one opens alone.
		UIX.CloseEverything();
		transform.MoveToFront();
		gameObject.ForceShowNormal();
		UIX.EnableCommands();
		UIX.AddWindowStack(this, false);
		AudioController.Get().PlayUISound(UISoundCode.FASTTRAVEL_OPEN);
		SetupList();
	}
	public bool CloseWindow()
	{
		gameObject.TryHide();
		UIX.DisableCommands();
		MyPlayer.Get().CheckFastTravelHere(false);
		AudioController.Get().PlayUISound(UISoundCode.PANEL_CLOSE);
		return UIX.RemoveWindowStack(this, false);
	}
	GameObject IClosableWindow.gameObject => base.gameObject;
	#endregion
	private void SetupList()
	{
		// goList is emptied only before the first build, so that no children exist that are not in
		// the list.
		if(list.Count == 0)
		{
			goList.Empty();
		}
		// Runs on each opening; maps that already have an entry are skipped and newly gained maps
		// are added.
		MyPlayer.Get().maps.ForEach(TryAddMap);
		RequestRefresh();
	}
	private void TryAddMap(PlayerMap pMap)
	{
		if(!pMap.core.fast_travel) return;
		FastTravelEntry entry = list.Find(x => x.IsPlayerMap(pMap));
		if(entry == null)
		{
			entry = UIX.Add("Prefabs/UI/FastTravel/FastTravelEntry", goList).Unclone().GetComponent<FastTravelEntry>();
			entry.SetPlayerMap(pMap);
			// The lambda captures this entry, so each button reports its own row.
			entry.SetOnClick(()=>{ OnClickEntry(entry); });
			list.Add(entry);
		}
	}
	#region StereoBehaviour
	protected override void OnRefreshRequested(List<int> types)
	{
		list.Sort(delegate(FastTravelEntry a, FastTravelEntry b) {
			// Subtraction comparator gives ascending map id: ids 2 and 5 give -3, so 2 comes
			// first.
			return a.map.id - b.map.id;
		});
		list.ForEach(delegate(FastTravelEntry entry) {
			// Recomputed on every refresh because distance and affordability depend on where the
			// player is and how much gold they have.
			entry.UpdateDistance();
		});
	}
	#endregion
	private void OnClickEntry(FastTravelEntry entry)
	{
		// canTravel is false both for the current map and for prices the player cannot pay.
		if(!entry.canTravel) return;
		MyPlayer.Get().TryActivateFastTravel(entry);
	}
}
