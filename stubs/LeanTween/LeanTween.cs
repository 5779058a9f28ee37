// Stand-in for the LeanTween plug-in (global namespace) as src/ calls it, written for this build from
// the callers, not LeanTween's code: value tweens (float with a callback, Vector2 with setOnUpdate)
// that run over the engine stand-in's frames, driven by a hidden "~LeanTween" object; easing, delay,
// complete callbacks, and cancel by id or by GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>The easings src/ names. notUsed is what an unset serialized field holds; it runs as linear.</summary>
public enum LeanTweenType { notUsed, linear, easeInQuad, easeInOutCirc }

public static class LeanTween
{
    private static LeanTweenDriver s_driver;

    /// <summary>Tweens a float from..to over time seconds, calling callOnUpdate with each eased value.</summary>
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(new LTDescr(gameObject, new Vector2(from, 0f), new Vector2(to, 0f), time, v => callOnUpdate(v.x)));
    }

    /// <summary>Tweens a Vector2; the caller reads it through setOnUpdate.</summary>
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
    {
        return Add(new LTDescr(gameObject, from, to, time, null));
    }

    /// <summary>Stops the tween with this id, without its complete callback. Unknown ids (0 included) do nothing.</summary>
    public static void cancel(int uniqueId)
    {
        if (s_driver != null) { s_driver.Tweens.RemoveAll(t => t.uniqueId == uniqueId && t.Stop()); }
    }

    /// <summary>Stops every tween on the object; with callOnComplete their complete callbacks run.</summary>
    public static void cancel(GameObject gameObject, bool callOnComplete = false)
    {
        if (s_driver == null) { return; }
        LTDescr[] found = s_driver.Tweens.Where(t => t.Target == gameObject).ToArray();
        foreach (LTDescr tween in found)
        {
            s_driver.Tweens.Remove(tween);
            tween.Stop();
            if (callOnComplete) { tween.Complete(); }
        }
    }

    private static LTDescr Add(LTDescr tween)
    {
        // A new driver after the old one was destroyed or the engine loop was reset.
        if (s_driver == null || !EngineLoop.Roots().Contains(s_driver.gameObject))
        {
            GameObject go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_driver = go.AddComponent<LeanTweenDriver>();
        }
        s_driver.Tweens.Add(tween);
        return tween;
    }
}

/// <summary>One running tween; its set* methods return it so they chain.</summary>
public class LTDescr
{
    private static int s_lastId;

    internal readonly GameObject Target;
    private readonly Vector2 _from;
    private readonly Vector2 _to;
    private readonly float _time;
    private Action<Vector2> _onUpdate;
    private Action _onComplete;
    private LeanTweenType _ease = LeanTweenType.linear;
    private float _delay;
    private float _elapsed;
    private bool _stopped;

    internal LTDescr(GameObject target, Vector2 from, Vector2 to, float time, Action<Vector2> onUpdate)
    {
        uniqueId = ++s_lastId;
        Target = target;
        _from = from;
        _to = to;
        _time = time;
        _onUpdate = onUpdate;
    }

    public int uniqueId { get; }

    public LTDescr setEase(LeanTweenType easeType) { _ease = easeType; return this; }

    public LTDescr setDelay(float delay) { _delay = delay; return this; }

    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { _onUpdate = onUpdate; return this; }

    public LTDescr setOnComplete(Action onComplete) { _onComplete = onComplete; return this; }

    internal bool Stop() { _stopped = true; return true; }

    internal void Complete() { if (_onComplete != null) { _onComplete(); } }

    /// <summary>Moves the tween on by dt seconds; true when it is over (finished, stopped, or its object gone).</summary>
    internal bool Advance(float dt)
    {
        if (_stopped || !Target) { return true; }
        _elapsed += dt;
        if (_elapsed < _delay) { return false; }
        float ratio = _time <= 0f ? 1f : Mathf.Clamp01((_elapsed - _delay) / _time);
        if (_onUpdate != null) { _onUpdate(_from + (_to - _from) * Ease(_ease, ratio)); }
        if (ratio < 1f || _stopped) { return _stopped; }
        _stopped = true;
        Complete();
        return true;
    }

    private static float Ease(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
            default: return t; // linear, notUsed
        }
    }
}

/// <summary>The hidden object whose Update moves every tween on by Time.deltaTime.</summary>
internal class LeanTweenDriver : MonoBehaviour
{
    internal readonly List<LTDescr> Tweens = new List<LTDescr>();

    private void Update()
    {
        float dt = Time.deltaTime;
        foreach (LTDescr tween in Tweens.ToArray())
        {
            bool over;
            try { over = tween.Advance(dt); }
            catch (Exception e) { EngineLoop.Report(e); over = true; }
            if (over) { Tweens.Remove(tween); }
        }
    }
}
