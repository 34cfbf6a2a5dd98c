/*
 * True only when the stored user's first name, last name and email are all non-blank; any
 * exception, such as a null user, returns false.
 */
using SevenDays.Models;

namespace SevenDays.Helpers
{
    public static class UserHelper
    {
        public static bool ProfileComplete()
        {
            try
            {
                UserModel user = App.Database.UserGet();
                if (string.IsNullOrWhiteSpace(user.FirstName) || string.IsNullOrWhiteSpace(user.LastName) || string.IsNullOrWhiteSpace(user.Email)) { return false; }

                return true;
            }
            catch { return false; }
        }
    }
}
