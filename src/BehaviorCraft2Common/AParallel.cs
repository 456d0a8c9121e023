using System;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// The AParallel class is a barrier node.
    /// A barrier defers data processing until a known state has been reached.
    /// 
    /// Ticking works in several steps:
    /// 1. bool anActiveNode is defined, if any node is active. Now the none executed nodes are in a defined state.
    /// 2. The nodes are "synchronized". For each node, respond appropriately with an execution.
    /// 3. Check to see if the nodes have reached the barrier. Nodes that weren't active in the first loop can be ticked 
    /// relative to their barrier by setting anActiveNode to true.
    /// </summary>
    public class AParallel : Parallel
    {
        // Create AParallel Node, all children must return the condition for the parallel node to return.
        public AParallel(params Node[] nodes)
            :base(nodes)
        {

        }

        /// <summary>
        /// Runs the AParallel function. Barrier node :) .
        /// </summary>
        public override void Execute()
        {
            // A fresh node turns Active on its first tick and stays so until the barrier is
            // passed.
            if (status == NodeStatus.Initialized)
                status = NodeStatus.Active;

            bool anyActive = false;

            
            
            foreach (Node child in children)
            {
                // Only unfinished children are ticked; a child that has already ended keeps its
                // status and is not run again until Clear.
                if (child.Status == NodeStatus.Initialized || child.Status == NodeStatus.Active)
                {
                    anyActive = true;
                    child.Execute();
                }
            }

            // The barrier: the result is set only on a call where no child was ticked, so it comes
            // one tick after the last child finishes.
            if (!anyActive)
            {
                bool allSucceeded = true;
                for (int i = 0; i < children.Count; i++)
                {
                    // One child ending Failed, Exception or Interrupted fails the node; otherwise
                    // it succeeds.
                    if (children[i].Status == NodeStatus.Failed ||
                        children[i].Status == NodeStatus.Exception || children[i].Status == NodeStatus.Interrupted)
                    {
                        status = NodeStatus.Failed;
                        return;
                    }
                }
                if (allSucceeded)
                    status = NodeStatus.Succeeded;
                else
                    status = NodeStatus.Exception;
            }
        }

        /// <summary>
        /// Sets the parents tree of the child nodes.
        /// </summary>
        /// <param name="tree"></param>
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
