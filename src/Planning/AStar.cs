using System;
using System.Collections.Generic;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents an AStar planner. The planner requires that all preconditions and libraryentries are SetDifference. (See how A* works).
    /// </summary>
    public class AStar
    {
        //Contains the current leaf nodes.
        List<SearchNode> leafNodes = new List<SearchNode>();

        Library componentLibrary;

        public AStar(Library componentLibrary)
        {
            this.componentLibrary = componentLibrary;
        }

        /// <summary>
        /// Attempts a search until all leafnodes are expanded or a path is found (A* search implementation).
        /// </summary>
        /// <param name="g">The starting Goal</param>
        /// <returns>A list of LibraryEntries that represents a path</returns>
        public List<LibraryEntry> Search(Goal g, State state)
        {
            SearchNode goal = null;
            leafNodes.Clear();

            SearchNode start = new SearchNode(g, state);
            List<SearchNode> new_nodes = start.Expand(componentLibrary);
            leafNodes.AddRange(new_nodes);

            while (goal == null)
            {
                // Lowest Fx comes first. List.Sort is not stable, so nodes with equal Fx are taken
                // in no fixed order.
                leafNodes.Sort((a, b) => a.Fx.CompareTo(b.Fx));
                // The search ends at a node whose precondition is empty or already holds in the
                // state. Its path back to the root is the plan.
                if (state.CheckPrecondition(leafNodes[0].Precondition) || leafNodes[0].Precondition.PreconditionEntries.Count == 0)
                {
                    goal = leafNodes[0];
                    break;
                }
                List<SearchNode> result = leafNodes[0].Expand(componentLibrary);
                if(result == null || result.Count == 0)
                {
                    // If the last remaining leaf has no children, the loop stops with goal still
                    // null, and the exception below is thrown.
                    if(leafNodes.Count == 1)
                    {
                        break;
                    }
                    leafNodes.RemoveAt(0);
                }
                else
                {
                    leafNodes.RemoveAt(0);
                    this.leafNodes.AddRange(result);
                }
                
            }

            if(goal != null)
            {
                List<SearchNode> path = goal.Path;
                List<LibraryEntry> convert = new List<LibraryEntry>();
                // Path runs from the found node up toward the root and leaves the root out. This
                // is execution order: the first entry is the component whose precondition already
                // holds.
                foreach (SearchNode n in path)
                {
                    convert.Add(n.Component);
                }
                return convert;
            }
            else
            {
                throw new Exception("No plan could be found. Should be caused by running out of expansions");
            }
        }
    }
}
