/*
 * Outfit asset loaded by OutfitEntry through Resources. It holds the main, second, front and back
 * sprites and a position offset limited to -100..100 in the Inspector, to which the section shift
 * is added.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New SO_Outfit", menuName = "SO_Outfit")]
public class SO_Outfit : ScriptableObject
{
	[SerializeField]
	public Sprite sprite;
	[SerializeField]
	public Sprite sprite2;
    [SerializeField]
    public Sprite extraFront;
    [SerializeField]
    public Sprite extraBack;
	[Range(-100f, 100f)]
	[SerializeField]
	public float offsetx;
	[Range(-100f, 100f)]
	[SerializeField]
	public float offsety;
}
