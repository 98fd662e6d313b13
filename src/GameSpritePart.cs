/*
 * One layer of a GameSprite. It holds a part script and a tint, looks up the frame for a given
 * state, facing and index, and applies sprite, tint and flip to its renderer on refresh. Sprite
 * changes use refresh type 1 and flip changes use type 2, so each is applied only when it changes,
 * while type 0 applies both.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSpritePart : StereoBehaviour
{
	[SerializeField]
	private SpriteRenderer sprRender;

	[SerializeField] private SpritePartScript partScript;

	private MutableVar<Sprite> _sprite = new MutableVar<Sprite>();

	private MutableVar<bool> _flipx = new MutableVar<bool>(defaultContent: false);

	private Color partColor = Color.white;

	public override string GetLogKey()
	{
		return "GameSpritePart";
	}

	private void Awake()
	{
		Log("Awake()");
		AttachRefreshVar(_sprite, 1);
		AttachRefreshVar(_flipx, 2);
	}

	public void SetScript(SpritePartScript value, Color color)
	{
		// No refresh is requested here, so a new color shows only on the next sprite refresh.
		partScript = value;
		partColor = color;
	}

	public void SetFrame(string state, string facing, int frame)
	{
		// Without a script, the previous sprite is kept.
		if (partScript != null)
		{
			Sprite sprite = partScript.GetFrame(state, facing, frame);
			_sprite.Set(sprite);
		}
	}

	public void SetFlipX(bool flag)
	{
		_flipx.Set(flag);
	}

	protected override void OnRefreshRequested(List<int> types)
	{
		if (sprRender != null)
		{
			if (types.Contains(0) || types.Contains(1))
			{
				sprRender.sprite = _sprite.Get();
				sprRender.color = partColor;
			}
			if (types.Contains(0) || types.Contains(2))
			{
				sprRender.flipX = _flipx.Get();
			}
		}
	}
}
