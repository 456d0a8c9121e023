using System.Collections.Generic;
using BehaviorCraft2.Planning;
using BehaviorCraft2.Planning.Utils;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;

namespace BehaviorCraft2Tests
{
    /// <summary>
    /// The tests' own game: a world of flags and the NodeInstantiator that a game hands to the loader.
    /// </summary>
    public class TestGame : NodeInstantiator
    {
        // The world the nodes act on and the checkers read.
        public static Dictionary<string, bool> World = new Dictionary<string, bool>();

        // The names of the actions, in the order they finished.
        public static List<string> Ran = new List<string>();

        /// <summary>
        /// World and Ran are static and shared, so tests call this before each run.
        /// </summary>
        public static void Reset()
        {
            World.Clear();
            Ran.Clear();
        }

        public override Action InstantiateActionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters)
        {
            // Every action becomes a ScriptedAction whatever its type; a duplicate parameter key
            // throws.
            return new ScriptedAction(nodeName, new Dictionary<string, string>(parameters));
        }

        public override Condition InstantiateConditionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters)
        {
            return new WorldCondition(nodeName);
        }

        public override Decorator InstantiateDecoratorNode(string nodeType, string nodeName, Node child, params KeyValuePair<string, string>[] parameters)
        {
            // Every decorator becomes an Inverter whatever its type.
            return new Inverter(child);
        }
    }

    /// <summary>
    /// The checkers a game hands to the planning loader: each reads its flag in the world.
    /// </summary>
    public class TestPlanning : PlanningInstantiator
    {
        public override PreconditionEntry.ConditionCheck CheckerMethod(string name)
        {
            // Reads the world each time it is called, not when created; a missing flag counts as
            // false.
            return () => TestGame.World.ContainsKey(name) && TestGame.World[name];
        }
    }

    /// <summary>
    /// Stays Active for its Ticks (default 1, done on the first tick), then ends with its Result (default Succeeded).
    /// On success it sets its world flag Set, and writes its name on its tree's blackboard when the tree has one.
    /// </summary>
    public class ScriptedAction : Action
    {
        private string name;
        private Dictionary<string, string> parameters;
        private int ticksLeft;

        public ScriptedAction(string name, Dictionary<string, string> parameters)
        {
            this.name = name;
            this.parameters = parameters;
            // Clear reads parameters, so it must run after they are stored; it sets the starting
            // tick count.
            Clear();
        }

        public override void Execute()
        {
            // Counts down before the check: Ticks 3 stays Active on ticks one and two and ends on
            // the third. Ticks 0 or below also ends on the first tick.
            ticksLeft--;
            if (ticksLeft > 0)
            {
                status = NodeStatus.Active;
                return;
            }

            TestGame.Ran.Add(name);
            // Enum.Parse throws when Result does not name a NodeStatus member.
            status = parameters.ContainsKey("Result") ? (NodeStatus)System.Enum.Parse(typeof(NodeStatus), parameters["Result"]) : NodeStatus.Succeeded;
            if (status == NodeStatus.Succeeded && parameters.ContainsKey("Set"))
                TestGame.World[parameters["Set"]] = true;
            if (status == NodeStatus.Succeeded && parentTree.BlackBoardName != "")
                BlackBoard.WriteValueOnBlackBoard(parentTree.BlackBoardName, name, true);
        }

        public override void Clear()
        {
            base.Clear();
            // Re-reads Ticks so a cleared action runs its full count again; int.Parse throws on
            // non-numeric Ticks.
            ticksLeft = parameters.ContainsKey("Ticks") ? int.Parse(parameters["Ticks"]) : 1;
        }
    }

    /// <summary>
    /// Succeeds when its flag is set in the world, fails otherwise.
    /// </summary>
    public class WorldCondition : Condition
    {
        private string flag;

        public WorldCondition(string flag)
        {
            this.flag = flag;
        }

        public override void Execute()
        {
            status = TestGame.World.ContainsKey(flag) && TestGame.World[flag] ? NodeStatus.Succeeded : NodeStatus.Failed;
        }

        public override void Clear()
        {
            status = NodeStatus.Initialized;
        }
    }

    /// <summary>
    /// Runs its child and turns its success into failure and its failure into success.
    /// </summary>
    public class Inverter : Decorator
    {
        public Inverter(Node child)
            : base(child)
        {
        }

        public override void Execute()
        {
            child.Execute();
            if (child.Status == NodeStatus.Succeeded)
                status = NodeStatus.Failed;
            else if (child.Status == NodeStatus.Failed)
                status = NodeStatus.Succeeded;
            else
                status = child.Status;
        }

        public override void Clear()
        {
            base.Clear();
            status = NodeStatus.Initialized;
        }
    }
}
