using TMPro;
using UnityEngine;

/// <summary>
/// Added by Translator to each text it translates: redraws the text mesh once more when the object
/// first runs, which for a hidden text is when it is shown, then removes itself.
/// </summary>
public class TMPRefresher : MonoBehaviour
{
    private void Start()
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        if (text != null)
            text.ForceMeshUpdate(true);
        Destroy(this);
    }
}
