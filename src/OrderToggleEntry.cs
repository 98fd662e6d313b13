/// <summary>
/// Toggle entry that carries a GenericOrdering value and adds nothing to its generic base.
/// </summary>
public class OrderToggleEntry : GenericToggleEntry<GenericOrdering>
{
    public OrderToggleEntry() { }
}
