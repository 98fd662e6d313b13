/*
 * One outfit tile in the cash shop. SetItem picks the SO_Outfit asset by body gender, applies
 * sprites, colors and a section-based position, and shows the name and token price. UpdateFlags
 * redraws the owned, on-top and equipped state after server changes. A click equips or unequips an
 * outfit the player owns or that is free, and otherwise asks for confirmation and buys. Update
 * advances a rotation index once per dtRotateTick seconds.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OutfitEntry : MonoBehaviour
{
	[SerializeField]
	private Image img1;
	[SerializeField]
	private Image img2;
	[SerializeField]
	private Image img1Front;
	[SerializeField]
	private Image img1Back;
	[SerializeField]
	private Image imgCurrency;
	[SerializeField]
	private Image imgFrame;
	[SerializeField]
	private ClickPointer ckPointer;
    [SerializeField]
    private HoverPointer hvPointer;
	[SerializeField]
	private TextMeshProUGUI txtName;
    [SerializeField]
    private TextMeshProUGUI txtPrice;
    [SerializeField]
    private GameObject goName;
    [SerializeField]
    private GameObject goPrice;
    [SerializeField]
    private GameObject goBought;
    [SerializeField]
    private GameObject goOnTop;
    [SerializeField]
    private ToggleButton toggleTop;
	private OutfitItem oItem;
	private SO_Outfit soOutfit;
	/// <summary>
	/// Four codes that indexRotate cycles through.
	/// </summary>
	private List<string> rotation = new List<string>{ "FL", "BL", "BR", "FR" };
	/// <summary>
	/// Set while the purchase confirmation is open; EnableRunning and DisableRunning return early
	/// while it is set.
	/// </summary>
	private bool locked;
	private int indexRotate = 0;
	private float dtRotate  = 0;
	private float dtRotateTick = 1;
	private void Start()
	{
        hvPointer.SetOnMouseEnter(EnableRunning);
		hvPointer.SetOnMouseExit(DisableRunning);
		ckPointer.SetOnClick (OnClickOutfit);
		toggleTop.selected.OnChange(OnToggleTopChanged);
	}
	public void SetItem(OutfitItem oItem)
	{
		this.oItem = oItem;
		int body   = MyPlayer.Get().core.body;
		// Body 1 selects Male, any other value Female; for body 1 a code of "Hat_Gender" loads
		// "Hat_Male".
		string genderWord = body ==   1? "Male" : "Female";
		string rsc = oItem.core.code.Replace("Gender", genderWord);
		soOutfit 	 = Resources.Load<SO_Outfit>(rsc);
		// If no asset is found the images keep their prefab sprites and only a log line is
		// written; the name, price and flags are still set.
		if(soOutfit != null)
		{
			img1.sprite = soOutfit.sprite;
			img1.color = UIX.GetColor(oItem.core.color);;
            img1Front.sprite = soOutfit.extraFront;
            // The extra front, extra back and second-sprite images are hidden when the asset has
            // no sprite for them.
            img1Front.gameObject.SetActive(soOutfit.extraFront != null);
            img1Back.sprite  = soOutfit.extraBack;
            img1Back.gameObject.SetActive(soOutfit.extraBack != null);
			img2.sprite	= soOutfit.sprite2;
			img2.gameObject.SetActive(soOutfit.sprite2 != null);
			img2.color	= UIX.GetColor(oItem.core.color2);
			UpdateOutfitPosition();
		}
		else
		{
			Debug.Log("OUTFIT NOT FOUND "+rsc);
		}
		UpdateBought();
        UpdateEquipped();
		goName.SetActive(true);
		txtName.text = oItem.core.name;
        txtPrice.text = oItem.core.price_token.ToString();
	}
	private void UpdateOutfitPosition()
	{
		// The asset offset plus a vertical shift per section; HEAD with offsety 10 gives y 100.
		// Sections not listed get no shift.
		Vector3 pos = new Vector3(soOutfit.offsetx, soOutfit.offsety, 0);
		if(oItem.core.section == OutfitSectionCode.HEAD)
		{
			pos.y += 90;
		}
		if(oItem.core.section == OutfitSectionCode.FACE)
		{
			pos.y += 130;
		}
		if(oItem.core.section == OutfitSectionCode.CHEST)
		{
			pos.y += 180;
		}
		if(oItem.core.section == OutfitSectionCode.LEGS)
		{
			pos.y += 220;
		}
		if(oItem.core.section == OutfitSectionCode.BACK)
		{
			pos.y += 200;
		}
		if(oItem.core.section == OutfitSectionCode.PETS)
		{
			pos.y += 200;
		}
		// All four images share one position so that the layers stay aligned.
		img1.transform.localPosition = pos;
		img2.transform.localPosition = pos;
		img1Front.transform.localPosition = pos;
		img1Back.transform.localPosition = pos;
	}
    public void UpdateFlags()
    {
        UpdateBought();
        UpdateEquipped();
    }
    private void UpdateBought()
    {
        PlayerOutfit pOutfit = MyPlayer.Get().outfits.Find(x => x.core.outfit_id == oItem.core.id);
        // A free outfit counts as owned even without a player record.
        bool owned = pOutfit != null || oItem.core.price_token == 0;
        goPrice.SetActive(!owned);
        goBought.SetActive(owned);
        // The on-top toggle appears only for FACE outfits the player holds a record for, since the
        // record stores the flag.
        bool showOnTop = pOutfit != null && owned && oItem.core.section == OutfitSectionCode.FACE;
        goOnTop.SetActive(showOnTop);
        if(showOnTop)
        {
            // The toggle follows the record's stored on-top value.
            toggleTop.SetChecked(pOutfit.core.show_ontop);
        }
        Translator.Translate(goBought);
    }
    private void UpdateEquipped()
    {
        // A white frame marks an equipped outfit and a dim frame any other.
        string rsc = MyPlayer.Get().IsEquipped(oItem)? "white" : "dim";
        imgFrame.sprite = UIX.LoadSprite("UI/Windows/stage_frame_"+rsc);
    }
	private bool CanBuy()
	{
		MyPlayer player = MyPlayer.Get();
		// Both the token price and the gold price must be covered.
		if(oItem.core.price_token > player.core.alpha_tokens)
		{
			return false;
		}
		if(oItem.core.price_gold > player.GetGold())
		{
			return false;
		}
		return true;
	}
	private void UpdateRotation(float delta)
	{
		dtRotate += delta;
		// With a one-second tick the index moves 0, 1, 2, 3 and back to 0.
		if(dtRotate >= dtRotateTick)
		{
			dtRotate = 0;
			indexRotate ++;
			if(indexRotate > rotation.Count-1)
			{
				indexRotate = 0;
			}
		}
	}
	private void EnableRunning()
	{
		if(locked) return;
	}
	private void DisableRunning()
	{
		if(locked) return;
	}
	private async void OnClickOutfit()
	{
		CashShopController cashshop = CanvasController.CashShop();
		MyPlayer player = MyPlayer.Get();
		// Owned or free: equipped outfits are unequipped unless can_unequip is false, and others
		// are equipped.
		if(player.GetOutfit(oItem.core.id) != null || oItem.IsFree())
		{
            if(player.IsEquipped(oItem))
            {
                if(!oItem.core.can_unequip) return;
			    cashshop.UnequipOutfit(oItem);
                return;
            }
			cashshop.EquipOutfit(oItem);
            return;
		}
		locked = true;
		if(!CanBuy()) return;
        // The tile waits for the modal's answer before anything is bought.
        bool confirmed = await ModalController.Get().WaitConfirm("$buy_cosmetic", "$buy_cosmetic_message@"+oItem.core.name, null, null, ConfirmMode.NORMAL, UISoundCode.COSMETIC_BUY);
		locked = false;
		DisableRunning();
		if(confirmed)
		{
			// The controller's fire-and-forget call updates the player and the panels when the
			// server answers.
			cashshop.BuyOutfit(oItem);
		}
	}
    private async void OnToggleTopChanged(bool newvalue, bool oldvalue)
    {
        PlayerOutfit pOutfit = MyPlayer.Get().outfits.Find(x => x.core.outfit_id == oItem.core.id);
        // Outfits without a player record have no on-top setting to send.
        if(pOutfit == null) return;
        CashShopController cashshop = CanvasController.CashShop();
        DisableRunning();
        await cashshop.SetOutfitOnTop(oItem, newvalue);
    }
	private void Update()
	{
		UpdateRotation(Time.deltaTime);
	}
}
