/*
 * World map window. Opening it rebuilds one location tile for every map whose dungeon_id is 0,
 * places each tile on a diagonal grid from its world_pos, and marks the player's current map.
 * Closing hides the window and removes it from the window stack, and disabling clears the stored
 * tile list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapController : ImprovedMonoBehavior, IClosableWindow
{

    [SerializeField]
    private Button btnBack = null;
    [SerializeField]
    private GameObject goContent = null;
    [SerializeField]
    private TextMeshProUGUI txtCurrentLocation = null;

    /// <summary>
    /// Screen offsets for one world_pos step along each diagonal axis.
    /// </summary>
    private float dx = 250;
    private float dy = 125;

    private List<WorldMapLocation> locations = new List<WorldMapLocation>();

    void Start()
    {
        btnBack.onClick.AddListener(() => CloseWindow());
    }

    private void OnDisable()
    {
        locations.Clear();
    }

    public void OpenWindow()
    {
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this, true);
        CreateLocations();
    }

    public bool CloseWindow()
    {
        gameObject.TryHide();
        UIX.DisableCommands();
        return UIX.RemoveWindowStack(this, true);
    }

    public static void RequestClose()
    {
        WorldMapController worldController = CanvasController.WorldMap();

        // Does nothing unless the world map exists and is active.
        if (worldController != null && worldController.gameObject.activeSelf)
        {
            worldController.CloseWindow();
        }
    }

    private void CreateLocations()
    {
        goContent.transform.Empty();

        var list = Client.DB.map.FindAll(x => x.dungeon_id == 0);
        list.Sort((a, b) =>
        {
            // The key orders by x first and then by y, which holds while y stays below 1000.
            // Sorting is descending: (101,102) gives 101102 and comes before (100,105) at 100105.
            // Creation follows this order, so later tiles draw over earlier ones.
            int ia = a.world_pos.x * 1000 + a.world_pos.y;
            int ib = b.world_pos.x * 1000 + b.world_pos.y;
            return ib - ia;
        });
        list.ForEach(this.CreateLocation);

        MyPlayer player = MyPlayer.Get();
        // The current-map highlight and the title are set only when the player's current map has a
        // tile. Dungeon maps never get one.
        var loc = locations.Find(x => x.map.id == player.core.current_map);

        if (loc != null)
        {
            loc.SetAsCurrent(true);
            txtCurrentLocation.text = ("$world_map / " + loc.map.name).Translate();
        }
    }

    private void CreateLocation(DefMap map)
    {
        WorldMapLocation loc = UIX.Add("Prefabs/UI/WorldMap/WorldMapLocation", true, goContent).GetComponent<WorldMapLocation>();

        loc.SetMap(map);
        locations.Add(loc);

        loc.tooltipHandler.SetMessage(TX.bold(map.name), map.description);
        loc.SetAsCurrent(false);
        UpdateLocationPos(loc);
    }

    private void UpdateLocationPos(WorldMapLocation loc)
    {
        Vector3 pos = new Vector3(-15, -180);

        // Positions are measured from world_pos (100,100). For (101,100): nx=1 and ny=0, so x =
        // -15+250 = 235 and y = -180+125 = -55. For (100,101) the same y results, but x = -15-250
        // = -265.
        int ny = loc.map.world_pos.y - 100;
        int nx = loc.map.world_pos.x - 100;
        _ = SettingsController.interfaceSize / 100f;

        pos.x += -dx * ny + dx * nx;
        pos.y += dy * ny + dy * nx;

        loc.gameObject.transform.SetAnchored(pos);
    }

    UnityEngine.GameObject IClosableWindow.gameObject => gameObject;
}
