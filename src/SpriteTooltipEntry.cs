/*
 * Fills one tooltip row for a map monster unit, looking up its job for an element icon and writing
 * an optional elite marker, a name and a level.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SpriteTooltipEntry : MonoBehaviour {
    [SerializeField]
    private Image imgIcon;
    [SerializeField]
    private TextMeshProUGUI txtName;

    private void Awake() {

    }
    private void OnEnable() {

    }
    private void Start() {

    }

    private void OnDisable() {

    }

    private void OnDestroy() {

    }

    public void SetMonsterUnit(DefMapMonsterUnit u){
        // The result is used unchecked, so the unit's job_id has to exist in the job table.
        DefJob df = Client.DB.job.Find(x => x.id == u.job_id);

        string prefix = u.elite ? "[E] " : "";

        if (df.element == CoreElement.NONE){
            imgIcon.gameObject.SetActive(false);
        }
        else {
            imgIcon.sprite = UIX.LoadSprite("UI/Icons/Elements/" + df.element.ToString(), true);
        }

        // The unit's own name is used; the job name is a fallback only when it is null.
        string nameUnit = u.name ?? df.name;
        txtName.text = string.Format("{0}{1} (Lv.{2})", prefix, nameUnit, u.level);
    }
}
