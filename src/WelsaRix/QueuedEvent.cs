namespace WelsaRix
{
    /// <summary>
    /// An analytics event waiting for DNAManager's session (its queue is declared but not used).
    /// </summary>
    public class QueuedEvent
    {
    }
}
