using System;
using System.Threading.Tasks;
using SevenDays.Helpers;
using SevenDays.Interfaces;
using SevenDays.Models;

namespace SevenDays.Services
{
    /// <summary>
    /// Registers the user's device installation with the server's notification hub. The
    /// installation ID is kept on the user; the server returns the ID it stored.
    /// </summary>
    public class NotificationHubService : ITurnOnNotifications
    {
        public void TurnOn(long userid)
        {
            _ = RegisterAsync(userid);
        }

        /// <summary>
        /// Delivered notifications are cleared by the Android head at launch; the shared code has
        /// no tray to reach.
        /// </summary>
        public void ResetBadge()
        {
        }

        private static async Task RegisterAsync(long userid)
        {
            try
            {
                UserModel user = App.Database.UserGet();
                if (user == null || user.UserID != userid || userid <= 0)
                {
                    return;
                }
                if (string.IsNullOrEmpty(user.NotificationHubInstallationID))
                {
                    user.NotificationHubInstallationID = Guid.NewGuid().ToString();
                    App.Database.UserUpdate(user);
                }
                await APIHelper.UserNotificationHubInstallUpsert(user, false);
            }
            catch
            {
            }
        }
    }
}
