using SevenDays.Models;
using System;
using System.Threading.Tasks;

namespace SevenDays.Helpers
{
    public static class LoginHelper
    {
        /// <summary>
        /// Creates the account on the server and stores it as the only local user, with the intro
        /// marked as completed so the next start opens AppShell. appleAccount is null for an e-mail
        /// sign-up; when set, the Apple ID is linked to the new account. Throws when the server
        /// does not create or update the user, so the callers show the error instead of opening
        /// AppShell.
        /// </summary>
        public static async Task CreateAccount(string firstName, string lastName, string email, string password, AppleAccount appleAccount, int countryID)
        {
            UserModel existingUser = App.Database.UserGet();

            // Creates the server user and inserts it locally with the default settings.
            UserModel user = await APIHelper.UserInsert(false);
            if (user == null || user.UserID <= 0)
            {
                throw new Exception("Account creation failed: users/insert returned no user.");
            }

            if (existingUser != null)
            {
                // A different account was stored on this device, so its local data is cleared;
                // the new user row is kept.
                App.Database.DatabaseReset(false);
            }

            user.FirstName = firstName;
            user.LastName = lastName;
            user.Email = email;
            user.Password = password;
            user.CountryID = countryID;
            user.Country = GeneralHelper.CountryName(countryID);
            user.DeviceID = GeneralHelper.DeviceID();
            user.TimeHourOffset = GeneralHelper.CurrentTimeHoursOffset();
            user.SettingCompletedIntro = true;

            // The server must hold the e-mail and password, or the account cannot log in
            // elsewhere; the local row is completed only after that succeeds.
            if (!await APIHelper.UserUpdate(user, false))
            {
                throw new Exception("Account creation failed: users/update did not succeed.");
            }
            App.Database.UserUpdate(user);

            if (appleAccount != null)
            {
                // Provider 1 is Apple, as in LoginPage's social login.
                await APIHelper.UserSocialLoginUpsert(appleAccount.UserId, 1, false);
            }
        }
    }
}
