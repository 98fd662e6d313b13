using UnityEngine;

using System.Collections.Generic;
using System.Threading.Tasks;

// Central handler for all things that need a Canvas in the world

public class WorldSpaceController : MonoBehaviour
{

    // Singleton
    static WorldSpaceController instance;

    // Offset and color constants
    Vector3 npcOffset = new Vector3(-0.02f, 0.90f, 0f);
    /// <summary>
    /// These colors are assigned in Start, so any name added before Start runs gets the default
    /// (clear) color instead of the NPC, portal or monster tint.
    /// </summary>
    static Color colorNPC;
    static Color colorPortal;
    static Color colorMonster;
    static Color colorPlayer;

    //------------------------------

    // Object Setup

    void Start()
    {

        // Color constants
        colorPlayer = Color.white;
        // The hex strings are parsed at startup rather than stored as literals, so the lookups
        // happen once here and never per name.
        colorNPC = UIX.GetColor("#BDD7FF");
        colorPortal = UIX.GetColor("#FFBDEB");
        colorMonster = UIX.GetColor("#FFDC90");

        // Single self reference
        instance = this;

    }

    //------------------------------

    // Clean this up

    void OnDestroy()
    {
        // The list is static and would outlive this component, so clearing it here keeps a later
        // controller from updating entries whose objects were destroyed with this one.
        list.Clear();
        // Clearing the reference makes every Add and Remove call return early until a new
        // controller starts.
        instance = null;
    }

    //------------------------------

    // List of entries

    static List<CanvasObject> list = new List<CanvasObject>();

    //------------------------------

    // String of a PLAYER

    public static void AddPlayerName(GameObject go, string name)
    {
        // Player names always use plain white, regardless of colorPlayer.
        AddName(go, name, Color.white);
    }

    //------------------------------

    // String of a NPC

    public static void AddNPC(GameObject go, string name, CanvasStringIcon? icon = null, string nameColor = null)
    {
        Color color = colorNPC;

        // Only the exact string "monster" switches the tint; null or any other value keeps the NPC
        // color.
        if (nameColor == "monster")
            color = colorMonster;

        AddName(go, name, color, icon);
    }

    //------------------------------

    // String of a PORTAL

    public static void AddPortal(GameObject go, string name)
    {
        AddName(go, name, colorPortal);
    }

    //------------------------------

    // String of a MONSTER

    public static void AddMonster(GameObject go, string name, CanvasStringIcon? icon = null)
    {
        AddName(go, name, colorMonster, icon);
    }

    //------------------------------

    // String of a generic NAME

    public static void AddName(GameObject go, string name, Color color, CanvasStringIcon? iconType = null)
    {

        // Don't run if not ready
        if (instance == null)
            return;

        // Remove existing name objects
        RemoveEntry(go, CanvasObjectType.NAME);

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/CanvasString", true, instance.gameObject);
        // The RemoveEntry call above is not awaited, but without fade it finishes synchronously,
        // so the old name is already gone when the new one is added.
        CanvasString cs = obj.GetComponent<CanvasString>();

        // Configure
        cs.SetOwner(go);
        cs.SetType(CanvasObjectType.NAME);
        // Names sit 0.1 above the owner, while quest icons use npcOffset so both can show at once
        // without overlapping.
        cs.SetOffset(new Vector3(0f, 0.1f, 0f));
        cs.SetText(name);
        cs.SetColor(color);
        cs.SetIcon(iconType);

        // Add to internal list
        list.Add(cs);

    }

    //------------------------------

    // Icon to the top-left of a NPC

    public static void AddQuestIcon(GameObject go, QuestIcon icon, Color color)
    {

        // Don't run if not ready
        if (instance == null)
            return;

        // Remove existing name objects
        RemoveEntry(go, CanvasObjectType.QUESTICON);

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/CanvasString", true, instance.gameObject);
        CanvasString cs = obj.GetComponent<CanvasString>();

        // Configure
        cs.SetOwner(go);
        // A static method cannot reach instance fields directly, so the offset is read through the
        // singleton.
        cs.SetOffset(instance.npcOffset);
        cs.SetIcon(null);
        cs.SetType(CanvasObjectType.QUESTICON);
        // Any value other than START, which includes END, shows "?".
        cs.SetText(icon == QuestIcon.START ? "!" : "?");
        cs.SetColor(color);

        // Add to internal list
        list.Add(cs);

    }

    //------------------------------

    // Baloon on top of players

    public static void AddBaloon(GameObject go, int value)
    {

        // Don't run if not ready
        if (instance == null)
            return;

        // Remove existing name objects
        RemoveEntry(go, CanvasObjectType.BALOON);

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/CanvasBaloon", true, instance.gameObject);
        CanvasBaloon cb = obj.GetComponent<CanvasBaloon>();

        // Configure
        cb.SetOwner(go);
        cb.SetType(CanvasObjectType.BALOON);
        // Balloon icons are looked up by name, for example value 3 gives "n3".
        cb.SetIcon("n" + value.ToString());

        // Add to internal list
        list.Add(cb);

    }

