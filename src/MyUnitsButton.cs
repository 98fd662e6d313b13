/// <summary>
/// Units panel bar button that binds its panel before base Awake and always shows itself.
/// </summary>
public class MyUnitsButton : PanelBarButton
{
    public override void Awake()
    {
        panel = CanvasController.Units();
        base.Awake();
    }
    public override void TryDisplay()
    {
        gameObject.SetActive(true);
    }
}
