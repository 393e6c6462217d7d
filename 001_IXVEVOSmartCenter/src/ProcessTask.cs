namespace ixvevo.SmartCenter
{
    /// <summary>
    /// Handles one item of a SmartQueueBackgroundProcessor; setting bTryAgain puts the item back at
    /// the end of the queue.
    /// </summary>
    public delegate bool ProcessTask<T>(T data, out bool bTryAgain);
}
