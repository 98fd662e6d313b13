/*
 * Describes a craftable profession recipe and derives player-facing values from it. The produced
 * item and the material list are looked up through Client.DB on first read and cached on the
 * instance. chance compares the recipe level with the local player's profession level, which it
 * reads again on every access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DBProfessionRecipe : DBGeneric<DefProfessionRecipe>
{

}

[Serializable]
public class DefProfessionRecipe : DefGeneric
{
    public int id;
    public int item_id;
    public int level;
    public int position;
    public int profession_id;
    public float exp_multiplier;
    public bool locked;
    public string locked_source;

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

    public int chance
    {
        get
        {
            PlayerProfession prof = MyPlayer.Get().GetProfessionByProfessionId(profession_id);
            int diff = level - prof.core.level;
            // Each level the recipe sits above the profession costs 25 percent. Recipe 5 with
            // profession 3 gives diff 2 and 50; profession 7 gives diff -2 and 150, clamped to
            // 100; a gap of 4 or more gives 0.
            return Mathf.Clamp(100 - (diff * 25), 0, 100);
        }
    }

    List<DefProfessionRecipeMaterial> _mats = null;
    public List<DefProfessionRecipeMaterial> mats
    {
        get
        {
            if (_mats == null)
            {
                _mats = Client.DB.profession_recipe_material.FindAll(x => x.profession_recipe_id == id);
            }
            return _mats;
        }
    }

    /// <summary>
    /// Per-item-id cache of amounts. A miss also caches 0, so an item absent from the recipe is
    /// searched in mats only once.
    /// </summary>
    Dictionary<int, int> _materialAmountPerItem = new Dictionary<int, int>();
    public int GetMaterialAmount(DefItem item)
    {
        if (!_materialAmountPerItem.TryGetValue(item.id, out int value))
        {
            DefProfessionRecipeMaterial mat = mats.Find(x => x.item_id == item.id);
            if (mat == null)
            {
                value = 0;
            }
            else
            {
                value = mat.amount;
            }
            _materialAmountPerItem[item.id] = value;
        }
        return value;
    }
}
