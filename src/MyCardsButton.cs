/// <summary>
/// Panel bar button for the CanvasController.MyCards panel; it is shown only once PanelBarKey.CARDS
/// is unlocked.
/// </summary>
public class MyCardsButton : PanelBarButton {

	public override void Awake() {
		panel = CanvasController.MyCards();
		base.Awake();
	}

	public override void TryDisplay() {
		bool show = PanelsBarController.IsUnlocked(PanelBarKey.CARDS);
		gameObject.SetActive(show);
	}
}
