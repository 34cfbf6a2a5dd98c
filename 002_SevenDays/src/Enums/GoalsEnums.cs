namespace SevenDays.Enums
{
    /// <summary>
    /// Row kinds of GoalsDisplayModel.DisplayType, as GoalsDataTemplateSelector reads them.
    /// </summary>
    public enum GoalsDisplayTypeEnum
    {
        Header = 1,
        Item = 2,
        Intro = 3
    }

    /// <summary>
    /// GoalModel.Status values, as GoalPage stores them.
    /// </summary>
    public enum GoalStatusEnum
    {
        Pending = 0,
        Complete = 1,
        Failed = 2,
        Holiday = 3
    }

    /// <summary>
    /// UserModel.SettingGoalsPageSort values, the keys of GoalsSettingsPage's sort picker.
    /// </summary>
    public enum GoalsSortEnum
    {
        Name = 0,
        Grouped = 1,
        DueDate = 2
    }
}
