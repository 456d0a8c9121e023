using System.Collections.Generic;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// Node to contain multiple children.
    /// </summary>
    public abstract class MultiChildNode : Node
    {
        // Contains children
        protected List<Node> children;

        /// <summary>
        /// Constructor. Takes params of nodes.
        /// </summary>
        /// <param name="children"></param>
        public MultiChildNode(params Node[] children)
            : base()
        {
            // The params array is copied into a new list, so later changes to the caller's array
            // do not alter the children.
            this.children = new List<Node>();
            foreach (Node n in children)
            {
                this.children.Add(n);
            }
        }
    }
}
