/// <summary>
/// A move's rating, in the order the scoring engine gives it: 0 bad to 4 for a gold move's best.
/// </summary>
public enum DanceRatingType
{
    MISS = 0,
    OK = 1,
    GOOD = 2,
    PERFECT = 3,
    YEAH = 4,
}
