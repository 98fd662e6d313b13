/*
 * Tab icon for one profession. It shows the profession sprite and the player's level in it, plus a
 * selection marker.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ProfessionIcon : MonoBehaviour
{
    [SerializeField] GameObject goSelector;
    [SerializeField] TextMeshProUGUI txtLevel;
    [SerializeField] public ClickPointer pointer;
    [SerializeField] Image imgIcon;
    public DefProfession profession;
    PlayerProfession pProf;

    /// <summary>
    /// Caches the player's record for this profession. UpdateData reads that cache, so it must only
    /// run after SetProfession.
    /// </summary>
    public void SetProfession(DefProfession data) {
        profession = data;

        MyPlayer player = MyPlayer.Get();
        pProf = player.GetProfessionByProfessionId(profession.id);

        imgIcon.sprite = profession.sprite;

        UpdateData();
        SetSelected(false);
    }

    public void UpdateData() {
        txtLevel.text = pProf.core.level.ToString();
    }

    public void SetSelected(bool flag) {
        goSelector.SetActive(flag);
    }

    /// <summary>
    /// Selected only when the profession ids match, so different DefProfession objects with the
    /// same id still count as selected.
    /// </summary>
    public void SetSelected(DefProfession other) {
        SetSelected(this.profession.id == other.id);
    }
}
