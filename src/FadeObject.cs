/*
 * Fades a GameObject by interpolating a float alpha linearly from `from` to `to`. Each value is
 * written to the object, to the SpriteRenderer captured at construction, and to that sprite
 * material's "_Alpha" float.
 */
using UnityEngine;

public class FadeObject : DoObject<GameObject, float>
{
    public SpriteRenderer objSR;

    public GameObject go;

    public FadeObject(GameObject obj) : base(obj)
    {
        this.go = obj;
        this.objSR = obj.GetComponent<SpriteRenderer>();
    }

    public override float GetValueAt(float pr)
    {
        // For example, from 0 to 1 at eased progress 0.25 gives 0.25.
        return this.from + (this.to - this.from) * pr;
    }

    public override void SetValue(float value)
    {
        if (this.obj!=null)
        {
            this.go.SetAlpha(value);
        }
        if (this.objSR != null)
        {            
            this.objSR.SetAlpha(value);
        }
        SetMaterialValue("_Alpha", value);
    }

    // Find material property by key and set to value
    public void SetMaterialValue(string key, float value)
    {
        if (this.objSR == null)
        {
            return;
        }
        if (this.objSR.material == null)
        {
            return;
        }
        this.objSR.material.SetFloat(key, value);
    }
}
