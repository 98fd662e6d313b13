/*
 * Loops a sprite animation on an Image: SetType loads every sprite in a Resources folder named by
 * the type, and Update moves to the next frame every 0.1 seconds, wrapping back to the first.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingVFX: MonoBehaviour
{
    [SerializeField]
    private Image imgFrame;
    private Sprite[] frames;
    private int index;
    private bool loaded;
    private float dtTickDuration = 0.1f;
    private float dtTick;

    public void SetType(string type)
    {
        frames = Resources.LoadAll<Sprite>("VFXs/UI/" + type);
        // An empty folder leaves loaded false, so Update never indexes the empty array.
        loaded = frames.Length > 0;
        index = 0;
        if (loaded)
        {
            UpdateImage();
        }
    }

    private void UpdateImage()
    {
        imgFrame.sprite = frames[index];
    }


    private void Update()
    {
        if (!loaded)
        {
            return;
        }

        dtTick += Time.deltaTime;
        if (dtTick >= dtTickDuration)
        {
            // Subtracting keeps the leftover time, so frame timing doesn't drift.
            dtTick -= dtTickDuration;
            index ++;
            if (index >= frames.Length)
            {
                index = 0;
            }
            UpdateImage();
        }
    }
}
