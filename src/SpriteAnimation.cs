/*
 * Holds time-driven animation state for a list of sprite parts. Update advances three independent
 * timers: the frame index over cols, a cycle of shake offsets and a cycle of float offsets. The
 * class draws nothing itself. Callers read the frame index, shakeAdd and floatAdd.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteAnimation
{
	public List<SpritePart> parts;

	int index;

	public int[] cols;

	public bool loop;

	public bool floating;

	public bool locked;

	public int row;

	public TypeShake shake;

	float timerShake;

	float tickShake;

	public float timerIndex;

	public float tickIndex;

	public float timerFloat;

	public float tickFloat;

	Vector3 shakeMod;

	public Vector3 shakeAdd;

	public Vector3 floatAdd;

	private int indexShake = -1;

	private int indexFloat;

	private List<int> listShake = new List<int>();

	private float baseShake = 0.01f;

	private float baseFloat = 0.01f;

	/// <summary>
	/// These are float heights in units of baseFloat, so the sprite rises 0.03 to 0.05 and comes
	/// back.
	/// </summary>
	private int[] orderFloat = new int[6] { 3, 4, 5, 5, 4, 3 };

	public SpriteAnimation(List<SpritePart> parts, int[] cols, int row, bool loop = true, float tick = 0.1f, TypeShake shake = TypeShake.NONE, bool floating = false)
	{
		this.parts = parts;
		this.cols = cols;
		this.row = row;
		this.loop = loop;
		this.floating = floating;
		// Frame steps and float steps share the same tick.
		tickIndex = (tickFloat = tick);
		this.shake = shake;
		SetupShake();
		Reset();
	}

	public int GetFrameIndex()
	{
		return index;
	}

	public void SetFrameIndex(int value)
	{
		index = value;
	}

	private void TickIndex(float delta)
	{
		if (!locked)
		{
			timerIndex += delta;
			// The timer is reset rather than reduced, so leftover time is dropped and the index
			// advances at most one frame per call.
			if (timerIndex > tickIndex)
			{
				timerIndex = 0f;
				index++;
				// Past the last column, a looping animation returns to 0 and a non-looping one
				// stays on the last frame. With 3 cols, index 3 becomes 2.
				if (index > cols.Length - 1)
				{
					if (loop)
					{
						index = 0;
					}
					else
					{
						index--;
					}
				}
			}
		}
	}

	private void SetupShake()
	{
		if (shake == TypeShake.NONE)
		{
			return;
		}
		// Starting at -1 makes the first Shake use entry 0.
		indexShake = -1;
		if (shake == TypeShake.DAMAGE)
		{
			shakeMod = new Vector3(0f, baseShake, 0f);
			tickShake = 0.1f;
			// Damage bobs up and down by 0.01 every 0.1 s.
			listShake = new List<int> { 1, -1 };
		}
		if (shake == TypeShake.STUN)
		{
			shakeMod = new Vector3(baseShake, 0f, 0f);
			tickShake = 0.1f;
			// Stun holds still except for one left-right jolt in each 14-tick cycle of 1.4 s.
			listShake = new List<int>
			{
				0, 0, 0, 0, 0, 0, -1, 1, 0, 0,
				0, 0, 0, 0
			};
		}
	}

	private void TickShake(float delta)
	{
		if (shake != TypeShake.NONE)
		{
			timerShake += delta;
			if (timerShake > tickShake)
			{
				timerShake = 0f;
				Shake();
			}
		}
	}

	private void Shake()
	{
		if (shake != TypeShake.NONE)
		{
			int nextShake = indexShake + 1;
			if (nextShake >= listShake.Count)
			{
				nextShake = 0;
			}
			indexShake = nextShake;
			int shakeSign = listShake[indexShake];
			shakeAdd = shakeMod * shakeSign;
		}
	}

	public void TickFloating(float delta)
	{
		if (floating)
		{
			timerFloat += delta;
			if (timerFloat > tickFloat)
			{
				timerFloat = 0f;
				Float();
			}
		}
	}

	private void Float()
	{
		// The index is incremented before it is read, so the first Float uses entry 1.
		indexFloat++;
		if (indexFloat > orderFloat.Length - 1)
		{
			indexFloat = 0;
		}
		floatAdd = new Vector3(0f, baseFloat * orderFloat[indexFloat], 0f);
	}

	public void Update(float delta)
	{
		TickIndex(delta);
		TickShake(delta);
		TickFloating(delta);
	}

	public void Reset()
	{
		// Timers and the frame index restart, but shakeAdd, floatAdd and their cycle positions are
		// kept.
		timerShake = (timerIndex = (timerFloat = 0f));
		index = 0;
		parts.ForEach(delegate (SpritePart spr)
		{
			spr.ResetPosition();
		});
	}
}
