namespace BehaviorCraft2Common
{
    /// <summary>
    /// Runs until a failed is returned, then fails. 
    /// 
    /// Executes children sequentially and in the following way:
    /// 1. When a node executes, status is changed to Process
    /// 2. Once a child returns true, the next child is executed.
    ///    Once all children succeeds, Sequence succeeds
    /// 3. True children are skipped.
    /// 4. If a child returns false, the sequence stops and returns false.
    ///    A child that ends in Exception or Interrupted stops it with that status.
    /// </summary>
    public class Sequence : MultiChildNode
    {
        /// <summary>
        /// Iterator
        /// </summary>
        int i;

        // Intializes the iterator to 0 - first element in the tree.
        public Sequence(params Node[] nodes) : base(nodes)
        {
            this.status = NodeStatus.Initialized;
            this.i = 0;
        }

        /// <summary>
        /// Runs the execution (Update)
        /// </summary>
        public override void Execute()
        {           
            
            if (status == NodeStatus.Initialized)
                status = NodeStatus.Active;

            while (hasMoreNodes(i))
            {
                // A child runs only when the status last read was Initialized or Active. Since
                // currentResult starts as Succeeded, after a success the next child's status is
                // read first and the loop then comes round to run it.
                if ((currentResult == NodeStatus.Active) || (currentResult == NodeStatus.Initialized))
                {
                    children[i].Execute();
                    // A child that went back to Initialized runs again on the next tick.
                    if (children[i].Status == NodeStatus.Initialized)
                        return;
                }
                
                currentResult = children[i].Status;

                if (currentResult == NodeStatus.Failed || currentResult == NodeStatus.Exception ||
                        currentResult == NodeStatus.Interrupted)
                {
                    // The child's own status is passed up, so Exception and Interrupted are not
                    // turned into Failed.
                    status = currentResult;
                    return;
                }
                else if (currentResult == NodeStatus.Active)
                {
                    // i is kept, so the next tick resumes at the same child.
                    return;
                }
                else if (currentResult == NodeStatus.Succeeded)
                {
                    
                    i++;
                }
            }
            
            // Reached once i passes the last child; a Sequence with no children succeeds on its
            // first tick.
            this.status = NodeStatus.Succeeded;
        }

        public override void Clear()
        {
            i = 0;
            foreach (Node n in children)
            {
                n.Clear();
            }
            status = NodeStatus.Initialized;
        }

        /// <summary>
        /// Last::Condition.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool hasMoreNodes(int index)
        {
            // True for valid positions: with 3 children, 0 to 2 but not 3.
            if (this.children.Count >= index + 1)
                return true;

            return false;
        }

        // Default NodeStatus is Succeed.
        private NodeStatus currentResult = NodeStatus.Succeeded;

        public override void SetParentTree(BehaviorTree tree)
        {
            base.SetParentTree(tree);
            foreach (Node child in children)
            {
                child.SetParentTree(tree);
            }
        }
    }
}
