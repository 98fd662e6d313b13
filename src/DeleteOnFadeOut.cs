using UnityEngine;

/// <summary>
/// Marker: UIX.FadeFromTo destroys an object that carries it once a fade to 0 ends.
/// </summary>
public class DeleteOnFadeOut : MonoBehaviour
{
}
