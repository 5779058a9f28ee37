/*
 * Plays a list of other animations one after another, looping the whole list a set number of times
 * or forever. SetData turns each member into a disabled, non-removing animation whose end callback
 * enables the next one. The last member's callback counts passes and either ends the queue or
 * wraps back to the first. Removing the queue removes every member.
 */
using UnityEngine;
using System.Collections.Generic;

public class JDAnimationQueue : BaseAnimation
{
    List<BaseAnimation> m_animations = new List<BaseAnimation>();
    int m_itimes;
    public JDAnimationQueue()
    {
    }
    public JDAnimationQueue SetData(int itimes , params BaseAnimation[] animations)
    {
        m_animations.Clear();
        for(int i=0;i<animations.Length;++i)
        {
            m_animations.Add(animations[i]);
        }
        // Zero passes or no members end the queue at once.
        if(itimes == 0 || animations.Length == 0)
        {
            EndAnimation();
            return this;
        }

        int count = 0;
        for(int i=0;i<m_animations.Count;++i)
        {
            // Members disable rather than destroy themselves on end, and disabling resets their
            // start state, so enabling one again replays it from the beginning.
            m_animations[i].m_bRemoveWhenEnd = false;
            m_animations[i].enabled = false;
            if (i != m_animations.Count - 1)
            {
                m_animations[i].SetCallback((BaseAnimation ba) =>
                {
                    RunNextAnimation(ba);
                });
            }
            else
            {
                m_animations[i].SetCallback((BaseAnimation ba) =>
                {
                    // count lives in the closure, so it persists across passes until SetData runs
                    // again. For example, itimes 2 with [A, B] plays A, B, A, B and then ends; a
                    // negative itimes never ends.
                    count++;
                    if(itimes > 0 && count >= itimes )
                    {
                        EndAnimation();
                    }
                    else
                    {
                        RunNextAnimation(ba);
                    }
                });
            }
        }
        return this;
    }
    protected override void OnAnimationStart()
    {
        if(m_animations.Count>0)
        {
            m_animations[0].enabled = true;
        }
    }
    void RunNextAnimation( BaseAnimation ba)
    {
        int index = m_animations.IndexOf(ba);
        if(index < 0)
        {
            Debug.LogError("error in animations queue");
            return;
        }
        int iNextIndex = index + 1;
        if(iNextIndex == m_animations.Count)
        {
            iNextIndex = 0;
        }
        m_animations[iNextIndex].enabled = true;
    }

    protected override void OnAnimationRemoved()
    {
        for(int i=0;i<m_animations.Count;++i)
        {
            m_animations[i].RemoveAnimation();
        }
    }
}
