/// <summary>
/// Holds one reward entry for a new-items modal: item, icon string and quantity.
/// </summary>
public class ModalNewItem {

	public Item item;
	public string icon;
	public int qty;
}
