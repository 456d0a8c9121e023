using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// The probability selector behaves like the selector.
    /// The difference is that the Selector walks through its children sequentially from first to last, but the ProbabilitySelector
    /// selects its children randomly from a probability distribution.
    /// </summary>
    public class ProbabilitySelector : Selector
    {
        // The nodes that are compared to for selection.
        private Node selected;

        // Key value pairs contains the probability from 0 - 1 and the node.
        public ProbabilitySelector(params KeyValuePair<double, Node>[] nodes)
                        : base(new Node[0])
        {
            // Filled in pairs, so probabilities[i] always belongs to children[i]; SelectNode walks
            // both by the same index.
            foreach (var pair in nodes)
            {
                children.Add(pair.Value);
                probabilities.Add(pair.Key);
            }
        }
        
        // List of probabilities.
        private List<double> probabilities = new List<double>();
        
        // List of attempted child nodes.
        private List<Node> attempted = new List<Node>();

        // One generator for all picks, so picks made within the same millisecond differ.
        private Random random = new Random();

        /// <summary>
        /// The ProbabilitySelector ticks when a failure occurs. - not selected the node but moves on to another node.
        /// </summary>
        public override void Execute()
        {
            // If the node is in its initialized status, it must be switched to enter
            // the execution.
            if (status == NodeStatus.Initialized)
                status = NodeStatus.Active;

            // Executes as long the node has not been attempted.
            while (attempted.Count <= children.Count)
            {
                // Selects a node
                if (selected == null || selected.Status == NodeStatus.Failed ||
                        selected.Status == NodeStatus.Exception || selected.Status == NodeStatus.Interrupted)
                    selected = SelectNode();

                // If a selected node is set, execute this node
                if (selected != null && !attempted.Contains(selected))
                {
                    // A child that has already ended is not run again; only its status is read.
                    if (selected.Status == NodeStatus.Initialized ||
                            selected.Status == NodeStatus.Active)
                        selected.Execute();

                    // If the selected node is succeeded, the node will switch to succeeded
                    if (selected.Status == NodeStatus.Succeeded)
                    {
                        status = NodeStatus.Succeeded;

                        return;
                    }
                    // If the selected node is active, or back to Initialized to run again on the next tick,
                    // will remain in this state
                    else if (selected.Status == NodeStatus.Active || selected.Status == NodeStatus.Initialized)
                    {
                        // selected is kept, so the next tick continues with the same child.
                        return;
                    }
                    // If the selected node has failed, choose another child node
                    else if (selected.Status == NodeStatus.Failed ||
                                selected.Status == NodeStatus.Exception || selected.Status == NodeStatus.Interrupted)
                    {
                        // Recorded so it is never executed again in this run; a later draw landing
                        // on it is skipped and the loop draws again.
                        attempted.Add(selected);
                    }
                }

                // if all no nodes are success. the probability selector fails
                if (attempted.Count == children.Count)
                {
                    status = NodeStatus.Failed;

                    return;
                }
            }
        }

        /// <summary>
        /// Methods that selects a node based on the probabilities.
        /// If all nodes are selected the method returns null.
        /// </summary>
        /// <returns></returns>
        private Node SelectNode()
        {
            // Null once every child has failed, so no further draw is made.
            if (attempted.Count == children.Count)
                return null;

            int selIndex = 0, leftSide = 0;
            // Probabilities are scaled to millionths and summed as running bounds. With 0.25 and
            // 0.75 the bounds are 250000 and 1000000: a draw of 300000 exceeds 250000, leftSide
            // becomes 250000, and 300000 is not above 750000 + 250000, so children[1] is chosen.
            int selector = random.Next(0, 1000000);

            // Runs through nodelist to find probabilities.
            while (selector > (int)(probabilities[selIndex] * 1000000) + leftSide)
            {
                leftSide += (int)(probabilities[selIndex] * 1000000);
                selIndex++;
            }
            return children[selIndex];
        }

        /// <summary>
        /// This methods clears this node and clears all child nodes as well.
        /// </summary>
        public override void Clear()
        {
            // attempted and selected are reset with the children so the next run draws from all
            // children again.
            attempted.Clear();
            foreach (Node n in children)
            {
                n.Clear();
            }

            status = NodeStatus.Initialized;
            selected = null;
        }

        public override void SetParentTree(BehaviorTree tree)
        {
            base.SetParentTree(tree);
            foreach (Node n in children)
            {
                n.SetParentTree(tree);
            }
        }
    }
}
