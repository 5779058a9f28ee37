namespace WelsaRix
{
    /// <summary>
    /// The song tag pictures of LobbyView, by their index in its sprite list.
    /// </summary>
    public enum SongIconSprite
    {
        Free = 0,
        ComPremium = 1,
    }
}
