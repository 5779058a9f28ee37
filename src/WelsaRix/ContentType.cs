namespace WelsaRix
{
    /// <summary>
    /// What a download brings: a song bundle, an avatar, a song's big cover, or anything else.
    /// </summary>
    public enum ContentType
    {
        Other,
        Song,
        Avatar,
        BigCover,
    }
}
