/*
 * Base for per-frame animations that sit on their own GameObject and act on m_mainObject. Update
 * waits out an optional one-time delay and runs the start hook on the first frame after it. It
 * then turns elapsed time into eased progress and calls DoAnimation. A non-negative duration ends
 * the animation with one last frame at full progress. Ending runs the end hook and the callback,
 * then destroys the holder or only disables the component; disabling clears the started flag, so
 * enabling it again starts afresh.
 */
using UnityEngine;

public abstract class BaseAnimation : MonoBehaviour
{
    public delegate void AnimationEndFunc( BaseAnimation ba );
    protected float m_fElapsed = 0f;
    protected float m_fDuration = 0f;
    protected float m_fProcess = 0f;
    protected AnimationEndFunc m_callback = null;

    public float m_fdelay = -1;
    public GameObject m_mainObject;
    public bool m_bRemoveWhenEnd = true;
    public float m_fEase = 1f;

    protected bool m_banimationstart;

    /// <summary>
    /// Re-enabling after this reruns StartAnimation, which resets the time and lets subclasses read
    /// their start values again; a delay already used up is not applied again.
    /// </summary>
    void OnDisable()
    {
        m_banimationstart = false;
    }
    void StartAnimation()
    {
        m_fElapsed = 0f;
        m_fProcess = 0f;
        OnAnimationStart();
        m_banimationstart = true;
    }
    void Update()
    {
        m_fElapsed += Time.deltaTime;
        //animation delay
        if (m_fdelay > 0)
        {
            // The overshoot carries into the animation: a delay of 0.5 and a frame reaching 0.52
            // leave 0.02 elapsed, and setting -1 below makes the delay one-time.
            if (m_fElapsed >= m_fdelay)
            {
                m_fElapsed -= m_fdelay;
                m_fdelay = -1;
            }
            else
            {
                return;
            }
        }

        if (!m_banimationstart)
        {
            StartAnimation();
        }

        // Zero duration completes on the first frame. A negative one (INF_DURATION) keeps progress
        // at 0 and is never ended by time, so the subclass must end it.
        if (m_fDuration > 0)
        {
            m_fProcess = m_fElapsed / m_fDuration;
            if (m_fProcess > 1f)
            {
                m_fProcess = 1f;
            }
        }
        else if (m_fDuration == 0)
        {
            m_fProcess = 1f;
        }
        else
        {
            m_fProcess = 0f;
        }
        // m_fEase is an exponent: progress 0.5 with ease 2 gives 0.25, so values above 1 start
        // slowly and 1 is linear.
        m_fProcess = Mathf.Pow(m_fProcess, m_fEase);

        if (m_fDuration >= 0f && m_fElapsed >= m_fDuration)
        {
            m_fElapsed = m_fDuration;
            DoAnimation();
            EndAnimation();
        }
        else
        {
            DoAnimation();
        }
    }
    public void Init(float duration, AnimationEndFunc func)
    {
        m_fDuration = duration;
        m_callback = func;
    }

    /// <summary>
    /// The order is end hook, then callback, then removal or disabling, so the callback still sees
    /// a live component.
    /// </summary>
    public void EndAnimation()
    {
        OnAnimationEnd();
        if (m_callback != null)
        {
            m_callback(this);
        }
        if (m_bRemoveWhenEnd)
        {
            RemoveAnimation();
        }
        else
        {
            this.enabled = false;
        }
    }
    public void RemoveAnimation()
    {
        OnAnimationRemoved();
        GameObject.Destroy(gameObject);
    }
    public void SetCallback(AnimationEndFunc func)
    {
        m_callback = func;
    }
    protected virtual void DoAnimation()
    {
    }
    protected virtual void OnAnimationStart()
    {
    }
    protected virtual void OnAnimationEnd()
    {
    }
    protected virtual void OnAnimationRemoved()
    {
    }
}
