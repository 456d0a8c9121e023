using System;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a leaf node that implements the BehaviorCraftPlanning. Returns failure if no plan can be made or if plan is 
    /// invalidated (due to nondeterministic actions or that those actions failed). 
    /// </summary>
    public class PlanningNode : ZeroChildNode
    {
        //The goal we are trying to satisfy with this node.
        private Goal goal;

        //The planner. Will create a virtual BT that will be executed.
        Planner planner;

        //The virtual BT
        private BehaviorTree virtualBehaviorTree;

        //The number of times we have checked the goal for satisfation 
        private int replans;

        /// <summary>
        /// Creates a new PlanningNode with the associated goal.
        /// </summary>
        /// <param name="goal"></param>
        public PlanningNode(Goal goal)
        {
            this.goal = goal;
        }

        /// <summary>
        /// Executes the virtual BT, and returns failure if it fails or the goal is not satisfied after plan execution.
        /// </summary>
        public override void Execute()
        {
            //Start replanning if the we are reaching the execution for the first time.
            if (this.status == NodeStatus.Initialized)
            {
                this.status = NodeStatus.Active;
                // The planner is read from the tree's blackboard under "Planner" each time the
                // node starts or restarts.
                planner = BlackBoard.GetValueFromBlackBoard<Planner>(this.parentTree.BlackBoardName, "Planner");
                try
                {
                    // A planning exception is swallowed here. virtualBehaviorTree then stays null
                    // and the node fails below. Plan also returns null when the goal's
                    // precondition already holds, which ends here as Failed as well.
                    virtualBehaviorTree = planner.Plan(this.goal);
                }
                catch (Exception)
                {
                    //We could not plan to achieve the node.
                }
                
                if (virtualBehaviorTree == null) //If a plan was not available, set to fail
                {
                    this.status = NodeStatus.Failed;
                    return;
                }
                else
                {
                    // The virtual tree shares the parent's blackboard, so its leaves read and
                    // write the same values.
                    virtualBehaviorTree.BlackBoardName = this.parentTree.BlackBoardName;
                }
            }

            virtualBehaviorTree.Execute();

            //Set status depnding on if the virtual tree is running or finished (success or failure).
            if(virtualBehaviorTree.Status == NodeStatus.Active)
            {
                //No state change yet, the virtual tree is still running.
            }
            else if (virtualBehaviorTree.Status == NodeStatus.Failed)
            {
                //The plan failed execution (took too long, aka idle loops) can retry on next execution.
                BlackBoard.WriteValueOnBlackBoard(this.parentTree.BlackBoardName, this.goal.Name + "Replans", ++replans);
                // Going back to Initialized with no tree makes the next Execute plan again from a
                // freshly built state. The replan count is kept and published as the goal name
                // followed by "Replans".
                this.status = NodeStatus.Initialized;
                this.virtualBehaviorTree = null;
            }
            else if (virtualBehaviorTree.Status == NodeStatus.Interrupted)
            {
                this.status = NodeStatus.Interrupted;
            }
            else //If we finished the plan
            {
                // A finished plan succeeds only if the goal holds afterwards, because actions may
                // not have had their planned effects.
                if (goal.Satisfied())
                    this.status = NodeStatus.Succeeded;
                else
                    this.status = NodeStatus.Failed;
            }
            
        }

        public override void Clear()
        {
            this.status = NodeStatus.Initialized;
            this.virtualBehaviorTree = null;
            // Clear is the only place the replan count goes back to zero.
            this.replans = 0;
        }
    }
}
