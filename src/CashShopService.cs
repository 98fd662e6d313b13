/*
 * Each method sends one request to the server through the shared client and returns a task of that
 * action's reply type; the outfit methods send only the outfit's id.
 */
using System.Threading.Tasks;

/// <summary>
/// Outfits bought with tokens. Routes are "cashshop.*".
/// </summary>
public static class CashShopService {

    /// <summary>
    /// The client is looked up on every call rather than kept, so a call only needs Client.Get() to
    /// return a client at that moment.
    /// </summary>
    static Task<T> Request<T>(string action, object data = null) {
        return Client.Get().Request<T>("cashshop." + action, data);
    }

    public static Task<WsLoadOutfitsData> LoadOutfits() {
        return Request<WsLoadOutfitsData>("loadOutfits");
    }

    /// <summary>
    /// Only outfit.core.id is sent, so both the outfit and its core must be non-null.
    /// </summary>
    public static Task<WsBuyOutfitData> BuyOutfit(OutfitItem outfit) {
        return Request<WsBuyOutfitData>("buyOutfit", new { outfit_id = outfit.core.id });
    }

    public static Task<WsGenericData> EquipOutfit(OutfitItem outfit) {
        return Request<WsGenericData>("equipOutfit", new { outfit_id = outfit.core.id });
    }

    public static Task<WsGenericData> UnequipOutfit(OutfitItem outfit) {
        return Request<WsGenericData>("unequipOutfit", new { outfit_id = outfit.core.id });
    }

    /// <summary>
    /// The flag goes as "ontop" beside the outfit id.
    /// </summary>
    public static Task<WsGenericData> SetOutfitOnTop(OutfitItem outfit, bool ontop) {
        return Request<WsGenericData>("setOutfitOnTop", new { outfit_id = outfit.core.id, ontop });
    }

    public static Task<WsFallbackData> RefundTokens() {
        return Request<WsFallbackData>("refundTokens");
    }
}
