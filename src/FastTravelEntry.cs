/*
 * One row in the fast travel list. The setters in the other part of this partial class fill the
 * staged fields, and OnRefreshRequested copies them to the widgets. A click forwards to whatever
 * callback the controller has set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class FastTravelEntry : StereoBehaviour
{
	[SerializeField]
	private Image imgMap;
	[SerializeField]
	private Button btnEntry;
	private Action onClick;
	[SerializeField]
	private TextMeshProUGUI txtName;
	[SerializeField]
	private TextMeshProUGUI txtDescription;
	[SerializeField]
	private TextMeshProUGUI txtPrice;
	/// <summary>
	/// The public fields are read by FastTravelController for sorting, matching and the travel
	/// check.
	/// </summary>
	public DefMap   map;
	public bool     canTravel;
	public int      travelCost;
	/// <summary>
	/// Staged display values, written by the setters and applied only in OnRefreshRequested.
	/// </summary>
	private Sprite  mapSprite;
	private string  mapDescription;
	private string  priceValue;
	private Color	priceColor;
	private Color	mapColor;
	#region StereoController
	public override string GetLogKey()
	{
		return nameof(FastTravelEntry);
	}
	#endregion
	#region MonoBehaviour
	private void Start()
	{
		// The listener calls OnClickButton, which reads onClick at click time, so the callback may
		// be set before or after Start.
		btnEntry.onClick.AddListener(OnClickButton);
	}
	#endregion
    #region Life-cycle Methods
    internal override void OnDestroy()
	{
		Log("DESTROYED");
		base.OnDestroy();
	}
    #endregion
	private void OnClickButton()
	{
		// Does nothing if no callback was set.
		onClick?.Invoke();
	}
}
