/*
 * Copies the reference RectTransform's sizeDelta onto this object's RectTransform. It checks on
 * every FixedUpdate and every gizmo draw, and writes only when the reference size differs from the
 * last size it saw.
 */
using UnityEngine;

public class BetterContextSizeFitter : MonoBehaviour
{
	[SerializeField]
	private RectTransform rtReference;

	/// <summary>
	/// The last seen reference size starts at 0 × 0, so a reference whose size is zero is not
	/// copied until its size changes.
	/// </summary>
	private float lastWidth;
	private float lastHeight;

	private void CheckSizeChanged()
	{
		if(rtReference==null) {
			return;
		}
		float newWidth = rtReference.sizeDelta.x;
		float newHeight = rtReference.sizeDelta.y;
		if(lastWidth!=newWidth || lastHeight!=newHeight) {
			((RectTransform)transform).sizeDelta = rtReference.sizeDelta;
		}
		lastWidth = newWidth;
		lastHeight = newHeight;
	}

	private void OnDrawGizmos()
	{
		CheckSizeChanged();
	}

	private void FixedUpdate()
	{
		CheckSizeChanged();
	}
}
