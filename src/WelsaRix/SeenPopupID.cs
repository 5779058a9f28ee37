namespace WelsaRix
{
    /// <summary>
    /// The popups whose display the client reports to the server (popupDisplayedOnClient); the
    /// name is sent as text.
    /// </summary>
    public enum SeenPopupID
    {
    }
}
