/*
 * Tracks whether a hand card can be cast or discarded by a given unit, and shows the blocking
 * reason as an overlay with warning texts. CheckCastable first resets state with EnableCast, then
 * runs the resource and modifier checks in turn, and each check is skipped once an earlier one has
 * disabled casting. A linked CardIcon, if set, is darkened to match. Awake caches the overlay and
 * warning labels, then reapplies the stored castable code.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class HandCard : FloatingCard {
    private bool castable = true;
    private bool discartable = true;
    private bool interactable = true;
    /// <summary>
    /// Empty means castable; otherwise this is the warning key suffix last passed to DisableCast.
    /// </summary>
    private string castableCode = "";

    public bool hovered = false;
    private Vector3 originalPosition;
    private Vector3 handPosition;

    private float posX = 0f;
    private float posY = 0f;

    private GameObject goOverlay;

    private TextMeshProUGUI txtTitleWarning;
    private TextMeshProUGUI txtDescriptionWarning;

    public CardIcon cardIcon = null;

    /// <summary>
    /// Reset to NONE on each CheckCastable, then set to the last resource found short by
    /// CheckCastableByResource.
    /// </summary>
    private UnitResource missingResource = UnitResource.NONE;
    //---------------------------------------------------------------------------------------------------
    protected void Awake()
    {
        goOverlay = transform.Find("Overlay").gameObject;
        txtTitleWarning = transform.Find("TitleWarning").GetComponent<TextMeshProUGUI>();
        txtTitleWarning.text = "";
        txtDescriptionWarning = transform.Find("DescriptionWarning").GetComponent<TextMeshProUGUI>();
        txtDescriptionWarning.text = "";

        SetDiscartable(discartable);

        // Reapplies the stored cast state so the overlay and warning texts match it once the child
        // objects are found.
        if (castableCode == ""){
            EnableCast();
        }
        else
            DisableCast(castableCode);
    }
    void OnEnable()
    {
        
    }
    internal override void Start()
    {
        base.Start();
    }
    void OnDisable()
    {

    }
    void OnDestroy()
    {
        Debug.Log("HAND CARD DESTROYED?");
    }

    //---------------------------------------------------------------------------------------------------
    public void SetBattleCard(BattleCard bCard, bool interact = true)
    {
        this.bCard = bCard;
        // The base call always receives true whatever interact is; the flag is kept only in the
        // local interactable field.
        base.SetBattleCard(bCard, true);
        interactable = interact;
    }
    public void SetCardIcon(CardIcon icon)
    {
        cardIcon = icon;
    }
    public void RefreshFxs(PlayerUnit pUnit)
    {
        // Rebinds the card to the given unit; does nothing when bCard or its card is null.
        bCard?.card?.SetUnit(pUnit, -1, true);
    }
    //---------------------------------------------------------------------------------------------------
    public int ctCost {
        // Prefers the battle card's CT cost and falls back to core.cost_ct when no battle card is
        // set.
        get { 
            if (bCard != null) { return bCard.ctCost; } 
            return card.core.cost_ct;
        }
    }
    public bool isMeta {
        // Yields false rather than throwing when any link is null, because null compared with
        // "meta" is false.
        get { return bCard?.card?.core?.main_type == "meta"; }
    }
    public bool CheckCastable(PlayerUnit unit)
    {
        // Resetting before the checks lets a card blocked on an earlier call become castable again
        // unless a check fails now.
        missingResource = UnitResource.NONE;
        CheckDiscartable(unit);
        EnableCast();
        // With no unit, discard is re-evaluated to false and the card stays castable.
        if (unit != null)
        {
            CheckCastableBySummons(unit);
            CheckCastableByResource(unit);
            CheckCastableByModifiers(unit);

        }
        if (cardIcon != null)
        {
            cardIcon.ToogleDark(!castable, true);
        }

        return IsCastable();
    }
    private void CheckCastableBySummons(PlayerUnit unit)
    {
    }

    private void CheckCastableByResource(PlayerUnit unit)
    {
        if (castable)
        {
            string type = card.core.cost_type;
            int v = card.vCost;
            // Later failing tests overwrite earlier ones: ctCost 3 with ct 2 sets CT, but if
            // cost_type is MP with vCost 5 and MP 4, the shown code becomes MP.
            if (ctCost > unit.battleData.ct) { missingResource = UnitResource.CT; }
            if (type == "HP" && v > unit.HP) { missingResource = UnitResource.HP; }
            if (type == "AP" && v > unit.AP) { missingResource = UnitResource.AP; }
            if (type == "MP" && v > unit.MP) { missingResource = UnitResource.MP; }

            if (missingResource != UnitResource.NONE){
                DisableCast(missingResource.ToString());
            }
        }
    }
    private void CheckCastableByModifiers(PlayerUnit unit)
    {
        if (castable)
        {
            // Both tests sit under one castable check, so if both match, mod_moved replaces
            // mod_charged.
            if (card.core.main_type == "move" && unit.cardMechanics.Contains(CardMechanic.CANT_MOVE)){
                DisableCast("mod_charged");
            }
            if (card.core.mods.Contains(CardMechanic.CANT_MOVE) && unit.cardMechanics.Contains(CardMechanic.MAINTYPE_MOVE)){
                DisableCast("mod_moved");
            }
        }
    }


    void EnableCast()
    {
        castable = true;
        goOverlay.SetAlpha(0f);
        if (txtTitleWarning != null)
        {
            txtTitleWarning.text = "";
            txtDescriptionWarning.text = "";
        }
        castableCode = "";
    }
    public void DisableCast(string code)
    {
        castable = false;
        goOverlay.SetAlpha(1f);
        if (txtTitleWarning != null)
        {
            // With code AP the keys read $cardwarning_AP and $cardwarning_AP_description.
            txtTitleWarning.text = Translator.Translate("$cardwarning_" + code);
            txtDescriptionWarning.text = Translator.Translate("$cardwarning_" + code + "_description");
        }
        castableCode = code;
    }
    public bool IsCastable(){
        return castable;
    }

    private void CheckDiscartable(PlayerUnit unit)
    {
        bool discartable = false;
        // Discard needs a unit, a battle card and enough CT; a discard cost of 2 passes with ct 2
        // and fails with ct 1.
        if (unit != null && bCard != null && bCard.discardCost <= unit.battleData.ct)
        {
            discartable = true;
        }
        SetDiscartable(discartable);
    }
    public void SetDiscartable(bool flag)
    {
        discartable = flag;
    }
    private void ClickDiscard()
    {
        BattleController.Get().ClickDiscard(bCard);
    }
}
