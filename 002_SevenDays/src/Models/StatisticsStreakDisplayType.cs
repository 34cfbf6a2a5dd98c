namespace SevenDays.Models
{
    /// <summary>
    /// StatisticsHabitStreaksDisplayModel.DisplayType; StatisticsHabitStreaksDataTemplateSelector
    /// shows 1 as a group header.
    /// </summary>
    public enum StatisticsStreakDisplayType
    {
        Group = 1,
        Habit = 2
    }
}
