/*
 * Moves a Transform's anchored position linearly between two Vector3 values, and skips the update
 * when the transform is missing.
 */
using UnityEngine;

public class MoveObject : DoObject<Transform, Vector3>
{
    public MoveObject(Transform obj) : base(obj) { }

    public override Vector3 GetValueAt(float pr)
    {
        // For example, from (0,0,0) to (100,0,0) at 0.5 gives (50,0,0).
        Vector3 vPos = (this.to - this.from) * pr;
        return this.from + vPos;
    }

    public override void SetValue(Vector3 value)
    {
        if (this.obj == null)
        {
            return;
        }
        this.obj.SetAnchored(value);
    }
}
