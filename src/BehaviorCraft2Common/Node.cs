namespace BehaviorCraft2Common
{
    /// <summary>
    /// Base class for all nodes in the system.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// This is null until SetParentTree runs; BehaviorTree sets it on its root when the tree is
        /// constructed.
        /// </summary>
        protected BehaviorTree parentTree;

        /// <summary>
        /// Only subclasses set this field; the public Status property is read-only.
        /// </summary>
        protected NodeStatus status;

        /// <summary>
        /// Node execution method. 
        /// 
        /// When an update on the behavior tree occurs, ExecuteNode runs through the behavior tree starting at the root and descending into the three
        /// </summary>
        public abstract void Execute();
        
        /// <summary>
        /// Clears the status fields to initialized and evaluate their childen as being able to be executed again
        /// </summary>
        public abstract void Clear();

        public NodeStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Retrieves the parent behavior tree for this node.
        /// The parent tree contains blackboard infomation that might be necessary to access.
        /// </summary>
        /// <returns></returns>
        public BehaviorTree GetParentTree()
        {
            return parentTree;
        }

        // Set the root tree of this node
        public virtual void SetParentTree(BehaviorTree tree)
        {
            // Only this node is set here; the overrides in Decorator and MParallel pass the tree
            // down to their children.
            parentTree = tree;
        }

    }
}
