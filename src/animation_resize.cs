/*
 * Animates a UI element's size from its value at start toward a target. SizeTo changes the
 * RectTransform sizeDelta, while PreferSizeTo changes a LayoutElement's preferred width and
 * height. Both end themselves at once when the duration is negative.
 */
using UnityEngine;

public class JDAnimationSizeTo : BaseAnimation
{
    private Vector2 m_v2TargetSize;
    private Vector2 m_v2InitSize;
    public JDAnimationSizeTo()
    {
    }
    public JDAnimationSizeTo SetData(Vector2 v2TargetSize)
    {
        m_v2TargetSize = v2TargetSize;
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_v2InitSize = m_mainObject.GetComponent<RectTransform>().sizeDelta;
    }
    protected override void DoAnimation()
    {
        if(m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }
        // Halfway from (100, 40) to (300, 40) this gives (200, 40).
        Vector2 v2Now = (m_v2TargetSize - m_v2InitSize) * m_fProcess + m_v2InitSize;
        m_mainObject.GetComponent<RectTransform>().sizeDelta = v2Now;
    }
}

public class JDAnimationPreferSizeTo : BaseAnimation
{
    private Vector2 m_v2TargetSize;
    private Vector2 m_v2InitSize;
    private UnityEngine.UI.LayoutElement m_stElement;
    public JDAnimationPreferSizeTo()
    {
    }
    public JDAnimationPreferSizeTo SetData(Vector2 v2TargetSize)
    {
        m_v2TargetSize = v2TargetSize;
        return this;
    }
    protected override void OnAnimationStart()
    {
        m_stElement = m_mainObject.GetComponent<UnityEngine.UI.LayoutElement>();
        // Without a LayoutElement on the target, the animation ends as soon as it starts.
        if(m_stElement == null)
        {
            EndAnimation();
            return;
        }
        m_v2InitSize = new Vector2(m_stElement.preferredWidth, m_stElement.preferredHeight);
    }
    protected override void DoAnimation()
    {
        if (m_fDuration < 0f)
        {
            EndAnimation();
            return;
        }
        // An axis whose target is zero or less is left as it is, so a target of (0, 200) animates
        // only the height.
        if(m_v2TargetSize.x > 0)
        {
            float value = (m_v2TargetSize.x - m_v2InitSize.x) * m_fProcess + m_v2InitSize.x;
            m_stElement.preferredWidth = value;
        }
        if(m_v2TargetSize.y > 0)
        {
            float value = (m_v2TargetSize.y - m_v2InitSize.y) * m_fProcess + m_v2InitSize.y;
            m_stElement.preferredHeight = value;
        }
    }
}
