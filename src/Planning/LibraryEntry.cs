/*
 * Bundles a library component's name with the precondition it needs and the effect it produces, as
 * read by the loader.
 */
using System;

namespace BehaviorCraft2.Planning
{
    public class LibraryEntry
    {
        Precondition precondition;
        String componentName;
        Effect effect;

        public LibraryEntry(Precondition precondition, string componentName, Effect effect)
        {
            this.precondition = precondition;
            this.componentName = componentName;
            this.effect = effect;
        }

        public Precondition Precondition
        {
            get { return this.precondition; }
        }

        public string ComponentName
        {
            get { return this.componentName; }
        }

        public Effect Effect
        {
            get { return this.effect; }
        }

        /// <summary>
        /// The cost is the effect's Count, and the planner sums it along a search path. The loader
        /// supplies an empty effect when none is given, so this is always set for loaded entries.
        /// </summary>
        public int Cost 
        {
            get { return effect.Count; }
        }
    }
}
