/*
 * Highlights a screen area by aligning itself to a reference object and surrounding itself with
 * four wrap boxes (top, left, right, bottom) created as siblings in its parent. It then places an
 * optional text block beside it. Replicate picks the reference, and Update realigns to it each
 * frame. Each realignment requests a refresh, and the refresh handler runs MakeBox, which destroys
 * the old wraps and builds new ones from the box's padded rectangle. Wraps are tracked in a list
 * and are also matched by name when cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class TutorialBox : StereoBehaviour
{
    const string WrapName = "TutorialBoxWrap";
    const string EditorWrapName = "TutorialBoxWrap__EditorPreview";

    [SerializeField] public bool forceRefresh;
    [SerializeField] public GameObject goTexts;
    [SerializeField] public TextAnchor anchorTexts;
    [SerializeField] public RectOffset padding;

    GameObject refOther;
    List<GameObject> wrappers = new List<GameObject>();
    string keyPosition = "";
    string keyRef = "";
    /// <summary>
    /// The padded rectangle from the last MakeBox, in the box's anchored coordinates.
    /// </summary>
    float x, y, width, height;

    public void Replicate(GameObject other)
    {
        // Old wraps are removed before the new reference is followed.
        ResetWraps();
        refOther = other;
        OnRefResized();
    }

    /// <summary>
    /// Runs every frame, so the box is always realigned and rebuilt.
    /// </summary>
    void CheckRefSize()
    {
        if (refOther == null) return;

        OnRefResized();
    }

    public void OnRefResized()
    {
        if(refOther == null) 
        {
            Debug.LogError("OnRefResized Failed. refOther is null");
            return;
        }
        
        RectTransform rtr = refOther.transform.GetComponent<RectTransform>();
        Vector3[] corners = new Vector3[4];
        rtr.GetWorldCorners(corners);
        RectTransform rt = transform.GetComponent<RectTransform>();

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the box is
        // placed at the reference's top-left corner and then given its width and height.
        rt.position = corners[1];

        var r = rtr.rect;
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.width);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.height);

        RequestRefresh();
    }

    void ResetWraps()
    {
        wrappers.ForEach(go => go.SafeDestroy());
        wrappers.Clear();
        // Siblings named WrapName are also emptied, catching wraps that are not in the list.
        transform.parent.EmptyByName(WrapName);
    }

    protected override void OnRefreshRequested(List<int> types)
    {
        keyPosition = "";
        MakeBox();
    }

    public void MakeBox()
    {
        RectTransform rt = transform.GetComponent<RectTransform>();

        x       = rt.anchoredPosition.x;
        y       = rt.anchoredPosition.y;
        width   = rt.rect.width;
        height  = rt.rect.height;
        // Padding grows the rectangle outward. With anchored (100, -50), size 200x80 and 10 on
        // every side, the result is x = 90, y = -40, width = 220, height = 100.
        x       -= padding.left;
        y       += padding.top;
        width   += padding.left + padding.right;
        height  += padding.top + padding.bottom;

        ResetWraps();

        Transform parent = transform.parent;
        var parentHeight = parent.GetComponent<RectTransform>().rect.height;
        var parentWidth  = parent.GetComponent<RectTransform>().rect.width;

        // With those numbers and a W by H parent: top is at (0, 0) sized W by 40; left at (0, -40)
        // sized 90 by H - 40; right at (310, -40) sized W - 310 by 100; bottom at (90, -140) sized
        // W - 90 by H - 140.
        CreateOverlay(0, 0, parentWidth, -y, parent.gameObject);                    // TOP

        CreateOverlay(0, y, x, parentHeight + y, parent.gameObject);                // LEFT

        CreateOverlay(x + width, y, parentWidth - width - x, height, parent.gameObject);        // RIGHT

        CreateOverlay(x, y - height, parentWidth - x, parentHeight - height + y, parent.gameObject);        // BOTTOM

        PositionTexts();
    }

    public void PositionTexts()
    {
        if (goTexts == null) return;

        var pos = UIX.GetPositionInCanvas(gameObject);
        var tp = goTexts.transform.position;

        // Left anchors put the text 20 units left of pos[0].x, and right anchors 20 right of
        // pos[2].x. Center anchors, further down, use the midpoint of pos[1].x and pos[2].x,
        // shifted by half the right padding minus half the left.
        if (anchorTexts == TextAnchor.LowerLeft || anchorTexts == TextAnchor.MiddleLeft || anchorTexts == TextAnchor.UpperLeft)
        {
            tp.x = pos[0].x - 20;
        }
        if (anchorTexts == TextAnchor.LowerRight || anchorTexts == TextAnchor.MiddleRight || anchorTexts == TextAnchor.UpperRight)
        {
            tp.x = pos[2].x + 20;
        }

        // Middle anchors take the midpoint of pos[0].y and pos[1].y. Upper anchors sit 20 above
        // pos[2].y and lower anchors 20 below pos[0].y, each then shifted by padding. Padding
        // values are ints, so halves drop the fraction: a top padding of 5 adds 2.
        if (anchorTexts == TextAnchor.MiddleLeft || anchorTexts == TextAnchor.MiddleCenter || anchorTexts == TextAnchor.MiddleRight)
        {
            tp.y = (pos[0].y + pos[1].y) / 2;

            tp.y += padding.top / 2;
        }
        if (anchorTexts == TextAnchor.UpperRight || anchorTexts == TextAnchor.UpperCenter || anchorTexts == TextAnchor.UpperLeft)
        {
            tp.y = pos[2].y + 20;

            tp.y += padding.top;
        }
        if (anchorTexts == TextAnchor.LowerRight || anchorTexts == TextAnchor.LowerCenter || anchorTexts == TextAnchor.LowerLeft)
        {
            tp.y = pos[0].y - 20;

            tp.y += padding.top;
            tp.y -= padding.bottom;
        }

        if (anchorTexts == TextAnchor.UpperCenter || anchorTexts == TextAnchor.MiddleCenter || anchorTexts == TextAnchor.LowerCenter)
        {
            tp.x = (pos[1].x + pos[2].x) / 2;
            tp.x += padding.right / 2;
            tp.x -= padding.left / 2;
        }

        // Only x and y change; z keeps the text's current depth.
        goTexts.transform.position = tp;
    }

    public void CreateOverlay(float x, float y, float width, float height, GameObject parent)
    {
        GameObject go = UIX.Add("Prefabs/UI/Tutorial/TutorialWrapBox", true, parent);
        go.transform.SetAnchored(new Vector3(x, y, 0));
        go.gameObject.name = WrapName;

        RectTransform rt = go.transform.GetComponent<RectTransform>();
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        // Each wrap goes right after this box among its siblings, so it draws above the box. A
        // later wrap takes that slot and pushes earlier ones back.
        go.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        wrappers.Add(go);
    }

    public override void Update()
    {
        // Realignment runs before the base update each frame.
        CheckRefSize();
        base.Update();
    }

    //
    // UNITY EDITOR PREVIEW
    //

    void OnDrawGizmos()
    {
        if (Application.isPlaying)
            return;

        if (isActiveAndEnabled)
        {
        }
    }
}
