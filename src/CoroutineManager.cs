using UnityEngine;

/// <summary>
/// Runs coroutines for code that is not a component (OpenIABManager's store callbacks); it lives
/// on its own scene object.
/// </summary>
public class CoroutineManager : MonoBehaviour
{
    private static CoroutineManager s_instance;

    public static CoroutineManager Instance
    {
        get { return s_instance; }
    }

    private void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
    }

    private void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
