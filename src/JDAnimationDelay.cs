/*
 * Adds nothing to the base, so it only waits out its delay and duration and then ends like any
 * other animation.
 */
using UnityEngine;

public class JDAnimationDelay : BaseAnimation
{
    public JDAnimationDelay()
    {
    }
    
}
