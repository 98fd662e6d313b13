/*
 * Shows one temporary buff as an icon with a tooltip that includes its duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffEntry : MonoBehaviour
{
	[SerializeField] private Image image;
	[SerializeField] public ItemTooltipHandler tooltipHandler;
	[SerializeField] private HoverPointer pointer;
	private bool beingUsed = false;
	private int item_id;

	/// <summary>
	/// Visibility follows the flag from SetInUse only when this is called.
	/// </summary>
	public void ShowUsed()
	{
		gameObject.SetActive(beingUsed);
	}

	public void SetInUse(bool flag)
	{
		beingUsed = flag;
	}

	public void SetBuff(TempBuff tBuff)
	{
		var item = new Item(tBuff.item);
		item.SetIconTo(image);
		tooltipHandler.Setup(item);
		tooltipHandler.SetDuration(tBuff.duration);
		item_id = tBuff.item.id;
	}

	/// <summary>
	/// Compares item ids only, so two buffs of the same item match whatever their durations.
	/// </summary>
	public bool Equals(TempBuff tBuff)
	{
		return tBuff.item.id == item_id;
	}
}
