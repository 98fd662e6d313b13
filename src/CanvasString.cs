using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A name or quest mark over its owner, with an optional icon before it.
/// </summary>
public class CanvasString : CanvasObject
{
    [SerializeField]
    private Image imgIcon;

    public void SetOffset(Vector3 value)
    {
        offset = value;
    }

    public void SetText(string value)
    {
        txtName.text = Translator.Translate(value);
    }

    public void SetColor(Color color)
    {
        txtName.color = color;
    }

    /// <summary>
    /// Null hides the icon.
    /// </summary>
    public void SetIcon(CanvasStringIcon? icon)
    {
        imgIcon.gameObject.SetActive(icon != null);
        if (icon == null)
        {
            return;
        }
        imgIcon.sprite = UIX.LoadSprite("UI/Icons/Basic/" + icon.ToString().ToLower());
    }
}
