/*
 * Computes a habit's current and best streak by stepping backwards through periods of the given
 * number of days, from today back to the start date, and returns both as key/value pairs keyed
 * "currentstreak" and "beststreak".
 */
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SevenDays.Helpers
{
    public static class StatisticsHelper
    {
        public static List<KeyValueModel> CalcStreak(List<CalendarModel> complete, List<CalendarModel> incomplete, DateTime today, DateTime start, string period, int days)
        {
            int currentStreak = 0;
            bool finished = false;
            int bestStreak = 0;
            int count = 0;

            for (DateTime loopDate = today; start <= loopDate;)
            {
                // Each period is judged in order. Any Failed entry resets the run and ends the
                // current streak. Completions with no incomplete entries extend both counts. Other
                // incomplete entries reset the run and end the current streak, except in today's
                // period, which can still be completed.
                if (incomplete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days) && n.Status == (int)SevenDaysConstants.CalendarStatus.Failed))                    // Failed ends the streak
                {
                    finished = true;
                    count = 0;
                }
                else if (complete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days)) && !incomplete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days)))
                {
                    if (!finished) { currentStreak += 1; }
                    count += 1;
                }
                else if (incomplete.Any(n => n.Date >= loopDate && n.Date < loopDate.AddDays(days)))
                {
                    if (loopDate != today)
                    {
                        finished = true;
                    }
                    count = 0;
                }

                // e.g. periods, newest first, of complete, complete, failed, complete give a
                // current streak of 2 and a best of 2.
                if (count > bestStreak) { bestStreak = count; }

                loopDate = loopDate.AddDays(-days);
            }

            return new List<KeyValueModel>()
            {
                new KeyValueModel() { Key = "currentstreak", Value = currentStreak.ToString() },
                new KeyValueModel() { Key = "beststreak", Value = bestStreak.ToString() }
            };
        }
    }
}
