/// <summary>
/// Wraps a DefPlayerRecipe, either built from a recipe id or adopted from an existing record.
/// </summary>
public class PlayerRecipe{
    public DefPlayerRecipe core;
    // Constructor
    public PlayerRecipe(int recipe_id)
    {
        // Only recipe_id is set here, so id and player_id keep the int default of zero.
        core = new DefPlayerRecipe
        {
            recipe_id = recipe_id,
        };
    }

    public PlayerRecipe(DefPlayerRecipe raw)
    {
        core = raw;
    }
}

public class DefPlayerRecipe
{
    public int id;
    public int player_id;
    public int recipe_id;
}
