/*
 * Builds, on first use, one titled item grid under a parent for a group of player items. The group
 * is either items sharing a required level or, when the level is negative, items already equipped.
 * The title and list are created on the first GetItemList call and reused by later calls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GearChangerBlock
{
	public TMP_Text txtTitle;
	public ItemList itemList;
	public int required_level;
	public List<PlayerItem> pItems;
	public bool equipped;

	public GearChangerBlock(int reqlevel, List<PlayerItem> list)
	{
		required_level = reqlevel;
		pItems = list;
		// A negative level, such as the -1 passed for the equipped group, marks the block as
		// equipped and changes its title and colour.
		equipped = reqlevel < 0;
	}

	public ItemList GetItemList(GameObject goParent)
	{
		if (txtTitle == null)
		{
			var goTitle = UIX.Add("Prefabs/UI/Items/GridTitle", true, goParent);
			txtTitle = goTitle.GetComponent<TMP_Text>();
			var txt = $"$level {required_level}";
			var color = Color.white;
			if (equipped)
			{
				txt = "$gearchanger_equipped";
				color = UIX.colorQuestDisabled;
			}
			txtTitle.text = Translator.Translate(txt);
			txtTitle.color = color;
		}

		if (itemList == null)
		{
			var goList = UIX.Add("Prefabs/UI/Items/ItemList", true, goParent);
			goList.GetComponent<GridLayoutFitter>().fitHorizontal = false;
			itemList = goList.GetComponent<ItemList>();
			itemList.SetInsider();
			itemList.SetPlayerItems(pItems);
		}
		return itemList;
	}
}
