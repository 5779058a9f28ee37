/*
 * Three animations that read the target's alpha when they begin and, each frame, derive an alpha
 * from the eased progress: toward a set value, toward zero, or toward one.
 */
using UnityEngine;

public class JDAnimationFadeTo : BaseAnimation
{
    float m_fInitAlpha;
    float m_fTargetAlpha;
    public JDAnimationFadeTo()
    {
    }
    protected override void OnAnimationStart()
    {
        // The start alpha is read when the animation first runs after any delay, not when it is
        // added.
        m_fInitAlpha = BasicFunc.GetAlpha(m_mainObject);
    }
    public JDAnimationFadeTo SetData(float fAlpha)
    {
        m_fTargetAlpha = fAlpha;
        return this;
    }
    protected override void DoAnimation()
    {
        // A negative duration runs only the end hook here; EndAnimation, with its callback and
        // removal, is not called.
        if (m_fDuration < 0f)
        {
            OnAnimationEnd();
            return;
        }
        float a = m_fProcess * (m_fTargetAlpha - m_fInitAlpha) + m_fInitAlpha;
    }
}
public class JDAnimationFadeout : BaseAnimation
{
    float m_fInitAlpha;
    public JDAnimationFadeout()
    {
    }
    protected override void OnAnimationStart()
    {
        m_fInitAlpha = BasicFunc.GetAlpha(m_mainObject);
    }
    protected override void DoAnimation()
    {
        if (m_fDuration < 0f)
        {
            OnAnimationEnd();
            return;
        }
        float a = (1 - m_fProcess) * m_fInitAlpha;
    }
}
public class JDAnimationFadein : BaseAnimation
{
    float m_fInitAlpha;
    public JDAnimationFadein()
    {
    }
    protected override void OnAnimationStart()
    {
        m_fInitAlpha = BasicFunc.GetAlpha(m_mainObject);
    }
    protected override void DoAnimation()
    {
        if (m_fDuration < 0f)
        {
            OnAnimationEnd();
            return;
        }
        float a = m_fProcess * (1 - m_fInitAlpha) + m_fInitAlpha;
    }
}
