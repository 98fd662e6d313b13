/// <summary>
/// Wraps one outfit definition with a bought flag that OutfitContent sets on each refresh. IsFree
/// is true at token price 0. CanBeUsed treats genderLocked 0 as any body and otherwise requires an
/// exact match, so genderLocked 2 rejects body 1.
/// </summary>
public class OutfitItem
{
	public DefOutfit core;
    public bool bought;
    public OutfitItem(DefOutfit raw)
    {
        core = raw;
    }
    public bool IsFree()
    {
        return core.price_token == 0;
    }
    #region Internal Methods
    internal bool CanBeUsed(int body)
    {
        if(core.genderLocked == 0) return true;
        return core.genderLocked == body;
    }
    #endregion
}
