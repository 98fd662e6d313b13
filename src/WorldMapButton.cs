/*
 * Panel bar button tied to the world map window. The panel is assigned before base.Awake runs so
 * the base setup sees it, and TryDisplay always shows the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldMapButton : PanelBarButton
{

	public override void Awake()
	{
		panel = CanvasController.WorldMap();
		base.Awake();
	}

	public override void TryDisplay()
	{
		gameObject.SetActive(true);
	}

}
