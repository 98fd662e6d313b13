/*
 * Computes a fast travel row's display values in two chains: SetPlayerMap to SetMap to SetImage,
 * and UpdateDistance to SetDistance to SetPrice. Inner calls pass refresh false so that the outer
 * call requests a single refresh.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class FastTravelEntry
{
	#region Setter Methods
	public void SetPlayerMap(PlayerMap pMap)
	{
		Log("SetPlayerMap()");
		// false prevents SetMap from refreshing too, since the next line already requests one.
		SetMap(pMap.map, false);
		RequestRefresh();
	}
	public void SetMap(DefMap value, bool refresh = true)
	{
		Log("SetMap()");
		map = value;
		// The sprite path is built from the map id, and SetImage is told not to refresh.
		SetImage(UIX.LoadSprite("Maps/map-"+map.id), false);
		if(refresh)
		{
			RequestRefresh();
		}
	}
	public void SetImage(Sprite value, bool refresh = false)
	{
		Log($"SetImage({value})");
		mapSprite = value;
		if(refresh)
		{
			RequestRefresh();
		}
	}
	public void UpdateDistance()
	{
		Log("UpdateDistance()");
		SetDistance(MapController.Get().GetWorldDistanceTo(map));
	}
	/// <summary>
	/// A distance of 0 marks the map the player is on: the description gets a marker key, the image
	/// is darkened, and price 0 then leaves canTravel false with "---".
	/// </summary>
	public void SetDistance(int distance, bool refresh = true)
	{
		Log($"SetDistance({distance})");
		if(distance == 0)
		{
			canTravel = false;
			mapDescription = map.description + " ($fasttravel_ui_youarehere)";
			mapColor = UIX.colorDark;
		}
		else
		{
			mapDescription = map.description;
			mapColor = Color.white;
		}
		// Translation runs after the marker key is appended, so the key is translated along with
		// the description.
		mapDescription = Translator.Translate(mapDescription);
		// Distance 2 gives price 100, and SetPrice then decides canTravel for nonzero prices.
		SetPrice(distance * FastTravelController.costByDistance, false);
		if(refresh)
		{
			RequestRefresh();
		}
	}
	public void SetPrice(int value, bool refresh = true)
	{
		Log($"SetPrice({value}");
		travelCost = value;
		if(travelCost == 0)
		{
			canTravel = false;
			priceValue = "---";
			priceColor = Color.white;
		}
		else
		{
			priceValue 	= travelCost.ToCurrency();
			// A price of 150 with 100 gold gives canTravel false and the negative price color.
			canTravel 	= MyPlayer.Get().GetGold() >= travelCost;
			priceColor  = canTravel? Color.white : UIX.colorNegative;
		}
		if(refresh)
		{
			RequestRefresh();
		}
	}
	public void SetOnClick(Action callback)
	{
		onClick = callback;
	}
	#endregion
	public bool IsPlayerMap(PlayerMap pMap)
	{
		return pMap.core.map_id == map.id;
	}
	#region StereoBehaviour
	protected override void OnRefreshRequested(System.Collections.Generic.List<int> types)
	{
		// Nothing is drawn until a map is assigned.
		if(map == null) return;
		imgMap.sprite  = mapSprite;
		txtName.text   = map.name;
		txtDescription.text = mapDescription;
		txtPrice.text  = priceValue;
		txtPrice.color = priceColor;
		imgMap.color   = mapColor;
	}
	#endregion
}
