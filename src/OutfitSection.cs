/*
 * Section tab whose click asks the cash shop window to open its section code.
 */
using UnityEngine;

public class OutfitSection : TabTab<OutfitSectionCode>
{
	private void Awake()
	{
		pointer.SetOnClick(()=>{
			CanvasController.CashShop().OpenSection(code);
		}, false);
	}
}
