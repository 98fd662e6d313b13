// Engine stand-in: scene components that only hold their values (camera, renderers, audio, canvas group).
using UnityEngine.Audio;

namespace UnityEngine {

public class Camera : Behaviour {
    public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
    public bool orthographic = true;
    public float orthographicSize = 5;

    // The first active camera of the scene.
    public static Camera main {
        get {
            foreach (GameObject root in EngineRunner.roots) {
                foreach (Camera c in root.GetComponentsInChildren<Camera>()) if (c.enabled) return c;
            }
            return null;
        }
    }
}

public class Renderer : Component {
    public Material material;
}

public class SpriteRenderer : Renderer {
    [SerializeField] private Color m_Color = Color.white;
    [SerializeField] private Sprite m_Sprite;
    public bool flipX;
    public Color color { get { Alive(); return m_Color; } set { Alive(); m_Color = value; } }
    public Sprite sprite { get { Alive(); return m_Sprite; } set { Alive(); m_Sprite = value; } }
}

public class CanvasGroup : Component {
    [SerializeField] private float m_Alpha = 1;
    public float alpha { get { Alive(); return m_Alpha; } set { Alive(); m_Alpha = value; } }
}

// No sound is played: a looping source plays until stopped, any other ends at once.
public class AudioSource : Behaviour {
    public AudioClip clip;
    public bool loop;
    public bool playOnAwake = true;
    public float volume = 1;
    public AudioMixerGroup outputAudioMixerGroup;
    bool playing;

    public bool isPlaying => playing && loop;
    public void Play() => playing = true;
    public void Pause() => playing = false;
    public void Stop() => playing = false;
}

}

namespace UnityEngine.Audio {

public class AudioMixerGroup : Object { }

}

namespace UnityEngine.Rendering {

public class SortingGroup : Behaviour {
    public int sortingOrder;
}

}
