/*
 * Holds one planning goal: a named Precondition plus alternative ways to split it, each a list of
 * subgoals wrapped in a DecompositionEntry. Every constructor passes its arguments to
 * ConstructGoal, which starts TimesSelected at 1 and turns each list-and-discount pair into an
 * entry. The planner's selectors compare TimesSelected times Discount across the goal and its
 * entries, preferring the least-used option. When the planner keeps the goal undecomposed, it
 * raises the goal's own count.
 */
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a Goal in the planning algorithm. It contains a list of decompositions, and has a Precondition.
    /// </summary>
    public class Goal
    {
        Precondition precondition;
        List<DecompositionEntry> decompositions = new List<DecompositionEntry>();

        //Entropy bettering.
        int timesSelected;
        double discount;
        string name;

        public Goal(string name, Precondition precondition)
        {
            // An empty pair array leaves the goal with no decompositions, so only library
            // components can satisfy it.
            this.ConstructGoal(name, 1.0, precondition,new KeyValuePair<List<Goal>, double>[0]);
        }

        public Goal(string name, double discount, Precondition precondition)
        {
            this.ConstructGoal(name, discount, precondition, new KeyValuePair<List<Goal>, double>[0]);
        }

        public Goal(string name, Precondition precondition, params List<Goal>[] decompositions)
        {
            List<KeyValuePair<List<Goal>, double>> tmp = new List<KeyValuePair<List<Goal>, double>>();
            foreach (List<Goal> l in decompositions)
            {
                tmp.Add(new KeyValuePair<List<Goal>, double>(l, 1.0));
            }
            this.ConstructGoal(name, 1.0, precondition, tmp.ToArray());
        }

        public Goal(string name, double discount, Precondition precondition, params List<Goal>[] decompositions)
        {
            List<KeyValuePair<List<Goal>, double>> tmp = new List<KeyValuePair<List<Goal>, double>>();
            foreach (List<Goal> l in decompositions)
            {
                // Each subgoal list gets a discount of 1.0 here; the discount argument is stored
                // only on the goal itself.
                tmp.Add(new KeyValuePair<List<Goal>, double>(l, 1.0));
            }
            this.ConstructGoal(name, discount, precondition, tmp.ToArray());
        }

        public Goal(string name, Precondition precondition, params KeyValuePair<List<Goal>, double>[] decompositions)
        {
            this.ConstructGoal(name, 1.0, precondition, decompositions);
        }

        public Goal(string name, double discount, Precondition precondition, params KeyValuePair<List<Goal>, double>[] decompositions)
        {
            this.ConstructGoal(name, discount, precondition, decompositions);
        }

        private void ConstructGoal(string name, double discount, Precondition precondition, params KeyValuePair<List<Goal>, double>[] decompositions)
        {
            this.precondition = precondition;
            this.discount = discount;
            // Starting at 1 lets a fresh goal and a fresh entry tie: with default discounts, 1 *
            // 1.0 equals 1 * 1.0.
            this.timesSelected = 1;
            this.name = name;

            foreach (KeyValuePair<List<Goal>, double> k in decompositions)
            {
                this.decompositions.Add(new DecompositionEntry(k.Key, k.Value));
            }
        }

        public bool Satisfied()
        {
            // This runs the live checker delegates, unlike State.CheckPrecondition, which reads
            // the state snapshot the planner built.
            return precondition.Satisfied();
        }

        public List<DecompositionEntry> Decompositions
        {
            get { return decompositions; }
        }

        /// <summary>
        /// The new entry starts with TimesSelected at 1, like entries made in the constructor.
        /// </summary>
        public void AddDecomposition(List<Goal> decomposition, double discount)
        {
            this.decompositions.Add(new DecompositionEntry(decomposition, discount));
        }

        public int TimesSelected
        {
            get { return timesSelected; }
            set { timesSelected = value; }
        }

        public double Discount
        {
            get { return discount; }
            set { discount = value; }
        }

        public Precondition Precondition
        {
            get { return precondition; }
        }

        public string Name
        {
            get { return name; }
        }
    }
}
