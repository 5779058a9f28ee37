namespace WelsaRix
{
    /// <summary>
    /// The search filters; a song's filterValue holds every filter it passes.
    /// </summary>
    [System.Flags]
    public enum FilterValueType
    {
        NoFilter = 0,
        Never_Played = 1,
        Near_Reward = 2,
    }
}
