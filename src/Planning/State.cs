using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents the current world state. It stores what Preconditions are valid in the world.
    /// </summary>
    public class State
    {
        //This creates the initial list of values that represents the world state when the planning began.
        List<PreconditionEntry> originalValues = new List<PreconditionEntry>();

        //This creates the list of values in the current world state. The plan must start in the state provided here.
        List<PreconditionEntry> preconditionValues = new List<PreconditionEntry>();

        //This creates the list of checked PreconditionEntries. It is used to evaluate a PreconditionChecker (which is abstracted away into an execution step in the BT).
        List<PreconditionEntry> isChecked = new List<PreconditionEntry>();

        /// <summary>
        /// Creates as new State by evaluating all the PreconditionEntries that exist in the componentLibrary and in the list of goals.
        /// </summary>
        /// <param name="componentLibrary">The ComponentLibrary that exists in the Planner</param>
        /// <param name="goals">The Goals that the Planner wants to achieve</param>
        public State(Library componentLibrary, List<Goal> goals)
        {
            // An entry in preconditionValues means its condition holds, and absence means it does
            // not. Goals are evaluated before library entries.
            foreach(Goal g in goals)
            {
                foreach(PreconditionEntry p in g.Precondition.PreconditionEntries)
                {
                    // Entries that share a name are evaluated once, and the first one met decides
                    // presence for all of them.
                    if (isChecked.Contains(p))
                    {
                        continue;
                    }
                    // Checkers run only here, so the state is a snapshot taken at construction and
                    // later changes only through ApplyEffect.
                    if (p.Checker())
                    {
                        preconditionValues.Add(p);
                    }
                    isChecked.Add(p);
                }
            }

            foreach(PreconditionEntry p in componentLibrary.GetAllPreconditionEntries())
            {
                if(isChecked.Contains(p))
                {
                    continue;
                }
                if (p.Checker())
                {
                    preconditionValues.Add(p);
                }
                isChecked.Add(p);
            }

            //Saves the original value list.
            originalValues = new List<PreconditionEntry>(preconditionValues);
        }

        public int CountPreconditions
        {
            get { return this.preconditionValues.Count; }
        }

        public int CountTotalPreconditions
        {
            get { return this.isChecked.Count; }
        }

        public bool CheckState(string preconditionName)
        {
            // Presence by name is the only stored value. A name the state never recorded reads as
            // false.
            if (preconditionValues.FindAll(p => p.PreconditionName == preconditionName).Count > 0)
            {
                return true;
            }
            return false;
        }

        public bool CheckPrecondition(Precondition precondition)
        {
            // An empty precondition is always satisfied.
            bool satisfied = true;

            foreach (PreconditionEntry p in precondition.PreconditionEntries)
            {
                if(CheckState(p.PreconditionName) != p.RequiredValue)
                {
                    satisfied = false;
                    break;
                }
            }

            return satisfied;
        }

        /// <summary>
        /// Returns the numer of precondition entries for a given precondition that is not satisfied in the current world state.
        /// </summary>
        /// <param name="precondition">The precondition we are comparing with</param>
        /// <returns>The number of unsatisfied PreconditionEntries </returns>
        public int NotSatisfied(Precondition precondition)
        {
            // Each entry that requires true but is absent, or requires false but is present,
            // counts one. For example, {A=true, B=false} against a state holding only B gives 2.
            int notsatisfied = 0;
            foreach(PreconditionEntry p in precondition.PreconditionEntries)
            {
                bool contains = false;
                foreach (PreconditionEntry q in preconditionValues)
                {
                    if(p.PreconditionName == q.PreconditionName)
                    {
                        contains = true;
                    }
                }
                if (contains && p.RequiredValue == false)
                {
                    notsatisfied++;
                }
                else if (!contains && p.RequiredValue == true)
                {
                    notsatisfied++;
                }
            }

            return notsatisfied;
        }

        /// <summary>
        /// Applies the effect of a BT leaf to the current world state.
        /// </summary>
        /// <param name="selectedComponent">The leaf we are applying the effect of.</param>
        public void ApplyEffect(LibraryEntry selectedComponent)
        {
            // Effects apply in list order, so a later entry for the same name overrides an earlier
            // one.
            foreach(EffectEntry e in selectedComponent.Effect.EffectEntries)
            {
                // Membership matches by name. Adding is skipped when any entry of that name is
                // present, and Remove takes out the first entry with that name.
                if (e.ExpectedValue && !preconditionValues.Contains(e.AffectedPreconditionEntry))
                {
                    preconditionValues.Add(e.AffectedPreconditionEntry);
                }
                else if(!e.ExpectedValue && preconditionValues.Contains(e.AffectedPreconditionEntry))
                {
                    preconditionValues.Remove(e.AffectedPreconditionEntry);
                }
            }
        }
    }
}
