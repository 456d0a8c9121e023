/*
 * Builds a search tree that starts from a goal and grows through library components. The root is
 * made from a goal and carries its precondition. Expand asks the library which components satisfy
 * a node's precondition and makes one child per match. Each child's precondition merges the
 * component's own needs with what is still unsatisfied. Every non-root node fixes its score Fx at
 * construction: the component costs summed up to the root, plus the state's count of unsatisfied
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2.Planning
{
    public class SearchNode
    {
        //the cost of the path 
        private int fx;
        private List<SearchNode> children = new List<SearchNode>();
        private LibraryEntry component;
        private Goal goal;
        private Precondition precondition;
        private State state;
        private SearchNode parent =null;
        /// <summary>
        /// Only the goal constructor sets this. Cost and HeuristicCost return 0 for the root, and
        /// its fx stays at the default 0.
        /// </summary>
        private bool root = false;
        /// <summary>
        /// Creates a node for a library component. Its preconditions are the component's
        /// preconditions merged with the ones not yet satisfied, without duplicates.
        /// </summary>
        /// <param name="component">The library component this node applies</param>
        /// <param name="parent">The parent the node</param>
        /// <param name="notSatisfied">Preconditions that are still not satisfied</param>
        /// <param name="state">The state used to estimate the remaining cost</param>
        public SearchNode(LibraryEntry component, SearchNode parent, List<PreconditionEntry> notSatisfied, State state)
        {
            // merge the preconditions

            List<PreconditionEntry> tempList = new List<PreconditionEntry>();
            // The component's entries come first, then the still-unsatisfied ones. Contains relies
            // on PreconditionEntry equality, and the loader reuses one instance per name and
            // value, so repeats from it collapse.
            foreach (PreconditionEntry pe in component.Precondition.PreconditionEntries)
            {
                if (!tempList.Contains(pe))
                {
                    tempList.Add(pe);
                }
            }

            foreach (PreconditionEntry pe in notSatisfied)
            {
                if (!tempList.Contains(pe))
                {
                    tempList.Add(pe);
                }
            }

            this.precondition = new Precondition(tempList.ToArray());
            this.component = component;
            this.parent = parent;
            this.state = state;
            // Example: a child of the root whose component costs 2, with the state reporting 1
            // unsatisfied entry, gets fx 2 + 0 + 1 = 3.
            this.fx = Cost() + HeuristicCost();
        }

        public SearchNode(Goal g, State state)
        {
            this.goal = g;
            this.state = state;
            this.precondition = g.Precondition;
            this.root = true;
        }


        public Precondition Precondition {
            get { return this.precondition; }
        }

        public LibraryEntry Component {
            get { return this.component; }
        }

        public int Cost()
        {
            if(root)
            {
                return 0;
            }
            // Sums the component costs up the parent chain. A non-root node needs a non-null
            // parent, or this throws.
            return component.Cost + parent.Cost();
        }

        public int HeuristicCost()
        {
            if (root)
            {
                return 0;
            }
            return state.NotSatisfied(this.precondition);
        }

        /// <summary>
        /// Cost of the path up to this node plus the heuristic estimate.
        /// </summary>
        public int Fx
        {
            get { return fx; }
        }

        public List<SearchNode> Path {
            get {
                List<SearchNode> temp = new List<SearchNode>();
                // The root has no parent, so it adds nothing. The list runs from this node up to,
                // but not including, the root.
                if (parent != null)
                {
                    temp.Add(this);
                    temp.AddRange(parent.Path);
                }
                return temp;
            }
        }

        public List<SearchNode> Expand(Library componentLibrary)
        {
            List<KeyValuePair<LibraryEntry, List<PreconditionEntry>>> componentList;
            
            try
            {
                if (root)
                {
                    componentList = componentLibrary.Satisfies(this.precondition);
                }
                else
                {
                   componentList = componentLibrary.Satisfies(this.precondition);
                }
            }
            catch
            {
                // Any exception from the library query ends this branch with no children instead
                // of failing the whole search.
                return new List<SearchNode>();
            }

            List<SearchNode> temp = new List<SearchNode>();
            foreach (KeyValuePair<LibraryEntry, List<PreconditionEntry>> pair in componentList)
            {
                temp.Add(new SearchNode(pair.Key, this, pair.Value, state));
            }
            this.children = temp;
            return temp;
        }
    }
}
