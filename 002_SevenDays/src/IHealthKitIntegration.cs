/*
 * Health data abstraction with an authorization check, per-day step, calorie and mindful-minute
 * methods that take a calendar ID and a minimum, and a workout method.
 */
using System;

namespace SevenDays
{
    public interface IHealthKitIntegration
    {
        void ValidateAuthorization();
        void StepCountDay(DateTime day, int calendarID, int minSteps);
        void CaloriesBurnedDay(DateTime day, int calendarID, int minCalories);
        void WorkoutComplete(long userID, DateTime start, DateTime end);
        void MindfulMinutesDay(DateTime day, int calendarID, int minMinutes);
    }
}
