/*
 * Static helpers used across the game: dance rating values to and from text keys, UI extension
 * methods for GameObjects and Buttons, clamping, base-radix number conversion, file reading, a
 * millisecond timestamp, song asset paths, random numbers and a table of centred offsets. The two
 * radix conversions share the digits table, and no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public static class BasicFunc
{
    public delegate void ButtonClickFunc(UnityEngine.UI.Button btn);
    /// <summary>
    /// MISS maps to "bad", not "miss", and any value outside the five listed cases returns an empty
    /// string.
    /// </summary>
    public static string GetRatingString( int rating )
    {
        string result = string.Empty;
        switch( rating )
        {
            case (int)DanceRatingType.MISS:
                result = "bad";
                break;
            case (int)DanceRatingType.GOOD:
                result = "good";
                break;
            case (int)DanceRatingType.OK:
                result = "ok";
                break;
            case (int)DanceRatingType.PERFECT:
                result = "perfect";
                break;
            case (int)DanceRatingType.YEAH:
                result = "yeah";
                break;
        }
        return result;
    }

    /// <summary>
    /// Inverse of GetRatingString. Unknown strings, including other casings and null, match no
    /// case, so they log a warning and come back as MISS rather than failing.
    /// </summary>
    public static int GetRatingByString( string val )
    {
        DanceRatingType result = DanceRatingType.MISS;
        switch (val)
        {
            case "bad":
                result = DanceRatingType.MISS;
                break;
            case "good":
                result = DanceRatingType.GOOD;
                break;
            case "ok":
                result = DanceRatingType.OK;
                break;
            case "perfect":
                result = DanceRatingType.PERFECT;
                break;
            case "yeah":
                result = DanceRatingType.YEAH;
                break;
            default:
                Debug.LogWarning("This beat [" + val + "] is invalid");
                break;
        }
        return (int)result;
    }


    public static void SetParent( this GameObject son, GameObject parent )
    {
        // Passing false keeps the child's local position, rotation and scale, so it sits at the
        // same offset inside the new parent instead of keeping its world placement.
        son.transform.SetParent( parent.transform, false );
    }

    /// <summary>
    /// Reads alpha from the first of CanvasGroup, Image or RawImage found, in that order; an object
    /// with none of them reports 1.
    /// </summary>
    public static float GetAlpha( this GameObject obj )
    {
        float alpha = 1.0f;
        
        CanvasGroup cg = obj.GetComponent<CanvasGroup>();
        if( cg != null )
        {
            alpha = cg.alpha;
        }
        else
        {
            UnityEngine.UI.Image img = obj.GetComponent<UnityEngine.UI.Image>();
            if (img != null)
            {
                alpha = img.color.a;
            }
            else
            {
                UnityEngine.UI.RawImage rawImg = obj.GetComponent<UnityEngine.UI.RawImage>();
                if (rawImg != null)
                {
                    alpha = rawImg.color.a;
                }
            }
        }
        
        return alpha;
    }

    /// <summary>
    /// Bounds may come in either order: Clamp(15, 10, 0) swaps them to 0 and 10 and returns 10.
    /// </summary>
    public static T Clamp<T>( T value, T min, T max ) where T : IComparable<T>
    {
        if( min.CompareTo( max ) > 0 )
            Swap(ref min, ref max);

        if( value.CompareTo( min ) < 0 )
            value = min;

        if( value.CompareTo( max ) > 0 )
            value = max;

        return value;
    }

    public static void Swap<T>( ref T a, ref T b )
    {
        var temp = a;
        a = b;
        b = temp;
    }

    /// <summary>
    /// Prepends the digits of number in base radix to result, so result should start empty. For
    /// example, 255 in base 16 gives "FF", and 16 gives "10". Zero gives "0".
    /// </summary>
    public static void numConvertToString(int number, ref string result, int radix)
    {
        // Each level prepends its lowest digit and recurses while the quotient still has two or
        // more digits: 256 in base 16 gives "0", then 16 recurses to "10", for "100".
        int digit = number % radix;
        result = digits[digit] + result;
        int quotient = number / radix;
        if (quotient >= radix)
        {
            numConvertToString(quotient, ref result, radix);
        }
        else
        {
            if (quotient > 0)
            {
                result = digits[quotient] + result;
            }
        }
    }

    /// <summary>
    /// Parses case-insensitively with the same digit table, e.g. "ff" in base 16 is 15*16 + 15 =
    /// 255. A character not in the table throws inside the try, so the result is 0, as it is for an
    /// empty string.
    /// </summary>
    public static int stringConvertToNumber(string source, int radix)
    {
        char[] chars = source.ToCharArray();
        int total = 0;
        try
        {
            for (int i = 0; i < chars.Length; i++)
            {
                string value = chars[i].ToString().ToUpper();
                int digit = System.Array.IndexOf(digits, value);
                if (digit >= 0)
                {
                    // Positional weight of this digit: radix raised to the number of digits after
                    // it.
                    double weight = System.Math.Pow(radix, System.Convert.ToDouble(chars.Length - i - 1));
                    // Convert.ToInt32 throws OverflowException once the weight passes int range,
                    // and that is also caught and returned as 0.
                    total += digit * System.Convert.ToInt32(weight);
                }
                else
                {
                    throw new Exception();
                }
            }
        }
        catch (Exception ex)
        {
            string message = ex.ToString();
            Debug.Log("stringConvertToNumber error : " + message);
            return 0;
        }
        return total;
    }

    public static string readStringFromFile(string path)
    {
        Debug.Log("read from file : " + path);
        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(path, Encoding.UTF8))
        {
            return streamReader.ReadToEnd();
        }
    }

    public static long getCurrentTime()
    {
        DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));//当地时区
        DateTime now = DateTime.Now;
        // Both times are local, so this counts milliseconds since the Unix epoch as shifted into
        // the local zone, rounded with halves away from zero.
        return (long)System.Math.Round((now - epoch).TotalMilliseconds, System.MidpointRounding.AwayFromZero);
    }

    public static void AddButtonEvent(this UnityEngine.UI.Button btn, BasicFunc.ButtonClickFunc func )
    {
        // The lambda captures btn so func receives the button that fired; each call adds another
        // listener, so calling twice runs func twice per click.
        btn.onClick.AddListener( () =>
        {
            func(btn);
        });
    }


    /// <summary>
    /// Its 36 entries limit radix to 36, and its upper-case letters are why stringConvertToNumber
    /// upper-cases each character.
    /// </summary>
    private static string[] digits = new string[]{
        "0",
        "1",
        "2",
        "3",
        "4",
        "5",
        "6",
        "7",
        "8",
        "9",
        "A",
        "B",
        "C",
        "D",
        "E",
        "F",
        "G",
        "H",
        "I",
        "J",
        "K",
        "L",
        "M",
        "N",
        "O",
        "P",
        "Q",
        "R",
        "S",
        "T",
        "U",
        "V",
        "W",
        "X",
        "Y",
        "Z"
        };

    public static double clamp( double value, double min, double max )
    {
        // Unlike Clamp<T>, bounds are not swapped: with min > max the result is always max, e.g.
        // clamp(5, 10, 0) gives 0.
        return System.Math.Min( System.Math.Max(value, min), max );
    }

    public static string getSongMoveSource(string songId, int coachNumber)
    {
        // e.g. songId "abc" and coachNumber 2 give "SongData/abc/moves/abc_moves2.json".
        return string.Format("{0}{1}/moves/{2}_moves{3}.json", "SongData/", songId, songId, coachNumber);
    }

    public static string getSongClassfierSource(string songId, string moveName)
    {
        return string.Format("{0}{1}/classifiers_WIIU/{2}.msm", "SongData/", songId, moveName);
    }

    public static int Random(int n)
    {
        // UnityEngine.Random.value can be exactly 1, so the small subtraction keeps the result
        // below n; for n = 4 results run from 0 to 3.
        return (int)((UnityEngine.Random.value - 0.000001) * n);
    }
    
    public static string GetGameModeToString()
    {
        return "JDM";
    }

    /// <summary>
    /// For 1 to 7 items, offsets one unit apart and centred on zero, e.g. 4 gives -1.5, -0.5, 0.5,
    /// 1.5.
    /// </summary>
    private static Dictionary<int, float[]> DisplacementData = new Dictionary<int, float[]> {
        { 1, new float[] {0.0f} },
        { 2, new float[] {-0.5f, 0.5f} },
        { 3, new float[] {-1.0f, 0.0f, 1.0f} },
        { 4, new float[] {-1.5f, -0.5f, 0.5f, 1.5f} },
        { 5, new float[] {-2.0f, -1.0f, 0.0f, 1.0f, 2.0f} },
        { 6, new float[] {-2.5f, -1.5f, -0.5f, 0.5f, 1.5f, 2.5f} },
        { 7, new float[] {-3.0f, -2.0f, -1.0f, 0.0f, 1.0f, 2.0f, 3.0f} }
    };

    public static float[] GetRelevantDisplacementData(int relevantIndex)
    {
        // A count outside 1 to 7 throws KeyNotFoundException from the indexer.
        return DisplacementData[relevantIndex];
    }

    public static double NextDouble(System.Random random, double minValue, double maxValue)
    {
        // Scales NextDouble's [0, 1) range onto [minValue, maxValue): 0.5 with 2 and 5 gives 3.5.
        return (random.NextDouble() * (maxValue - minValue)) + minValue;
    }

}
