using System.Collections.Generic;
using BehaviorCraft2.Planning;
using BehaviorCraft2.Planning.Utils;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;

namespace BehaviorCraft2Example
{
    /// <summary>
    /// The game's part: a small world of flags, and the nodes that the .bth file names.
    /// Every Action is a WorldAction, every Condition a WorldCondition; the one Decorator is Try.
    /// </summary>
    public class Game : NodeInstantiator
    {
        // The world: a flag is true once set.
        public static Dictionary<string, bool> World = new Dictionary<string, bool>();

        public static bool Is(string flag)
        {
            return World.ContainsKey(flag) && World[flag];
        }

        public override Action InstantiateActionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters)
        {
            string needs = "";
            string sets = "";
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                if (parameter.Key == "Needs")
                    needs = parameter.Value;
                else if (parameter.Key == "Sets")
                    sets = parameter.Value;
            }
            return new WorldAction(nodeName, needs, sets);
        }

        public override Condition InstantiateConditionNode(string nodeType, string nodeName, params KeyValuePair<string, string>[] parameters)
        {
            return new WorldCondition(nodeName);
        }

        public override Decorator InstantiateDecoratorNode(string nodeType, string nodeName, Node child, params KeyValuePair<string, string>[] parameters)
        {
            return new Try(child);
        }
    }

    /// <summary>
    /// Fails when the flag it needs is not set; else sets its own flag and succeeds. Prints its step.
    /// </summary>
    public class WorldAction : Action
    {
        private string name;
        private string needs;
        private string sets;

        public WorldAction(string name, string needs, string sets)
        {
            this.name = name;
            this.needs = needs;
            this.sets = sets;
        }

        public override void Execute()
        {
            if (needs != "" && !Game.Is(needs))
            {
                status = NodeStatus.Failed;
            }
            else
            {
                if (sets != "")
                    Game.World[sets] = true;
                status = NodeStatus.Succeeded;
            }
            System.Console.WriteLine("  " + name + ": " + status);
        }
    }

    /// <summary>
    /// Succeeds when its flag is set in the world.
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
            status = Game.Is(flag) ? NodeStatus.Succeeded : NodeStatus.Failed;
        }

        public override void Clear()
        {
            status = NodeStatus.Initialized;
        }
    }

    /// <summary>
    /// Runs its child, and succeeds once the child has ended, whatever its result.
    /// </summary>
    public class Try : Decorator
    {
        public Try(Node child)
            : base(child)
        {
        }

        public override void Execute()
        {
            child.Execute();
            if (child.Status == NodeStatus.Active)
                status = NodeStatus.Active;
            else
                status = NodeStatus.Succeeded;
        }

        public override void Clear()
        {
            base.Clear();
            status = NodeStatus.Initialized;
        }
    }

    /// <summary>
    /// The checkers that the planning file names: Camped is Warm and Fed; every other checker reads its flag.
    /// </summary>
    public class Checkers : PlanningInstantiator
    {
        public override PreconditionEntry.ConditionCheck CheckerMethod(string name)
        {
            if (name == "Camped")
                return () => Game.Is("Warm") && Game.Is("Fed");
            return () => Game.Is(name);
        }
    }
}
