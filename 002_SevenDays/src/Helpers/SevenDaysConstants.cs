namespace SevenDays.Helpers
{
    /// <summary>
    /// Codes stored in the database: HabitModel.FrequencyID, CalendarModel.Status and the day
    /// codes of HabitModel.DaysArray (Sunday = 1, as DayOfWeek + 1).
    /// </summary>
    public static class SevenDaysConstants
    {
        public enum FrequencyList
        {
            Daily = 1,
            Weekly = 2,
            Monthly = 3,
            Yearly = 4
        }

        public enum CalendarStatus
        {
            Pending = 0,
            Complete = 1,
            Failed = 2,
            Holiday = 3
        }

        public enum DayList
        {
            Sunday = 1,
            Monday = 2,
            Tuesday = 3,
            Wednesday = 4,
            Thursday = 5,
            Friday = 6,
            Saturday = 7
        }
    }
}
