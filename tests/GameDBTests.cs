/*
 * Checks two data rules on hand-built tables, without booting a scene: ApplyHotfixes merges rows
 * by id, and GetRankedVersion applies a card's rank rows up to a given rank to a copy of the card.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The data rules the jobs rest on: the server's hotfixes merged into the tables, and a card's
/// ranks applied to its fields.
/// </summary>
[Collection("Engine")]
public class GameDBTests
{
    [Fact]
    public void HotfixReplacesRowsByIdAndAddsTheNewOnes()
    {
        // Ids 1 and 2 are in the table before the merge.
        var db = new GameDB { currency = new List<DefCurrency> { new DefCurrency { id = 1, code = "GOLD" }, new DefCurrency { id = 2, code = "OLD" } } };

        // Id 2 is replaced where it stands, and id 9 is new, so it is added after the rest.
        db.ApplyHotfixes(new GameDB { currency = new List<DefCurrency> { new DefCurrency { id = 2, code = "NEW" }, new DefCurrency { id = 9, code = "ADDED" } } });
        // A null hotfix leaves the table as it is.
        db.ApplyHotfixes(null);

        Assert.Equal(new[] { "GOLD", "NEW", "ADDED" }, db.currency.Select(c => c.code));
    }

    [Fact]
    public void RanksChangeTheCardsFieldsUpToTheRank()
    {
        var card = new DefCard { id = 7, code = "bolt", cost_ct = -10, range_max = 2, cost_value = 1.5f };
        // GetRankedVersion reads its rank rows from Client.DB, so the test sets that static to a
        // table that has only these rows.
        Client.DB = new GameDB { card_rank = new List<DefCardRank> {
            new DefCardRank { card_id = 7, rank = 1, field_name = "cost_ct", method = GenericDataChangeMethod.ADD, value = "5" },
            new DefCardRank { card_id = 7, rank = 2, field_name = "range_max", method = GenericDataChangeMethod.MULTI, value = "1.5" },
            new DefCardRank { card_id = 7, rank = 2, field_name = "cost_value", method = GenericDataChangeMethod.SET, value = "2.5" },
            new DefCardRank { card_id = 7, rank = 2, field_name = "hit_empty", method = GenericDataChangeMethod.TOGGLE, value = "1" },
            new DefCardRank { card_id = 7, rank = 3, field_name = "code", method = GenericDataChangeMethod.SET, value = "bolt+" },
        } };

        // Rank 2 takes the rows of ranks 1 and 2. The rank 3 row is not applied.
        DefCard ranked = card.GetRankedVersion(null, 2);

        // ADD moves the value away from zero.
        Assert.Equal(-15, ranked.cost_ct);
        // MULTI: 2 × 1.5 = 3.
        Assert.Equal(3, ranked.range_max);
        // SET replaces 1.5 with the parsed 2.5.
        Assert.Equal(2.5f, ranked.cost_value);
        // The TOGGLE row leaves hit_empty true.
        Assert.True(ranked.hit_empty);
        // The rank 3 SET is beyond rank 2, so the code stays "bolt".
        Assert.Equal("bolt", ranked.code);
        // The ranked card is a separate object: the source card keeps its -10.
        Assert.Equal(-10, card.cost_ct);
    }
}
