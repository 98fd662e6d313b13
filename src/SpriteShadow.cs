/*
 * Controls a character's shadow and outline objects. It scales them for the body type, tints the
 * outline by relation, places both at offsets from a base position captured on first use, and
 * shows, hides, fades or destroys them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpriteShadow : MonoBehaviour {
    [SerializeField] private SpriteController sprCtrl;
    [SerializeField] private GameObject goShadow;
    [SerializeField] private GameObject goBorder;
    [SerializeField] public Transform tsShadow;
    [SerializeField] public Transform tsBorder;
    [SerializeField] private SpriteRenderer sprBorder;
    private Dictionary<PlayerUnit.RelationType, string> borderColors = new Dictionary<PlayerUnit.RelationType, string>() {
        { PlayerUnit.RelationType.SELF,     "#0070FF" },
        { PlayerUnit.RelationType.ALLY,     "#00A227" },
        { PlayerUnit.RelationType.ENEMY,    "#FF5C5C" },
    };
    private bool positioned = false;
    public Vector3 position;

    private void Awake() { }

    private void OnEnable() { }

    private void Start() { }

    private void OnDisable() { }

    private void OnDestroy() { }

    public void ConfigBody() {
        // Body 1 draws both objects 10% larger; any other body uses scale 1.
        float scale = sprCtrl.body == 1 ? 1.1f : 1f;
        if (tsShadow != null) { tsShadow.localScale = new Vector3(scale, scale, scale); }
        if (tsBorder != null) { tsBorder.localScale = new Vector3(scale, scale, scale); }
    }

    public void SetRelationType(PlayerUnit.RelationType type) {
        if (sprBorder == null) { return; }
        // NONE gives a fully transparent border; any other type must have an entry in
        // borderColors.
        sprBorder.color = type == PlayerUnit.RelationType.NONE ? new Color(0, 0, 0, 0) : UIX.GetColor(borderColors[type]);
    }

    public void SetPosition(bool idle, string facing) {

    }

    /// <summary>
    /// The first call with a shadow transform records its local position, and both transforms are
    /// set from that base, so y and z are absolute offsets, not added up across calls.
    /// </summary>
    public void SetAddYZ(float y, float z) {
        if (!positioned && tsShadow != null) {
            position = tsShadow.localPosition;
            positioned = true;
        }
        if (tsShadow != null) {
            tsShadow.localPosition = position + new Vector3(0, y, z);
        }
        if (tsBorder != null) {
            tsBorder.localPosition = position + new Vector3(0, y, z);
        }
    }

    public void SetActive(bool flag) {
        if (goShadow != null) { goShadow.SetActive(flag); }
        if (goBorder != null) { goBorder.SetActive(flag); }
    }

    public void Fade(float from, float to, float duration = -1) {
        if (goShadow != null) {
            goShadow.FadeFromTo(from, to, duration);
        }
        if (goBorder != null) {
            // The border fades to full opacity whenever to is positive, so a target of 0.4 still
            // takes the border to 1.
            goBorder.FadeFromTo(from, to > 0 ? 1 : 0, duration);
        }
    }

    /// <summary>
    /// Destroys the border and clears the reference, so later SetActive and Fade calls skip it.
    /// </summary>
    public void HideBorder() {
        goBorder.SetActive(false);
        Destroy(goBorder);
        goBorder = null;
    }
}
