// Stand-in for LeanTween's LTBezierPath as src/ParticulesCurve.cs uses it, written for this build from
// that caller, not LeanTween's code: a path of cubic bezier segments, a point at a ratio of its
// length, and its length.
using UnityEngine;

public class LTBezierPath
{
    private const int Samples = 16; // arc-length samples per segment

    private Vector3[] _points = new Vector3[0];
    private float[] _arc = new float[] { 0f }; // length walked at each sample, from 0 to length

    public LTBezierPath() { }

    /// <summary>Length of the whole path (sum of the segments' arc lengths, sampled).</summary>
    public float length { get; private set; }

    /// <summary>
    /// Takes the control points, four per segment in the order the caller builds them: start,
    /// control on the end's side, control on the start's side, end. This project's copy reuses the
    /// path's buffers when the number of points is unchanged ("optim"), so a path can be re-pointed
    /// every emission without allocating.
    /// </summary>
    public void SetPointOptim(Vector3[] points)
    {
        int segments = points.Length / 4;
        if (_points.Length != segments * 4) { _points = new Vector3[segments * 4]; }
        System.Array.Copy(points, _points, segments * 4);
        if (_arc.Length != segments * Samples + 1) { _arc = new float[segments * Samples + 1]; }
        Vector3 previous = segments > 0 ? _points[0] : Vector3.zero;
        for (int i = 1; i < _arc.Length; i++)
        {
            Vector3 p = Evaluate((i - 1) / Samples, (float)((i - 1) % Samples + 1) / Samples);
            _arc[i] = _arc[i - 1] + Vector3.Distance(previous, p);
            previous = p;
        }
        length = _arc[_arc.Length - 1];
    }

    /// <summary>The point at ratio (0..1) of the path's length.</summary>
    public Vector3 point(float ratio)
    {
        if (_points.Length == 0) { return Vector3.zero; }
        float target = Mathf.Clamp01(ratio) * length;
        int i = 1;
        while (i < _arc.Length - 1 && _arc[i] < target) { i++; }
        float span = _arc[i] - _arc[i - 1];
        float within = span > 0f ? (target - _arc[i - 1]) / span : 0f;
        return Evaluate((i - 1) / Samples, ((i - 1) % Samples + within) / Samples);
    }

    private Vector3 Evaluate(int segment, float t)
    {
        Vector3 start = _points[segment * 4], endControl = _points[segment * 4 + 1];
        Vector3 startControl = _points[segment * 4 + 2], end = _points[segment * 4 + 3];
        float u = 1f - t;
        return start * (u * u * u) + startControl * (3f * u * u * t) + endControl * (3f * u * t * t) + end * (t * t * t);
    }
}
