/*
 * Pairs a float raw score with an int current score; the private constructor forces callers to
 * supply both.
 */
using UnityEngine;

public class ScoreChangedData : Object
{
    public float rawScore = 0f;
    public int currentScore = 0;

    public ScoreChangedData(float rawScore, int currentScore)
    {
        this.rawScore = rawScore;
        this.currentScore = currentScore;
    }

    private ScoreChangedData()
    {
    }
}
