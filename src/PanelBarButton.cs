/*
 * Bar button whose click runs NPCTalk's CloseByOpeningPanels and then opens the assigned window;
 * panel must be set before the first click.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelBarButton : MonoBehaviour
{
	internal IClosableWindow panel;
	public virtual void Awake()
	{
		transform.GetComponent<Button>().onClick.AddListener(()=>{
			CanvasController.NPCTalk().CloseByOpeningPanels();
			panel.OpenWindow();
		});
	}
	public virtual void TryDisplay()
	{
	}
}
