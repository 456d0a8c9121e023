using System;
using System.Collections.Generic;
using System.Linq;
using BehaviorCraft2Common;
using BehaviorCraft2Common.Utils;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a planner that transforms a list of Goals into one or more BTs, by decoposing the goals into smaller, atomic goals.
    /// </summary>
    public class Planner
    {
        //The library of available leaf nodes.
        Library componentLibrary;

        //The list of goals that the planner will be solving.
        List<Goal> goals;

        //Whether to spread out across goal decompositions via Discounted Entropy (rather than max entropy).
        bool useDiscounted;

        //The current world state.
        State state;

        //The behavior tree loader that contains all the sub-BTs for the leaf nodes.
        BehaviorTreeLoader loader;

        //One generator for all selections, so selections made within the same millisecond differ.
        Random random = new Random();

        //Whether we are using an a-star debugging mechanism.
        private static bool debug = false;
        /// <summary>
        /// This flag is static, so it is shared by every Planner instance.
        /// </summary>
        public static bool Debug { get { return debug; } set { debug = value; } }
        
        /// <summary>
        /// Creates a new Planner object. 
        /// </summary>
        /// <param name="goals">The goals we want the planner to solve.</param>
        /// <param name="loader">The tree loader that the behavior tree will use to get the leaf nodes.</param>
        /// <param name="componentLibrary">The library of condition nodes.</param>
        /// <param name="useDiscounted">Whether we want to use Entropy (Lowest entropy given starting order of decompositions) or Discounted Entropy (discounted selection of decompositions). Spreads out leafnodes on BT.</param>
        /// <param name="debug">Whether we want debug information printed on-screen.</param>
        public Planner(List<Goal> goals, BehaviorTreeLoader loader, Library componentLibrary, bool useDiscounted, bool debug)
        {
            this.goals = goals;
            this.componentLibrary = componentLibrary;
            this.useDiscounted = useDiscounted;
            this.loader = loader;

            // The last Planner constructed decides debug logging for all instances.
            Planner.Debug = debug;

            if (debug)
            {
                
                Logger.WriteLine("Number of goals: " + goals.Count);
                Logger.WriteLine("Number of components: " + componentLibrary.Count);
                Logger.WriteLine("Discounted: " + useDiscounted);
                Logger.WriteLine("Number of BTs in Loader " + loader.AvailableTrees().Count);
                if (state != null)
                {
                    Logger.WriteLine("Number of preconditions in state " + state.CountPreconditions);
                    Logger.WriteLine("Total number of preconditions " + state.CountTotalPreconditions);
                }
            }
        }

        public bool HasGoal(Goal goal)
        {
            if (Debug)
            {
                Logger.WriteLine(goal + " is in goals: " + goals.Contains(goal));
            }
            return this.goals.Contains(goal);
        }

        /// <summary>
        /// Plans to solve a single goal.
        /// </summary>
        /// <param name="goal">The goal to solve</param>
        /// <returns>A virtual BT that will solve the goal</returns>
        public BehaviorTree Plan(Goal goal)
        {
            if (HasGoal(goal))
            {
                // A new State runs every checker again on each call, so each plan starts from the
                // live world. The effects applied below change only this snapshot.
                state = new State(this.componentLibrary, this.goals);
                
                List<Goal> decomposition;
                try
                {
                    decomposition = Decompose(goal, useDiscounted);
                }
                catch(Exception e)
                {
                    throw e; 
                }
                
                // Null means the goal's precondition already holds. No tree is built, and the
                // caller receives null.
                if(decomposition == null)
                {
                    return null;
                }

                List<Sequence> sequences = new List<Sequence>();
                foreach (Goal g in decomposition)
                {
                    // Each subgoal is planned against the state after the effects of earlier
                    // subgoals' plans, so later subgoals start where earlier ones leave the world.
                    // Search throws when no plan exists.
                    List<LibraryEntry> plan = PlanGoal(g);
                    List<Link> links = new List<Link>();
                    foreach (LibraryEntry l in plan)
                    {
                        // Effects are applied in plan order, so later subgoals see them.
                        state.ApplyEffect(l);
                        links.Add(new Link(l.ComponentName, loader));
                    }
                    sequences.Add(new Sequence(links.ToArray()));
                }

                // The result nests one sequence per subgoal. For example, subgoals with plans [x,
                // y] and [z] give Sequence(Sequence(x, y), Sequence(z)).
                return new BehaviorTree(new Sequence(sequences.ToArray()));
            }
            else
            {
                throw new Exception("Goal was not present in planner");
            }
        }

        /// <summary>
        /// Function used to call the Decomposition selectors. Recursively works until all goals are solved.
        /// </summary>
        /// <param name="goal">The goal to decompose</param>
        /// <param name="discounted">Which decomposition to use.</param>
        /// <returns>A list of goals</returns>
        private List<Goal> Decompose(Goal goal, bool discounted)
        {
            //Already satisfies this goal, don't decompose.
            if (state.CheckPrecondition(goal.Precondition))
            {
                return null; 
            }

            // The search is breadth-first. A goal is replaced by the subgoals of its chosen
            // decomposition until a selector reports decomposed as false. Those leaf goals are
            // kept in queue order.
            List<Goal> plannedGoals = new List<Goal>();
            List<Goal> queue = new List<Goal>();
            queue.Add(goal);

            while(queue.Count > 0)
            {
                Goal planGoal = queue[0];
                queue.RemoveAt(0);

                bool decompose = false;

                List<Goal> result;
                if (discounted)
                {
                    result = SelectDecompositionDiscountedEntropy(planGoal, out decompose);
                }
                else
                {
                    result = SelectDecompositionMaxEntropy(planGoal, out decompose);
                }

                if (result == null)
                {
                    // Null means no library component reaches this goal and no decomposition was
                    // chosen, so the whole decomposition is abandoned.
                    throw new Exception("Goal was not solvable and no decomposition could be found");
                }
                if (decompose)
                {
                    foreach(Goal nextgoal in result)
                    {
                        queue.Add(nextgoal);
                    }
                }
                else
                {
                    plannedGoals.Add(planGoal);
                }
            }

            return plannedGoals;
        }

        /// <summary>
        /// Selects a goal decomposition to use by Entropy.
        /// </summary>
        /// <param name="goal">The Goal to look at</param>
        /// <param name="decomposed">Output boolean that return whether the method decomposed. Set to false if no component could be found..</param>
        /// <returns>A list of leaf nodes that represent the goals in the decomposition</returns>
        private List<Goal> SelectDecompositionMaxEntropy(Goal goal, out bool decomposed)
        {
            // Picks, among decompositions with none of their subgoals already satisfied, those
            // selected the fewest times. For example, a goal at 2 with decompositions at 1, 1 and
            // 3 draws at random between the two at 1.
            List<DecompositionEntry> list = new List<DecompositionEntry>();

            bool empty = true;

            int timesSelected = goal.TimesSelected;

            //Try to find a component of the known library that satisfies it - this check needs to be included for ICAPS2014 version, but not VAMPS version.
            bool found = true;
            SearchNode node = new SearchNode(goal, state);
            if(node.Expand(this.componentLibrary).Count < 1)
            {
                // A goal that no component can reach cannot stay a leaf. Its count is raised to
                // the maximum so that any unsatisfied decomposition beats it.
                timesSelected = Int32.MaxValue;
                found = false;
            }
            //ENDS HERE - it serves to guarantee for smaller component libraries that goals that can be planned for WILL be planned for. 

            foreach (DecompositionEntry d in goal.Decompositions)
            {
                bool is_satisfied = false;
                foreach (Goal g in d.DecomposedTo)
                {
                    // One satisfied subgoal is enough to skip the whole decomposition.
                    if (state.CheckPrecondition(g.Precondition)) //Goal is satisfied in this decomposition
                    {
                        is_satisfied = true;
                    }
                }

                if (is_satisfied)
                {
                    continue;
                }
                else if (d.TimesSelected < timesSelected)
                {
                    // A strictly lower count starts a new tie group and discards the previous one.
                    empty = false;
                    list.Clear();
                    list.Add(d);
                    timesSelected = d.TimesSelected;
                }
                else if (d.TimesSelected == timesSelected)
                {
                    list.Add(d);
                }
            }

            if(list.Count == 0)
            {
                if (!found) //If controller did not find one, we need to be able to return with information on this fact.
                {
                    decomposed = false;
                    return null; //Return null to indicate that we need to look somewhere else
                }
                else if(empty || goal.Decompositions.Count == 0)
                {
                    // Every decomposition was skipped or none exist, so the goal itself is
                    // returned as a leaf for A*. Its own count rises.
                    List<Goal> temp = new List<Goal>();
                    temp.Add(goal);
                    goal.TimesSelected++;
                    decomposed = false;
                    return temp;
                }
                else
                {
                    throw new Exception("This was not supposed to happen. Something overwrote the initial goal but wasnt added to the list");
                }
            }
            else if(list.Count == 1)
            {
                // A single best decomposition is taken without a draw.
                list[0].TimesSelected++;
                decomposed = true;
                return list[0].DecomposedTo;
            }
            else if (found && list.Count == goal.Decompositions.Count && goal.TimesSelected == timesSelected)
            {
                // Every decomposition ties with the goal's own count. A wrapper holding just the
                // goal joins the draw to stand for not decomposing, e.g. two decompositions give a
                // one-in-three chance of keeping the goal.
                List<Goal> temp = new List<Goal>();
                temp.Add(goal);
                DecompositionEntry d = new DecompositionEntry(temp);
                list.Add(d);
            }
            
            // Random.Next excludes the upper bound, so the index is always within the list.
            int selectedEntry = random.Next(0, list.Count);

            // Drawing the wrapper means the goal stays a leaf. The goal's count rises, not the
            // wrapper's, and the wrapper is discarded after this call.
            if (list[selectedEntry].DecomposedTo.Count == 1 && list[selectedEntry].DecomposedTo[0] == goal) //If we decomposed to... ourselves. (E.g. indicating that we should return the goals)
            {
                decomposed = false;
                list[selectedEntry].DecomposedTo[0].TimesSelected++;
            }
            else
            {
                list[selectedEntry].TimesSelected++;
                decomposed = true;
            }
            return list[selectedEntry].DecomposedTo;
        }

        /// <summary>
        /// Selects a goal decomposition to use by Discounted Entropy.
        /// </summary>
        /// <param name="goal">The Goal to look at</param>
        /// <param name="decomposed">Output boolean that returns whether the method decomposed.</param>
        /// <returns>A list of leaf nodes that represent the goals in the decomposition</returns>
        private List<Goal> SelectDecompositionDiscountedEntropy(Goal goal, out bool decomposed)
        {
            List<DecompositionEntry> list = new List<DecompositionEntry>();

            bool empty = true;

            // Counts are weighted by each Discount before comparing. For example, 4 selections at
            // 0.5 tie with 2 selections at 1.0. Ties need exactly equal products.
            double timesSelected = goal.TimesSelected * goal.Discount;

            //Try to find a component of the known library that satisfies it - this check needs to be included for ICAPS2014 version, but not VAMPS version.
            bool found = true;
            SearchNode node = new SearchNode(goal, state);
            if (node.Expand(this.componentLibrary).Count < 1)
            {
                // This mirrors the max-entropy selector: an unreachable goal loses to any
                // unsatisfied decomposition.
                timesSelected = Double.MaxValue;
                found = false;
            }
            //ENDS HERE - it serves to guarantee for smaller component libraries that goals that can be planned for WILL be planned for. 

            foreach (DecompositionEntry d in goal.Decompositions)
            {
                bool is_satisfied = false;
                foreach (Goal g in d.DecomposedTo)
                {
                    if (state.CheckPrecondition(g.Precondition)) //Goal is satisfied in this decomposition
                    {
                        is_satisfied = true;
                    }
                }

                if (is_satisfied)
                {
                    continue;
                }
                else if ((d.TimesSelected * d.Discount) < timesSelected)
                {
                    empty = false;
                    list.Clear();
                    list.Add(d);
                    timesSelected = d.TimesSelected * d.Discount;
                }
                else if ((d.TimesSelected * d.Discount) == timesSelected)
                {
                    list.Add(d);
                }
            }

            if (list.Count == 0)
            {
                if (!found) //If controller did not find one, we need to be able to return with information on this fact.
                {
                    decomposed = false;
                    return null; //Return null to indicate that we need to look somewhere else
                }
                else if (empty || goal.Decompositions.Count == 0)
                {
                    List<Goal> temp = new List<Goal>();
                    temp.Add(goal);
                    goal.TimesSelected++;
                    decomposed = false;
                    return temp;
                }
                else
                {
                    throw new Exception("This was not supposed to happen. Something overwrote the initial goal but wasnt added to the list");
                }
            }
            else if (list.Count == 1)
            {
                list[0].TimesSelected++;
                decomposed = true;
                return list[0].DecomposedTo;
            }

            // As in the max-entropy selector, the goal joins the draw only when all decompositions
            // tie with its own discounted count.
            if (found && list.Count == goal.Decompositions.Count && goal.TimesSelected * goal.Discount == timesSelected)
            {
                List<Goal> temp = new List<Goal>();
                temp.Add(goal);
                DecompositionEntry d = new DecompositionEntry(temp);
                list.Add(d);
            }

            int selectedEntry = random.Next(0, list.Count);

            if (list[selectedEntry].DecomposedTo.Count == 1 && list[selectedEntry].DecomposedTo[0] == goal) //If we decomposed to... ourselves. (E.g. indicating that we should return the goals)
            {
                decomposed = false;
                list[selectedEntry].DecomposedTo[0].TimesSelected++;
            }
            else
            {
                list[selectedEntry].TimesSelected++;
                decomposed = true;
            }
            return list[selectedEntry].DecomposedTo;
        }

        /// <summary>
        /// Plans to satisfy a single goal with A*
        /// </summary>
        /// <param name="goal">The goal to work on</param>
        /// <returns>A list of leaf nodes that will solve the goal</returns>
        private List<LibraryEntry> PlanGoal(Goal goal)
        {
            // A new AStar is created for each goal, so no leaf nodes carry over between subgoals.
            AStar search = new AStar(this.componentLibrary);

            List<LibraryEntry> plan = search.Search(goal, this.state);
            return plan;
        }
    }
}
