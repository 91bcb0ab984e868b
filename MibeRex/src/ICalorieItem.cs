namespace MibeRex
{
    /// <summary>
    /// Calorie data shared by menu items so ranges can be shown.
    /// </summary>
    public interface ICalorieItem
    {
        /// <summary>
        /// How many calories is this item worth before modifications on this object?
        /// </summary>
        int? BaseCalories { get; }

        /// <summary>
        /// How many calories can this item be worth after modification (like with selected options)?
        /// </summary>
        int? MaxCalories { get; }

        /// <summary>
        /// For items with multiple possible calories ranges, how to separate the range values.
        /// 
        /// For example, if you had Pizza with 140 for Small, 250 for Medium, and 330 for Large,
        /// you'd see 140, 250, % 330.  In this case, the separator would be " to "
        /// </summary>
        string CaloriesSeparator { get; }

        /// <summary>
        /// Does this item *always* (even with no options selected) adjust the parent's summary calorie counts?
        /// </summary>
        bool AdjustsParentCalories { get; }
    }
}
