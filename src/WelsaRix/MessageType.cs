namespace WelsaRix
{
    /// <summary>
    /// What a queued ConnectionManager event carries: the connect outcome, a server message, a
    /// message to send, or the loss of the link.
    /// </summary>
    public enum MessageType
    {
        CONNECT_HANDLER,
        SERVER_MESSAGE,
        SEND_TO_SEVER,
        DISCONNECT_FROM_SERVER,
    }
}
