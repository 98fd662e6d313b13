/*
 * Gives the Image an icon named after the serialized stat, then removes this component; NONE does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconStat : MonoBehaviour
{

	[SerializeField]
	Stat stat;

	private void Awake()
	{
		if (stat == Stat.NONE)
		{
			return;
		}
		Image img = GetComponent<Image>();
		UIX.SetIconMod(stat.ToString(), img, null);
		Destroy(this);
	}

}
