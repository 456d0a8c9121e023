namespace BehaviorCraft2Common
{
    /// <summary>
    /// Parallel nodes specifies a dependency between nodes. Each node waits until the
    /// dependency is succeed or failed, until it is done.
    /// </summary>
    public abstract class Parallel : MultiChildNode
    {
        /// <summary>
        /// Initialize the parallel and the parent MultiChildNode with the array of nodes.
        /// </summary>
        /// <param name="nodes"></param>
        public Parallel(params Node[] nodes)
            : base(nodes)
        {
        }

        /// <summary>
        /// Clears all nodes
        /// </summary>
        public override void Clear()
        {
            // Children are reset before this node, so the whole subtree is Initialized again and
            // the next tick starts every child anew.
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Clear();
            }
            status = NodeStatus.Initialized;
        }
    }
}