    //------------------------------

    // Float text on top of entities

    public static CanvasGridObjectTooltip AddTooltip(GameObject go, MapMonster monster)
    {

        // Don't run if not ready
        if (instance == null)
            return null;

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/GridObjectTooltip", true, instance.gameObject);
        // Unlike the other tooltip overloads, this one does not remove an existing tooltip first,
        // so repeated calls stack tooltips on the same owner.
        CanvasGridObjectTooltip ct = obj.GetComponent<CanvasGridObjectTooltip>();

        // Configure
        ct.SetOwner(go);
        ct.SetType(CanvasObjectType.TOOLTIP);
        // monster must not be null and must have a core, or this throws after the object has
        // already been created.
        ct.SetUnitList(monster.core.unit_list);

        // Add to internal list
        list.Add(ct);

        // Done
        return ct;

    }

    //------------------------------

    // Float text on top of entities

    public static CanvasGridObjectTooltip AddTooltip(GameObject go, string value)
    {

        // Don't run if not ready
        if (instance == null)
            return null;

        // Remove existing name objects
        RemoveEntry(go, CanvasObjectType.TOOLTIP);

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/GridObjectTooltip", true, instance.gameObject);
        CanvasGridObjectTooltip ct = obj.GetComponent<CanvasGridObjectTooltip>();

        // Configure
        ct.SetOwner(go);
        ct.SetType(CanvasObjectType.TOOLTIP);
        ct.SetText(value);

        // Add to internal list
        list.Add(ct);

        // Done
        return ct;

    }

    //------------------------------

    // Show resource loot info

    public static CanvasGridObjectTooltip AddTooltip(GameObject go, List<DefResourceLoot> lootList, string label = null)
    {

        // Don't run if not ready
        if (instance == null)
            return null;

        // Remove existing name objects
        RemoveEntry(go, CanvasObjectType.TOOLTIP);

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/GridObjectTooltip", true, instance.gameObject);
        CanvasGridObjectTooltip ct = obj.GetComponent<CanvasGridObjectTooltip>();

        // Configure
        ct.SetOwner(go);
        ct.SetType(CanvasObjectType.TOOLTIP);
        ct.SetResourceLootList(lootList, label);

        // Add to internal list
        list.Add(ct);

        // Done
        return ct;

    }

    //------------------------------

    // Animated sprite on battle unit

    public static CanvasSpriteHandler AddHandler(GameObject go)
    {

        // Don't run if not ready
        if (instance == null)
            return null;

        // Remove existing name objects
        RemoveEntry(go, CanvasObjectType.HANDLER);

        // Get SpriteHandler
        GameObject obj = UIX.Add("Prefabs/UI/Canvas/SpriteHandler", true, instance.gameObject);
        CanvasSpriteHandler ch = obj.GetComponent<CanvasSpriteHandler>();

        // Configure
        ch.SetOwner(go);
        ch.SetType(CanvasObjectType.HANDLER);

        // Add to internal list
        list.Add(ch);

        // Done
        return ch;

    }


    //------------------------------

    // Remove all entries of a gameObject

    public static async Task RemoveEntry(GameObject go, CanvasObjectType? type = null, bool fade = false)
    {

        // Do nothing if not ready
        if (instance == null)
            return;

        // Find matching canvas strings
        List<CanvasObject> matches = list.FindAll(x => x.Matches(go, type));

        // Options
        float fadeOutTime = 0.5f;

        // Fade these out
        foreach (var cso in matches)
            if (fade)
                UIX.FadeFromTo(cso.gameObject, -1f, 0f, fadeOutTime);

        // Wait for fade out
        if (matches.Count > 0 && fade)
            await Task.Delay(fadeOutTime.ToMs());

        // Remove from all control lists
        foreach (var cso in matches)
        {
            // The matches are removed from the static list only after the optional fade delay, so
            // LateUpdate keeps placing fading objects until they are destroyed.
            list.Remove(cso);
            // With fade set, the owner may already be gone by now; the match was made before the
            // delay and is not checked again.
            Destroy(cso.gameObject);
        }


    }

    //------------------------------

    // Update all canvases

    void LateUpdate()
    {

        // Do nothing if not ready
        if (instance == null)
            return;

        // Catch the broken ones
        List<CanvasObject> errors = new List<CanvasObject>();
        // A snapshot of failures is taken first, because removing from the list while iterating it
        // would throw.
        list.ForEach(obj =>
        {
            try
            {
                // UpdatePosition usually throws once the owner has been destroyed; that exception
                // is the signal used to drop the entry.
                obj.UpdatePosition();
            }
            catch (System.Exception)
            {
                // Swallowing the exception keeps one broken entry from stopping the updates of the
                // others in the same frame.
                errors.Add(obj);
            }
        });

        // Remove broken
        errors.ForEach(obj => _ = RemoveEntry(obj.owner));

    }

}
