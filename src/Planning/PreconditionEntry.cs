using System;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a single entry of a precondition - contains the name of the precondition, the required value, and the checker that determines
    /// if the precondition is fulfilled.
    /// </summary>
    public class PreconditionEntry
    {
        /// <summary>
        /// Reports whether the condition holds right now. State records the entry as present when
        /// this returns true, and RequiredValue is later compared with that presence.
        /// </summary>
        public delegate bool ConditionCheck();
        String preconditionName;
        ConditionCheck checker;
        bool requiredValue;

        
        /// <summary>
        /// Creates a new PreconditionEntry 
        /// </summary>
        /// <param name="name">The name of the precondition</param>
        /// <param name="checker">A function pointer to the checker function</param>
        /// <param name="requiredValue">The required value</param>
        public PreconditionEntry(String name, ConditionCheck checker, bool requiredValue)
        {
            this.preconditionName = name;
            this.checker = checker;
            this.requiredValue = requiredValue;
        }

        public string PreconditionName
        {
            get
            {
                return preconditionName;
            }
            set
            {
                preconditionName = value;
            }
        }

        public ConditionCheck Checker
        {
            get
            {
                return checker;
            }
            set
            {
                checker = value;
            }
        }

        public bool RequiredValue
        {
            get
            {
                return requiredValue;
            }
            set
            {
                requiredValue = value;
            }
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            PreconditionEntry p = obj as PreconditionEntry;
            if (p == null)
            {
                return false;
            }

            // Equality is by name only. Entries with different checkers or required values count
            // as the same for Contains and Remove in the planner's lists.
            return (preconditionName == p.PreconditionName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
