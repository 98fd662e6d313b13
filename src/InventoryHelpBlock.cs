/*
 * Shows an example item from the player's inventory for one configured help category, with the
 * icon flags that category explains and a translated label. The block hides itself when no item
 * fits. On refresh, the matching Set* method filters the player's items, picks one at random,
 * configures itemIcon and returns whether anything was found.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System;

public class InventoryHelpBlock : StereoBehaviour
{
    [SerializeField]
    public ItemIcon itemIcon;
    [SerializeField]
    private TextMeshProUGUI txtLabel;

    [SerializeField]
    private InventoryHelpBlockType type;

    /// <summary>
    /// These are static, so every help block shares both generators: rItem picks items and rJob
    /// picks the unit shown as wearing an equipped item.
    /// </summary>
    private static System.Random rItem = new System.Random();
    private static System.Random rJob = new System.Random();

    private bool SetRegular()
    {

        // Only items in the material category are candidates.
        List<PlayerItem> taggables = MyPlayer.Get().items.FindAll(x => x.item.core.category == ItemCategory.MATERIAL);
        if (taggables.Count == 0)
        {
            return false;
        }
        PlayerItem pItem = taggables.GetRandom(rItem);
        itemIcon.SetImage(pItem);

        return true;
    }

    private bool SetEquipped()
    {
        MyPlayer player = MyPlayer.Get();
        // Any equipped item counts here, whatever its category.
        List<PlayerItem> taggables = player.items.FindAll(x => x.equipped);
        if (taggables.Count == 0)
        {
            return false;
        }
        PlayerItem pItem = taggables.GetRandom(rItem);

        itemIcon.SetImage(pItem);
        itemIcon.SetRarity(pItem.item.core.rarity);

        // This finds the units whose gear includes an item with the same core id. If there are
        // none, the block is hidden even though the icon was already set above.
        List<PlayerUnit> validUnits = player.units.FindAll(u => u.gears.Find(g => g.pItem.core.id == pItem.core.id) != null);
        if (validUnits.Count == 0)
        {
            return false;
        }

        PlayerUnit pUnit = validUnits.GetRandom(rJob);
        // The chosen unit's job image marks the icon as equipped.
        itemIcon.SetEquipped(pUnit.job.GetImage("default", ""));

        return true;
    }

    private bool SetWillBind()
    {

        // Only gear flagged willbound qualifies. It gets the gear, rarity and binds flags but not
        // the bound flag.
        List<PlayerItem> taggables = MyPlayer.Get().items.FindAll(x => x.item.core.category == ItemCategory.GEAR && x.willbound);
        if (taggables.Count == 0)
        {
            return false;
        }
        PlayerItem pItem = taggables.GetRandom(rItem);
        itemIcon.SetImage(pItem);
        itemIcon.SetGear(true);
        itemIcon.SetRarity(pItem.item.core.rarity);
        itemIcon.SetBinds(true);

        return true;
    }

    private bool SetBound()
    {

        // Bound gear that is currently equipped is excluded, so this example shows only unequipped
        // bound items.
        List<PlayerItem> taggables = MyPlayer.Get().items.FindAll(x => {
            return x.item.core.category == ItemCategory.GEAR
            && x.bound
            && !x.equipped;
            });
        if (taggables.Count == 0)
        {
            return false;
        }
        PlayerItem pItem = taggables.GetRandom(rItem);
        itemIcon.SetImage(pItem);
        itemIcon.SetGear(true);
        itemIcon.SetRarity(pItem.item.core.rarity);
        itemIcon.SetBinds(true);
        itemIcon.SetBound(true);

        return true;
    }

    private bool SetQuestStarter()
    {

        // Quest starters are selected by item type rather than category. SetQuest excludes this
        // type, so the two blocks never show the same kind of item.
        List<PlayerItem> taggables = MyPlayer.Get().items.FindAll(x => x.item.core.type == ItemType.QUESTSTARTER);
        if (taggables.Count == 0)
        {
            return false;
        }
        PlayerItem pItem = taggables.GetRandom(rItem);
        itemIcon.SetImage(pItem);
        itemIcon.SetQuestItem(true);
        itemIcon.SetCanStartQuest(true);

        return true;
    }

    private bool SetQuest()
    {

        List<PlayerItem> taggables = MyPlayer.Get().items.FindAll(x => x.item.core.category == ItemCategory.QUEST && x.item.core.type != ItemType.QUESTSTARTER);
        if (taggables.Count == 0)
        {
            return false;
        }
        PlayerItem pItem = taggables.GetRandom(rItem);
        itemIcon.SetImage(pItem);
        itemIcon.SetQuestItem(true);

        return true;
    }

    /// <summary>
    /// Runs the setter for the configured type; unknown types leave shown false and hide the block.
    /// </summary>
    protected override void OnRefreshRequested(List<int> types)
    {

        bool shown = false;

        if (type == InventoryHelpBlockType.REGULAR)
        {
            shown = SetRegular();
        }
        if (type == InventoryHelpBlockType.EQUIPPED)
        {
            shown = SetEquipped();
        }
        if (type == InventoryHelpBlockType.WILLBIND)
        {
            shown = SetWillBind();
        }
        if (type == InventoryHelpBlockType.BOUND)
        {
            shown = SetBound();
        }
        if (type == InventoryHelpBlockType.QUESTSTARTER)
        {
            shown = SetQuestStarter();
        }
        if (type == InventoryHelpBlockType.QUEST)
        {
            shown = SetQuest();
        }


        // Activation follows the setter's result, and a hidden block skips the label and icon
        // refresh.
        this.gameObject.SetActive(shown);
        if (shown)
        {
            // The label key is "$icon_help_" followed by the lowercased enum name; for example,
            // WILLBIND gives "$icon_help_willbind".
            txtLabel.text = Translator.Translate("$icon_help_" + type.ToString().ToLower());
            itemIcon.RequestRefresh();
        }
    }

}
