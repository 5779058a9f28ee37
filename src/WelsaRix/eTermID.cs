namespace WelsaRix
{
    /// <summary>
    /// Localization ids of the home and loading screens' messages (the texts are in
    /// Resources/Localization).
    /// </summary>
    public enum eTermID
    {
        TERM_JD_WORKING_CHROMECAST_POPUP = 4101,
        TERM_JD_PREFETCH_PLAY = 4102,
        TERM_JD4_NOTIF_LOWSTORAGE_TITLE = 4103,
        TERM_JD4_NOTIF_LOWSTORAGE_DESC = 4104,
    }
}
