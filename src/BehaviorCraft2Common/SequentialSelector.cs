using System;
using System.Linq;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// A sequential selector is a sequential node that is based on a selection of nodes. This means that the sequential selector
    /// selects one node at a time. If the node succeeds - it will not tick the next node. Instead it will return success. If
    /// the node fails, it will move on the next node in line. Not until all children nodes fail does the sequential selector
    /// fail.
    /// </summary>
    public class SequentialSelector : Selector
    {
        
        // Iterator
        int i;

        public SequentialSelector(params Node[] nodes)
            : base(nodes)
        {
            i = 0;
        }

        public override void Execute()
        {

            if (status == NodeStatus.Initialized)
                status = NodeStatus.Active; 
            
            // i only moves forward until Clear, so children that failed are not ticked again in
            // this run.
            while (i < (children.Count))
            {
                if (children[i].Status == NodeStatus.Active || children[i].Status == NodeStatus.Initialized)
                {
                    children[i].Execute();
                }

                if (children[i].Status == NodeStatus.Succeeded)
                {
                    status = NodeStatus.Succeeded;
                    return;
                }
                else if (children[i].Status == NodeStatus.Failed || children[i].Status == NodeStatus.Exception ||
                        children[i].Status == NodeStatus.Interrupted)
                {
                    // The next child is tried within the same tick, not on the next one.
                    i++;
                }
                else if (children[i].Status == NodeStatus.Active || children[i].Status == NodeStatus.Initialized)
                {
                    // Still running, or back to Initialized to run again on the next tick.
                    return;
                }
            }
            // Reached when every child has failed, or at once when there are no children.
            status = NodeStatus.Failed;
        }

        public override void Clear()
        {
            // Rewinding i lets the next run start again from the first child.
            i = 0;
            foreach (Node node in children)
            {
                node.Clear();
            }
            status = NodeStatus.Initialized;
        }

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
