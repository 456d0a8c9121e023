using BehaviorCraft2Common.Utils;
using System;

namespace BehaviorCraft2Common
{
    /// <summary>
    /// The link node has the ability to reference to another behavior tree.
    /// Ticking this node means ticking the link behavior tree that is associated to this node.
    /// </summary>
    public class Link : ZeroChildNode
    {
        /// <summary>
        /// Constructor. It's possible to input the reference as either a string or a BehaviorTree directly
        /// </summary>
        /// <param name="subTree"></param>
        public Link(BehaviorTree subTree)
            : base()
        {
            this.subTree = subTree;
        }

        /// <summary>
        /// Constructor. It's possible to input the reference as either a string or a BehaviorTree directly
        /// </summary>
        /// <param name="name"></param>
        public Link(string name, BehaviorTreeLoader loader)
            : base()
        {
            // A name-based link needs a non-empty name, because the tree is fetched by that name
            // on the first Execute.
            if (name.Trim() == "")
                throw new Exception("No bt name given");

            this.name = name;
            this.loader = loader;
            this.status = NodeStatus.Initialized;
        }

        /// <summary>
        /// This methods clears the status of this node and the linked behavior tree, setting them back to initialized.
        /// </summary>
        public override void Clear()
        {
            // A link whose tree was never loaded has nothing to clear and keeps its status.
            if (subTree != null)
            {
                subTree.Clear();
                status = NodeStatus.Initialized;
            }
        }

        public override void Execute()
        {
            // The linked tree is loaded on the first Execute and then kept for later ticks.
            if (subTree == null && name != "")
            {
                try
                {
                    subTree = loader.GetBehaviorTree(name);
                }
                catch(Exception e)
                {
                    throw e;
                }
            }

            if (status == NodeStatus.Initialized || status == NodeStatus.Active)
            {
                // The linked tree always reads the calling tree's blackboard, so a shared subtree
                // follows whichever tree runs it.
                if (subTree.BlackBoardName != parentTree.BlackBoardName)
                    subTree.BlackBoardName = parentTree.BlackBoardName;
                subTree.Execute();
                // The link stays Active while the linked tree is Active and finishes with the same
                // final status.
                status = subTree.Status;
            }
        }

        // Link to behavior tree
        private BehaviorTree subTree = null;

        // Behavior tree name
        private string name = "";

        // The loader
        private BehaviorTreeLoader loader = null;
    }
}
