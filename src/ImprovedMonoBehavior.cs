/*
 * Translates the GameObject's texts once after each enable or explicit request. The work waits in
 * Update until the client string table exists and is non-empty. Subclasses that override Update
 * must call the base version.
 */
using UnityEngine;

public class ImprovedMonoBehavior : MonoBehaviour {

    //------------------------------------------------------------------------------
    //Translation
    //------------------------------------------------------------------------------
    private bool needTranslate;

    public virtual void OnEnable() {
        this.needTranslate = true;
    }

    internal void RequestTranslate() {
        this.needTranslate = true;
    }
    public virtual void Update() {
        if (Client.DB?.client_string == null) return;
        if (needTranslate && Client.DB.client_string.Count > 0) {
            needTranslate = false;
            Translator.Translate(gameObject, true);
        }
    }
}
