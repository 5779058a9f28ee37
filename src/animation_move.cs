/*
 * Two animations that move the target's RectTransform local position from where it is at start:
 * MoveBy adds an offset scaled by progress, and MoveTo interpolates toward the given position.
 */
using UnityEngine;

public class JDAnimationMoveBy : BaseAnimation
{
    /// <summary>
    /// Kept as a Vector2, so the local position written later always has z 0.
    /// </summary>
    Vector2 m_v3InitPostion;
    Vector2 m_v3Distance = Vector3.zero;
    public JDAnimationMoveBy()
    {
    }
    public JDAnimationMoveBy SetData(Vector3 v3Distance)
    {
        m_v3Distance = v3Distance;
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_v3InitPostion = m_mainObject.GetComponent<RectTransform>().localPosition;
    }
    protected override void DoAnimation()
    {
        if(m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }

        // From (20, 50) with offset (100, 0) at progress 0.5 this gives (70, 50); a negative
        // duration ends the animation above before any move.
        Vector3 v3Pos = m_v3InitPostion + m_v3Distance * m_fProcess;
        m_mainObject.GetComponent<RectTransform>().localPosition = v3Pos;
    }
}

public class JDAnimationMoveTo:BaseAnimation
{
    Vector2 m_v3InitPostion;
    Vector2 m_v3Distance = Vector3.zero;
    public JDAnimationMoveTo()
    {
    }
    public JDAnimationMoveTo SetData(Vector3 v3Distance)
    {
        m_v3Distance = v3Distance;
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_v3InitPostion = m_mainObject.GetComponent<RectTransform>().localPosition;
    }
    protected override void DoAnimation()
    {
        if (m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }

        // The argument is an absolute target: from (20, 50) toward (100, 0) at progress 0.5 this
        // gives (60, 25).
        Vector3 v3Pos = (m_v3Distance - m_v3InitPostion) * m_fProcess + m_v3InitPostion;
        m_mainObject.GetComponent<RectTransform>().localPosition = v3Pos;
    }
}
