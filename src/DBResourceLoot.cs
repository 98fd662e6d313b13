/*
 * Declares the resource loot table. Each row names an item with qt_min and qt_max and builds its
 * Item from the matching DefItem once, on first read.
 */
using System;
using UnityEngine;

public class DBResourceLoot : DBGeneric<DefResourceLoot>
{

}

[Serializable]
public class DefResourceLoot : DefGeneric
{
    public int id;
    public int resource_id;
    public int item_id;
    public int qt_min;
    public int qt_max;

    Item _item = null;
    public Item item
    {
        get
        {
            if (_item == null)
            {
                DefItem defItem = Client.DB.item.Find(x => x.id == item_id);
                _item = new Item(defItem);
            }

            return _item;
        }
    }
}
