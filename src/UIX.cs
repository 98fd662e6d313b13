/*
 * Central static hub for a Unity scene's interface. Start builds the shared colour tables and
 * subscribes to UI input actions. Windows and temporary panels are tracked on static stacks, so
 * Cancel and the close-all helpers can reach them. Sprites, prefabs and parsed colours loaded from
 * Resources are cached in static dictionaries keyed by path or hex string. Fades, moves and screen
 * tinting live in static lists that Update advances every frame, while the async callers poll each
 * entry's done flag until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Almost all state is static and outlives any one instance; only Awake, Start and Update on a live
/// instance feed it, so animations stop advancing when no enabled instance exists.
/// </summary>
internal class UIX : MonoBehaviour
{
  [SerializeField] public GameObject prefabCardIcon;
  [SerializeField] public GameObject prefabItemIcon;

  /// <summary>
  /// Durations are in seconds; FadeFromTo and MoveFromTo substitute fadeInDuration and moveDuration
  /// when a caller passes a negative duration.
  /// </summary>
  public static float fadeInDuration = 0.2F;
  public static float fadeOutDuration = 0.15F;
  public static float moveDuration = 0.2F;

  /// <summary>
  /// These colours stay at their default value until Start runs, so anything reading them earlier
  /// gets an all-zero colour.
  /// </summary>
  public static Color colorPositive;
  public static Color colorPositiveBright;
  public static Color colorNegative;
  public static Color colorNegativeBright;
  public static Color colorInfoBright;
  public static Color colorIconEquipped;
  public static Color colorMenuSelected;
  public static Color colorMenuFaded;
  public static Color colorCaster;
  public static Color colorTeamOne;
  public static Color colorTeamTwo;
  public static Color colorRepeatableQuest;
  public static Color colorQuestEnabled;
  public static Color colorQuestDisabled;
  public static Color colorTeam1;
  public static Color colorTeam2;
  public static Color colorRankLearned;
  public static Color colorRankAvailable;
  public static Color colorDark;
  public static Color colorBound;
  public static Color colorTransparent;
  /// <summary>
  /// Each hex string is set in Start together with the Color parsed from it, so the string and the
  /// Color always describe the same value.
  /// </summary>
  public static string hexPositiveBright;
  public static string hexNegativeBright;
  public static string hexInfoBright;
  /// <summary>
  /// These tables are cleared and refilled in Start, so their contents are valid only after Start
  /// has run.
  /// </summary>
  public static Dictionary<SystemHealth, Color> systemHealth = new();
  public static Dictionary<UnitResource, Color> colorResources = new();
  public static Dictionary<RarityQuality, Color> colorRarities = new();
  public static Dictionary<SummonQuality, Color> colorSummons = new();
  public static Dictionary<MapDifficulty, Color> colorMapDifficulty = new();
  public static Dictionary<CoreElement, Color> colorElementsFaded = new();
  public static Dictionary<CoreElement, Color> colorElementsBright = new();
  public static List<Color> listRarities = new();
  public static Dictionary<Stat, Color> colorStats = new();

  /// <summary>
  /// Set in Awake; Get returns null before any instance has woken, and the last instance to wake
  /// replaces earlier ones.
  /// </summary>
  private static UIX _this;
  public static UIX Get() { return _this; }

  /// <summary>
  /// Assigned inside SetupActions only after its await completes, so it stays unassigned for a
  /// while after Start.
  /// </summary>
  public static ActionsInput.UIActions actions;

  /// <summary>
  /// Static lists persist across scene loads, which is why Start empties both stacks.
  /// </summary>
  static List<TemporaryFloatingPanel> stackTemps = new();
  static List<IClosableWindow> stackWindows = new();
  /// <summary>
  /// RemoveWindowStack sets hoverOnCooldown, and UpdateHoverCooldown clears it once
  /// dtHoverCooldownDuration seconds (0.3) have accumulated.
  /// </summary>
  static bool hoverOnCooldown = false;
  static float dtHoverCooldown = 0;
  static float dtHoverCooldownDuration = 0.3f;

  void Awake()
  {
    _this = this;
  }

  void OnEnable()
  {
  }


  /// <summary>
  /// The order matters here: colorRarities must be filled before colorSummons, which copies its
  /// entries, and before listRarities, which is built from it.
  /// </summary>
  void Start()
  {
    stackWindows.Clear();
    stackTemps.Clear();

    // SetupActions is async void, so it returns at its first await and the input handlers are
    // attached later.
    SetupActions();

    colorPositive = GetColor("green");
    colorTransparent = new Color(0, 0, 0, 0);
    hexPositiveBright = "#00FF00";
    colorPositiveBright = GetColor(hexPositiveBright);
    colorNegative = GetColor("red");
    hexInfoBright = "#B1CBFF";
    colorInfoBright = GetColor(hexInfoBright);
    hexNegativeBright = "#FF849F";
    colorNegativeBright = GetColor(hexNegativeBright);
    colorIconEquipped = GetColor("#494949");
    colorMenuSelected = GetColor("#F6E19C");
    colorMenuFaded = GetColor("#BEB5B6");
    colorCaster = GetColor("#9FCAFF");
    colorTeamOne = GetColor("#9EF19D");
    colorTeamTwo = GetColor("#FFAE9F");
    colorDark = GetColor("#555555");
    colorBound = GetColor("#FFD17F");
    colorRepeatableQuest = GetColor("#0084FF");
    colorQuestEnabled = GetColor("#FFCB07");
    colorQuestDisabled = GetColor("#AEAE95");

    // Each dictionary is cleared before Add, because Add throws on a duplicate key if Start runs
    // again.
    colorRarities.Clear();
    colorRarities.Add(RarityQuality.POOR, GetColor("#969696"));
    colorRarities.Add(RarityQuality.COMMON, GetColor("#FFFFFF"));
    colorRarities.Add(RarityQuality.UNCOMMON, GetColor("#54CB00"));
    colorRarities.Add(RarityQuality.RARE, GetColor("#0082CA"));
    colorRarities.Add(RarityQuality.EPIC, GetColor("#824CFF"));
    colorRarities.Add(RarityQuality.LEGENDARY, GetColor("#FFA64C"));
    colorRarities.Add(RarityQuality.AVATAR, GetColor("#00FFF2"));

    colorMapDifficulty.Clear();
    colorMapDifficulty.Add(MapDifficulty.TRIVIAL, GetColor("#AEAE95"));
    colorMapDifficulty.Add(MapDifficulty.NORMAL, GetColor("#FFFFFF"));
    colorMapDifficulty.Add(MapDifficulty.PROGRESSING, GetColor("#ffb55a"));
    colorMapDifficulty.Add(MapDifficulty.HARD, GetColor("#fd7f6f"));

    colorSummons.Clear();
    // Summon qualities reuse the rarity colours rather than defining their own.
    colorSummons.Add(SummonQuality.NONE, colorRarities[RarityQuality.POOR]);
    colorSummons.Add(SummonQuality.MINION, colorRarities[RarityQuality.COMMON]);
    colorSummons.Add(SummonQuality.NORMAL, colorRarities[RarityQuality.UNCOMMON]);
    colorSummons.Add(SummonQuality.ELITE, colorRarities[RarityQuality.RARE]);

    systemHealth.Clear();
    systemHealth.Add(SystemHealth.AMAZING, GetColor("#7eb0d5"));
    systemHealth.Add(SystemHealth.GOOD, GetColor("#b2e061"));
    systemHealth.Add(SystemHealth.NORMAL, GetColor("#ffb55a"));
    systemHealth.Add(SystemHealth.BAD, GetColor("#fd7f6f"));
    systemHealth.Add(SystemHealth.REALLYBAD, GetColor("#bd7ebe"));

    // listRarities holds the rarity colours in the dictionary's enumeration order.
    listRarities.Clear();
    foreach (var kv in colorRarities)
      listRarities.Add(kv.Value);

    colorResources.Clear();
    colorResources.Add(UnitResource.HP, GetColor("#E73E4A"));
    colorResources.Add(UnitResource.AP, GetColor("#60E73E"));
    colorResources.Add(UnitResource.MP, GetColor("#49E9FF"));
    colorResources.Add(UnitResource.CT, GetColor("#7B7B7B"));
    colorResources.Add(UnitResource.EXP, GetColor("#FFC300"));

    // The indexer assignment overwrites on a repeat run, so no Clear is needed here.
    colorStats[Stat.STR] = GetColor("#FEF3C0");
    colorStats[Stat.DEX] = GetColor("#C3F88C");
    colorStats[Stat.INT] = GetColor("#E0ADD5");
    colorStats[Stat.SPR] = GetColor("#A5D9D9");
    colorStats[Stat.MOVE] = GetColor("#F1DDC5");
    colorStats[Stat.SPD] = GetColor("#E7EFEB");

    colorTeam1 = GetColor("#BBC5FF");
    colorTeam2 = GetColor("#FFC8BA");
    colorRankLearned = GetColor("#A2A6FF");
    colorRankAvailable = Color.white;

    colorElementsFaded.Clear();
    colorElementsFaded[CoreElement.NONE] = GetColor("#F3E9D2");
    colorElementsFaded[CoreElement.FIRE] = GetColor("#FFC4C2");
    colorElementsFaded[CoreElement.WATER] = GetColor("#BFE6FF");
    colorElementsFaded[CoreElement.WIND] = GetColor("#FFFAC2");
    colorElementsFaded[CoreElement.EARTH] = GetColor("#D3FFCA");
    colorElementsFaded[CoreElement.DARK] = GetColor("#FCC9FF");
    colorElementsFaded[CoreElement.LIGHT] = GetColor("#FFFFFF");

    colorElementsBright.Clear();
    colorElementsBright[CoreElement.NONE] = GetColor("#E0C68E");
    colorElementsBright[CoreElement.FIRE] = GetColor("#FF6B56");
    colorElementsBright[CoreElement.WATER] = GetColor("#07BEFF");
    colorElementsBright[CoreElement.WIND] = GetColor("#FEFF28");
    colorElementsBright[CoreElement.EARTH] = GetColor("#28FF30");
    colorElementsBright[CoreElement.DARK] = GetColor("#B528FF");
    colorElementsBright[CoreElement.LIGHT] = GetColor("#FFFFFF");
  }

  void OnDisable()
  {
  }

  void OnDestroy()
  {
  }

  /// <summary>
  /// Waits for the Controls instance, then hooks every UI action. Each window hotkey calls
  /// RequestClose on its own controller. Left and right step through units, Enter confirms the
  /// current modal, and Cancel unwinds the window stack.
  /// </summary>
  static async void SetupActions()
  {
    Controls controls = await Controls.GetWait();
    actions = controls.actionsInput.UI;
    actions.MyUnits.performed += _ =>
    {
      MyUnitsController.RequestClose();
    };
    actions.DPAD_Left.performed += _ =>
    {
      OnLeftPerformed();
    };
    actions.DPAD_Right.performed += _ =>
    {
      OnRightPerformed();
    };
    actions.MyInventory.performed += _ =>
    {
      MyInventoryController.RequestClose();
    };
    actions.MyCards.performed += _ =>
    {
      MyCardsController.RequestClose();
    };
    actions.WorldMap.performed += _ =>
    {
      WorldMapController.RequestClose();
    };
    actions.Professions.performed += _ =>
    {
      ProfessionsController.RequestClose();
    };
    actions.AlphaTasks.performed += _ =>
    {
      AlphaTasksController.RequestClose();
    };
    actions.Avatars.performed += _ =>
    {
      AvatarController.RequestClose();
    };
    actions.QuestLog.performed += _ =>
    {
      QuestLogController.RequestClose();
    };
    actions.PVP.performed += _ =>
    {
      PVPArenaController.RequestClose();
    };
    actions.Enter.performed += _ =>
    {
      OnEnterPerformed();
    };
    actions.Cancel.performed += _ =>
    {
      OnCancelPerformed();
    };
  }

  /// <summary>
  /// Switches the shared Controls into UI mode; DisableCommands unsets that mode again.
  /// </summary>
  public static void EnableCommands()
  {
    Controls.Get().SetMode(ControlsMode.UI);
  }

  public static void DisableCommands()
  {
    Controls.Get().UnsetMode(ControlsMode.UI);
  }

  /// <summary>
  /// D-pad input changes the selected unit only while CanvasController.Units() returns a
  /// controller; otherwise the press is ignored.
  /// </summary>
  static void OnLeftPerformed()
  {
    MyUnitsController myUnits = CanvasController.Units();
    if (myUnits != null)
      myUnits.GoPrevUnit();
  }

  static void OnRightPerformed()
  {
    MyUnitsController myUnits = CanvasController.Units();
    if (myUnits != null)
      myUnits.GoNextUnit();
  }

  /// <summary>
  /// Enter confirms only when a modal is open; the null-conditional makes it a no-op otherwise.
  /// </summary>
  static void OnEnterPerformed()
  {
    ModalController.Get().GetModal()?.TriggerOk(false);
  }

  /// <summary>
  /// Cancel does nothing when no window is stacked, even if a modal is open. When a modal is open
  /// it takes priority: with stack [A, B] and a modal showing, the modal closes and B stays open.
  /// </summary>
  static void OnCancelPerformed()
  {
    int count = stackWindows.Count;
    if (count == 0)
      return;
    IClosableWindow window = stackWindows[count - 1];

    Modal modal = ModalController.Get().GetModal();
    if (modal != null)
      modal.CloseByNoOrEsc();
    else
      window.CloseWindow();

  }

  /// <summary>
  /// Duplicate adds are ignored, so each panel appears at most once in stackTemps.
  /// </summary>
  public static void AddTemporaryPanel(TemporaryFloatingPanel panel)
  {
    if (stackTemps.Contains(panel))
      return;
    stackTemps.Add(panel);
  }

  public static void RemoveTemporaryPanel(TemporaryFloatingPanel panel)
  {
    if (!stackTemps.Contains(panel))
      return;
    stackTemps.Remove(panel);
  }

  /// <summary>
  /// Hides every tracked panel but does not empty stackTemps; panels leave the list only through
  /// RemoveTemporaryPanel.
  /// </summary>
  public static void CloseAllTemporaryPanels()
  {
    stackTemps.ForEach(delegate (TemporaryFloatingPanel panel)
    {
      GameObject go = panel.gameObject;
      // Pending fades and moves are stopped first, so a running animation cannot change the panel
      // after it is hidden; StopMoving without skipEnd lets each move ForceEnd.
      StopFading(go);
      StopMoving(go.transform);
      go.TryHide();
    });
  }

  /// <summary>
  /// The tutorial flow is stashed before the duplicate check, so it happens even for an already
  /// stacked window. The open sound and the chat unfocus happen only for a window that is newly
  /// added.
  /// </summary>
  public static void AddWindowStack(IClosableWindow window, bool stashTutorialFlow = false)
  {
    if (stashTutorialFlow)
      CanvasController.Tutorial().StashFlow();
    if (stackWindows.Contains(window))
      return;
    OpenCloseSounds soc = window.gameObject.GetComponent<OpenCloseSounds>();
    if (soc != null)
      soc.PlayOpen();
    ChatController.UnfocusChannel();
    stackWindows.Add(window);
  }

  /// <summary>
  /// Every side effect here runs whether or not the window was stacked: clearing the UI selection,
  /// closing the right-click menu, playing the close sound, starting the hover cooldown and
  /// emptying clones. The return value reports only whether the window was found on the stack and
  /// removed.
  /// </summary>
  public static bool RemoveWindowStack(IClosableWindow window, bool restoreTutorialFlow = false)
  {
    // if being dragged, stop it
    if (EventSystem.current != null)
      EventSystem.current.SetSelectedGameObject(null);

    GameObject windowGO = window.gameObject;
    // The window that is itself the right-click menu is skipped here, so removing the menu does
    // not call its own CloseWindow again.
    if (windowGO.GetComponent<RightClickMenuController>() == null) // isn't RightClickMenu
      RightClickMenuController.Get().CloseWindow();
    OpenCloseSounds soc = windowGO.GetComponent<OpenCloseSounds>();
    if (soc != null)
      soc.PlayClose();

    hoverOnCooldown = true;
    dtHoverCooldown = 0;

    windowGO.transform.EmptyClones();
    bool wasStacked = stackWindows.Contains(window);
    if (wasStacked)
      stackWindows.Remove(window);
    if (restoreTutorialFlow)
      CanvasController.Tutorial().RestoreFlow();
    return wasStacked;
  }

  /// <summary>
  /// Copying the stack and clearing it first means a CloseWindow call that touches stackWindows
  /// cannot change the list being iterated.
  /// </summary>
  public static void CloseAllWindows()
  {
    List<IClosableWindow> list = stackWindows.ConvertAll(x => x);
    stackWindows.Clear();
    list.ForEach(delegate (IClosableWindow x)
    {
      x.CloseWindow();
    });
  }

  /// <summary>
  /// Returns the most recently stacked window, ignoring any whose name contains "RightClickMenu",
  /// and falls back to the canvas object when no other window is stacked.
  /// </summary>
  public static GameObject GetTopWindow()
  {
    List<IClosableWindow> list = stackWindows.FindAll(swindow =>
    {
      if (swindow.gameObject.name.Contains("RightClickMenu")) // ignore rcm
        return false;
      return true;
    });
    if (list.Count == 0)
      return CanvasController.Get().gameObject;
    return list[^1].gameObject;
  }

  /// <summary>
  /// Runs every frame from Update and accumulates frame time only while the cooldown is active.
  /// </summary>
  void UpdateHoverCooldown()
  {
    if (!hoverOnCooldown)
      return;
    dtHoverCooldown += Time.deltaTime;
    if (dtHoverCooldown >= dtHoverCooldownDuration)
      hoverOnCooldown = false;
  }

  /// <summary>
  /// Order: stacked windows first, then floating panels, then the active tutorial.
  /// </summary>
  public static void CloseEverything()
  {
    CloseAllWindows();
    CloseAllTemporaryPanels();
    CanvasController.Tutorial().CloseCurrentTutorial(false);
  }

  // LOADER

  public static Dictionary<string, Sprite> cachedSprite = new();
  /// <summary>
  /// cachedSprite is keyed by the normalised path and stores only successful loads, so a missing
  /// sprite is retried on every call. cachedSpriteAll is keyed by the raw path and also stores
  /// empty results.
  /// </summary>
  public static Dictionary<string, Sprite[]> cachedSpriteAll = new();
  /// <summary>
  /// Maps effect codes to an "icon,modifier" pair for SetIconMod. For example, "hitback:hp" gives
  /// icon "hp" with modifier "hitback". An empty value, as for "summon:12", hides both images.
  /// </summary>
  public static Dictionary<string, string> iconMods = new()
  {
    {"damage:hp", "hp" },
    {"damage:mp", "mp" },
    {"damage:ap", "ap" },
    {"damage:ct", "ct" },
    {"heal:hp", "hp" },
    {"heal:mp", "mp" },
    {"heal:ap", "ap" },
    {"heal:ct", "ct" },
    {"hitback:hp", "hp,hitback" },
    {"steal:hp", "hp,steal" },
    {"burn", "burn" },
    {"poison", "poison" },
    {"cleanse:burn", "burn,remove_green" },
    {"cleanse", "debuff,remove_green" },
    {"summon:12", "" },
    {"atr_str:buff", "str,up" },
    {"atr_dex:buff", "dex,up" },
    {"atr_int:buff", "int,up" },
    {"atr_spr:buff", "spr,up" },
    {"water:buff", "water,up" },
    {"fire:buff", "fire,up" },
    {"earth:buff", "earth,up" },
    {"wind:buff", "wind,up" },
    {"light:buff", "light,up" },
    {"dark:buff", "dark,up" },
    {"armor:buff", "armor,up" },
    {"prot:buff", "prot" },
    {"resist:buff", "resist,up" },
    {"dodge:buff", "dodge,up" },
    {"hitchance:buff", "hitchance,up" },
    {"hitchance:debuff", "hitchance,down" },
    {"max_ct:buff", "ct,up" },
    {"move:debuff", "move,down" },
    {"spd:debuff", "spd,down" },
    {"dmgtaken:debuff", "armor,remove_red" },
    {"dmgdone:buff", "dmgdone,up" },
    {"dmgdone:debuff", "dmgdone,down" },
    {"card:draw", "card_alt,add" },
    {"card:free_action", "casttime,remove_green" },
    {"card:half_cost", "xxcost,down_green" },
    {"card:redraw", "card_alt,switch" },
    {"card:recover_top", "card_alt,back" },
  };


  /// <summary>
  /// GetCurrencyIconPath indexes this table directly, so a currency missing from it throws
  /// KeyNotFoundException.
  /// </summary>
  static Dictionary<GameCurrency, string> currencyPaths = new()
  {
    {GameCurrency.GOLD, "UI/Icons/Items/Objects/Currency/goldcoins_small"},
    {GameCurrency.ALPHATOKENS, "UI/Icons/Panels/icon_itemicon_ticket"},
    {GameCurrency.FIRE_ESSENCE, "UI/Icons/Elements/fire"},
    {GameCurrency.WATER_ESSENCE, "UI/Icons/Elements/water"},
    {GameCurrency.WIND_ESSENCE, "UI/Icons/Elements/wind"},
    {GameCurrency.EARTH_ESSENCE, "UI/Icons/Elements/earth"},
    {GameCurrency.DARK_ESSENCE, "UI/Icons/Elements/dark"},
    {GameCurrency.LIGHT_ESSENCE, "UI/Icons/Elements/light"},
  };

  /// <summary>
  /// Looks up the normalised path in the cache only and never loads, so LoadSpriteFallback can
  /// check both paths before touching Resources.
  /// </summary>
  static Sprite GetCached(string path)
  {
    path = FixPathSprite(path);
    cachedSprite.TryGetValue(path, out Sprite sprite);
    return sprite;
  }

  /// <summary>
  /// Worked example: "/Assets/Resources/UI/Icons/Stats/hand_size" loses its leading slash, then
  /// "Assets/" and "Resources/", and is lowercased to "ui/icons/stats/hand_size". The "/hand_size"
  /// rename then gives "ui/icons/stats/card_alt". Replace acts on every occurrence, not only the
  /// prefix.
  /// </summary>
  static string FixPathSprite(string path)
  {
    if (path.StartsWith("/"))
      path = path.Substring(1);
    if (path.StartsWith("Assets"))
      path = path.Replace("Assets/", "");
    if (path.StartsWith("Resources"))
      path = path.Replace("Resources/", "");
    path = path.ToLower();
    path = path.Replace("/hand_size", "/card_alt");
    path = path.Replace("/items/../", "/");
    return path;
  }

  /// <summary>
  /// Normalises the path, loads on a cache miss and stores only non-null results; on failure it
  /// logs (unless logWarning is false) and returns null.
  /// </summary>
  public static Sprite LoadSprite(string path, bool logWarning = true)
  {
    path = FixPathSprite(path);

    if (!cachedSprite.ContainsKey(path))
    {
      Sprite sprite = Resources.Load<Sprite>(path);
      if (sprite != null)
        cachedSprite[path] = sprite;
      else
      {
        if (logWarning)
          Debug.LogWarning("Failed to load sprite " + path);
        return null;
      }
    }

    return cachedSprite[path];
  }

  /// <summary>
  /// The path is not normalised here. An empty result is cached, so the warning is logged once and
  /// later calls return the same empty array.
  /// </summary>
  public static Sprite[] LoadSpriteAll(string path)
  {
    if (!cachedSpriteAll.ContainsKey(path))
    {
      cachedSpriteAll[path] = Resources.LoadAll<Sprite>(path);
      if (cachedSpriteAll[path].Length == 0)
        Debug.LogWarning("Failed to load sprite " + path);
    }
    return cachedSpriteAll[path];
  }

  /// <summary>
  /// Both paths are checked in the cache before either is loaded, and the loads are silenced, so a
  /// miss logs one combined warning instead of up to three.
  /// </summary>
  public static Sprite LoadSpriteFallback(string path, string path2)
  {
    Sprite sprite = GetCached(path);
    if (sprite == null)
      sprite = GetCached(path2);
    if (sprite == null)
      sprite = LoadSprite(path, false);
    if (sprite == null)
      sprite = LoadSprite(path2, false);
    if (sprite == null)
      Debug.LogWarning("Failed to load sprite " + path + " or " + path2);
    return sprite;
  }

  /// <summary>
  /// Calls Resources.Load directly with the given path, bypassing both FixPathSprite and
  /// cachedSprite.
  /// </summary>
  public static Sprite ReloadSprite(string path)
  {
    return Resources.Load<Sprite>(path);
  }

  /// <summary>
  /// A code found in iconMods is replaced by its mapped pair; any other code is split on commas as
  /// given. For example, "atr_str:buff" maps to "str,up", which loads UI/Icons/Stats/str and
  /// UI/Icons/Stats/Modifiers/_up. An unmapped "xyz" shows icon xyz with the modifier image hidden.
  /// </summary>
  public static void SetIconMod(string code, Image imgIcon, Image imgMod)
  {
    if (code == null)
      return;
    string[] codes = code.Split(",");
    if (iconMods.ContainsKey(code))
      codes = iconMods[code].Split(",");
    string codeicon = codes[0];
    string codemod = codes.Length >= 2 ? codes[1] : "";

    if (imgIcon != null)
    {
      imgIcon.gameObject.SetActive(codeicon != "");
      imgIcon.sprite = StatIcon(codeicon);
    }
    if (imgMod != null)
    {
      imgMod.gameObject.SetActive(codemod != "");
      imgMod.sprite = StatModifier(codemod);
    }
  }

  public static Sprite StatIcon(string atr)
  {
    if (atr == null)
      return null;
    // Both replacements act anywhere in the string, e.g. "atr_dex" becomes "dex" and "a/b" becomes
    // "a_b".
    atr = atr.Replace("atr_", "");
    atr = atr.Replace("/", "_");
    return LoadSprite("UI/Icons/Stats/" + atr);
  }

  public static Sprite StatModifier(string code)
  {
    // Only the empty string short-circuits to null; any other code is loaded, with an underscore
    // prefixed to the file name.
    if (code == "")
      return null;
    return LoadSprite("UI/Icons/Stats/Modifiers/_" + code);
  }

  public static string GetCurrencyIconPath(GameCurrency type)
  {
    return currencyPaths[type];
  }

  public static Sprite GetCurrencyIcon(GameCurrency type)
  {
    return LoadSprite(GetCurrencyIconPath(type));
  }


  /// <summary>
  /// Null or empty text is ignored, so callers can pass an error string unconditionally.
  /// </summary>
  public static void ShowError(string text)
  {
    if (text == "" || text == null)
      return;

    ModalController.Get().Alert("Error", text);
  }

  /// <summary>
  /// Null text hides the loading overlay and any other text shows it; nothing happens if the canvas
  /// has no overlay.
  /// </summary>
  public static void SetLoading(string text)
  {
    Step(text);
    Overlay overlay = CanvasController.Overlay();
    if (overlay == null)
      return;
    if (text == null)
      overlay.HideOverlay();
    else
      overlay.ShowOverlay(1, text);
  }

  public static void SetLoadingDebug(string text)
  {
    SetLoading(text);
  }

  static DateTime lastStepTime;
  static string lastStepMessage;
  public static void Step(string text)
  {
  }

  /// <summary>
  /// Requires a RectTransform; the corners are in world space in Unity's order of bottom-left,
  /// top-left, top-right, bottom-right.
  /// </summary>
  public static Vector3[] GetPositionInCanvas(GameObject go)
  {
    RectTransform rt = go.transform as RectTransform;
    Vector3[] corners = new Vector3[4];
    rt.GetWorldCorners(corners);
    return corners;
  }

  /// <summary>
  /// Forces an immediate layout pass, so sizes read right after a content change are already
  /// updated.
  /// </summary>
  public static void TriggerRefresh(GameObject go)
  {
    LayoutRebuilder.ForceRebuildLayoutImmediate(go.transform as RectTransform);
  }

  // INSTANTIATE

  static Dictionary<string, List<GameObject>> poolGameObjects = new();
  static Dictionary<string, GameObject> cachedGameObjects = new();
  static Dictionary<string, Color> cachedColors = new();

  public static void PoolAdd(string path)
  {
    GameObject go = Add(path);
    if (!poolGameObjects.ContainsKey(path))
      poolGameObjects.Add(path, new List<GameObject>());
    poolGameObjects[path].Add(go);
  }

  /// <summary>
  /// Shorthand that keeps zero true when only a parent is given.
  /// </summary>
  public static GameObject Add(string path, GameObject parent)
  {
    return Add(path, true, parent);
  }

  /// <summary>
  /// Loaded prefabs are cached by path, so each path is loaded through Resources at most once.
  /// </summary>
  public static GameObject Add(string path, bool zero = true, GameObject parent = null)
  {
    if (!cachedGameObjects.TryGetValue(path, out GameObject resource))
    {
      resource = Resources.Load<GameObject>(path);
      cachedGameObjects.Add(path, resource);
    }
    return Add(resource, parent, zero);
  }

  /// <summary>
  /// With zero set, the copy is created at the origin with no rotation and reparented without
  /// keeping its world position, so it lands at local zero under the parent. Without zero it keeps
  /// the prefab's transform and its world position. Failures are logged and rethrown.
  /// </summary>
  public static GameObject Add(GameObject resource, GameObject parent = null, bool zero = true)
  {
    GameObject go;
    try
    {
      go = zero ? Instantiate(resource, Vector3.zero, Quaternion.identity) : Instantiate(resource);
    }
    catch (Exception e)
    {
      Debug.LogError("Failed to Instantiate " + resource);
      throw e;
    }
    if (parent != null)
      go.transform.SetParent(parent.transform, !zero);
    return go;
  }

  /// <summary>
  /// The new object is renamed to gopath, so a later Find with the same plain name returns it
  /// instead of creating another.
  /// </summary>
  public static GameObject Ensure(string gopath, string prefabpath)
  {
    GameObject go = GameObject.Find(gopath);
    if (go == null)
    {
      go = Add(prefabpath);
      go.name = gopath;
    }
    return go;
  }

  /// <summary>
  /// Destroys only the given component, not the GameObject it sits on.
  /// </summary>
  public static void SafeDestroy(MonoBehaviour obj)
  {
    if (obj == null || obj.gameObject == null)
      return; // there are no objects
    Destroy(obj);
  }

  /// <summary>
  /// Accepts anything ColorUtility parses, such as "green" or "#RRGGBB". Null or empty input yields
  /// white, and each parse result is cached by its string whether or not the parse succeeded.
  /// </summary>
  public static Color GetColor(string hex)
  {
    if (hex == "" || hex == null)
      return Color.white;
    else if (cachedColors.ContainsKey(hex))
      return cachedColors[hex];
    else
    {
      ColorUtility.TryParseHtmlString(hex, out Color color);
      cachedColors[hex] = color;
      return color;
    }
  }

  /// <summary>
  /// Color is a struct, so the caller's value is left unchanged.
  /// </summary>
  public static Color ChangeAlpha(Color colorbase, float alpha)
  {
    Color color = colorbase;
    color.a = alpha;
    return color;
  }

  /// <summary>
  /// A value of 25 shows "-25" in the bright negative colour.
  /// </summary>
  public static Task ShowDamageText(int value, Vector3Int cell)
  {
    return ShowFloatingTextCell("-" + value.ToString(), colorNegativeBright, cell);
  }

  /// <summary>
  /// Two icons are spawned so SetIconTo can fill both, and both are greyed to 0.5 when expired. The
  /// second float is not awaited, so both rise together and the task completes when the first
  /// finishes.
  /// </summary>
  public static async Task ShowBuffText(DefCardEffect fx, Vector3Int cell, bool expired = false)
  {
    GameObject goCanvas = CanvasController.Get().gameObject;
    GameObject go = UIX.Add("Prefabs/UI/Battle/FloatingIcon", true, goCanvas);
    GameObject go2 = UIX.Add("Prefabs/UI/Battle/FloatingIcon", true, goCanvas);
    Image icon = go.GetComponentInChildren<Image>();
    Image icon2 = go2.GetComponentInChildren<Image>();
    if (expired)
    {
      icon.color = new Color(0.5f, 0.5f, 0.5f);
      icon2.color = new Color(0.5f, 0.5f, 0.5f);
    }
    fx.SetIconTo(icon, icon2);
    FloatGo(go2, cell);
    await FloatGo(go, cell);
  }

  /// <summary>
  /// Records each floating object's cell and start position, so UpdateMoving can shift it when the
  /// cell's camera position changes.
  /// </summary>
  private static Dictionary<GameObject, FloatReference> goCamRef = new();
  public class FloatReference
  {
    public Vector3Int cell;
    public Vector3 pos;
    public FloatReference(Vector3Int cell, Vector3 pos)
    {
      this.cell = cell;
      this.pos = pos;
    }
  }
  /// <summary>
  /// A crit appends "!" and uses size 60 instead of 36.
  /// </summary>
  public static async Task ShowFloatingTextCell(string text, Color color, Vector3Int cell, bool crit = false)
  {
    GameObject goCanvas = CanvasController.Get().gameObject;
    GameObject go = UIX.Add("Prefabs/UI/Battle/FloatingText", true, goCanvas);
    TextMeshProUGUI textMesh = go.GetComponent<TextMeshProUGUI>();
    textMesh.text = (crit) ? text + "!" : text;
    textMesh.fontSize = (crit) ? 60 : 36;
    textMesh.color = color;

    await FloatGo(go, cell);
  }

  /// <summary>
  /// Offsets the cell's camera position 100 units upward, so floating UI sits above the cell.
  /// </summary>
  public static Vector3 GetCellCamPos(Vector3Int cell)
  {
    return GridController.Get().CameraPos(cell) + new Vector3(0, 100, 0);
  }

  /// <summary>
  /// Timeline for the 1.5 s total: fade in over 0.3 s while rising 30 units over the full 1.5 s
  /// with cubic ease-out. After waiting 1200 ms it fades out over 0.3 s, ending near the 1.5 s
  /// mark. The camera reference is removed only after the fade-out.
  /// </summary>
  private static async Task FloatGo(GameObject go, Vector3Int cell)
  {
    Vector3 startPos = GetCellCamPos(cell);
    go.transform.position = startPos;
    float totalDuration = 1.5f;
    float durationFade = totalDuration * 0.2f;
    float durationMove = totalDuration - durationFade;
    int moveY = 30;

    goCamRef[go] = new FloatReference(cell, startPos);

    go.SetAlpha(0);
    go.FadeTo(1, durationFade);
    go.transform.TranslateTo(0, moveY, totalDuration, EasingFunctions.Cubic.Out);
    await Task.Delay(Mathf.RoundToInt(durationMove * 1000));
    await go.FadeTo(0, durationFade);

    goCamRef.Remove(go);
  }

  /// <summary>
  /// A negative gatherTime falls back to the resource's own time; a non-blank animation name adds a
  /// VFX as a child of the bar.
  /// </summary>
  public static SliderControlller ShowFloatingGatheringBar(MapResource mapResource, int gatherTime = -1)
  {
    if (gatherTime < 0)
      gatherTime = mapResource.gatherTime;
    SliderControlller slider = ShowFloatingGatheringBar(mapResource.mcell.cell, gatherTime);
    string anim = mapResource.resource.animation.Trim();
    if (anim != "")
      CreateFloatingVFX(slider.gameObject, anim);
    return slider;
  }

  public static FloatingVFX CreateFloatingVFX(GameObject parent, string animation)
  {
    FloatingVFX oVFX = UIX.Add("Prefabs/Maps/FloatingVFX", true, parent).GetComponent<FloatingVFX>();
    oVFX.SetType(animation);
    return oVFX;
  }

  /// <summary>
  /// gatherTime is in milliseconds: 2500 fills the bar linearly from 0 to 1 over 2.5 s. The bar is
  /// returned without RemoveAfter, so the caller decides when it goes.
  /// </summary>
  public static SliderControlller ShowFloatingGatheringBar(Vector3Int cell, int gatherTime)
  {
    SliderControlller sliderCtrl = CreateFloatingBar(cell);
    sliderCtrl.Config(gatherTime / 1000f, EasingFunctions.Linear);
    sliderCtrl.SetColor(Color.white);
    sliderCtrl.SetValue(0);
    sliderCtrl.SetValue(1, true);
    return sliderCtrl;
  }

  /// <summary>
  /// Animates from prStart to prEnd over one second with ease-out, then removes itself.
  /// </summary>
  public static void ShowFloatingBar(Vector3Int cell, Color color, float prStart, float prEnd)
  {
    SliderControlller sliderCtrl = CreateFloatingBar(cell);
    sliderCtrl.Config(1, EasingFunctions.Cubic.Out);
    sliderCtrl.SetColor(color);
    sliderCtrl.SetValue(prStart);
    sliderCtrl.SetValue(prEnd, true);
    sliderCtrl.RemoveAfter();
  }

  /// <summary>
  /// The bar is placed 70 units below its cell's anchor.
  /// </summary>
  public static SliderControlller CreateFloatingBar(Vector3Int cell)
  {
    GameObject goCanvas = CanvasController.Get().gameObject;
    GameObject go = UIX.Add("Prefabs/Maps/FloatingBar", true, goCanvas);
    FloatingFixedThing floater = go.GetComponent<FloatingFixedThing>();
    floater.offsetY = -70;
    floater.Show(cell);

    return go.GetComponent<SliderControlller>();
  }

  public static void ShowFloatingLootIcon(Vector3Int cell, Item item, int qty)
  {
    GameObject goCanvas = CanvasController.Get().gameObject;
    FloatingLootIcon floater = UIX.Add("Prefabs/Maps/FloatingLootIcon", true, goCanvas).GetComponent<FloatingLootIcon>();
    floater.SetLoot(item, qty);
    floater.Show(cell);
  }

  //  ANIM
  public static async Task FadeFromTo(GameObject go, float from, float to, float duration = -1, Action action = null)
  {
    if (duration < 0)
      duration = fadeInDuration;

    if (go == null)
      return;

    // Only the first existing fade found for this object is used for chaining.
    FadeObject oExisting = (from f in objectsFading where f.obj == go select f).FirstOrDefault();
    FadeObject oFade = new FadeObject(go);
    oFade.FromTo(from, to, duration);
    oFade.OnDone(action);
    if (to == 0)
    {
      DeleteOnFadeOut deleteOnFade = go.GetComponent<DeleteOnFadeOut>();
      if (deleteOnFade != null)
      {
        oFade.OnDone(() =>
        {
          Destroy(go);
        });
      }
    }

    if (oExisting != null)
      oExisting.OnDone(() =>
      {
        RegisterFading(oFade);
      });
    else
      RegisterFading(oFade);

    // The poll interval is a tenth of the duration, e.g. 0.02 s for 0.2 s; a zero duration polls
    // every 0.1 s.
    float delay = duration / 10;
    if (duration == 0)
      delay = 0.1f;
    while (!oFade.done)
      await Task.Delay(TimeSpan.FromSeconds(delay));
  }

  /// <summary>
  /// Advanced by UpdateFading every frame; an entry leaves the list when its Update reports done or
  /// StopFading removes it.
  /// </summary>
  private static List<FadeObject> objectsFading = new();

  /// <summary>
  /// ForceStop reaches only the first matching fade, but every entry for the object is removed.
  /// </summary>
  public static void StopFading(GameObject go)
  {
    objectsFading.Find(o => o.obj == go)?.ForceStop();
    objectsFading.RemoveAll(o => o.obj == go);
  }

  /// <summary>
  /// A negative from means "start at the current alpha", read when the fade registers, so a chained
  /// fade starts wherever the previous one ended.
  /// </summary>
  public static void RegisterFading(FadeObject oFade)
  {
    if (oFade.from < 0)
      oFade.from = oFade.go.GetAlpha();
    oFade.Start();
    objectsFading.Add(oFade);
  }

  /// <summary>
  /// Advanced by UpdateMoving every frame; entries are removed when done or through StopMoving.
  /// </summary>
  private static List<MoveObject> objectsMoving = new();

  /// <summary>
  /// Each move is ForceEnded unless skipEnd is set, in which case it is dropped where it is; either
  /// way, every entry for the transform is removed.
  /// </summary>
  public static void StopMoving(Transform transform, bool skipEnd = false)
  {
    foreach (var oMove in objectsMoving.FindAll(o => o.obj == transform))
    {
      if (!skipEnd)
        oMove.ForceEnd();
      objectsMoving.Remove(oMove);
    }
  }

  /// <summary>
  /// Mirrors FadeFromTo: a move on a transform that is already moving is chained after the existing
  /// one, easing defaults to linear, and the caller polls until the move is done.
  /// </summary>
  public static async Task MoveFromTo(Transform transform, Vector3 from, Vector3 to, float duration = -1, Func<float, float> easing = null, Action action = null)
  {
    if (duration < 0)
      duration = moveDuration;

    if (easing == null)
      easing = EasingFunctions.Linear;

    MoveObject oExisting = (from o in objectsMoving where o.obj == transform select o).FirstOrDefault();
    MoveObject oMove = new MoveObject(transform);
    oMove.FromTo(from, to, duration);
    oMove.OnDone(action);
    oMove.SetEasing(easing);

    if (oExisting != null)
      oExisting.OnDone(() =>
      {
        RegisterMoving(oMove);
      });
    else
      RegisterMoving(oMove);

    float delay = duration / 10;
    if (duration == 0)
      delay = 0.1f;
    while (!oMove.done)
      await Task.Delay(TimeSpan.FromSeconds(delay));
  }

  /// <summary>
  /// The move is started before it joins the list, so its first Update sees a started animation.
  /// </summary>
  public static void RegisterMoving(MoveObject oMove)
  {
    oMove.Start();
    objectsMoving.Add(oMove);
  }

  /// <summary>
  /// One tint runs at a time and is shared: a new Tint call replaces the sprite list and restarts
  /// the timer from zero.
  /// </summary>
  static float tintBase = 0.3F;
  static float tintFrom;
  static float tintTo;
  static float tintTime = 0;
  static float tintDuration = 0.5F;
  static bool tinted = false;
  static bool tinting = false;
  static List<SpriteController> tintSprCtrls;
  /// <summary>
  /// Passing true dims from 1 down to tintBase (0.3) over tintDuration (0.5 s) and marks the screen
  /// tinted at once; passing false brightens from 0.3 back up to 1.
  /// </summary>
  public static void Tint(List<SpriteController> sprCtrls, bool flag)
  {
    if (flag)
    {
      tinted = true;
      tintFrom = 1f;
      tintTo = tintBase;
    }
    else
    {
      tintFrom = tintBase;
      tintTo = 1f;
    }
    tintTime = 0;
    tintSprCtrls = sprCtrls;
    tinting = true;
  }

  /// <summary>
  /// Does nothing unless a dim is in effect, and reverses it on the last sprite list passed to
  /// Tint.
  /// </summary>
  public static void CancelTint()
  {
    if (!tinted)
      return;
    Tint(tintSprCtrls, false);
  }

  /// <summary>
  /// Per-frame driver for everything the static animation state holds: the hover cooldown, moves,
  /// fades and tint.
  /// </summary>
  void Update()
  {
    UpdateHoverCooldown();

    UpdateMoving();
    UpdateFading();
    UpdateTinting();
  }

  /// <summary>
  /// Fades are updated from a snapshot, so OnDone callbacks that register chained fades do not
  /// modify the list being iterated; such fades first update on the next frame.
  /// </summary>
  private void UpdateFading()
  {
    List<FadeObject> fadingDone = new();
    List<FadeObject> doFading = new();
    objectsFading.ForEach(oFade =>
    {
      doFading.Add(oFade);
    });
    doFading.ForEach(oFade =>
    {
      bool done = oFade.Update();
      if (done)
        fadingDone.Add(oFade);
    });
    fadingDone.ForEach(oFade =>
    {
      objectsFading.Remove(oFade);
    });
  }

  /// <summary>
  /// Same snapshot pattern as UpdateFading; unfinished moves on objects tracked in goCamRef are
  /// also shifted to follow the camera.
  /// </summary>
  private void UpdateMoving()
  {
    List<MoveObject> movingDone = new();
    List<MoveObject> doMoving = new();
    objectsMoving.ForEach(oMove =>
    {
      doMoving.Add(oMove);
    });
    doMoving.ForEach(oMove =>
    {
      bool done = oMove.Update();
      if (done)
      {
        movingDone.Add(oMove);
        return;
      }

      // if it was hovering, it is following the camera
      if (oMove.obj != null)
      {
        GameObject goMoving = oMove.obj.gameObject;
        // The object's anchored position is shifted by the difference between the cell's current
        // camera position and the one recorded when the float began.
        if (goCamRef.ContainsKey(goMoving))
        {
          FloatReference oRef = goCamRef[goMoving];
          Vector3 newPos = GetCellCamPos(oRef.cell);
          Vector3 oldPos = oRef.pos;
          Vector3 delta = newPos - oldPos;
          goMoving.transform.SetAnchored(goMoving.transform.GetAnchored() + delta);
        }
      }
    });
    movingDone.ForEach(oMove =>
    {
      objectsMoving.Remove(oMove);
    });
  }

  /// <summary>
  /// Linear blend from tintFrom to tintTo. For example, 0.25 s into a dim gives a percentage of 0.5
  /// and a light value of 1 + (0.3 - 1) * 0.5 = 0.65, applied to the grid and every sprite. At the
  /// end, tinted stays true only if the final light is below 1.
  /// </summary>
  private void UpdateTinting()
  {
    if (tinting)
    {
      tintTime += Time.deltaTime;
      float percentage = tintTime / tintDuration;
      if (percentage > 1)
        percentage = 1;
      float light = tintFrom + (tintTo - tintFrom) * percentage;
      Color dark = new (light, light, light);
      GridController.Get().TintGrid(dark);
      tintSprCtrls.ForEach(ctrl =>
      {
        ctrl.SetColor(dark);
      });
      if (percentage == 1)
      {
        tinting = false;
        tinted = light < 1;
      }
    }
  }

}
