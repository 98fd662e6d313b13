/*
 * One portrait in the turn order. It subscribes to its unit's change event and redraws on each
 * change. A redraw sets art, colors and CT, then sizes the entry and computes its target x from
 * its slot. When the slot has changed, Update eases the entry from its current local position to
 * that target over 0.3 s.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TurnOrderEntry : StereoBehaviour {
	[SerializeField] private RectTransform rect;
	[SerializeField] private Image imgWrap;
	[SerializeField] private Image imgArt;
	[SerializeField] private TextMeshProUGUI txtCT;
	[SerializeField] private GameObject goBars;
	[SerializeField] private GameObject goMini;
	[SerializeField] private SliderControlller sliderHP;
	[SerializeField] private SliderControlller sliderAP;
	[SerializeField] private SliderControlller sliderMP;
	[SerializeField] private SliderControlller miniHP;
	private PlayerUnit unit;
	private int order = -1;
	private int orderBefore = -1;
	private bool moving;
	private float movingDuration = 0.3f;
	private float movingElapsed;
	private Vector3 movingFrom;
	private Vector3 movingTo;
	
	public bool IsUnit(int unit_id) {
		return unit.core.id == unit_id;
	}
	
	public void SetUnit(PlayerUnit unit) {
		// The old unit is unsubscribed before the new one, so an entry never listens to two units.
		this.unit?.OnChangeNot(OnUnitChanged);
		this.unit = unit;
		unit?.OnChange(OnUnitChanged);
		RequestRefresh();
	}
	
	private void OnUnitChanged() {
		RequestRefresh();
	}
	
	public void SetOrder(int order) {
		this.order = order;
		RequestRefresh();
	}
	
	protected override void OnRefreshRequested(List<int> types) {
		if (unit == null) return;
		Sprite spr = UIX.LoadSprite("Sprites/" + unit.image + "-art");
		imgArt.sprite = spr;
		imgArt.color = unit.alive ? Color.white : UIX.GetColor("#3D3D3D");
		goBars.SetActive(false);
		goMini.SetActive(true);
		unit.SetSliders(miniHP, false);
		txtCT.text = unit.battleData.ct.ToString();
		imgWrap.color = unit.battleData.team.id == 1 ? UIX.GetColor("#BDFBFF") : UIX.GetColor("#FFBFBD");
		int size = 65;
		// Slot 0 is 170 px, slot 1 110, and later slots 65.
		if (order == 0) size = 170;
		if (order == 1) size = 110;
		rect.sizeDelta = new Vector2(size, size);
		int left = 10;
		int top = -20;
		// x is 10 plus each earlier slot's width plus a 7 px gap; slot 2 gives 10+177+117 = 304.
		for (int i=0; i<order; i++) {
			if (i == 0) left += 170;
			if (i == 1) left += 110;
			if (i >= 2) left += 65;
			left += 7;
		}
		// A move starts only when the slot changes, so refreshes from unit changes don't restart
		// it.
		if (orderBefore != order) {
			orderBefore = order;
			movingFrom = transform.localPosition;
			movingTo = new Vector3(left, top);
			movingElapsed = 0;
			moving = true;
		}
	}
	
	private void UpdatePosition() {
		if (!moving) return;
		movingElapsed += Time.deltaTime;
		float p = movingElapsed / movingDuration;
		float v = EasingFunctions.Cubic.InOut(p);
		Vector3 dif = (movingTo - movingFrom) * v;
		transform.localPosition = movingFrom + dif;
		// Movement stops once elapsed time reaches the 0.3 s duration.
		if (p >= 1) moving = false;
	}
	
	public new void Update() {
		base.Update();
		UpdatePosition();
	}
}
