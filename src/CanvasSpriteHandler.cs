/// <summary>
/// An invisible pointer target over its owner; callers attach their click and hover actions to
/// pointer.
/// </summary>
public class CanvasSpriteHandler : CanvasObject
{
    public CompletePointer pointer;
}
