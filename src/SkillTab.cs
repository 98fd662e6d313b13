/*
 * Skill tab button whose selected look is white with an outline and no shadow, while unselected
 * tabs are grey with a shadow.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillTab : TabTab<SkillTabCode>
{
    [SerializeField] private Image imgTab;
    [SerializeField] private GameObject goOutline;
    [SerializeField] private Shadow imgShadow;

    //
    // Unity
    //
    private void Awake()
    {
        pointer.SetOnClick(() => { });
    }

    //
    // Public
    //
    public override void SetSelected(bool flag)
    {
        imgTab.color = flag ? Color.white : UIX.GetColor("#C8C8C8");
        goOutline.SetActive(flag);
        imgShadow.enabled = !flag;
        // Later siblings draw on top, so the selected tab at index 2 is raised above unselected
        // tabs at index 0.
        gameObject.transform.SetSiblingIndex(flag ? 2 : 0);
    }
}
