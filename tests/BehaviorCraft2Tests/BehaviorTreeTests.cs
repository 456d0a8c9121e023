/*
 * Tests the behavior tree loader, the ticking rules of the trees in Data/trees.bth, and the static
 * blackboard. Each test gets a new instance, whose constructor clears the shared TestGame world
 * and Ran list and loads the tree file with a TestGame instantiator. A test reads the order in
 * which actions finished from TestGame.Ran. Run and DataFile are public static, so PlanningTests
 * uses them too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;
using Xunit;

// The blackboard, the logger and the test world are static: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BehaviorCraft2Tests
{
    public class BehaviorTreeTests
    {
        private BehaviorTreeLoader loader;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. Without
        /// Reset, the static World and Ran would carry flags and names over from earlier tests.
        /// </summary>
        public BehaviorTreeTests()
        {
            TestGame.Reset();
            loader = new BehaviorTreeLoader(DataFile("trees.bth"), new TestGame());
        }

        /// <summary>
        /// Data files are read from a Data folder beside the test binaries, so the build has to
        /// copy them there.
        /// </summary>
        public static string DataFile(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "Data", name);
        }

        // Ticks a tree until it ends, at most ten times, and returns its status.
        public static NodeStatus Run(BehaviorTree tree)
        {
            // The cap of ten ticks keeps a tree that never ends from hanging the test, and Active
            // is then returned. For example, a ScriptedAction with Ticks 2 is Active after tick
            // one and ends on tick two.
            for (int i = 0; i < 10 && (tree.Status == NodeStatus.Initialized || tree.Status == NodeStatus.Active); i++)
            {
                tree.Execute();
            }
            return tree.Status;
        }

        [Fact]
        public void LoadsTheTreesOfABthFile()
        {
            List<string> trees = loader.AvailableTrees();

            // Both expectations depend on trees.bth: adding a tree there changes the count of 31.
            Assert.Equal(31, trees.Count);
            Assert.Equal("Sequence", trees[0]);

            // The loader lets go of the file once it is read.
            File.Open(DataFile("trees.bth"), FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Fact]
        public void RefusesATreeWithoutName()
        {
            // A temp file holds a tree with no Name attribute. The constructor throws, so this
            // check runs when the file is loaded and not when a tree is built.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<BehaviorTrees><BehaviorTree><Node Type=\"Action\" Name=\"A\"/></BehaviorTree></BehaviorTrees>");

            Exception e = Assert.Throws<Exception>(() => new BehaviorTreeLoader(path, new TestGame()));
            Assert.Equal("No Name found for Behavior Tree", e.Message);
        }

        [Theory]
        [InlineData("NoType", "No type identifier found")]
        [InlineData("NoLeafName", "Missing identifier for zero child node")]
        [InlineData("BadProbabilities", "Number of children and number of probabilities do not match or no probabilities found")]
        [InlineData("BadMustSucceed", "Number of children and number of MustSucceed values do not match or no MustSucceed values found")]
        public void RefusesToBuildAFaultyTree(string name, string message)
        {
            // These trees load without error in the constructor and are refused only when
            // GetBehaviorTree builds them. Assert.Throws needs exactly Exception, not a subclass.
            Exception e = Assert.Throws<Exception>(() => loader.GetBehaviorTree(name));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void UnknownTreeNameThrows()
        {
            Assert.Throws<KeyNotFoundException>(() => loader.GetBehaviorTree("Nope"));
        }

        [Fact]
        public void TicksATreeToItsResult()
        {
            BehaviorTree tree = loader.GetBehaviorTree("Sequence");

            // A Sequence with two one-tick actions needs two ticks. After A finishes, the tree
            // still reports Active until B has run.
            tree.Execute();
            Assert.Equal(NodeStatus.Active, tree.Status);
            Assert.Equal(new[] { "A" }, TestGame.Ran);

            tree.Execute();
            Assert.Equal(NodeStatus.Succeeded, tree.Status);
            Assert.Equal(new[] { "A", "B" }, TestGame.Ran);
        }

        // Each node type's rule; null where the order of the runs is random.
        [Theory]
        [InlineData("SequenceFail", NodeStatus.Failed, "A,F")]
        [InlineData("SequenceException", NodeStatus.Exception, "A,E")]
        [InlineData("Selector", NodeStatus.Succeeded, "F,A")]
        [InlineData("SelectorFail", NodeStatus.Failed, "F,G")]
        [InlineData("SelectorInterrupted", NodeStatus.Succeeded, "I,A")]
        [InlineData("PlainSelector", NodeStatus.Succeeded, "F,A")]
        [InlineData("Probability", NodeStatus.Succeeded, null)]
        [InlineData("ProbabilityFail", NodeStatus.Failed, null)]
        [InlineData("ProbabilityInterrupted", NodeStatus.Failed, null)]
        [InlineData("AParallel", NodeStatus.Succeeded, "A,B")]
        [InlineData("AParallelFail", NodeStatus.Failed, "A,F")]
        [InlineData("SParallel", NodeStatus.Succeeded, "A,F")]
        [InlineData("SParallelFail", NodeStatus.Failed, "A,F")]
        [InlineData("AParallelInterrupted", NodeStatus.Failed, "A,I")]
        [InlineData("SParallelInterrupted", NodeStatus.Failed, "A,I")]
        [InlineData("MParallel", NodeStatus.Succeeded, "A,F")]
        [InlineData("MParallelFail", NodeStatus.Failed, "A,F")]
        [InlineData("OneChildSequence", NodeStatus.Succeeded, "A")]
        [InlineData("Decorator", NodeStatus.Succeeded, "")]
        public void EachNodeTicksToItsRule(string name, NodeStatus expected, string ran)
        {
            // Each tree is built fresh, so Ran holds only this run, joined with commas. An empty
            // string means that no action finished.
            Assert.Equal(expected, Run(loader.GetBehaviorTree(name)));
            if (ran != null)
                Assert.Equal(ran, string.Join(",", TestGame.Ran));
        }

        [Fact]
        public void ProbabilitySelectorPicksAtRandomOnEachRun()
        {
            // Runs in a row, well within a millisecond, each pick their first child afresh.
            BehaviorTree tree = loader.GetBehaviorTree("ProbabilityEither");
            // Ran[i] is run i's action only if each run appends exactly one name. If both picks
            // are equally likely, about 100 of the 199 comparisons would change, so more than 50
            // leaves a margin.
            int changes = 0;
            for (int i = 0; i < 200; i++)
            {
                // Clear puts the tree back to Initialized. Without it, Run would see an ended
                // status and not tick at all.
                tree.Clear();
                Run(tree);
                if (i > 0 && TestGame.Ran[i] != TestGame.Ran[i - 1])
                    changes++;
            }
            Assert.True(changes > 50, "The pick changed " + changes + " times in 200 runs");
        }

        [Fact]
        public void LinkRunsItsTreeOnTheLinkingTreesBoard()
        {
            BehaviorTree tree = loader.GetBehaviorTree("Link");
            // The board is named after the tree is built. B read as true on LinkTest shows that
            // the linked tree's action wrote onto the linking tree's board.
            tree.BlackBoardName = BlackBoard.NewBehaviorTreeBlackBoard("LinkTest");

            Assert.Equal(NodeStatus.Succeeded, Run(tree));
            Assert.Equal(new[] { "A", "B", "C" }, TestGame.Ran);
            Assert.True(BlackBoard.GetValueFromBlackBoard<bool>("LinkTest", "B"));
            // Board names are global and a second NewBehaviorTreeBlackBoard with the same name
            // throws, so the board is erased for later tests.
            BlackBoard.EraseBlackBoard("LinkTest");
        }

        [Fact]
        public void ClearedTreeRunsItsChildrenAgain()
        {
            BehaviorTree tree = loader.GetBehaviorTree("AParallel");
            Assert.Equal(NodeStatus.Succeeded, Run(tree));

            // Clear resets the children as well as the tree, so A and B both finish again and Ran
            // has four entries.
            tree.Clear();
            Assert.Equal(NodeStatus.Initialized, tree.Status);
            Assert.Equal(NodeStatus.Succeeded, Run(tree));
            Assert.Equal(new[] { "A", "B", "A", "B" }, TestGame.Ran);
        }

        [Fact]
        public void BlackBoardKeepsValuesByBoardAndName()
        {
            string board = BlackBoard.NewBehaviorTreeBlackBoard("BoardTest");
            BlackBoard.WriteValueOnBlackBoard(board, "Health", 10);
            // The second write replaces the first, so the board keeps one key, Health, with the
            // value 7.
            BlackBoard.WriteValueOnBlackBoard(board, "Health", 7);

            Assert.Equal(7, BlackBoard.GetValueFromBlackBoard<int>(board, "Health"));
            Assert.Equal(new[] { "Health" }, BlackBoard.GetBlackBoardKeys(board));
            Assert.Contains(board, BlackBoard.GetBlackBoards());
            Assert.Throws<Exception>(() => BlackBoard.NewBehaviorTreeBlackBoard("BoardTest"));

            BlackBoard.EraseValueFromBlackBoard(board, "Health");
            // Reading an erased value throws a plain Exception and does not return a default.
            Assert.Throws<Exception>(() => BlackBoard.GetValueFromBlackBoard<int>(board, "Health"));

            BlackBoard.EraseBlackBoard(board);
            Assert.DoesNotContain(board, BlackBoard.GetBlackBoards());
        }
    }
}
