/*
 * Stores a rotation target from a degree value and, each frame, derives an angle from the eased
 * progress; with a negative duration it runs only the end hook.
 */
using UnityEngine;

public class JDAnimationRotateTo : BaseAnimation
{
    float m_fInitRotation;
    float m_fTargetRotation;
    public JDAnimationRotateTo()
    {
    }
    protected override void OnAnimationStart()
    {

    }
    public JDAnimationRotateTo SetData(float fDegree)
    {
        m_fTargetRotation = fDegree / 360f * Mathf.PI;
        return this;
    }
    protected override void DoAnimation()
    {
        if(m_fDuration < 0f)
        {
            OnAnimationEnd();
            return;
        }
        float now = m_fProcess * (m_fTargetRotation - m_fInitRotation) + m_fInitRotation;
    }
}
