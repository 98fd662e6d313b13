/*
 * Defines item rows with localized name, stacking rule and cached image path and sprite. Teleport
 * data comes from the item_effect row with atr "TELEPORT", whose value is a map id, and
 * canTeleport checks it against the current dungeon. asMaterial lists the recipe material rows
 * that use this item, in a fixed order.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System;

public class DBItem : DBGeneric<DefItem> { }
[Serializable()]
public class DefItem : DefGeneric
{
    public int id;
    public string code;
    public string name_ptbr;
    public string name_enus;
    public string image;
    public int base_value;
    public int effect_duration;
    public string description;
    public string image_text;
    public int gtier;
    public int start_quest_id;
    public int part_quest_id;
    public int buy_value;
    public int sell_value;
    public int required_level;
    public int unlock_recipe_id;
    public int max_inventory;
    public ItemCategory category;
    public ItemType type;
    public ItemSubType subtype;
    public RarityQuality rarity;
    public BoundType bound_type;
    public float pr_str;
    public float pr_dex;
    public float pr_int;
    public float pr_spr;
    public bool twohanded;

    public string name { get { return GameData.LG(name_ptbr, name_enus); } }
    public bool stackable
    {
        get
        {
            // Consumables stack even in the GEAR category. Other gear never stacks, and every
            // remaining item does.
            if (type == ItemType.GCONSUMABLE) return true;
            if (category == ItemCategory.GEAR) return false;
           
            return true;
        }
    }

    
    int _teleportId = 0;
    public int teleportId{ get
        {
            // The lookup also fills _teleportMap. Only a non-zero id is cached, so items without a
            // teleport effect query item_effect on every read.
            if (_teleportId == 0)
            {
                var eff = Client.DB.item_effect.Find(x => x.item_id == id && x.atr == "TELEPORT");
                if (eff != null)
                {
                    _teleportId = eff.value;
                    _teleportMap = Client.DB.map.Find(x => x.id == _teleportId);
                }
            }
            return _teleportId;
        } }

    DefMap _teleportMap;
    public DefMap teleportMap { get
        { 
            return _teleportMap;
        } }

    /// <summary>
    /// Reading teleportId here is what fills teleportMap, so canTeleport checks isTeleport before
    /// teleportMap.
    /// </summary>
    public bool isTeleport { get { return teleportId != 0; } }
    
    public bool canTeleport
    {
        get
        {
            if (!isTeleport)
            {
                _teleportError = "$item_bad_effect";
                return false;
            }
            if (teleportMap == null)
            {
                _teleportError = "$map_not_found";
                return false;
            }
            var dungeonId = teleportMap.dungeon_id;
            // A target map inside a dungeon is reachable only while the current map belongs to
            // that same dungeon. A dungeon_id of 0 means no restriction.
            if (dungeonId != 0 && MapController.Get().core.dungeon_id != dungeonId)
            {
                _teleportError = "$teleport_needs_dungeon";
                return false;
            }

            return true;
        }
    }


    string _teleportError;
    /// <summary>
    /// Holds the translation key from the last failed canTeleport check. A later successful check
    /// does not clear it.
    /// </summary>
    public string teleportError { get {  return _teleportError; } }

    string _image_path;
    public string image_path
    {
        get
        {
            if (_image_path == null)
                _image_path = "UI/Icons/Items/" + image;
            return _image_path;
        }
    }
    Sprite _sprite;
    public Sprite sprite
    {
        get
        {
            if (_sprite == null)
                _sprite = UIX.LoadSprite(image_path, true);
            return _sprite;
        }
    }

    List<DefProfessionRecipeMaterial> _asMaterial;
    public List<DefProfessionRecipeMaterial> asMaterial
    {
        get
        {
            if (_asMaterial == null)
            {
                _asMaterial = Client.DB.profession_recipe_material.FindAll(x => x.item_id == id);
                // Sorted by recipe level, then profession position, then recipe position. For
                // example, a level-5 recipe comes before a level-10 one whatever its profession.
                _asMaterial.Sort((a, b) =>
                {
                    var lvl = a.recipe.level - b.recipe.level;
                    if (lvl != 0) return lvl;

                    var prof = a.profession.position - b.profession.position;
                    if (prof != 0) return prof;

                    return a.recipe.position - b.recipe.position;
                });
            }

            return _asMaterial;
        }
    }
}
