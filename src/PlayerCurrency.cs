/*
 * Pairs a player's currency amount with a GameCurrency enum value, matching enum names to currency
 * codes in Client.DB in both directions.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerCurrency
{
    public DefPlayerCurrency core;
    public GameCurrency currency;

    public PlayerCurrency(GameCurrency gcurrency, int qty = 0)
    {
        // If the enum name has no code in the table, the error is logged, core stays null and
        // currency keeps its default value.
        DefCurrency raw = Client.DB.currency.Find(x => x.code == gcurrency.ToString());
        if (raw == null)
        {
            Debug.LogError($"Currency code not found: {gcurrency}");
            return;
        }
        this.core = new DefPlayerCurrency() { currency_id = raw.id,  qty = qty };
        this.currency = gcurrency;
    }

    public PlayerCurrency(DefPlayerCurrency raw)
    {
        core = raw;
        var dCurrency = Client.DB.currency.Find(x => x.id == core.currency_id);
        // If the code is not an enum name, the error is logged and currency keeps its default
        // value.
        if (!Enum.TryParse(dCurrency.code, out currency))
        {
            Debug.LogError("Currency code not found: "+dCurrency.code);
        }
    }
}
