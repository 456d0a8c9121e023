using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// The behavior tree is not a graph with vertecies and edges but more like a hirachical tree. The outcome is the same: The behavior tree formular in general computer science consists
    /// of a tree structure that has a root node, that can have any number of children, and these children can have any number of children and so on.
    /// 
    /// Ticking the tree (Updating) means starting the execution on the root node. Action nodes are the leaves (nodes with no childs). On these nodes the behavior tree calls the internal methods in the node.
    /// An action node can have different values: Initialized, Active, Succeeded, Failed and Exception. After ticking the behavior tree it returns with a root node, that have one of the return values from the other nodes.
    /// </summary>
    public class BehaviorTree
    {

        private NodeStatus status;
       

        private string blackBoardName;

        /// <summary>
        /// Constructor.
        /// Takes a Blackboards implemented by string. Noteworthy that this implementation of a blackboard is crude.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="BlackBoardName"></param>
        public BehaviorTree(Node root, string BlackBoardName)
        {
            Construct(root, BlackBoardName);
        }

        /// <summary>
        /// Constructor. Create a behavior tree with only the root node defined.
        /// </summary>
        /// <param name="root"></param>
        public BehaviorTree(Node root)
        {
            // Without a name, BlackBoardName must be set before any node reads the blackboard
            // through this tree.
            Construct(root, "");
        }

        /// <summary>
        /// Runs the construction of the behavior tree.
        /// </summary>
        /// <param name="root"></param>
        /// <param name="BlackBoardName"></param>
        private void Construct(Node root, string BlackBoardName)
        {
            status = NodeStatus.Initialized;
            this.root = root;
            // Decorator and MParallel pass this tree down to their children, so those nodes can
            // reach BlackBoardName through GetParentTree.
            this.root.SetParentTree(this);
            blackBoardName = BlackBoardName;
        }

        /// <summary>
        /// Executes the tree - Evaluates it on the fly.
        /// </summary>
        public void Execute()
        {
            // The tree reports Active from its first Execute until the root reaches a final
            // status.
            if (status == NodeStatus.Initialized)
            {
                status = NodeStatus.Active;
            }
            
            // A root that has already finished is not executed again; Clear is needed to run it
            // again.
            if (root.Status == NodeStatus.Active || root.Status == NodeStatus.Initialized)
            {
                root.Execute();
            }

            // Only a final root status is copied, so the tree stays Active while the root is
            // Initialized or Active.
            if (root.Status != NodeStatus.Active && root.Status != NodeStatus.Initialized)
            {
                status = root.Status;
            }
        }


        /// <summary>
        /// Clears the nodes
        /// </summary>
        public void Clear()
        {
            // Clear resets the tree's own status and leaves the nodes below to the root's Clear.
            status = NodeStatus.Initialized;
            root.Clear();
        }

        /// <summary>
        /// Gets the Status of the behavior tree.
        /// </summary>
        /// <returns></returns>
        public NodeStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Gets and sets the Blackboard name. This tells the behavior tree where to look for blackboard values to evaluate.
        /// </summary>
        public string BlackBoardName { get { return blackBoardName; } set { blackBoardName = value; } }

        // Holds the root node
        private Node root = null;

        // Currently executing nodes. (nodes that return Active). Experimental. Cache used previously to avoid having to clear the entite behavior tree.
        private List<Node> currentlyExecuting = new List<Node>();

    }
}
