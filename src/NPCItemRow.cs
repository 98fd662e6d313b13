/*
 * UI row that shows one item with its icon, its name, a quantity such as "3 x", and a tooltip
 * bound to that item.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NPCItemRow : MonoBehaviour {
		[SerializeField] public Image imgIcon;
		[SerializeField] public TextMeshProUGUI txtValue;
		[SerializeField] public TextMeshProUGUI txtQty;
		[SerializeField] public ItemTooltipHandler tooltipHandler;

		void Awake(){
		}

		void OnEnable(){
		}

		void Start () {
		}

		void OnDisable(){
		}

		void OnDestroy(){
		}

    	public void SetItem(Item item, int qty) {
        item.SetIconTo( imgIcon );
        item.SetNameTo( txtValue );
        txtQty.text = qty.ToString()+" x";
        tooltipHandler.Setup(item);
    }
}
