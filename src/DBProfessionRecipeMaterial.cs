/*
 * Describes one material line of a recipe. It resolves, lazily and once per instance, its own
 * item, the parent recipe, that recipe's profession and the item the recipe produces. enough
 * checks the local player's inventory on each read instead of caching.
 */
using System;
using UnityEngine;

public class DBProfessionRecipeMaterial : DBGeneric<DefProfessionRecipeMaterial>
{

}

[Serializable]
public class DefProfessionRecipeMaterial : DefGeneric
{
    public int item_id;
    public int amount;
    public int position;
    public int profession_recipe_id;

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

    DefProfessionRecipe _recipe = null;
    public DefProfessionRecipe recipe
    {
        get
        {
            if (_recipe == null)
            {
                _recipe = Client.DB.profession_recipe.Find(x => x.id == profession_recipe_id);
            }
            return _recipe;
        }
    }

    DefProfession _profession = null;
    public DefProfession profession
    {
        get
        {
            if (_profession == null)
            {
                // Goes through recipe, so reading profession also loads and caches the parent
                // recipe first.
                _profession = Client.DB.profession.Find(x => x.id == recipe.profession_id);
            }
            return _profession;
        }
    }

    DefItem _result = null;
    public DefItem result
    {
        get
        {
            if (_result == null)
            {
                _result = Client.DB.item.Find(x => x.id == recipe.item_id);
            }
            return _result;
        }
    }

    public bool enough
    {
        get
        {
            // No inventory entry counts as not enough. Otherwise amount 3 with qty 2 is false and
            // qty 3 is true.
            PlayerItem pItem = MyPlayer.Get().GetItemByItemId(item_id);
            if (pItem == null)
            {
                return false;
            }
            return pItem.core.qty >= amount;
        }
    }
}
