using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a Precondition in the planning algorithm. It contains one or more PreconditionEntries, that have to be satisfied before a Goal is satisfied.
    /// </summary>
    public class Precondition
    {
        List<PreconditionEntry> preconditionEntries = new List<PreconditionEntry>();

        public Precondition(params PreconditionEntry[] preconditionEntries)
        {
            // The array is copied into a new list. The List overload below keeps the caller's list
            // instead.
            this.preconditionEntries = preconditionEntries.ToList<PreconditionEntry>();
        }

        public List<PreconditionEntry> PreconditionEntries
        {
            get
            {
                return preconditionEntries;
            }
        }

        public Precondition(List<PreconditionEntry> preconditionEntries)
        {
            this.preconditionEntries = preconditionEntries;
        }

        public bool Satisfied()
        {
            // Every Checker runs on each call, with nothing cached. A precondition with no entries
            // counts as satisfied.
            List<PreconditionEntry> notsatisfied = preconditionEntries.FindAll(p => p.Checker() != p.RequiredValue);

            if (notsatisfied.Count == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public List<PreconditionEntry> NotSatisfied()
        {
            // Same filter as Satisfied, so each Checker runs again.
            return preconditionEntries.FindAll(p => p.Checker() != p.RequiredValue);
        }

        /// <summary>
        /// Returns true if an effect is satisfied by this precondition, it also returns a list of the PreconditionEntries that are not satisfied by the effect. If the Effect did not satisfy the Precondition, return 
        /// false, with a null list. 
        /// </summary>
        /// <param name="effect">The Effect we are comparing with</param>
        /// <returns>A KeyValuePair of the bool (true/false), along with the list of PreconditionsEntries that are NOT satisfied by the effect. If it's not satisfied, returns false, with null list.</returns>
        public KeyValuePair<bool, List<PreconditionEntry>> SatisfiedBy(Effect effect)
        {
            List<PreconditionEntry> nonsatisfied = new List<PreconditionEntry>();

            foreach(PreconditionEntry p in preconditionEntries)
            {
                EffectEntry e = effect.GetEffectEntry(p);
                if (e != null)
                {
                    if (p.RequiredValue == e.ExpectedValue)
                    {
                        continue;
                    }
                    else
                    {
                        // One effect entry with the wrong value rejects the whole effect, even if
                        // other entries match.
                        return new KeyValuePair<bool, List<PreconditionEntry>>(false, null);
                    }
                }
                else
                {
                    nonsatisfied.Add(p);
                }   
            }

            // An effect that touches none of the entries does not count. With no entries this is 0
            // == 0, so the result is always false.
            if (nonsatisfied.Count == preconditionEntries.Count)
            {
                return new KeyValuePair<bool, List<PreconditionEntry>>(false, null);
            }

            // Example: entries A, B and C, where the effect sets A correctly and says nothing of B
            // or C. The result is (true, [B, C]).
            return new KeyValuePair<bool, List<PreconditionEntry>>(true, nonsatisfied);
        }
    }
}
