/*
 * Fills one arena list row with a player's name, fame and idle outfit sprite. When the row belongs
 * to the local player, the name and fame text get a highlight colour.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class PVPArenaEntry : MonoBehaviour {
    [SerializeField] private TMP_Text txtName;
    [SerializeField] private TMP_Text txtFame;
    [SerializeField] private SpriteController sprCtrl;
    [SerializeField] private Image imgFrame;

    public void SetCore(DBPlayer core) {
        txtName.text = core.name;
        txtFame.text = core.pvp_fame.ToString();
        sprCtrl.SetupOutfitUnit(core, null);
        sprCtrl.SetIdle(true);

        if (core.id == MyPlayer.ID()) {
            txtFame.color = txtName.color = UIX.GetColor("#FFCE7F");
        }
    }
}
