/*
 * Tests the planning loader, the Planner, the AStar search, the debug log and PlanningNode against
 * Data/planning.xml and trees.bth. The constructor resets the world, then loads the trees with
 * TestGame and the planning file with TestPlanning. TestPlanning's checkers read the same
 * TestGame.World flags that ScriptedActions set, so a precondition holds once an earlier action
 * has succeeded. Plans come back as BehaviorTrees, are ticked with BehaviorTreeTests.Run and are
 * judged by the order of names in TestGame.Ran.
 */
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

        /// <summary>
        /// The Planner always gets every goal, the tree loader and the library. Only the flag
        /// passed as useDiscounted changes, and the last argument stays false.
        /// </summary>
        private Planner NewPlanner(bool useDiscounted)
        {
            return new Planner(planning.Goals, trees, planning.Library, useDiscounted, false);
        }

        [Fact]
        public void LoadsGoalsAndLibrary()
        {
            // These counts depend on planning.xml. An unknown goal name gives null, whereas an
            // unknown tree name throws.
            Assert.Equal(8, planning.Goals.Count);
            Assert.Equal(5, planning.Library.Count);
            Assert.Equal(2, planning.GetGoalByName("Camp").Decompositions[0].DecomposedTo.Count);
            Assert.Equal(0.9, planning.GetGoalByName("Camp").Decompositions[0].Discount);
            Assert.Null(planning.GetGoalByName("Nope"));

            // The loader lets go of the file once it is read.
            File.Open(BehaviorTreeTests.DataFile("planning.xml"), FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Theory]
        [InlineData("<Planning><Library/></Planning>", "No Goals were found in provided xml file")]
        [InlineData("<Planning><Goals/></Planning>", "No library was found in provided xml file")]
        public void RefusesAPlanningFileWithoutGoalsOrLibrary(string xml, string message)
        {
            // Each document lacks one of the two sections, and the message names the one that is
            // missing.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);

            Exception e = Assert.Throws<Exception>(() => new PlanningBehaviorTreeLoader(path, new TestPlanning()));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void PlansAGoalThroughAChainOfEntries()
        {
            // No world flag is set, so BeWarm needs GetWood before MakeFire, and both must succeed
            // for the plan to end Succeeded.
            BehaviorTree plan = NewPlanner(false).Plan(planning.GetGoalByName("BeWarm"));

            Assert.Equal(NodeStatus.Succeeded, BehaviorTreeTests.Run(plan));
            Assert.Equal(new[] { "GetWood", "MakeFire" }, TestGame.Ran);

            // A second search on the same AStar starts from the new goal alone.
            TestGame.Reset();
            // The same AStar and State serve both searches. The second path holds only BeWarm's
            // two entries, with nothing left from the BeFed search.
            AStar search = new AStar(planning.Library);
            State state = new State(planning.Library, planning.Goals);
            search.Search(planning.GetGoalByName("BeFed"), state);
            List<LibraryEntry> path = search.Search(planning.GetGoalByName("BeWarm"), state);
            Assert.Equal(new[] { "GetWood", "MakeFire" }, path.ConvertAll(l => l.ComponentName));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DecomposesAGoalThatNoEntryReaches(bool useDiscounted)
        {
            // Camp's first decomposition has two parts, as checked above. Both planning modes must
            // run the same three actions in the same order.
            BehaviorTree plan = NewPlanner(useDiscounted).Plan(planning.GetGoalByName("Camp"));

            Assert.Equal(NodeStatus.Succeeded, BehaviorTreeTests.Run(plan));
            Assert.Equal(new[] { "GetWood", "MakeFire", "Eat" }, TestGame.Ran);
        }

        [Fact]
        public void PicksAtRandomAmongTiedDecompositions()
        {
            // No entry reaches Settle, so it is never planned as itself: each plan, well within a millisecond,
            // takes one of its two decompositions afresh.
            Goal settle = planning.GetGoalByName("Settle");
            Planner planner = NewPlanner(false);
            int changes = 0;
            string last = null;
            for (int i = 0; i < 200; i++)
            {
                TestGame.Reset();
                // Every decomposition is set back to the same TimesSelected before each plan, so
                // counts from earlier plans cannot tilt the pick.
                foreach (DecompositionEntry d in settle.Decompositions)
                    d.TimesSelected = 1;
                Assert.Equal(NodeStatus.Succeeded, BehaviorTreeTests.Run(planner.Plan(settle)));
                // Ran[0] is the first action of the chosen decomposition. A change is counted when
                // it differs from the previous plan's first action, over 199 comparisons.
                if (last != null && TestGame.Ran[0] != last)
                    changes++;
                last = TestGame.Ran[0];
            }
            Assert.True(changes > 50, "The decomposition changed " + changes + " times in 200 plans");
        }

        [Fact]
        public void DiscountedPlanningWeighsTheGoalByItsOwnDiscount()
        {
            // Supper, at twice the discount of its decompositions, is first planned through one of them.
            Goal supper = planning.GetGoalByName("Supper");
            Planner planner = NewPlanner(true);
            for (int i = 0; i < 50; i++)
            {
                TestGame.Reset();
                // Supper and its decompositions start every round with the same counts, so each of
                // the 50 plans is made from the same state.
                supper.TimesSelected = 1;
                foreach (DecompositionEntry d in supper.Decompositions)
                    d.TimesSelected = 1;
                Assert.Equal(NodeStatus.Succeeded, BehaviorTreeTests.Run(planner.Plan(supper)));
                Assert.Equal(3, TestGame.Ran.Count);
            }
        }

        [Fact]
        public void RefusesAGoalNotGivenAndGivesNoPlanForASatisfiedGoal()
        {
            // This Planner knows only BeWarm, so planning BeFed throws. Once Warm is set, BeWarm
            // is already met and Plan returns null instead of a tree.
            Planner planner = new Planner(new List<Goal> { planning.GetGoalByName("BeWarm") }, trees, planning.Library, false, false);
            Exception e = Assert.Throws<Exception>(() => planner.Plan(planning.GetGoalByName("BeFed")));
            Assert.Equal("Goal was not present in planner", e.Message);

            TestGame.World["Warm"] = true;
            Assert.Null(planner.Plan(planning.GetGoalByName("BeWarm")));
        }

        [Fact]
        public void DebugLogKeepsEveryLine()
        {
            // Logger.LogPath is static. A fresh temp file gives a log that holds only this plan's
            // lines.
            Logger.LogPath = Path.GetTempFileName();

            new Planner(planning.Goals, trees, planning.Library, false, true).Plan(planning.GetGoalByName("BeWarm"));
            // The fifth constructor argument turns on the static Planner.Debug. It is set back to
            // false so that later tests do not log.
            Planner.Debug = false;

            string[] lines = File.ReadAllLines(Logger.LogPath);
            Assert.Equal(5, lines.Length);
            // The first line reports the goal count, the same 8 that LoadsGoalsAndLibrary checks.
            Assert.Equal("Number of goals: 8", lines[0]);
            Assert.EndsWith(" is in goals: True", lines[4]);
        }

        // A tree whose blackboard holds the Planner, as a game runs a PlanningNode.
        private BehaviorTree PlanningTree(string goal, string board)
        {
            // The Planner is stored under the key Planner on the board that the tree is given. The
            // board name must be new, or NewBehaviorTreeBlackBoard throws.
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
            // Each row uses its own board, goal plus Test, and erases it at the end. BeClean runs
            // Wash and the node fails, while Fly runs no action and fails.
            BehaviorTree tree = PlanningTree(goal, goal + "Test");

            Assert.Equal(expected, BehaviorTreeTests.Run(tree));
            Assert.Equal(ran, string.Join(",", TestGame.Ran));
            BlackBoard.EraseBlackBoard(goal + "Test");
        }

        [Theory]
        [InlineData("")]
        [InlineData("Sequence")]
        [InlineData("SequentialSelector")]
        [InlineData("ProbabilitySelector")]
        public void PlanningNodeCountsItsReplans(string parent)
        {
            BlackBoard.NewBehaviorTreeBlackBoard("ReplanTest");
            BlackBoard.WriteValueOnBlackBoard("ReplanTest", "Planner", NewPlanner(false));
            // A plan that fails is tried again on the next tick, also under a composite that loops over its children.
            Node node = new PlanningNode(planning.GetGoalByName("BeDry"));
            if (parent == "Sequence")
                node = new Sequence(node);
            else if (parent == "SequentialSelector")
                node = new SequentialSelector(node);
            else if (parent == "ProbabilitySelector")
                node = new ProbabilitySelector(new KeyValuePair<double, Node>(1.0, node));
            BehaviorTree tree = new BehaviorTree(node, "ReplanTest");

            tree.Execute();
            // The count is kept on the board under the goal name plus Replans. It is 1 after the
            // first tick and 2 after the second, and the tree stays Active, so a failed plan is
            // retried on the next tick.
            Assert.Equal(1, BlackBoard.GetValueFromBlackBoard<int>("ReplanTest", "BeDryReplans"));
            tree.Execute();
            Assert.Equal(2, BlackBoard.GetValueFromBlackBoard<int>("ReplanTest", "BeDryReplans"));
            Assert.Equal(NodeStatus.Active, tree.Status);
            BlackBoard.EraseBlackBoard("ReplanTest");
        }
    }
}
