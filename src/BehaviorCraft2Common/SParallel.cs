using BehaviorCraft2Common.Utils;
using System;
using System.Collections.Generic;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// This class provides a parallel implementation of Parallels.
    /// The difference compared to the regular parallel is that not all nodes are required to succeed in order for the SParallel node
    /// to succeed.
    /// Each bool key value pair has a bool that sets whether this node is require to succeed or whether it is just ignored until it is evaluated.
    /// It still needs to be evaluated in order to pass the barrier.
    /// </summary>
    public class SParallel : Parallel
    {
        // Whether each child is required to succeed.
        private List<bool> mustSucceed = new List<bool>();

        // Creates the new SParallel node. Takes a Dictiionary with key value pair of nodes and bools.
        public SParallel(params KeyValuePair<Node, bool>[] nodes)
            :base()
        {
            this.status = NodeStatus.Initialized;
            // children and mustSucceed are filled in step, so mustSucceed[i] is the flag for
            // children[i]; Execute reads them by the same index.
            foreach (var pair in nodes)
            {
                children.Add(pair.Key);
                mustSucceed.Add(pair.Value);
            }

            for (int i = 0; i < nodes.Length; i++)
            {
                children[i] = nodes[i].Key;
                mustSucceed[i] = nodes[i].Value;
            }
        }

        public override void Execute()
        {
            if (status == NodeStatus.Initialized)
                status = NodeStatus.Active;

            bool anyActive = false;

            

            foreach (Node child in children)
            {
                // Every unfinished child is ticked on each call, required or not.
                if (child.Status == NodeStatus.Initialized || child.Status == NodeStatus.Active)
                {
                    anyActive = true;
                    child.Execute();
                }
            }

            // Barrier: the result is set only on a call where no child was ticked, so optional
            // children must also finish first.
            if (!anyActive)
            {
                bool allSucceeded = true;
                for (int i = 0; i < children.Count; i++)
                {
                    // Only flagged children can fail the node. With flags True#False, a failing
                    // second child and a succeeding first still give Succeeded.
                    if (mustSucceed[i] &&
                        (children[i].Status == NodeStatus.Failed || 
                        children[i].Status == NodeStatus.Exception || children[i].Status == NodeStatus.Interrupted))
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
