// What setting window to show when requested
public enum SettingsSectionCode
{
    GENERAL,
    /// <summary>
    /// The explicit 2 leaves 1 unused, and every member after it counts up from 2, so GRAPHICS is
    /// 3.
    /// </summary>
    AUDIO = 2,
    GRAPHICS,
    CONTROLS,
    SOCIAL,
    ACCOUNT,
    PURCHASES,
    LOGOUT,
    QUIT,
    RECONNECT,
    INSTANCES,
    INTERFACE,
}
