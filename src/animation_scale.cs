/*
 * Scale animations on the target's RectTransform, plus a looping heartbeat. ScaleBy, ScaleTo and
 * ScaleToEx read the start scale when they begin and interpolate toward a target by eased
 * progress, ending at once if the duration is negative; they differ only in how the target is
 * formed. The heartbeat ignores progress and instead switches the scale between a shrunk and a
 * full value on a fixed cycle driven by elapsed time.
 */
using UnityEngine;

public class JDAnimationScaleBy : BaseAnimation
{
    Vector3 m_v3TargetScale;
    Vector3 m_v3InitScale;
    float m_fScale;
    public JDAnimationScaleBy()
    {
    }
    public JDAnimationScaleBy SetData(float fScale)
    {
        m_fScale = fScale;
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_v3InitScale = m_mainObject.GetComponent<RectTransform>().localScale;
        // The target is fixed from the scale at start: a factor of 2 on (1, 1, 1) gives (2, 2, 2),
        // z included.
        m_v3TargetScale = m_v3InitScale * m_fScale;
    }
    protected override void DoAnimation()
    {
        if(m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }
        Vector3 v3Now = (m_v3TargetScale - m_v3InitScale) * m_fProcess + m_v3InitScale;
        m_mainObject.GetComponent<RectTransform>().localScale = v3Now;
    }
}

public class JDAnimationScaleTo : BaseAnimation
{
    Vector3 m_v3TargetScale;
    Vector3 m_v3InitScale;
    public JDAnimationScaleTo()
    {
    }
    public JDAnimationScaleTo SetData(float fScale)
    {
        // Sets x and y to the factor and z to 1, whatever the start scale is.
        m_v3TargetScale = new Vector3( fScale, fScale , 1f );
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_v3InitScale = m_mainObject.GetComponent<RectTransform>().localScale;
    }
    protected override void DoAnimation()
    {
        if (m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }
        Vector3 v3Now = (m_v3TargetScale - m_v3InitScale) * m_fProcess + m_v3InitScale;
        m_mainObject.GetComponent<RectTransform>().localScale = v3Now;
    }
}

public class JDAnimationScaleToEx : BaseAnimation
{
    Vector3 m_v3TargetScale;
    Vector3 m_v3InitScale;
    public JDAnimationScaleToEx()
    {
    }
    public JDAnimationScaleToEx SetData( Vector3 v3TargetScale )
    {
        m_v3TargetScale = new Vector3( v3TargetScale.x, v3TargetScale.y , v3TargetScale.z );
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_v3InitScale = m_mainObject.GetComponent<RectTransform>().localScale;
    }
    protected override void DoAnimation()
    {
        if (m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }
        Vector3 v3Now = (m_v3TargetScale - m_v3InitScale) * m_fProcess + m_v3InitScale;
        m_mainObject.GetComponent<RectTransform>().localScale = v3Now;
    }
}

public class JDAnimationSongHeartBeat: BaseAnimation
{
    const int songHeartFrameRate = 50;

    Vector3 m_v3InitScale;
    int m_iStage;
    float m_fMinScale = 0.95f; 

	public JDAnimationSongHeartBeat()
	{
	}

    /// <summary>
    /// Returns nothing, so unlike the other SetData methods it cannot be chained.
    /// </summary>
    public void SetData(float fMinScale )
    {
        m_fMinScale = fMinScale; 
    }
    protected override void OnAnimationStart()
    {
        m_v3InitScale = m_mainObject.transform.localScale;
        m_iStage = 1;
    }
    protected override void DoAnimation()
    {
        // Elapsed time in 1/50-second ticks: 0.37 seconds is tick 18.
        int  intTime = (int)Mathf.Floor(m_fElapsed*50f);
        switch (m_iStage)
        {
            case 1:
                if (intTime >= 18)
                {
                    // Subtracting instead of zeroing keeps the leftover time, so beats do not
                    // drift; this also rewinds m_fElapsed, which the base class uses for its own
                    // timing.
                    m_fElapsed -= 0.36f;
                    m_iStage = 2;
                    NarrowSelf();
                }
                break;
            case 2:
                // Each 0.6-second cycle keeps the shrunk scale until tick 28 (0.56 seconds),
                // restores the full scale for the last two ticks, then shrinks again and starts
                // over.
                if (intTime >= 30)
                {
                    m_fElapsed -= 0.60f;
                    NarrowSelf();
                }
                else if (intTime >= 28)
                {
                    EnlargeSelf();
                }
                break;
        }
    }
    void NarrowSelf()
    {
        // Scales from the stored start scale, so (1, 1, 1) with the default 0.95 becomes (0.95,
        // 0.95, 0.95).
        m_mainObject.GetComponent<RectTransform>().localScale = m_v3InitScale * m_fMinScale;
    }
    void EnlargeSelf()
    {
        m_mainObject.GetComponent<RectTransform>().localScale = m_v3InitScale;
    }
}
