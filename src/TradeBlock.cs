/*
 * Shows one side of a player trade: a row for each offered player item plus a gold field, with
 * ready and agreed state handed to TradePlayer. Rows are keyed by player item id. UpsertItem
 * creates, adjusts or removes them, and RollbackTo rebuilds the whole side from a TradeState. An
 * item dragged out of a row is reported back to the trade canvas with the row's amount at that
 * moment.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class TradeBlock : MonoBehaviour {

    [SerializeField] GameObject goList;
    [SerializeField] GameObject goLock;
    [SerializeField] TradePlayer tPlayer;

    [SerializeField] DragAndDropControl ddControl;

    [SerializeField] public Button btnGold;
    [SerializeField] public TMP_InputField inputGold;

    public List<TradeItemRow> rows = new List<TradeItemRow>();
    DBPlayer player;

    public void Empty() {

        rows.Clear();
        goList.transform.Empty();
        goLock.SetActive(false);
        
        inputGold.text = "";

        if (btnGold != null)
            btnGold.interactable = false;

    }

    /// <summary>
    /// Only the local player's side gets an editable gold field.
    /// </summary>
    public void SetPlayer(DBPlayer player, bool isMe) {
        this.player = player;
        inputGold.interactable = isMe;
        btnGold.interactable = false;
        tPlayer.SetPlayer(player);
    }

    public void SetReady(bool flag) {
        tPlayer.SetReady(flag);
        goLock.SetActive(flag);
    }

    public void SetAgreed(bool flag) {
        tPlayer.SetAgreed(flag);
    }

    public bool IsReady() {
        return tPlayer.IsReady();
    }

    public bool IsAgreed() {
        return tPlayer.IsAgreed();
    }

    public bool IsPlayer(int player_id) {
        return player.id == player_id;
    }

    public TradeItemRow UpsertItem(PlayerItem pItem, int amount, bool reset=false) {

        Debug.Log("UpsertItem() " + pItem.core.id + " " + amount);
        return UpsertItem(pItem.core.id, pItem.core.item_id, amount, reset);

    }

    /// <summary>
    /// With reset the amount is set, otherwise it is added; a row at 3 offset by -3 reaches 0, so
    /// it is removed and null is returned.
    /// </summary>
    public TradeItemRow UpsertItem(int player_item_id, int item_id, int amount, bool reset = false) {

        TradeItemRow tRow = GetRow(player_item_id);

        if (tRow == null) {
            tRow = CreateRow(player_item_id, item_id);
        }

        if (reset) {
            tRow.SetAmount(amount);

        } else {
            tRow.OffsetAmount(amount);
        }

        if (tRow.amount == 0) {
            RemoveRow(tRow);
            return null;
        }
        
        return tRow;

    }

    public void UpdateGold(int amount) {
        inputGold.text = amount.ToString();
    }

    public TradeItemRow GetRow(int player_item_id) {
        return rows.Find(x => x.IsId(player_item_id));
    }

    public int GetAmount(PlayerItem pItem) {
        TradeItemRow tRow = GetRow(pItem.core.id);
        if (tRow != null)
            return tRow.amount;
        return 0;
    }

    /// <summary>
    /// Maps each player item id to its offered amount.
    /// </summary>
    public Dictionary<int, int> GetResumeByPlayerItem() {

        Dictionary<int, int> resume = new Dictionary<int, int>();

        rows.ForEach(row => {
            int player_item_id = row.id;
            int amount = row.amount;
            resume[player_item_id] = amount;
        });

        return resume;
    }

    /// <summary>
    /// Entries with item_id 0 carry the gold amount; the others rebuild rows with reset, so their
    /// stored amounts count as absolute.
    /// </summary>
    public void RollbackTo(TradeState data) {

        Empty();

        data.items.ForEach(entry => {

            if (entry.item_id != 0)
                UpsertItem(entry.player_item_id, entry.item_id, entry.amount, true);
            else
                UpdateGold(entry.amount);

        });

        if (btnGold != null)
            btnGold.interactable = false;
    }

    TradeItemRow CreateRow(int player_item_id, int item_id) {

        Debug.Log("CreateRow() " + player_item_id + " " + item_id);

        GameObject go = UIX.Add("Prefabs/UI/Trade/TradeItemRow",true,goList);
        TradeItemRow tRow = go.GetComponent<TradeItemRow>();

        // New rows start at 0, so the set or offset in UpsertItem produces the final amount.
        tRow.SetItem(player_item_id, new Item(item_id), 0);
        rows.Add(tRow);

        if(ddControl != null) {
            ddControl.RegisterPointer(tRow.itemIcon.dragPointer, ()=>{
                // tRow.amount is read when the drop happens, not when the row is created.
                CanvasController.Trade().OnItemDroppedBack(player_item_id, tRow.amount);
            });
        }

        return tRow;

    }

    void RemoveRow(TradeItemRow row) {
        Destroy(row.gameObject);
        rows.Remove(row);
    }

}
