/*
 * Shows one battle unit's name, level, art, element, HP, MP and AP bars, six stats, status
 * effects, CT and card pile counts. SetUnit stores the unit and does a full refresh. A later
 * UpdateData call with smooth set animates the CT counter, and Update advances it each frame until
 * it ends. The three buttons, wired in Awake, open the card listing window shared through
 * BattleController on the unit's deck, graveyard or voided pile.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;

using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BattleUnitPanel : MonoBehaviour {

	[SerializeField] TextMeshProUGUI txtName;
	[SerializeField] TextMeshProUGUI txtInfo;
	[SerializeField] TextMeshProUGUI txtCT;
	[SerializeField] TextMeshProUGUI txtDeck;
	[SerializeField] TextMeshProUGUI txtGraveyard;
	[SerializeField] TextMeshProUGUI txtVoided;
	[SerializeField] Button btnDeckCards;
	[SerializeField] Button btnDiscardCards;
    [SerializeField] Button btnVoidCards;
    [SerializeField] GameObject goStats;
    [SerializeField] Image imgArt;
    [SerializeField] Image imgBgElement;
    [SerializeField] Image imgIconElement;
    [SerializeField] SliderControlller sliderHP;
    [SerializeField] SliderControlller sliderMP;
    [SerializeField] SliderControlller sliderAP;
    [SerializeField] RectTransform rectListSE;

	/// <summary>
	/// The unit on display; SetUnit(null) sets it to null, which makes UpdateData and ShowUnitCards
	/// return early.
	/// </summary>
	PlayerUnit unit;
	/// <summary>
	/// CT value last written to txtCT by SetCT; the next smooth animation starts from it.
	/// </summary>
	int ctNow;
	bool ctUpdating = false;
	int ctFrom;
	int ctTo;
	/// <summary>
	/// Seconds elapsed in the current CT animation; ctDuration is the animation's full length in
	/// seconds.
	/// </summary>
	float ctUpdate;
	float ctDuration = 1;

    void Awake () {
		btnDeckCards.onClick.AddListener(() => ShowUnitCards(BattleCardListingType.DECK));
		btnDiscardCards.onClick.AddListener(() => ShowUnitCards(BattleCardListingType.GRAVEYARD));
        btnVoidCards.onClick.AddListener(() => ShowUnitCards(BattleCardListingType.VOIDED));
    }

    void OnEnable () {}
	
	void Start () {
        List<SliderControlller> allSliders = new List<SliderControlller>();
        allSliders.Add(sliderHP);
        allSliders.Add(sliderMP);
        allSliders.Add(sliderAP);
        allSliders.ForEach((SliderControlller slider) => {
            slider.Config(0.5f, EasingFunctions.Cubic.Out);
        });
	}

    void OnDisable() {}

    void OnDestroy() {}

    public void Show () {
        gameObject.FadeTo(1, 0.1f);
	}

	public void Hide () {
        // Any exception from the fade is dropped, so ctUpdating is still cleared below and the CT
        // animation stops.
        try {
            if (gameObject) {
                gameObject.FadeTo(0, 0.1f);
            }
        } catch (Exception) {}
        ctUpdating = false;
	}

    public void Destroy() {
        Destroy(gameObject);
    }

    public void SetUnit (PlayerUnit unit) {
		this.unit = unit;
		if (unit == null) {
			Hide();
			return;
		}
        rectListSE.Empty();
		txtName.text = Translator.Translate(unit.name);
        txtInfo.text = $"Lvl {unit.core.level}";
		Sprite image = UIX.LoadSprite("Sprites/" + unit.image + "-art", true);
		imgArt.sprite = image;
		imgArt.SetNativeSize();
        unit.job.SetElementFrame(imgBgElement, 3);
        unit.job.SetElementIcon(imgIconElement);
        BattleTeam myTeam = BattleController.Get().myTeam;
        // The name color is set only when both teams are known: one code for the viewer's own team
        // and another for any other team.
        if (myTeam != null && unit?.battleData?.team != null) {
            string colorCode = myTeam.id == unit.battleData.team.id ? "#BBC5FF" : "#FFC8BA";
            txtName.color = UIX.GetColor(colorCode);
        }
        ctNow = unit.battleData.ct;
        UpdateData();
		Show();
	}

    void ShowUnitCards(BattleCardListingType type) {
        if (unit == null) {
            return;
        }
        // Starts as an empty list, so a type the switch does not handle opens the listing with no
        // cards.
        List<PackBattleCard> list = new List<PackBattleCard>();
        switch (type) {
            case BattleCardListingType.DECK: list = unit.battleData.cards; break;
            case BattleCardListingType.GRAVEYARD: list = unit.battleData.graveyard; break;
            case BattleCardListingType.VOIDED: list = unit.battleData.voided; break;
        }
		BattleCardListing listing = BattleController.Get().cardListingController;
		listing.SetContent(unit, type, list);
		listing.OpenWindow();  
    }

	public void UpdateData (bool smooth=false) {
		if (unit == null) {
            return;
        }
        sliderHP.SetValue(unit.HP, unit.GetStat(Stat.MAX_HP, true, false), smooth, false);
        sliderHP.ShowPartial();
        sliderAP.SetValue(unit.AP, unit.GetStat(Stat.MAX_AP, true, false), smooth, false);
        sliderAP.ShowPartial();
        sliderMP.SetValue(unit.MP, unit.GetStat(Stat.MAX_MP, true, false), smooth, false);
        sliderMP.ShowPartial();
        // Stat rows are rebuilt from scratch on every call, one prefab instance per stat in the
        // fixed order below.
        goStats.transform.Empty();
        List<Stat> stats = new List<Stat>();
        stats.Add(Stat.STR);
        stats.Add(Stat.DEX);
        stats.Add(Stat.INT);
        stats.Add(Stat.SPR);
        stats.Add(Stat.MOVE);
        stats.Add(Stat.SPD);
        foreach (Stat stat in stats) {
            int value = unit.GetStat(stat, true, false);
            UIX.Add("Prefabs/UI/Battle/BattleUnitPanelStat", true, goStats).GetComponent<BattleUnitPanelStat>().SetData(stat, value);
        }
		// Any running CT animation is reset. A smooth call restarts it from the shown value ctNow
		// toward the unit's current CT, for example from 40 toward 100 over one second. A
		// non-smooth call jumps straight to the new value.
		ctUpdating = false;
		ctUpdate = 0;
		ctFrom = ctNow;
		if (smooth) {
			ctUpdating = true;
			ctTo = unit.battleData.ct;
		} else {
			SetCT(unit.battleData.ct);
		}
        rectListSE.Empty();
        unit.seList.ForEach((StatusEffect se) => {
            UIX.Add("Prefabs/UI/Battle/BattleUnitPanelSE", true, rectListSE.gameObject).GetComponent<GenericSlot>().SetStatusEffect(se);
        });
        // Each pile count shows "?" when its list is null.
        if (unit.battleData != null) {
            UpdateCardQty(unit.battleData.cards, txtDeck);
            UpdateCardQty(unit.battleData.graveyard, txtGraveyard);
            UpdateCardQty(unit.battleData.voided, txtVoided);
    	} 
	}

    void UpdateCardQty(List<PackBattleCard> list, TextMeshProUGUI node) {
        node.text = list == null ? "?" : list.Count.ToString();
    }

	void SetCT(int value) {
		txtCT.text = $"{value} CT";
		ctNow = value;
	}

	void Update () {
		if (ctUpdating) {
			ctUpdate += Time.deltaTime;
			// Progress is elapsed time divided by ctDuration, clamped to 1, then eased. With
			// ctFrom 40 and ctTo 100 the eased fraction scales the 60-point gap and is rounded.
			// The animation stops on the frame where p reaches 1.
			float p = ctUpdate / ctDuration;
			if (p > 1) {
				p = 1;
			}
			float easingP = EasingFunctions.Quintic.InOut(p);
			int ct = Mathf.RoundToInt(ctFrom + (ctTo-ctFrom)*easingP);
			SetCT(ct);
			ctUpdating = p < 1;
		}
	} 

}
