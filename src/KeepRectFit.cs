/*
 * Forces an immediate layout rebuild of the assigned RectTransform every frame, so its size
 * follows content changes within the same frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeepRectFit : MonoBehaviour
{

    [SerializeField]
    RectTransform rect;

    private void Update()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.rect);
    }

}
