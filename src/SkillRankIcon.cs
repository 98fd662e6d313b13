/*
 * Shows one rank of a skill card as an icon with a rank label, a linking arrow and a cost label,
 * and sends left and right clicks to the talents controller to learn or unlearn that rank.
 * SetSkill builds a fresh card at the given rank bound to the unit, and ApplyCard pushes it into
 * the CardIcon and requests a refresh. The refresh derives the available and learned flags from
 * the unit's rank costs. TryAdd relies on those flags, so it acts on the state from the last
 * refresh.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillRankIcon : StereoBehaviour
{
    [SerializeField] private Image imgArrowLine;
    [SerializeField] private Image imgArrowHead;
    [SerializeField] private CardIcon cardIcon;
    [SerializeField] private TMP_Text txtRank;
    [SerializeField] private TMP_Text txtCost;
    [SerializeField] public PoolableEntry poolEntry;
    [SerializeField] private CompletePointer pointer;

    private PlayerUnit pUnit;
    private int rank = 1;
    public Card card;
    private bool available = false;
    private bool learned = false;

    // 
    // Unity
    //
    private void Awake()
    {
        pointer.SetOnClick(TryAdd, true);
        pointer.SetOnRightClick(TryRemove, true);
    }

    //
    // Public
    //
    public void SetSkill(PlayerUnit playerUnit, Card source, int cardRank)
    {
        pUnit = playerUnit;
        rank = cardRank;
        // A new Card is loaded from the source's id at this icon's rank instead of reusing the
        // source card object.
        card = new Card().LoadFrom(source.core.id, rank);
        card.SetUnit(pUnit);
        ApplyCard();
    }

    public void RefreshValues()
    {
        card.SetUnit(pUnit);
        ApplyCard();
    }

    private void ApplyCard()
    {
        cardIcon.SetCard(card, SkillType.UNDEFINED);
        cardIcon.SetupFormulaTooltip();
        RequestRefresh();
    }

    //
    // Refresh
    //
    protected override void OnRefreshRequested(List<int> types)
    {
        if (card == null) return;

        // The arrows appear only from rank 2 upward, linking each rank to the one before it.
        imgArrowLine.gameObject.SetActive(card.rank > 1);
        imgArrowHead.gameObject.SetActive(card.rank > 1);
        txtRank.text = Translator.Translate($"$skill_rank {card.rank}");

        // rankP is the cost of this rank level, and cost is this unit's cost for this card at this
        // rank. The rank is available when cost does not exceed rankP, and learned when cost is 0.
        int rankP = pUnit.GetRankCost(card.rank);
        int cost = pUnit.GetRankCost(card.core.id, card.rank);

        available = (cost <= rankP);
        learned = (cost == 0);
        cardIcon.ToogleDark(!available);
        // Unavailable ranks draw their arrows at 30% alpha.
        float colorF = available ? 1.0f : 0.3f;
        imgArrowLine.SetAlpha(colorF);
        imgArrowHead.SetAlpha(colorF);

        // The number shown is rankP, not cost. With rankP 1 the text is "1 $point_ponto", and with
        // rankP 3 it gets a trailing "s".
        string str = cost <= 0 ? "$talent_learned" : rankP + " $point_ponto" + (rankP == 1 ? "" : "s");
        txtCost.text = Translator.Translate(str);
        cardIcon.ToggleGlow(learned);

        if (available)
        {
            if (learned)
            {
                txtCost.color = UIX.colorRankLearned;
            }
            else
            {
                // Available, unlearned ranks are coloured by whether the unit's unspent
                // rank_points cover cost.
                txtCost.color = cost <= pUnit.rank_points ? UIX.colorRankAvailable : UIX.colorNegativeBright;
            }
        }
        else
        {
            txtCost.color = UIX.colorQuestDisabled;
        }
        
    }

    //
    // Control
    //
    private void TryAdd()
    {
        // Clicks on learned or unavailable ranks are ignored.
        if (learned) return;
        if (!available) return;

        UnitTalentsController.Get().TryAddCardRank(this);
    }

    private void TryRemove()
    {
        int curRank = pUnit.GetCardRank(card.core.id);
        // Removal is only allowed on the icon whose rank equals the unit's current rank of this
        // card.
        if (card.rank != curRank) return;

        UnitTalentsController.Get().TryRemoveCardRank(this);
    }

}
