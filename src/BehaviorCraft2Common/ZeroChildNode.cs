using System;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// Action relates to ZeroChildNode, and has no childs.
    /// The script executes an specific code related to the behavior.
    /// </summary>
    public abstract class ZeroChildNode : Node
    {
    }
}
