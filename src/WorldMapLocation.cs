/*
 * One tile on the world map: a main image plus extra images, all showing the map's sprite, with
 * the extra images visible only on the current tile. SetMap chooses the tile's colors depending on
 * whether the player has a PlayerMap entry for that map. Hovering switches between the hover and
 * fog colors unless the tile is current.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapLocation : MonoBehaviour
{
    [SerializeField]
    public SimpleTooltipHandler tooltipHandler;
    [SerializeField]
    private List<Image> imgFakes = new List<Image>();
    [SerializeField]
    private Image imgMap = null;
    [SerializeField]
    private TextMeshProUGUI txtLabel = null;

    private bool current = false;

    public DefMap map;

    /// <summary>
    /// These colors are default (transparent) until SetMap runs, so SetMap must come before
    /// SetAsCurrent or any hover.
    /// </summary>
    Color colorCurrent;
    Color colorHovered;
    Color colorFog;

    void Start()
    {
        tooltipHandler.OnEnter(() => SetHovered(true));
        tooltipHandler.OnExit(() => SetHovered(false));
    }

    public void SetLabel(string text)
    {
        txtLabel.text = text;
    }

    public void SetMap(DefMap map)
    {
        this.map = map;
        imgMap.sprite = UIX.ReloadSprite("Maps/map-" + map.id);
        imgFakes.ForEach(img => img.sprite = UIX.ReloadSprite("Maps/map-" + map.id));

        colorCurrent = Color.white;

        PlayerMap pMap = MyPlayer.Get().maps.Find(x => x.core.map_id == map.id);
        // With a PlayerMap entry the tile uses lighter grays; without one it uses a near-black
        // hover color and pure black fog.
        colorHovered = pMap != null ? UIX.GetColor("#B7B7B7") : UIX.GetColor("#141414");
        colorFog = pMap != null ? UIX.GetColor("#828282") : Color.black;
    }

    private void SetHovered(bool flag)
    {
        // The current tile keeps its own color while hovered.
        if (current) return;

        imgMap.color = flag ? colorHovered : colorFog;
    }

    public void SetAsCurrent(bool flag)
    {
        current = flag;
        imgMap.color = flag ? colorCurrent : colorFog;

        imgFakes.ForEach(img => img.gameObject.SetActive(flag));
    }
}
