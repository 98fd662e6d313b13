/// <summary>
/// Pairs an item slot with the player item held in it.
/// </summary>
public class EquippedItem
{
	public ItemSlot slot;
	public PlayerItem pItem;

	public EquippedItem(ItemSlot slot, PlayerItem pItem)
	{
		this.slot = slot;
		this.pItem = pItem;
	}
}
