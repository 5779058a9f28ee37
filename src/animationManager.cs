/*
 * Extension methods on GameObject for attaching, finding and removing BaseAnimation components.
 */
using UnityEngine;

public static class AnimationManager
{
    public const float INF_DURATION = -1f;

    public static bool HaveAnimation(this GameObject obj)
    {
        // Searches the whole subtree, so an animation on a child element also counts.
        return obj.GetComponentInChildren<BaseAnimation>() != null;
    }
    public static T AddAnimation<T>(this GameObject obj, float duration = INF_DURATION, BaseAnimation.AnimationEndFunc func = null) where T : BaseAnimation
    {
        // Each animation gets a new child object of the target, so removing it destroys only that
        // holder, never the target. The default INF_DURATION keeps it running until the subclass
        // ends it, and the returned component can be chained into SetData.
        GameObject animationObject = new GameObject();
        T comObject = animationObject.AddComponent<T>();
        BasicFunc.SetParent(animationObject, obj);
        comObject.m_mainObject = obj;
        comObject.Init(duration, func);
        return comObject;
    }

    public static T GetAnimation<T>(this GameObject obj) where T : BaseAnimation
    {
        T animation = obj.GetComponentInChildren<T>();

        return animation;
    }
    public static void RemoveAnimation<T>(this GameObject obj) where T : BaseAnimation
    {
        T animation = obj.GetComponentInChildren<T>();
        if (animation != null)
        {
            animation.RemoveAnimation();
        }
    }
    public static void RemoveAllAnimations(this GameObject obj)
    {
        // Destroys the holders directly, so no end or removal hooks and no callbacks run, unlike
        // RemoveAnimation<T>, which removes only the first match through RemoveAnimation.
        BaseAnimation[] animations = obj.GetComponentsInChildren<BaseAnimation>();
        for(int i=0;i<animations.Length;++i)
        {
            if(animations[i] != null)
            {
                GameObject.Destroy(animations[i].gameObject);
            }
        }
    }
}
