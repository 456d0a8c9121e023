namespace BehaviorCraft2Common
{
    /// <summary>
    /// Decorator node.
    /// 
    /// You can extend the functionality of actions and conditions using decorators.
    /// 
    /// A decorator with a single child:
    /// 
    /// - validates the return value of its child
    /// - keeps running its child until the return value is false
    /// - applies no changes to its child's return value
    /// </summary>
    public abstract class Decorator : OneChildNode
    {
        // Creating the decorator node.
        public Decorator(Node child)
            : base(child)
        {
        }

        public override void SetParentTree(BehaviorTree tree)
        {
            base.SetParentTree(tree);

            if (child != null)
            {
                // Passing the tree down lets the child and its subtree read the same blackboard
                // name as this decorator.
                child.SetParentTree(tree);
            }

        }

        public override void Clear()
        {
            // Only the child is cleared; this node's own status is left as it was.
            if (child != null)
            {
                child.Clear();
            }
        }
    }
}
