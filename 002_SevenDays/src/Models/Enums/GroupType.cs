namespace SevenDays.Models.Enums
{
    /// <summary>
    /// Values of MetricModel.Group: 1 distance and steps, 2 weight and calories, 3 time, 4 count
    /// (DatabaseService.MetricAddDefaults), 5 a metric the user created.
    /// </summary>
    public static class GroupType
    {
        public const int Custom = 5;
    }
}
