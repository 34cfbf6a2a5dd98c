/*
 * Abstraction for turning on notifications for a user ID and resetting the badge.
 */
namespace SevenDays.Interfaces
{
    public interface ITurnOnNotifications
    {
        void TurnOn(long userid);
        void ResetBadge();
    }
}
