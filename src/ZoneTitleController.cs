/*
 * Zone title panel showing the map name, its level range in a difficulty colour and the map image.
 * SetMap and SetLevels only store values and request a refresh. OnRefreshRequested copies those
 * values to the widgets when refresh type 0 is included. Show forces the panel visible and
 * schedules it to hide again, and it also hides when clicked or when the player starts moving.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ZoneTitleController : StereoBehaviour {
    [SerializeField] private TextMeshProUGUI txtTitle;
    [SerializeField] private TextMeshProUGUI txtLevels;
    [SerializeField] private Image mapImage;
    [SerializeField] private ClickPointer clickPointer;

    private string zoneName;
    private string zoneLevel;
    private Color zoneColor;
    private Sprite zoneSprite;

    public override string GetLogKey() {
        return "ZoneTitleController";
    }

    private void Awake() {
        verbose = false;
        // The listener registered here is unregistered in OnDestroy, so no callback stays on a
        // destroyed panel.
        Eventor.Get().RegisterListener( GameEvent.PLAYER_STARTED_MOVING, OnPlayerStartedMoving );
        clickPointer.SetOnClick( Hide );
    }

    override internal void OnDestroy() {
        base.OnDestroy();
        Eventor.Get().UnregisterListener( GameEvent.PLAYER_STARTED_MOVING, OnPlayerStartedMoving );
    }

    public void SetMap(DefMap map) {
        if (map == null) { return; }
    
        zoneSprite = UIX.LoadSprite("Maps/map-"+map.id);
        zoneName = map.name;
        // The level line stays empty until SetLevels runs.
        zoneLevel = "";

        RequestRefresh();
    }

    public void SetLevels(int level_min, int level_max) {
        zoneColor = UIX.colorMapDifficulty[MapDifficulty.NORMAL];
        // Both bounds at 0 mark a city, shown with the translated city text in the normal colour.
        if (level_min == 0 && level_max == 0) {
            zoneLevel = Translator.Translate("$map_is_city");
        } else {
            string text = Translator.Translate("$level");
            zoneLevel = $"{text} {level_min} ~ {level_max}";
            // Equal bounds show a single number, e.g. 7 instead of "7 ~ 7" after the translated
            // level word.
            if (level_min == level_max) {
                zoneLevel = $"{text} {level_min}";
            }
            zoneColor = UIX.colorMapDifficulty[MapDifficulty.NORMAL];
            int playerLevel = MyPlayer.Get().GetLevel();
            Log("PlayerLevel "+playerLevel);
            // Later checks override earlier ones. Example with range 5 to 10: player level 14 is
            // trivial (above 13), 7 is progressing, 3 is hard, and 5, 10 or 11 to 13 stay normal.
            if (playerLevel > level_max+3) {
                zoneColor = UIX.colorMapDifficulty[MapDifficulty.TRIVIAL];
            }
            if (playerLevel > level_min && playerLevel < level_max) {
                zoneColor = UIX.colorMapDifficulty[MapDifficulty.PROGRESSING];
            }
            if (playerLevel < level_min) {
                zoneColor = UIX.colorMapDifficulty[MapDifficulty.HARD];
            }
        }
        
        RequestRefresh();
    }

	public void Show() {
        ForceShowNormal();
        HideAfter( 5f, 0.3f, true);
	}

	public void Hide() {
		TryHide(0.3f);
	}

    protected override void OnRefreshRequested(List<int> types) {
        if (types.Contains(0)) {
            txtTitle.text = zoneName;
            txtLevels.text = zoneLevel;
            txtLevels.color = zoneColor;
            mapImage.sprite = zoneSprite;
            // The image is hidden when the map has no sprite.
            mapImage.gameObject.SetActive(zoneSprite != null);
        }
    }

    private void OnPlayerStartedMoving(object[] args) {
        Hide();
    }

}
