using System;
using System.Collections.Generic;
using System.IO;
using BehaviorCraft2.Planning;
using BehaviorCraft2.Planning.Utils;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;
using Xunit;

namespace BehaviorCraft2Tests
{
    public class PlanningTests
    {
        private BehaviorTreeLoader trees;
        private PlanningBehaviorTreeLoader planning;

        public PlanningTests()
        {
            TestGame.Reset();
            trees = new BehaviorTreeLoader(BehaviorTreeTests.DataFile("trees.bth"), new TestGame());
            planning = new PlanningBehaviorTreeLoader(BehaviorTreeTests.DataFile("planning.xml"), new TestPlanning());
        }

        private Planner NewPlanner(bool useDiscounted)
        {
            return new Planner(planning.Goals, trees, planning.Library, useDiscounted, false);
        }

        // A tree whose blackboard holds the Planner, as a game runs a PlanningNode.
        private BehaviorTree PlanningTree(string goal, string board)
        {
            BlackBoard.NewBehaviorTreeBlackBoard(board);
            BlackBoard.WriteValueOnBlackBoard(board, "Planner", NewPlanner(false));
            return new BehaviorTree(new PlanningNode(planning.GetGoalByName(goal)), board);
        }

        [Theory]
        [InlineData("BeWarm", NodeStatus.Succeeded, "GetWood,MakeFire")]
        [InlineData("BeClean", NodeStatus.Failed, "Wash")]
        [InlineData("Fly", NodeStatus.Failed, "")]
        public void PlanningNodePlansAndRunsItsPlan(string goal, NodeStatus expected, string ran)
        {
            BehaviorTree tree = PlanningTree(goal, goal + "Test");

            Assert.Equal(expected, BehaviorTreeTests.Run(tree));
            Assert.Equal(ran, string.Join(",", TestGame.Ran));
            BlackBoard.EraseBlackBoard(goal + "Test");
        }
    }
}
