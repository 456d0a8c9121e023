using System;
using System.Collections.Generic;
using System.Linq;

namespace BehaviorCraft2.Planning
{
    /// <summary>
    /// Represents a library of leaf nodes that are available to the planner. 
    /// </summary>
    public class Library
    {
        List<LibraryEntry> library = new List<LibraryEntry>();

        public Library(params LibraryEntry[] entries)
        {
            library.AddRange(entries);
        }

        /// <summary>
        /// Finds the library entries in the Planner's leaf nodes that satisfies a given goals precondition.
        /// </summary>
        /// <param name="precondition">The preconditions we are looking for</param>
        /// <returns>List of Satisfying LibraryEntries, along with the PreconditionsEntries that they satisfy</returns>
        public List<KeyValuePair<LibraryEntry, List<PreconditionEntry>>> Satisfies(Precondition precondition)
        {
            //Using a list of KeyValuePair mechanism because we have to output more than one variable - (the library entry, and the unsatisfied preconditions in the precondition).
            List<KeyValuePair<LibraryEntry, List<PreconditionEntry>>> satisfiedBy = new List<KeyValuePair<LibraryEntry, List<PreconditionEntry>>>();
            foreach(LibraryEntry l in library)
            {
                // Key is true only when the effect sets at least one entry and contradicts none.
                // Value then lists the entries the effect leaves open.
                KeyValuePair<bool, List<PreconditionEntry>> keyvalue = precondition.SatisfiedBy(l.Effect);
                if (keyvalue.Key)
                {
                    bool satisfies = true;
                    // A component is rejected if it itself requires the opposite value of an open
                    // entry. For example, the goal needs X=true, the effect leaves X unset, and
                    // the component requires X=false.
                    foreach (PreconditionEntry p in keyvalue.Value)
                    {
                        //Check if component violates our goal (i.e. making precondition required true = false, and false = true)
                        foreach (PreconditionEntry q in l.Precondition.PreconditionEntries)
                        {
                            if (p.PreconditionName == q.PreconditionName && p.RequiredValue != q.RequiredValue)
                            {
                                satisfies = false;
                                // The two breaks together stop both loops at the first conflict.
                                break;
                            }
                        }
                        if (!satisfies)
                        {
                            break;
                        }
                    }
                    if (satisfies)
                    {
                        satisfiedBy.Add(new KeyValuePair<LibraryEntry, List<PreconditionEntry>>(l, keyvalue.Value));
                    }
                }
            }
            if (satisfiedBy.Count > 0)
            {
                return satisfiedBy;
            }
            else
            {
                // Throws instead of returning an empty list, so an empty library always throws
                // here.
                throw new Exception("No components available to solve precondition");
            }
        }

        public int Count
        {
            get
            {
                return library.Count;
            }
        }

        /// <summary>
        /// Returns the preconditions (and their names) that exist in the Library.
        /// </summary>
        /// <returns>A list of the preconditions that exist in the library</returns>
        public List<PreconditionEntry> GetAllPreconditionEntries()
        {
            List<PreconditionEntry> preconditSet = new List<PreconditionEntry>();

            foreach(LibraryEntry e in library)
            {
                foreach(PreconditionEntry p in e.Precondition.PreconditionEntries)
                {
                    // Duplicates are dropped using PreconditionEntry equality, and the first
                    // occurrence keeps its place.
                    if (!preconditSet.Contains(p))
                    {
                        preconditSet.Add(p);
                    }
                }
            }

            return preconditSet;
        }
    }
}
