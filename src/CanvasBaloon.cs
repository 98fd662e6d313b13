using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A balloon with an icon over its owner, for example a count on a battle unit.
/// </summary>
public class CanvasBaloon : CanvasObject
{
    [SerializeField]
    private Image imgIcon;

    public void SetIcon(string code)
    {
        imgIcon.sprite = UIX.LoadSprite("UI/Icons/Baloons/" + code);
    }
}
