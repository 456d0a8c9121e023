namespace BehaviorCraft2Common
{
    /// <summary>
    /// Base class for on child nodes. Only inherited by Decorator.
    /// </summary>
    public abstract class OneChildNode : Node
    {
        // Child node
        protected Node child;

        /// <summary>
        /// Constructor. Takes one child.
        /// </summary> 
        /// <param name="child"></param>
        public OneChildNode(Node child)
            : base()
        {
            // The child may be null; Decorator checks for that before passing calls on to it.
            this.child = child;
        }
    }
}
