using System.Linq;
using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Logs rather than throws when missing; the caller still gets null back.
    /// </summary>
    public static T GetSafeComponent<T>(this GameObject obj) where T : MonoBehaviour
    {
        T component = obj.GetComponent<T>();

        if (component == null)
        {
            Debug.LogError("Expected to find component of type " + typeof(T) + " but found none");
        }

        return component;
    }

    public static GameObject FindGameObject(this GameObject target, string name)
    {
        // Depth-first, checking the object itself first; the first name match in child order wins.
        if (target.name == name)
        {
            return target;
        }

        for (int i = 0; i < target.transform.childCount; ++i)
        {
            GameObject result = FindGameObject(target.transform.GetChild(i).gameObject, name);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary> Returns all monobehaviours that implement the given interface T </summary>
    public static T[] GetInterfaces<T>(this GameObject obj)
    {
        // A non-interface only logs; the query still runs and returns any matching components.
        if (!typeof(T).IsInterface)
        {
            Debug.LogError("[GetInterfaces] Specified type is not an interface!");
        }

        var mObjs = obj.GetComponents<MonoBehaviour>();

        // Only directly implemented-or-inherited interface lists are matched exactly; generic
        // variance is not considered.
        return (from a in mObjs
                where a.GetType().GetInterfaces().Any(k => k == typeof(T))
                select (T)(object)a).ToArray();
    }

    /// <summary> Returns the first monobehaviour that implements the given interface T </summary>
    public static T GetInterface<T>(this GameObject obj)
    {
        if (!typeof(T).IsInterface)
        {
            Debug.LogError("[GetInterface] Specified type is not an interface!");
        }

        // Collects all matches before taking the first, so cost grows with the component count.
        var mObjs = obj.GetInterfaces<T>();
        return mObjs.FirstOrDefault();
    }

    /// <summary> Returns the first monobehaviour that implements the given interface T in children </summary>
    public static T GetInterfaceInChildren<T>(this GameObject obj)
    {
        if (!typeof(T).IsInterface)
        {
            Debug.LogError("[GetInterfaceInChildren] Specified type is not an interface!");
        }

        // Null when nothing implements T, the default of an interface type.
        var mObjs = obj.GetInterfacesInChildren<T>();
        return mObjs.FirstOrDefault();
    }

    /// <summary> Returns all monobehaviours that implement the given interface T in children </summary>
    public static T[] GetInterfacesInChildren<T>(this GameObject obj)
    {
        if (!typeof(T).IsInterface)
        {
            Debug.LogError("[GetInterfacesInChildren] Specified type is not an interface!");
        }

        // Active children only by default, plus the object itself.
        var mObjs = obj.GetComponentsInChildren<MonoBehaviour>();

        return (from a in mObjs
                where a.GetType().GetInterfaces().Any(k => k == typeof(T))
                select (T)(object)a).ToArray();
    }
}
