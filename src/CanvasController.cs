using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on each scene's "Canvas" object and hands out the panels found among its children, active
/// or not; every accessor returns null in a scene without a canvas. It also scales the canvas to
/// the screen and the interface size setting.
/// </summary>
public class CanvasController : MonoBehaviour
{
    private static CanvasController _this;
    private bool scalePending;

    /// <summary>
    /// Children may ask during their own Awake, before this one has run, so the canvas is then
    /// looked up by name.
    /// </summary>
    public static CanvasController Get() {
        if (_this == null) {
            GameObject go = GameObject.Find("Canvas");
            if (go != null) {
                _this = go.GetComponent<CanvasController>();
            }
        }
        return _this;
    }

    void Awake() {
        _this = this;
    }

    void Start() {
        UpdateScaleFactor(true);
    }

    void Update() {
        if (scalePending) {
            scalePending = false;
            UpdateScaleFactor(true);
        }
    }

    void OnDestroy() {
        if (_this == this) {
            _this = null;
        }
    }

    #region Scale
    /// <summary>
    /// Fits the reference resolution into the screen, then applies the interface size percent.
    /// A resolution change only takes effect at the end of the frame, so callers that just changed
    /// it pass false and the scale is computed on the next frame.
    /// </summary>
    public void UpdateScaleFactor(bool now) {
        if (!now) {
            scalePending = true;
            return;
        }
        float fit = Mathf.Min(Screen.width / ScreenScaling.ReferenceWidth, Screen.height / ScreenScaling.ReferenceHeight);
        GetComponent<CanvasScaler>().scaleFactor = fit * SettingsController.interfaceSize / 100f;
    }
    #endregion

    #region Panels
    static T Panel<T>() where T : Component {
        CanvasController canvas = Get();
        return canvas == null ? null : canvas.GetComponentInChildren<T>(true);
    }

    public static Overlay Overlay() { return Panel<Overlay>(); }
    public static TutorialController Tutorial() { return Panel<TutorialController>(); }
    public static HelpMessage HelpMessage() { return Panel<HelpMessage>(); }
    public static ZoneTitleController ZoneTitle() { return Panel<ZoneTitleController>(); }
    public static ChatController Chat() { return Panel<ChatController>(); }
    public static PartyController Party() { return Panel<PartyController>(); }
    public static SettingsController Settings() { return Panel<SettingsController>(); }
    public static MyUnitsController Units() { return Panel<MyUnitsController>(); }
    public static MyInventoryController Inventory() { return Panel<MyInventoryController>(); }
    public static MyCardsController MyCards() { return Panel<MyCardsController>(); }
    public static QuestLogController QuestLog() { return Panel<QuestLogController>(); }
    public static ProfessionsController Professions() { return Panel<ProfessionsController>(); }
    public static WorldMapController WorldMap() { return Panel<WorldMapController>(); }
    public static FastTravelController FastTravel() { return Panel<FastTravelController>(); }
    public static AlphaTasksController AlphaTasks() { return Panel<AlphaTasksController>(); }
    public static AvatarController Avatar() { return Panel<AvatarController>(); }
    public static AvatarDungeonController AvatarDungeon() { return Panel<AvatarDungeonController>(); }
    public static PVPArenaController PVPArena() { return Panel<PVPArenaController>(); }
    public static CashShopController CashShop() { return Panel<CashShopController>(); }
    public static NPCTalkController NPCTalk() { return Panel<NPCTalkController>(); }
    public static ShopController Shop() { return Panel<ShopController>(); }
    public static TradeController Trade() { return Panel<TradeController>(); }
    public static RewardPickerController RewardPicker() { return Panel<RewardPickerController>(); }
    #endregion
}
