/*
 * Help text box whose message color follows the type: white for NORMAL, bright negative for any
 * other type.
 */
using TMPro;
using UnityEngine;

public class HelpMessage : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI txtMessage;
	public void Show()
	{
		gameObject.TryForceShow();
	}
	public void Show(string message, HelpMessageType type = HelpMessageType.NORMAL)
	{
		txtMessage.text  = message;
        txtMessage.color = type == HelpMessageType.NORMAL ? Color.white : UIX.colorNegativeBright;
		Show();
	}
	public void Hide()
	{
		gameObject.TryHide();
	}
}
