namespace BehaviorCraft2.Planning.Utils
{
    /// <summary>
    /// Represents the class that contains the condition checkers for conditions.
    /// </summary>
    public abstract class PlanningInstantiator
    {
        /// <summary>
        /// Maps a condition name to the checker delegate for a PreconditionEntry. What happens on
        /// an unknown name depends on the implementation.
        /// </summary>
        public abstract PreconditionEntry.ConditionCheck CheckerMethod(string name);
    }
}
