/*
 * Settings window and static settings store. The window matches SettingsSection tabs and
 * SettingsContent pages by SettingsSectionCode and remembers the last page. It turns the LOGOUT,
 * RECONNECT and QUIT codes into flows instead of pages. Settings are saved through GameData under
 * the SETTINGS prefix, keyed by the lowercased enum name, with defaults from two dictionaries.
 * Each write runs the hooks registered for that setting. Awake applies the frame rate and key
 * direction settings and registers hooks that reapply graphics and key settings when they change.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Reflection;

public class SettingsController : StereoBehaviour, IClosableWindow
{
    [SerializeField] GameObject goSections;
    [SerializeField] Button btnBack;
    [SerializeField] Button btnLogout;
    [SerializeField] Button btnTutoMap;
    [SerializeField] Button btnTutoBattle;
    
    [SerializeField] List<SettingsSection> sections = new List<SettingsSection>();
    [SerializeField] List<SettingsContent> contents = new List<SettingsContent>();
    
    /// <summary>
    /// Stays null until a page opens. OpenSection treats null as GENERAL, so the first open shows
    /// GENERAL and later opens return to the last page.
    /// </summary>
    SettingsSectionCode? lastSection;

    /// <summary>
    /// Boolean defaults. A setting missing here defaults to false, because TryGetValue yields
    /// default(bool).
    /// </summary>
    public static Dictionary<BooleanSetting, bool> boolSettings = new Dictionary<BooleanSetting, bool>()
    {
        { BooleanSetting.SHOW_OWN_NAME, false}, 
        { BooleanSetting.SHOW_NPC_NAMES, true}, 
        { BooleanSetting.SHOW_MONSTER_NAMES, true}, 
        { BooleanSetting.SHOW_PORTAL_NAMES, true},
        { BooleanSetting.EVENTS_QUEST_STATE, true},
        { BooleanSetting.EVENTS_QUEST_PROGRESS, true},
        { BooleanSetting.EVENTS_ALPHATASK_PROGRESS, true},
        { BooleanSetting.EVENTS_ALPHATASK_COMPLETE, true},
        { BooleanSetting.EVENTS_PROFESSION_EXP, true},
        { BooleanSetting.EVENTS_PROFESSION_LEVEL, true},
        { BooleanSetting.AUDIO_MASTER_ENABLED, true}, 
        { BooleanSetting.AUDIO_MUSIC_ENABLED, true},
        { BooleanSetting.AUDIO_EFFECT_ENABLED, true}, 
        { BooleanSetting.AUDIO_AMBIENT_ENABLED, true},
        { BooleanSetting.GRAPHICS_VSYNC, true},
        { BooleanSetting.GRAPHICS_FPS_LIMIT, false},
        { BooleanSetting.EDGE_PANNING, true}
    };

    /// <summary>
    /// Int defaults. Settings missing here, such as WASD_MODE or the display mode and size, default
    /// to 0.
    /// </summary>
    public static Dictionary<IntSetting, int> intSettings = new Dictionary<IntSetting, int>()
    {
        { IntSetting.AUDIO_MASTER_VOLUME, 100}, 
        { IntSetting.AUDIO_MUSIC_VOLUME, 100},
        { IntSetting.AUDIO_EFFECT_VOLUME, 50}, 
        { IntSetting.AUDIO_AMBIENT_VOLUME, 50},
        { IntSetting.GRAPHICS_FSP_LIMIT, 60}
    };

    /// <summary>
    /// Holds one multicast delegate per setting, which OnSettingChanged runs after each write.
    /// </summary>
    static Dictionary<BooleanSetting, Action> bHooks = new Dictionary<BooleanSetting, Action>();
    static Dictionary<IntSetting, Action> iHooks = new Dictionary<IntSetting, Action>();

    void Awake()
    {
        btnBack.onClick.AddListener(onCloseClick);
        // Stored settings are applied once on wake. Window mode and size are applied only when
        // they change.
        ApplySettings();
        AddHooks();
    }

    public void OpenWindow()
    {
        // The window is brought to front and shown, then pushed on the window stack so it closes
        // as a stacked window, then the last page is reopened.
        transform.MoveToFront();
        gameObject.ForceShowNormal();
        UIX.EnableCommands();
        UIX.AddWindowStack(this);
        OpenSection(lastSection);
    }

    public bool CloseWindow()
    {
        gameObject.TryHide();
        UIX.DisableCommands();
        // Returns whatever RemoveWindowStack reports.
        return UIX.RemoveWindowStack(this);
    }

    public void Hide()
    {
        gameObject.TryHide();
    }

    protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
    {
        
    }

    public void OpenSection(SettingsSectionCode? code)
    {
        UnityEngine.Debug.Log($"OpenSection({code})");
        code ??= SettingsSectionCode.GENERAL;

        // Action codes return before lastSection is set, so reopening the window never reruns a
        // flow.
        if (code == SettingsSectionCode.LOGOUT)
        {
            LogoutFlow();
            return;
        }

        if (code == SettingsSectionCode.RECONNECT)
        {
            ReconnectFlow();
            return;
        }
        
        if (code == SettingsSectionCode.QUIT)
        {
            QuitFlow();
            return;
        }

        lastSection = code;
        // Each tab and page is selected exactly when its code matches, so one code highlights its
        // tab and shows its page while hiding the rest.
        sections.ForEach((x) => {
            x.SetSelected(x.code == code);
        });

        contents.ForEach((x) => {
            x.SetSelected(x.code == code);
        });
    }

    async void LogoutFlow()
    {
        Log("LogoutFlow()");
        var confirmed = await ModalController.Get().WaitConfirm("$settings_logout", "$settings_logout_modal_message", null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION);
        
        if (!confirmed)
            return;

        // On the confirmed path only, the connection "auto" flag is cleared and saved before
        // logout.
        GameData.SetBool(DataPrefix.CONNECTION, "auto", false);
        GameData.SaveData();

        // The fade is awaited so the overlay covers the screen before logout starts.
        await CanvasController.Overlay().FadeOverlay(1, "$logging_out", -1);
        Client.Get().ExecLogout();
    }

    /// <summary>
    /// Performs the same logout as LogoutFlow, but without confirmation and leaving the "auto" flag
    /// as stored.
    /// </summary>
    async void ReconnectFlow()
    {
        Log("LogoutFlow()");

        await CanvasController.Overlay().FadeOverlay(1, "$logging_out", -1);
        Client.Get().ExecLogout();
    }

    async void QuitFlow()
    {
        var confirmed = await ModalController.Get().WaitConfirm("$settings_quit", "$settings_quit_modal_message", null, null, ConfirmMode.NORMAL, UISoundCode.CLICK_ACTION);

        if (!confirmed)
            return;
        
        // Data is saved before Application.Quit.
        GameData.SaveData();
        Application.Quit();
    }

    public void SetPlayer(MyPlayer player)
    {
    }

    /// <summary>
    /// code must name a public static property of this class that holds a bool. It is read by
    /// reflection and cast to bool.
    /// </summary>
    public static bool GetValue(string code)
    {
        return (bool)typeof(SettingsController).GetProperty(code, BindingFlags.Static | BindingFlags.Public).GetValue(null, null);
    }

    /// <summary>
    /// Writes through the same reflection lookup, so the property's setter runs.
    /// </summary>
    public static void SetValue(string code, bool value)
    {
        typeof(SettingsController).GetProperty(code, BindingFlags.Static | BindingFlags.Public).SetValue(null, value);
    }

    /// <summary>
    /// Interface scale percent, stored under "interface_size" and 100 when unset.
    /// </summary>
    public static int interfaceSize
    {
        get
        {
            return GameData.GetInt(DataPrefix.SETTINGS, "interface_size", 100);
        }
        set
        {
            GameData.SetInt(DataPrefix.SETTINGS, "interface_size", value);
        }  
    }


    public static bool GetSetting(BooleanSetting setting)
    {
        // For example, SHOW_NPC_NAMES reads key "show_npc_names", with default true from
        // boolSettings.
        boolSettings.TryGetValue(setting, out var def);
        return GameData.GetBool(DataPrefix.SETTINGS, setting.ToString().ToLower(), def);
    }

    public static void SetSetting(BooleanSetting setting, bool value)
    {
        // NONE is neither stored nor announced to hooks.
        if (setting == BooleanSetting.NONE)
            return;

        // The value is stored before the hooks run, so hooks read the new value.
        GameData.SetBool(DataPrefix.SETTINGS, setting.ToString().ToLower(), value);
        OnSettingChanged(setting);
    }

    /// <summary>
    /// Returns the new value: a stored true writes false, runs the hooks and returns false. NONE
    /// returns false without writing.
    /// </summary>
    public static bool ToggleSetting(BooleanSetting setting)
    {
        if (setting == BooleanSetting.NONE)
            return false;

        bool val = !GetSetting(setting);
        SetSetting(setting, val);
        return val;
    }

    public static int GetSetting(IntSetting setting)
    {
        intSettings.TryGetValue(setting, out var def);
        // Uses the same key scheme, so AUDIO_EFFECT_VOLUME reads "audio_effect_volume", with
        // default 50.
        return GameData.GetInt(DataPrefix.SETTINGS, setting.ToString().ToLower(), def);
    }

    public static void SetSetting(IntSetting setting, int value)
    {
        if (setting == IntSetting.NONE)
            return;

        GameData.SetInt(DataPrefix.SETTINGS, setting.ToString().ToLower(), value);
        OnSettingChanged(setting);
        // For WASD_MODE the player's key directions are also updated directly after the hooks.
        if (setting == IntSetting.WASD_MODE)
            MyPlayer.Get().UpdateKeyDirs();
    }

    /// <summary>
    /// Uses the same "wasd_mode" key that IntSetting.WASD_MODE lowercases to, so both views share
    /// one stored value. This setter runs no hooks.
    /// </summary>
    public static ControlDirectional directionalMode 
    {
        get
        {
            return (ControlDirectional)GameData.GetInt(DataPrefix.SETTINGS, "wasd_mode");
        }
        set 
        {
            GameData.SetInt(DataPrefix.SETTINGS, "wasd_mode", (int)value);
            MyPlayer.Get().UpdateKeyDirs();
        }
    }

    /// <summary>
    /// Registers one action on every listed setting, skipping null lists, so an action tied to
    /// three settings runs when any of them changes.
    /// </summary>
    public static void RegisterHook(Action action, List<BooleanSetting> bools = null, List<IntSetting> ints = null)
    {
        if (bools != null)
        {
            foreach (var setting in bools)
            {
                RegisterHook(setting, action);
            }
        }

        if (ints != null)
        {
            foreach (var setting in ints)
            {
                RegisterHook(setting, action);
            }
        }
    }

    public static void RegisterHook(BooleanSetting setting, Action action)
    {
        // The first handler adds the key, and later handlers combine into the existing multicast
        // delegate.
        if (bHooks.ContainsKey(setting))
        {
            bHooks[setting] += action;
        }
        else
        {
            bHooks.Add(setting, action);
        }
    }

    public static void RegisterHook(List<BooleanSetting> settings, Action action)
    {
        foreach (var setting in settings)
        {
            RegisterHook(setting, action);
        }
    }

    public static void UnregisterHook(BooleanSetting setting, Action action)
    {
        // Removing a handler leaves the key in place, possibly holding a null delegate.
        if (bHooks.ContainsKey(setting))
        {
            bHooks[setting] -= action;
        }
    }

    public static void RegisterHook(IntSetting setting, Action action)
    {
        if (iHooks.ContainsKey(setting))
        {
            iHooks[setting] += action;
        }
        else
        {
            iHooks.Add(setting, action);
        }
    }

    public static void RegisterHook(List<IntSetting> settings, Action action)
    {
        foreach (var setting in settings)
        {
            RegisterHook(setting, action);
        }
    }

    public static void UnregisterHook(IntSetting setting, Action action)
    {
        if (iHooks.ContainsKey(setting))
        {
            iHooks[setting] -= action;
        }
    }

    static void OnSettingChanged(BooleanSetting setting)
    {
        // A key with every handler removed holds null, so it is invoked only when not null.
        if (bHooks.ContainsKey(setting))
            bHooks[setting]?.Invoke();
    }

    static void OnSettingChanged(IntSetting setting)
    {
        if (iHooks.ContainsKey(setting))
            iHooks[setting]?.Invoke();
    }

    void AddHooks()
    {
        // The FPS logic depends on vsync, the limit flag and the limit value, so it reruns when
        // any of the three changes.
        RegisterHook(ApplySettingsFPS, 
            bools: new List<BooleanSetting>
            {
                BooleanSetting.GRAPHICS_VSYNC,
                BooleanSetting.GRAPHICS_FPS_LIMIT
            }, 
            ints: new List<IntSetting>
            {
                IntSetting.GRAPHICS_FSP_LIMIT
            });

        RegisterHook(ApplyWasdMode, 
            ints: new List<IntSetting>
            {
                IntSetting.WASD_MODE
            });

        // Display mode and size share one hook, since ApplyWindowModeAndSize reads both.
        RegisterHook(ApplyWindowModeAndSize,
            ints: new List<IntSetting>
            {
                IntSetting.GRAPHICS_DISPLAY_MODE,
                IntSetting.GRAPHICS_DISPLAY_SIZE
            });
        
    }

    static void ApplySettings()
    {
        ApplySettingsFPS();
        ApplyWasdMode();
    }

    /// <summary>
    /// With vsync on, one vblank per frame is used and targetFrameRate is -1. With vsync off, the
    /// stored limit (60 by default) applies when the limit flag is set, otherwise -1.
    /// </summary>
    static void ApplySettingsFPS()
    {
        if (GetSetting(BooleanSetting.GRAPHICS_VSYNC))
        {
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = -1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            if (GetSetting(BooleanSetting.GRAPHICS_FPS_LIMIT))
                Application.targetFrameRate = GetSetting(IntSetting.GRAPHICS_FSP_LIMIT);
            else
                Application.targetFrameRate = -1;
        }
    }

    static void ApplyWindowModeAndSize()
    {
        int mode = GetSetting(IntSetting.GRAPHICS_DISPLAY_MODE);
        // Only 0 (windowed) and 1 (fullscreen window) are mapped; other values keep the current
        // mode.
        if (mode == 0)
            Screen.fullScreenMode = FullScreenMode.Windowed;
        else if (mode == 1)
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;

        int size = GetSetting(IntSetting.GRAPHICS_DISPLAY_SIZE);
        if (size > 0)
        {
            // Width comes from the setting and height is 16:9 by integer division before
            // FloorToInt, so 1920 gives 1080 and 1366 gives 768. A size of 0 or less keeps the
            // resolution, and the fullscreen flag follows mode 1.
            int height = Mathf.FloorToInt(size * 9 / 16);
            Screen.SetResolution(size, height, mode == 1);
        }

        // The canvas scale is recomputed for the new screen size.
        CanvasController.Get().UpdateScaleFactor(false);
    }

    static void ApplyWasdMode()
    {
        // Does nothing while MyPlayer.Get returns null.
        MyPlayer.Get()?.UpdateKeyDirs();
    }

    void onCloseClick()
    {
        CloseWindow();
    }

    void OnTutoMapClick()
    {

    }

    void OnTutoBattleClick()
    {

    }

    /// <summary>
    /// Explicit interface member that exposes this component's GameObject to the window stack.
    /// </summary>
    GameObject IClosableWindow.gameObject => this.gameObject;
}
