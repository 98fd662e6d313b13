/*
 * One pip of a talent rank bar: Toggle shows or hides the pip, and Fill shows or hides its filled
 * layer.
 */
using UnityEngine;
using UnityEngine.UI;

public class TalentRankStep : MonoBehaviour
{
    [SerializeField] private Image imgFill;

    public void Toggle(bool flag)
    {
        this.gameObject.SetActive(flag);
    }

    public void Fill(bool flag)
    {
        imgFill.gameObject.SetActive(flag);
    }
}
