/*
 * Inventory slot that shows a player item's sprite. The stored item reference is not read here,
 * and the lifecycle methods are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour
{
	[SerializeField]
	private Image imgItem;
	private PlayerItem pItem;
	private void Awake()
	{
		
	}
	private void OnEnable()
	{
		
	}
	private void Start()
	{
		
	}
	private void OnDisable()
	{
		
	}
	private void OnDestroy()
	{
		
	}
	public void SetPlayerItem(PlayerItem pItem)
	{
		this.pItem   = pItem;
		imgItem.sprite = pItem.item.core.sprite;
	}
}
