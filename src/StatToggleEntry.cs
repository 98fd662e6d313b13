/// <summary>
/// Single toggle entry carrying a UnitResource value, with nothing beyond its generic base.
/// </summary>
public class StatToggleEntry : GenericToggleEntry<UnitResource>
{
    public StatToggleEntry() { }
}
