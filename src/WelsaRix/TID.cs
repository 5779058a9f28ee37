namespace WelsaRix
{
    /// <summary>
    /// Localization ids named in code (the texts are in Resources/Localization).
    /// </summary>
    public enum TID
    {
        JD_NET_YouAreTheSlave = 4001,
        COM_DISCOVERPREMIUM_PPP = 4002,
        GEN_SeeOtherSongs_Button = 4003,
        GEN_LearnMore = 4004,
    }
}
