using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents the effect of a LibraryEntry. It contains one or more EffectEntry objects, 
    /// </summary>
    public class Effect
    {
        List<EffectEntry> effectEntries = new List<EffectEntry>();

        public Effect(params EffectEntry[] effectEntries)
        {
            // ToList copies the array, so later changes to the caller's array do not reach this
            // effect.
            this.effectEntries = effectEntries.ToList<EffectEntry>();
        }

        public Effect(List<EffectEntry> effectEntries)
        {
            // This overload keeps the caller's list by reference.
            this.effectEntries = effectEntries;
        }

        /// <summary>
        /// Returns the EffectEntry from a given PreconditionEntries. 
        /// </summary>
        /// <param name="preconditionEntry">The preconditionEntry to look for</param>
        /// <returns>The EffectEntry that contains the PreconditionEntry</returns>
        public EffectEntry GetEffectEntry(PreconditionEntry preconditionEntry)
        {
            EffectEntry entry;
            // Find returns the first match, so later entries for the same precondition entry are
            // ignored. It returns null when nothing matches.
            entry = effectEntries.Find(p => p.AffectedPreconditionEntry == preconditionEntry);

            if (entry != null)
            {
                return entry;
            }

            return null;
        }

        public List<EffectEntry> EffectEntries
        {
            get
            {
                return effectEntries;
            }
        }

        public int Count
        {
            get
            {
                return effectEntries.Count;
            }
        }
    }
}
