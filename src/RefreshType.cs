/// <summary>
/// Refresh types of AvatarEntry, passed as int. They start at 1, apart from the default type 0 of
/// RequestRefresh and the -1 of an enable.
/// </summary>
public enum RefreshType
{
    SPRITE = 1,
    SELECTED,
    LEVEL
}
