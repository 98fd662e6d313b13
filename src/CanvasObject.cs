using TMPro;
using UnityEngine;

/// <summary>
/// An entry of the world-space canvas that follows its owner. UpdatePosition throws once the owner
/// is destroyed, which is how WorldSpaceController finds the entries to drop.
/// </summary>
public class CanvasObject : MonoBehaviour
{
    [SerializeField]
    public TextMeshProUGUI txtName;

    public GameObject owner;
    public Vector3 offset;

    private CanvasObjectType type;

    public void SetOwner(GameObject go)
    {
        owner = go;
        UpdatePosition();
    }

    public void SetType(CanvasObjectType value)
    {
        type = value;
    }

    /// <summary>
    /// A null type matches every entry of the owner.
    /// </summary>
    public bool Matches(GameObject go, CanvasObjectType? value)
    {
        return owner == go && (value == null || type == value);
    }

    public void UpdatePosition()
    {
        transform.position = owner.transform.position + offset;
    }
}
