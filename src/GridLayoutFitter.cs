/*
 * Resizes its own RectTransform to fit the children laid out by a GridLayoutGroup, each frame and
 * also whenever editor gizmos are drawn. Width is that of one row holding every child, capped at
 * the parent's width. Height comes from how many cells fit on a line of the parent's width and how
 * many lines the children then need.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutFitter : MonoBehaviour {
    [SerializeField] public bool fitVertical = true;
    [SerializeField] public bool fitHorizontal = true;
    [SerializeField] private GridLayoutGroup gLayout;
    private Vector2 cellsize;
    private Vector2 spacing;
    private RectOffset padding;
    private RectTransform rectParent;
    private RectTransform rectThis;

    private void CheckSizeChanged() {
        if (rectParent == null && transform.parent != null) {
            rectParent = transform.parent.GetComponent<RectTransform>();
        }
        if (rectThis == null) {
            rectThis = transform.GetComponent<RectTransform>();
        }

        // Nothing is resized until a parent RectTransform, its own RectTransform and the layout
        // are all found.
        if (rectParent == null || rectThis == null || gLayout == null) return;
        cellsize = gLayout.cellSize;
        spacing = gLayout.spacing;
        padding = gLayout.padding;
        int count = gameObject.transform.childCount;
        // With 4 cells 100 wide, spacing 10 and padding 5 on each side, the width is 400 + 30 + 10
        // = 440.
        float width = cellsize.x * count + spacing.x * (count - 1) + padding.left + padding.right;
        float parentWidth = rectParent.rect.width;
        // rows counts the lines of whole cells: a parent of 300 fits 2 such cells per line, so four
        // cells need 2 lines and height is sized for 2 lines of cells.
        int perRow = Mathf.Max(1, Mathf.FloorToInt((parentWidth - padding.left - padding.right + spacing.x) / (cellsize.x + spacing.x)));
        var rows = Mathf.CeilToInt((float)count / perRow);
        // Continuing the example with 2 rows, cells 50 high, vertical spacing 10 and no padding,
        // the height is 100 + 10 = 110.
        float height = cellsize.y * rows + spacing.y * (rows - 1) + padding.top + padding.bottom;
        // A single row wider than the parent is clamped to the parent's width, which is where the
        // rows computed above wrap.
        if (width > parentWidth) {
            width = parentWidth;
        }
        if (fitHorizontal) rectThis.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        if (fitVertical) rectThis.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    private void OnDrawGizmos() {
        CheckSizeChanged();
    }

    private void Update() {
        CheckSizeChanged();
    }
}
