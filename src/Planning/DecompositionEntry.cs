using System.Collections.Generic;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a single entry of a goal decomposition. Can contain one or more goals.
    /// The entry also stores the number of times it has been selected. 
    /// </summary>
    public class DecompositionEntry
    {
        //These contain the goals of an entry as well as the times that an entry has been selected.
        List<Goal> decomposedTo;
        int timesSelected;

        //This is the discount that is used when planning with discounted entropy. (The default is 1.0)
        double discount;

        /// <summary>
        /// Creates a new DecompositionEntry, with a given discoung factor.
        /// </summary>
        /// <param name="decomposedTo">The Goals of the DecompositionEntry</param>
        /// <param name="discount">The discount factor of the DecompositionEntry</param>
        public DecompositionEntry(List<Goal> decomposedTo, double discount)
        {
            // The caller's list is stored, not copied, so later changes to it show up in this
            // entry.
            this.decomposedTo = decomposedTo;
            // Selection counts start at 1, not 0, so a new entry already counts as selected once.
            this.timesSelected = 1;
            this.discount = discount;
        }

        /// <summary>
        /// Creates a new DecompositionEntry. The discount is set to 1.
        /// </summary>
        /// <param name="decomposedTo">The Goals of the DecompositionEntry</param>
        public DecompositionEntry(List<Goal> decomposedTo)
        {
            this.decomposedTo = decomposedTo;
            this.timesSelected = 1;
            // Keep this default in step with the field comment and with Goal's default discount.
            this.discount = 1.0;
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

        public List<Goal> DecomposedTo
        {
            // Returns the stored list itself, so callers can add or remove goals in place.
            get { return decomposedTo; }
        }
    }
}
