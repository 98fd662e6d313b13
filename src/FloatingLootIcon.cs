/*
 * Shows an item's icon and an "x"-prefixed quantity, and turns on the base class's rise, fade and
 * self-destruction.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FloatingLootIcon : FloatingFixedThing
{
    [SerializeField]
    TextMeshProUGUI txtQty;

    [SerializeField]
    Image imgIcon;

    private void Awake()
    {
    }

    private void OnEnable()
    {
    }

    void Start()
    {
    }

    void OnDisable()
    {
    }

    void OnDestroy()
    {
    }

    public void SetLoot(Item item, int qty)
    {
        // Alpha starts at 0, the fade-in's first value.
        gameObject.SetAlpha(0);
        item.SetIconTo(imgIcon);
        txtQty.text = "x" + qty;
        animateY = animateAlpha = destroyAfter = true;
    }
}
