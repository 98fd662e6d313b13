/// <summary>
/// Rich text markup for TMP texts.
/// </summary>
public static class TX
{
    public static string bold(string text)
    {
        return "<b>" + text + "</b>";
    }
}
