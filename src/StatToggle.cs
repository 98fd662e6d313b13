/// <summary>
/// Toggle group over UnitResource values whose entries are StatToggleEntry, with no added
/// behaviour.
/// </summary>
public class StatToggle : GenericToggle<UnitResource, StatToggleEntry>
{
    public StatToggle() { }
}
