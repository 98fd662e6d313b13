/*
 * Tab button holding a code value; selecting it recolors the label and shows the selected marker.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TabTab<T> : ImprovedMonoBehavior {
	
	[SerializeField] public T code;
    [SerializeField] TextMeshProUGUI txtLabel;
    [SerializeField] GameObject goSelected;
	[SerializeField] public ClickPointer pointer;

	public virtual void SetSelected(bool flag) {
        txtLabel.color = flag ? UIX.colorMenuSelected : UIX.colorMenuFaded;
        goSelected.SetActive(flag);
	}

}
