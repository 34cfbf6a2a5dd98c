/*
 * Builds Microcharts line charts for a habit's ten-week completion, its recorded metric values,
 * and a friend's weekly progress. Each public method turns rows from the local database or the
 * caller into a ChartEntry array. Every entry is labelled with a date in the app's language format
 * and coloured in five bands that run from the oldest entries to the newest. The array then goes
 * to StandardLineChart for the shared size, range, animation and label settings. The metric and
 * friend charts return null when there is no data.
 */
using Microcharts;
using SevenDays.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class MicroChartHelper
    {
        /// <summary>
        /// Charts ten weeks that end at the current week, or at the week of EndDate once the habit
        /// has ended; each point is the percentage of that week's non-holiday entries that are
        /// Complete.
        /// </summary>
        public static LineChart CreateHabitChart(HabitModel habit)
        {
            ChartEntry[] entries = new ChartEntry[10];
            DateTime monday = CalendarHelper.GetMonday(DateTime.Now);
            if (habit.EndDate != null && habit.EndDate < DateTime.Now)
            {
                monday = CalendarHelper.GetMonday((DateTime)habit.EndDate);
            }

            // One query covers the whole span, from nine weeks before the last Monday up to the
            // Monday after it; the rows are then filtered to this habit.
            List<CalendarModel> calendarItems = App.Database.GetCalendarEntries(monday.AddDays(-(7 * 9)), monday.AddDays(7));
            calendarItems = calendarItems.Where(n => n.HabitID == habit.HabitID).ToList();

            int total = 0;
            int percentage = 0;

            // Walks backwards: i = 10 is the last week and fills entries[9], and monday moves back
            // seven days on each pass, so the array ends up oldest first.
            for (int i = 10; i > 0; i--)
            {
                // Holidays are left out of the denominator; e.g. seven entries with one holiday
                // and three complete give CalcPercentageInt(3, 6).
                total = calendarItems.Where(n => n.Date >= monday && n.Date < monday.AddDays(7) && n.Status != (int)SevenDaysConstants.CalendarStatus.Holiday).Count();
                percentage = GeneralHelper.CalcPercentageInt(calendarItems.Where(n => n.Date >= monday && n.Date < monday.AddDays(7) && n.Status == (int)SevenDaysConstants.CalendarStatus.Complete).Count(), total);

                var entry = new ChartEntry(percentage)
                {
                    Label = monday.ToString(LanguageHelper.DateFormat()),
                    ValueLabel = percentage + "%",
                    ValueLabelColor = SKColors.Gray
                };

                // Two weeks share each colour, from weeks 9 and 10, the newest, down to weeks 1
                // and 2, the oldest.
                if (i >= 9 && i <= 10)
                {
                    entry.Color = SKColor.Parse("#787aff");
                }
                else if (i >= 7 && i <= 8)
                {
                    entry.Color = SKColor.Parse("#36BBE1");
                }
                else if (i >= 5 && i <= 6)
                {
                    entry.Color = SKColor.Parse("#28CD41");
                }
                else if (i >= 3 && i <= 4)
                {
                    entry.Color = SKColor.Parse("#FFDC28");
                }
                else if (i >= 1 && i <= 2)
                {
                    entry.Color = SKColor.Parse("#E15E0D");
                }
                
                entries[i - 1] = entry;

                monday = monday.AddDays(-7);
            }

            // The values are percentages, so the axis is fixed at 0 to 100.
            return StandardLineChart(entries, 0, 100);
        }

        /// <summary>
        /// Charts up to 18 of a habit's metric values, oldest first.
        /// </summary>
        public static LineChart CreateHabitMetricChart(HabitModel habit)
        {
            List<CalendarModel> entries = App.Database.MetricCalendarEntries(habit.HabitID);
            if (entries == null || entries.Count == 0) { return null; }
            // Keeps the newest 18 by date; the next line re-sorts every list into ascending date
            // order for plotting.
            if (entries.Count > 18)
            {
                entries = entries.OrderByDescending(n => n.Date).Take(18).ToList();
            }
            entries = entries.OrderBy(n => n.Date).ToList();

            ChartEntry[] chartItems = new ChartEntry[entries.Count];
            int i = 0;
            ChartEntry entry;
            // Tracks the longest value label; any label longer than one character switches the
            // value labels to vertical.
            int valueLength = 1;
            int percentage = 0;

            foreach (CalendarModel m in entries)
            {
                entry = new ChartEntry((float)m.Metric)
                {
                    Label = m.Date.ToString(LanguageHelper.DateFormat()),
                    ValueLabel = m.Metric.ToString(),
                    ValueLabelColor = SKColors.Gray
                };

                // The colour comes from the entry's position in the list, not from its value, so
                // later points fall in higher bands.
                percentage = GeneralHelper.CalcPercentageInt(i + 1, entries.Count);
                if (percentage >= 81 && percentage <= 100)
                {
                    entry.Color = SKColor.Parse("#787aff");
                }
                else if (percentage >= 61 && percentage <= 80)
                {
                    entry.Color = SKColor.Parse("#36BBE1");
                }
                else if (percentage >= 41 && percentage <= 60)
                {
                    entry.Color = SKColor.Parse("#28CD41");
                }
                else if (percentage >= 21 && percentage <= 40)
                {
                    entry.Color = SKColor.Parse("#FFDC28");
                }
                else if (percentage >= 0 && percentage <= 20)
                {
                    entry.Color = SKColor.Parse("#E15E0D");
                }

                if (entry.ValueLabel.Length > valueLength)
                {
                    valueLength = entry.ValueLabel.Length;
                }

                chartItems[i] = entry;
                i++;
            }

            // The axis bounds floor the smallest and largest Metric and pad each by one: e.g.
            // metrics 4.5 and 9.2 give a range of 3 to 10.
            return StandardLineChart(chartItems, (int)Math.Floor((decimal)entries.OrderBy(n => n.Metric).FirstOrDefault().Metric) - 1, (int)Math.Floor((decimal)entries.OrderByDescending(n => n.Metric).FirstOrDefault().Metric) + 1, valueLength == 1 ? Orientation.Horizontal : Orientation.Vertical);
        }

        /// <summary>
        /// Charts a friend's weekly completion values in week order on a fixed 0 to 100 axis;
        /// sorting builds a new list, so the caller's list keeps its order.
        /// </summary>
        public static LineChart FriendProgressChart(List<FriendsStatsModel> stats)
        {
            if (stats == null || stats.Count == 0) { return null; }
            stats = stats.OrderBy(n => n.Week).ToList();

            ChartEntry[] entries = new ChartEntry[stats.Count];
            int i = 0;
            ChartEntry entry;
            int valueLength = 1;
            int percentage = 0;

            foreach (FriendsStatsModel m in stats)
            {
                // The plotted value keeps its fraction, while the value label drops it through the
                // int cast.
                entry = new ChartEntry((float)m.WeekComplete)
                {
                    Label = m.Week.ToString(LanguageHelper.DateFormat()),
                    ValueLabel = ((int)m.WeekComplete).ToString(),
                    ValueLabelColor = SKColors.Gray
                };

                percentage = GeneralHelper.CalcPercentageInt(i + 1, stats.Count);
                if (percentage >= 81 && percentage <= 100)
                {
                    entry.Color = SKColor.Parse("#787aff");
                }
                else if (percentage >= 61 && percentage <= 80)
                {
                    entry.Color = SKColor.Parse("#36BBE1");
                }
                else if (percentage >= 41 && percentage <= 60)
                {
                    entry.Color = SKColor.Parse("#28CD41");
                }
                else if (percentage >= 21 && percentage <= 40)
                {
                    entry.Color = SKColor.Parse("#FFDC28");
                }
                else if (percentage >= 0 && percentage <= 20)
                {
                    entry.Color = SKColor.Parse("#E15E0D");
                }

                if (entry.ValueLabel.Length > valueLength)
                {
                    valueLength = entry.ValueLabel.Length;
                }

                entries[i] = entry;
                i++;
            }

            return StandardLineChart(entries, 0, 100, valueLength == 1 ? Orientation.Horizontal : Orientation.Vertical);
        }

        /// <summary>
        /// Shared setup: a 10-unit line, the given bounds, a two-second animation and a transparent
        /// background; label text is 35 on displays at least 1500 pixels tall and 24 otherwise.
        /// </summary>
        private static LineChart StandardLineChart(ChartEntry[] entries, int chartMin, int chartMax, Orientation valLabelOrientation = Orientation.Horizontal)
        {
            LineChart standardLineChart = new LineChart() { Entries = entries };
            standardLineChart.LineSize = 10f;
            standardLineChart.MinValue = chartMin;
            standardLineChart.MaxValue = chartMax;
            standardLineChart.AnimationDuration = new TimeSpan(0, 0, 2);

            if (DeviceDisplay.MainDisplayInfo.Height >= 1500)
            {
                standardLineChart.LabelTextSize = 35f;
            }
            else
            {
                standardLineChart.LabelTextSize = 24f;
            }

            standardLineChart.EnableYFadeOutGradient = false;
            standardLineChart.ValueLabelOrientation = valLabelOrientation;
            standardLineChart.BackgroundColor = SKColors.Transparent;
                        
            return standardLineChart;
        }
    }
}
