using System;
using System.IO;
using BehaviorCraft2.Planning;
using BehaviorCraft2.Planning.Utils;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;

namespace BehaviorCraft2Example
{
    /// <summary>
    /// Plays a game's part once: ticks the first tree of the .bth file to its result, then runs a PlanningNode for
    /// the first goal of the planning file that has decompositions.
    /// Arguments: [trees.bth] [planning.xml]; the example's own camp.bth and camp.xml by default.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string treesPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "camp.bth");
            string planningPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "camp.xml");

            BehaviorTreeLoader loader = new BehaviorTreeLoader(treesPath, new Game());
            Console.WriteLine("Trees: " + string.Join(", ", loader.AvailableTrees()));

            string name = loader.AvailableTrees()[0];
            Console.WriteLine(name + ":");
            BehaviorTree tree = loader.GetBehaviorTree(name);
            Tick(tree);
            Console.WriteLine(name + " ended: " + tree.Status);

            // The PlanningNode finds the Planner on its tree's blackboard.
            PlanningBehaviorTreeLoader planning = new PlanningBehaviorTreeLoader(planningPath, new Checkers());
            Goal goal = planning.Goals.Find(g => g.Decompositions.Count > 0);
            string board = BlackBoard.NewBehaviorTreeBlackBoard("Example");
            BlackBoard.WriteValueOnBlackBoard(board, "Planner", new Planner(planning.Goals, loader, planning.Library, false, false));
            BehaviorTree planned = new BehaviorTree(new PlanningNode(goal), board);

            Console.WriteLine("Planning " + goal.Name + ":");
            Tick(planned);
            Console.WriteLine(goal.Name + " ended: " + planned.Status);
            return planned.Status == NodeStatus.Succeeded ? 0 : 1;
        }

        // Ticks a tree until it ends, as a game's loop would.
        private static void Tick(BehaviorTree tree)
        {
            while (tree.Status == NodeStatus.Initialized || tree.Status == NodeStatus.Active)
            {
                tree.Execute();
            }
        }
    }
}
