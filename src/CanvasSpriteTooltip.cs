/*
 * Shows a translated title and a list of monster units, creating one SpriteTooltipEntry per unit
 * through UIX.Add and handing each its unit with SetMonsterUnit.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CanvasSpriteTooltip : CanvasObject
{
    [SerializeField]
    private Image imgBg;

    public void SetText(string value)
    {
        // Callers pass the untranslated key; Translator turns it into display text.
        txtName.text = Translator.Translate(value);
    }

	public void SetUnitList(List<DefMapMonsterUnit> list){
		gameObject.transform.Empty();
		foreach (var u in list){
            var go = UIX.Add("Prefabs/UI/Canvas/SpriteTooltipEntry", true, gameObject);
            SpriteTooltipEntry sEntry = go.GetComponent<SpriteTooltipEntry>();
            sEntry.SetMonsterUnit(u);
		}
	}

}
