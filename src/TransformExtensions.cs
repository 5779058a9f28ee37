/*
 * Extension helpers for Transform: the SetPosition methods replace one axis of the world position,
 * the SetScale methods one axis of localScale, FindTransform searches the hierarchy by name and
 * GetRootParent climbs to the top.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void SetPositionX(this Transform transform, float x)
    {
        transform.position = new Vector3(x, transform.position.y, transform.position.z);
    }

    public static void SetPositionY(this Transform transform, float y)
    {
        transform.position = new Vector3(transform.position.x, y, transform.position.z);
    }

    public static void SetPositionZ(this Transform transform, float z)
    {
        transform.position = new Vector3(transform.position.x, transform.position.y, z);
    }

    public static void SetScaleX(this Transform transform, float x)
    {
        transform.localScale = new Vector3(x, transform.localScale.y, transform.localScale.z);
    }

    public static void SetScaleY(this Transform transform, float y)
    {
        transform.localScale = new Vector3(transform.localScale.x, y, transform.localScale.z);
    }

    public static void SetScaleZ(this Transform transform, float z)
    {
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, z);
    }

    public static Transform FindTransform(this Transform target, string name)
    {
        // Depth-first, self first: the target is checked before any child, and each child's whole
        // subtree before the next sibling, so with duplicate names the first in that order is
        // returned; null when none matches.
        if (target.name == name)
        {
            return target;
        }

        for (int i = 0; i < target.transform.childCount; ++i)
        {
            Transform result = target.transform.GetChild(i).FindTransform(name);

            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    public static Transform GetRootParent(this Transform target)
    {
        Transform currentTransform = target;

        // Stops at the object with no parent, so a transform already at the root is returned as
        // is.
        while (currentTransform.parent != null)
        {
            currentTransform = currentTransform.parent;
        }

        return currentTransform;
    }
}
