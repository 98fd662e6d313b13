/*
 * Image helpers. SetAlpha replaces only the alpha of the color, SetActive toggles the Image's
 * GameObject, and SetRarity tints the image from UIX.colorRarities and returns the color it
 * applied.
 */
using UnityEngine;
using UnityEngine.UI;

public static class Image_Extension {
    public static void SetAlpha(this Image image, float alpha) {
        var color = image.color;
        color.a = alpha;
        image.color = color;
	}

    public static void SetActive(this Image image, bool flag) {
		image.gameObject.SetActive(flag);
	}

    public static Color SetRarity(this Image image, RarityQuality rarity, bool forceActive=false) {
        image.color = UIX.colorRarities[rarity];
		// With forceActive true the image is activated. With false its active state is left
		// unchanged, so this never hides it.
		if(forceActive) {
			image.SetActive(true);
		}
		return image.color;
	}
}
