using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Added after child sizes change: on the next frame it lays the vertical group out again and
/// rebuilds the layout, then removes itself.
/// </summary>
public class VerticalLayoutGroupRefresher : MonoBehaviour
{
    private void Start()
    {
        VerticalLayoutGroup group = GetComponent<VerticalLayoutGroup>();
        if (group != null)
        {
            // Toggling the group makes it lay out its children again.
            group.enabled = false;
            group.enabled = true;
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        Destroy(this);
    }
}
