namespace WelsaRix
{
    /// <summary>
    /// How a download ended, or that it is still going, as DownloadManager reports it to the
    /// download's callback.
    /// </summary>
    public enum DownloadState
    {
        InFlight,
        End,
        Error,
        Fail,
    }
}
