/// <summary>
/// Refresh types of RollEntry. They start at 1, apart from the default type 0 of RequestRefresh
/// and the -1 of an enable.
/// </summary>
public static class RefreshTodo
{
    public const int SETUP = 1;
    public const int RESULT = 2;
}
