/// <summary>
/// Panel bar button for the CanvasController.PVPArena panel; TryDisplay always shows it.
/// </summary>
public class PVPArenaButton : PanelBarButton {

	public override void Awake() {
		panel = CanvasController.PVPArena();
		base.Awake();
	}

	public override void TryDisplay() {
		base.gameObject.SetActive(true);
	}
}
