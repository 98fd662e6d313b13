/*
 * Defines job rows, whose id and code sit in DefJobMini, and job-to-card skill links. DefJob adds
 * base attributes, movement, aggro, speed, element and localized names. Its helpers set element
 * frame and icon images, hiding them when the element is NONE, and build skin-based image paths
 * from code. DefJobSkill ties a card to a job with an order value.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DBJob : DBGeneric<DefJob> { }
[Serializable()]
public class DefJobMini : DefGeneric
{
    public int id;
    public string code;

}
[Serializable()]
public class DefJob : DefJobMini
{
    public int playable;
    public string name_ptbr;
    public string name_enus;
    public string skin;
    public int atr_vit;
    public int atr_sta;
    public int atr_wis;
    public int atr_str;
    public int atr_dex;
    public int atr_int;
    public int atr_spr;
    public int move;
    public int aggro;
    public int spd;
    public CoreElement element;

    public string name { get { return GameData.LG(name_ptbr, name_enus); } }
    public void SetElementFrame(Image img, int variation = 2)
    {
        if (element == CoreElement.NONE)
        {
            img.gameObject.SetActive(false);
            return;
        }
        img.sprite = UIX.LoadSprite("UI/Windows/Cards/Frame" + element.ToString() + variation.ToString(), true);
    }
    public void SetElementIcon(Image img)
    {
        if (element == CoreElement.NONE)
        {
            img.gameObject.SetActive(false);
            return;
        }
        img.sprite = UIX.LoadSprite("UI/Icons/Elements/" + element.ToString(), true);
    }

    public string GetIcon(string skin = "default")
    {
        return GetImage(skin, "icon");
    }
    
    /// <summary>
    /// Code must be "folder/name". For code "heroes/knight", skin null and sufix "icon", the result
    /// is "heroes/knight/default/knight-default-icon".
    /// </summary>
    public string GetImage(string skin = "default", string sufix = "")
    {
        if (skin == "" || skin == null)
            skin = "default";

        var split = code.Split('/');
        var folder = split[0];
        var name = split[1];

        if(sufix != "")
            sufix = "-" + sufix;

        return folder + "/" + name + "/" + skin + "/" + name + "-" + skin + sufix;
    }

    
}
public class DBJobSkill : DBGeneric<DefJobSkill> { }
[Serializable()]
public class DefJobSkill : DefGeneric
{
    public int id;
    public int job_id;
    public int card_id;
    public string code_variant;
    public int order;
}
