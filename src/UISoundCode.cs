/*
 * Defines the named sound codes for UI actions such as clicks, panels, shop trades, crafting and
 * card changes.
 */
using UnityEngine;

public enum UISoundCode {
  /// <summary>
  /// NONE is 0, the default value. Later members are numbered in declaration order, so inserting
  /// one shifts the value of every member after it.
  /// </summary>
  NONE, 
  CLICK_ACTION,
  CLICK_STATE,
  FASTTRAVEL_OPEN,
  ITEM_EQUIP,
  ITEM_UNEQUIP,
  PANEL_OPEN,
  PANEL_CLOSE,
  QUEST_ADDED,
  QUEST_COMPLETED,
  SHOP_BUY,
  SHOP_SELL,
  COSMETIC_BUY,
  CARD_ADD,
  CARD_REMOVE,
  SKILL_LEARN,
  SKILL_FORGET,
  SWITCH_BUTTON,
  CRAFT_ALCHEMY,
  CRAFT_WEAPONSMITH,
  CRAFT_WOODCARVING,
  CRAFT_SUCCESS,
  CRAFT_FAILURE,
  GATHER_HERB,
  CARD_DISENCHANT,
}
