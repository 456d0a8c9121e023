namespace BehaviorCraft2Common
{
    /// <summary>
    /// The selector simulate a selection node. Is requires all of its children to return failed in order to fail, and
    /// succeeds if any of its children its succeeds.
    /// </summary>
    public abstract class Selector : MultiChildNode
    {
        /// <summary>
        /// Constructor. Takes params of nodes.
        /// </summary>
        /// <param name="children"></param>
        public Selector(params Node[] nodes)
            : base(nodes)
        {
        }

        /// <summary>
        /// Only the children are reset here; this node's own status is not changed.
        /// </summary>
        public override void Clear()
        {
            foreach (Node n in children)
            {
                n.Clear();
            }
        }
    }
}
