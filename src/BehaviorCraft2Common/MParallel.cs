namespace BehaviorCraft2Common
{
    /// <summary>
    /// The MParallel class implements an even more relaxed version of the Parallel node.
    /// For this implementation, only a minimum number of child nodes need to signal successful evaluation.
    /// </summary>
    public class MParallel : Parallel
    {
        // minimum number of children to succeed.
        private int minSucces;


        // Constructor. Takes the number of children specifed succesful evaluation, and the nodes.
        public MParallel(int minSucces, params Node[] nodes)
            : base(nodes)
        {
            this.minSucces = minSucces;
        }

        /// <summary>
        /// Execution iteration.
        /// </summary>
        public override void Execute()
        {
            if (status == NodeStatus.Initialized)
                status = NodeStatus.Active;

            bool anyActive = false;

            // Every unfinished child is ticked on each call, not only the first one.
            foreach (Node child in children)
            {
                if (child.Status == NodeStatus.Initialized || child.Status == NodeStatus.Active)
                {
                    anyActive = true;
                    child.Execute();
                }
            }

            // The result is only decided on a call where no child was unfinished at the start. If
            // the last child finishes during this call, the node turns final on the next Execute.
            if (!anyActive)
            {
                int successes = 0;
                for (int i = 0; i < children.Count; i++)
                {
                    if (children[i].Status == NodeStatus.Succeeded)
                        successes++;
                }
                
                // With 3 children and minSucces 2, two successes are enough. A minSucces of 0 or
                // less always succeeds.
                if (successes >= minSucces)
                    status = NodeStatus.Succeeded;
                else
                    status = NodeStatus.Failed;
            }
        }


        /// <summary>
        /// Parent that sets the parent tree of the children.
        /// </summary>
        /// <param name="tree"></param>
        public override void SetParentTree(BehaviorTree tree)
        {
            base.SetParentTree(tree);
            // The children get the same tree so that they read its blackboard.
            foreach (Node child in children)
            {
                child.SetParentTree(tree);
            }
        }
    }
}
