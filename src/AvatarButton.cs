/// <summary>
/// Button that links to the avatar panel and is visible only while the avatars panel-bar key is
/// unlocked.
/// </summary>
public class AvatarButton : PanelBarButton
{
    public override void Awake()
    {
        panel = CanvasController.Avatar();
        base.Awake();
    }

    public override void TryDisplay()
    {
        bool displayed = PanelsBarController.IsUnlocked(PanelBarKey.AVATARS);
        gameObject.SetActive(displayed);
    }
}
