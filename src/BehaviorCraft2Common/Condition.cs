/*
 * Declares an abstract condition node type built on ZeroChildNode.
 */
namespace BehaviorCraft2Common
{
    public abstract class Condition : ZeroChildNode
    {
        /// <summary>
        /// Only derived classes can call this constructor.
        /// </summary>
        protected Condition() { }
    }
}
