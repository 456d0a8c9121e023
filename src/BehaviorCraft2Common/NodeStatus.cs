namespace BehaviorCraft2Common
{
    /// <summary>
    /// Collection of possible statuses a Task is currently in.
    /// </summary>
    public enum NodeStatus
    {
        /// <summary>
        /// Listed first, so a default NodeStatus value is Initialized.
        /// </summary>
        Initialized,
        Active,
        Succeeded,
        Failed,
        Exception,
        Interrupted
    }
}
