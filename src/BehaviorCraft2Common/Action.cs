using System;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// Action returns the use defined value back to the behavior tree. 
    /// Meaning, when ticking dance, you might have the method for dancing return as succeeded or failed dependency on input.
    /// This is defined inside the script. 
    /// 
    /// </summary>
    public abstract class Action : ZeroChildNode
    {
        /// <summary>
        /// Leaves have no children, so clearing only returns the status to Initialized for the next
        /// run.
        /// </summary>
        public override void Clear()
        {
            status = NodeStatus.Initialized;
        }
    }
}
