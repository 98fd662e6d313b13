/*
 * Builds one row of rank icons for a card, one per rank listed for that card in the card_rank
 * table, reusing pooled icons under goRanks. A refresh idles every pooled icon, then claims or
 * creates one icon for each rank from 1 to the maximum and marks it in use. RefreshValues only
 * re-applies values to the icons already in the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkillRankRow : StereoBehaviour
{
    [SerializeField] private GameObject goRanks;
    [SerializeField] public PoolableEntry poolEntry;
    private List<SkillRankIcon> skillRanks = new List<SkillRankIcon>();
    private PlayerUnit pUnit;
    private Card card;

    // 
    // Public
    //
    public void SetSkill(PlayerUnit unit, Card card)
    {
        pUnit = unit;
        this.card = card;
        RequestRefresh();
    }

    public void RefreshValues()
    {
        skillRanks.ForEach(x =>
        {
            x.RefreshValues();
        });
    }


    //
    // Refresh
    //

    protected override void OnRefreshRequested(List<int> types)
    {
        if (card == null) return;

        skillRanks.ForEach(x =>
        {
            x.poolEntry.SetIdle();
        });

        if (skillRanks.Count == 0)
        {
            // On the first build, clears any children the container already holds before pooled
            // icons are added.
            goRanks.transform.Empty();
        }

        // A card with no card_rank entries still gets one rank. Entries for ranks 1, 2 and 3 give
        // maxRank 3.
        int maxRank = Client.DB.card_rank.Where(x => x.card_id == card.core.id).Select(x => x.rank).DefaultIfEmpty(1).Max();
        for (int i = 1; i <= maxRank; i++)
        {
            SkillRankIcon rIcon = GetOrCreateNewSkillRank();
            rIcon.SetSkill(pUnit, card, i);
            rIcon.poolEntry.SetInUse();
        }
    }

    private SkillRankIcon GetOrCreateNewSkillRank()
    {
        // Idle icons are reused in list order, and a new prefab instance is created only when none
        // is idle.
        SkillRankIcon rIcon = skillRanks.Find(x => x.poolEntry.available);
        if(rIcon == null)
        {
            rIcon = UIX.Add("Prefabs/UI/Units/SkillRankIcon", true, goRanks).GetComponent<SkillRankIcon>();
            skillRanks.Add(rIcon);
        }
        return rIcon;
    }
}
