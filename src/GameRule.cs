/*
 * Static scoring rules: star levels at 2000 points each up to 5 stars, fixed game limits, and a
 * helper that spaces out song names for display.
 */
using System;
using UnityEngine;

public static class GameRule
{
    public const int scoreLevelTransformStar = 2000;
    public const int maxStars = 5;
    public const int maxLastDanceObject = 6;

    public const int videoPreviewMaxDuringTime = 30;

    public static int GetStarByScore(int score)
    {
        // score / 2000 is integer division before the float conversion, so the floor changes
        // nothing. 7999 gives 3, and anything from 12000 up is capped at 5.
        int star = (int)Mathf.Floor(Convert.ToSingle(score / scoreLevelTransformStar));
        return (star > maxStars) ? maxStars : star;
    }

    public static int GetScoreByStar(int star)
    {
        return star * scoreLevelTransformStar;
    }

    public static int GetMaxStar()
    {
        return maxStars;
    }

    public static int GetScoreTransformStar()
    {
        return scoreLevelTransformStar;
    }

    public static int GetMaxStarScore()
    {
        return GetScoreByStar(GetMaxStar());
    }

    public static string GetSongParsedName(string songID)
    {
        return _SeparateEmptyString(songID);
    }

    /// <summary>
    /// Inserts a space before each uppercase letter except at the start, so "MySongName" becomes
    /// "My Song Name". Consecutive capitals are each split, so "ABC" becomes "A B C".
    /// </summary>
    private static string _SeparateEmptyString(string stringToParse)
    {
        string finalString = string.Empty;
        foreach(char current in stringToParse)
        {
            if (Char.IsUpper(current) && finalString.Length > 0)
            {
                finalString += " " + current;
            }
            else
            {
                finalString += current;
            }
        }
        return finalString;
    }
}
