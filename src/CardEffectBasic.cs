/*
 * Fills one effect slot of a card's UI from a CardEffect that has already been computed. SetEffect
 * stores the effect and clears the slot with SetEmpty, then fills icon, left text, right text and
 * main data in that order. The later steps rely on the cleared state for any field they do not
 * set. Summon effects show a row of job icons instead of the value panel.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

// script auxiliar para facilitar info dos efeitos durante o jogo
// algumas vezes válido sem a carta
public class CardEffectBasic : MonoBehaviour
{
    // Data Auxiliar
    [SerializeField] Image imgBackground;
    [SerializeField] GameObject goData;
    [SerializeField] Image imgIcon;
    [SerializeField] Image imgModifier;
    [SerializeField] TextMeshProUGUI txtValue;
    [SerializeField] GameObject goSummons;
    [SerializeField] GridLayoutGroup gLayoutSummons;
    [SerializeField] TextMeshProUGUI txtLeft;
    [SerializeField] TextMeshProUGUI txtRight;

    // Effect
    private CardEffect fx;

    /// <summary>
    /// Resets every visual part, so a reused slot shows nothing from its previous effect.
    /// </summary>
    public void SetEmpty()
    {
        imgIcon.sprite = null;
        imgIcon.gameObject.SetActive(false);
        imgModifier.gameObject.SetActive(false);

        goSummons.SetActive(false);
        goData.SetActive(false);

        txtValue.text = "";

        txtLeft.text = "";
        txtRight.text = "";
    }

    // secundario
    private void SetIcon()
    {
        // do card
        if(fx.isSummon)
        {
            List<int> jobIds = fx.summonIds;
            int jobsCount = jobIds.Count;
            goSummons.Empty();

            // Overlaps the summon icons as more are added. Two ids give -10 spacing and three give
            // -20.
            float padding = 0f;
            if(jobsCount == 2) padding = -10f;
            if(jobsCount == 3) padding = -20f;
            gLayoutSummons.spacing = new Vector2(padding, 0f);

            jobIds.ForEach(id => {
                var go = UIX.Add("Prefabs/UI/Cards/SummonIcon", goSummons);
                var summonIcon = go.GetComponentInChildren<Image>();
                var job = Client.DB.job.Find(x => x.id == id);
                summonIcon.sprite = UIX.LoadSprite("Sprites/" + job.GetIcon(job.skin));
            });
        }
        else
        {
            fx.data.SetIconTo(imgIcon, imgModifier);
        }
    }

    /// <summary>
    /// Summons show the translated quality in the quality colour, and timed effects show "xN".
    /// Anything else keeps the empty text from SetEmpty.
    /// </summary>
    private void SetRightText()
    {
        if(fx.isSummon)
        {
            txtRight.text = Translator.Translate(fx.data.summon_quality.TranslateKey());
            txtRight.color = UIX.colorSummons[fx.data.summon_quality];
        }
        else if(fx.data.duration > 0)
        {
            txtRight.text = "x" + fx.data.duration;
            txtRight.color = Color.white;
        }
    }

    // texto a direira dos "dados da carta"
    private void SetLeftText()
    {
        if(fx.isSummon)
        {
            txtLeft.text = (fx.data.summon_limit > 0 ? Translator.Translate("$unit_limit: " + fx.data.summon_limit) : "---");
            txtLeft.color = Color.white;
        }
        else
        {
            // caso especial de debuff sem condicao de alvo, usabilidade 4 para 4 prioritaria esquivel
            if(fx.chanceText == "")
            {
                // Writes back into the shared CardEffect, so later readers of chanceText also see
                // "100%" until UpdateData runs again.
                fx.chanceText = "100%";
            }

            txtLeft.text  = $"{fx.chanceText}";
            txtLeft.color = fx.chanceColor;
        }
    }

    public void SetFrame()
    {
        // no card nao vai ter nd?
    }

    /// <summary>
    /// qtyVisible above 1 shifts the content down to make room for a quantity counter.
    /// </summary>
    public void SetEffect(CardEffect fx, int qtyVisible = 1)
    {
        this.fx = fx;
        SetEmpty();
        SetFrame();
        SetIcon();
        SetLeftText();
        SetRightText();
        SetMainData(qtyVisible);   
    }

    private void SetMainData(int qtyVisible)
    {
        Color colorPositive =  UIX.colorPositiveBright;
        Color colorNegative =  UIX.colorNegativeBright;

        goSummons.SetActive(fx.isSummon);
        goData.SetActive(!fx.isSummon);

        // so pra dar enter bonito
        txtValue.text = fx.valueText;
        // Heal or buff is green and the rest is red. Damage is then forced red and card effects
        // green, so a damaging buff still shows red.
        txtValue.color = (fx.isHeal || fx.isBuff ? colorPositive : colorNegative);
        if(fx.isDamage) txtValue.color = colorNegative;
        if(fx.isCard)   txtValue.color = colorPositive;

        // reposicao empyrica eh metodo chefe
        float offsetX = 0f;
        float offsetY = 0f;

        // caso especial: ajuste vertical para caso tenha contador de qts
        if(qtyVisible > 1)
        {
            offsetY = -7f;
        }

        // caso especial: quando tem sum, controla goSummons.localPosition
        if(fx.isSummon == false && txtValue.text != null)
        {
            // Centres the number by its length. For example, "12" moves 5 right, and anything
            // longer than 4 characters moves 15 left.
            if(txtValue.text.Length == 0) offsetX = 25f;
            if(txtValue.text.Length == 1) offsetX = 15f;
            if(txtValue.text.Length == 2) offsetX =  5f;
            if(txtValue.text.Length == 3) offsetX = -5f;
            if(txtValue.text.Length == 4) offsetX = -12f;
            if(txtValue.text.Length  > 4) offsetX = -15f;
        }

        // reposiciona no objeto criado por codigo
        goData.gameObject.transform.localPosition    = new Vector3(offsetX, offsetY, 0f);
        goSummons.gameObject.transform.localPosition = new Vector3(offsetX, offsetY, 0f);
    }
}
