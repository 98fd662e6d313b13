/// <summary>
/// Data holder with a single public alert text field.
/// </summary>
public class WorldData
{
	public string alert;
}
