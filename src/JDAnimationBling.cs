/*
 * Reads the target's starting alpha, then counts one step every perFrame frames and ends itself
 * after twice iTimes steps.
 */
using UnityEngine;

public class JDAnimationBling : BaseAnimation
{
    private int m_iTimes;
    private int m_iCount;
    private int m_iFrame;
    private int m_perFrame = 1;

    private float m_fInitAlpha;
    private float m_fChangeAlpha;
    public JDAnimationBling()
    {
    }
    public JDAnimationBling SetData(int iTimes,int perFrame = 1)
    {
        m_iTimes = iTimes;
        m_perFrame = perFrame;

        return this;
    }
    protected override void OnAnimationStart()
    {
        m_iCount = 0;
        m_iFrame = 0;
        m_fInitAlpha = BasicFunc.GetAlpha(m_mainObject);
        // The alternate alpha is the opposite extreme: 1 when the start alpha is below 0.2,
        // otherwise 0.
        if (m_fInitAlpha < 0.2)
        {
            m_fChangeAlpha = 1f;
        }
        else
        {
            m_fChangeAlpha = 0;
        }
    }
    protected override void DoAnimation()
    {
        m_iFrame++;
        if (m_iFrame == m_perFrame)
        {
            m_iFrame = 0;
        }
        else
        {
            return;
        }
        m_iCount ++;
        // With iTimes 3 and perFrame 2 it ends after 12 frames; perFrame must be 1 or more,
        // because 0 never matches after the increment.
        if (m_iCount >= m_iTimes * 2)
        {
            EndAnimation();
        }
    }
}
