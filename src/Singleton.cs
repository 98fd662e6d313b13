using UnityEngine;

/// <summary>
/// Base of the components on the "SingletonCore" object. The first instance is kept across scenes;
/// a later one (the object of a scene loaded again) destroys its own GameObject, so one copy stays.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }
}
