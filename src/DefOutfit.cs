/*
 * Defines outfit rows and how their sprites are put on UI images. FetchSO loads the outfit's
 * SO_Outfit asset once. The path is code with "Gender" replaced by "Male" when the local player's
 * body is 1, and "Female" otherwise. SetImageTo takes its sprites from that asset and positions
 * them with an offset. The offset is zero by default, or derived from the asset's offset and the
 * outfit section for the cash shop and purchases views.
 */
using UnityEngine;
using UnityEngine.UI;

public class DBOutfit : DBGeneric<DefOutfit> { }
[System.Serializable()]
public class DefOutfit : DefGenericNamed
{
    public int id;
    public int price_token;
    public int price_gold;
    public int price_gem;
    public int genderLocked;
    public string code;
    public string code2;
    public string color;
    public string color2;
    public OutfitSectionCode section;
    public bool hideHair;
    public bool can_unequip;
    public OutfitSpriteMode sprite_mode;

    SO_Outfit soOutfit;
    SO_Outfit FetchSO()
    {
        // Cached per instance, so a later body change keeps the asset loaded first.
        if (soOutfit == null)
        {
            string genderCode = MyPlayer.Get().core.body == 1 ? "Male" : "Female";
            string path = code.Replace("Gender", genderCode);
            soOutfit = Resources.Load<SO_Outfit>(path);
        }
        return soOutfit;
    }

    public void SetImageTo(
        Image img1,
        OutfitIconLocation location, 
        Image img1Front = null,
        Image img1Back = null,
        Image img2 = null
    )
    {
        var so = FetchSO();
        Vector3 offset = Vector3.zero;
        // Cash shop offset is the SO offset raised per section, e.g. FACE adds 130 to y.
        if(location == OutfitIconLocation.CASHSHOP)
        {
            offset = new Vector3(so.offsetx, so.offsety, 0);
            if (section == OutfitSectionCode.HEAD) offset.y += 90;
            if (section == OutfitSectionCode.FACE) offset.y += 130;
            if (section == OutfitSectionCode.CHEST) offset.y += 180;
            if (section == OutfitSectionCode.LEGS) offset.y += 220;
            if (section == OutfitSectionCode.BACK) offset.y += 200;
            if (section == OutfitSectionCode.PETS) offset.y += 200;
        }

        if (location == OutfitIconLocation.PURCHASES)
        {
            // Purchases halve the asset offsets before the section shift. A HEAD with offsety 20
            // ends at 10 - 50 = -40.
            offset = new Vector3(so.offsetx * 0.5f, so.offsety * 0.5f, 0);
            if (section == OutfitSectionCode.HEAD) offset.y -= 50;
            if (section == OutfitSectionCode.FACE) offset.y -= 30;
            if (section == OutfitSectionCode.CHEST) offset.y -= 0;
            if (section == OutfitSectionCode.LEGS) offset.y += 20;
            if (section == OutfitSectionCode.BACK) offset.y += 10;
            if (section == OutfitSectionCode.PETS) offset.y += 10;
        }

        // The main image always gets a sprite and tint, and its active state is left unchanged.
        // The optional images below are shown only when the asset has a matching sprite.
        if (img1 != null)
        {
            img1.sprite = so.sprite;
            img1.color = UIX.GetColor(color);
            img1.transform.SetAnchored(offset);
        }

        if (img1Front != null)
        {
            img1Front.sprite = so.extraFront;
            img1Front.gameObject.SetActive(so.extraFront != null);
            img1Front.transform.SetAnchored(offset);
        }

        if (img1Back != null)
        {
            img1Back.sprite = so.extraBack;
            img1Back.gameObject.SetActive(so.extraBack != null);
            img1Back.transform.SetAnchored(offset);
        }

        if (img2 != null)
        {
            img2.sprite = so.sprite2;
            img2.color = UIX.GetColor(color2);
            img2.gameObject.SetActive(so.sprite2 != null);
            img2.transform.SetAnchored(offset);
        }
    }
}
