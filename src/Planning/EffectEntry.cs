/*
 * Holds one effect: a reference to the precondition entry an action changes and the boolean value
 * it sets. The loader builds each one with the same value it used to look up that entry, and it
 * reuses one instance per name and value.
 */
namespace BehaviorCraft2.Planning
{
    public class EffectEntry
    {
        PreconditionEntry affectedPreconditionEntry;
        bool expectedValue;

        public EffectEntry(PreconditionEntry affectedPreconditionEntry, bool expectedValue)
        {
            this.affectedPreconditionEntry = affectedPreconditionEntry;
            this.expectedValue = expectedValue;
        }

        public PreconditionEntry AffectedPreconditionEntry {
            get {
                return affectedPreconditionEntry;
            }
            set {
                affectedPreconditionEntry = value;
            }
        }

        public bool ExpectedValue {
            get {
                return expectedValue;
            }
            set {
                expectedValue = value;
            }
        }
    }
}
