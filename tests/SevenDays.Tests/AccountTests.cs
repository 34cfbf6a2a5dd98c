/*
 * Drives the app through its own pages with the AppHarness helpers, imported statically, to check
 * signing up, logging in, the forgotten-password message, the sign-up checks and the first habits
 * guide. Each test starts the app on a new data folder, but the API server lives for the whole
 * run, so an account made earlier in a test can still log in after a further Start. User reads the
 * stored user from the app's database, so it is null until a sign-up or login succeeds. Visible,
 * Click and Tap each settle the app before returning, and Until covers steps that finish later.
 */
using System.Collections.Generic;
using System.Linq;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class AccountTests
    {
        [Fact]
        public void ANewAccountReachesTheShellAndStaysThereAfterARestart()
        {
            string email = NewEmail();
            StartAsNewUser("Ann", email, "secret123");

            Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.True(User.UserID > 0);
            Assert.Equal(("Ann", "Tester", email, 9, "Australia"), (User.FirstName, User.LastName, User.Email, User.CountryID, User.Country));
            Assert.True(User.SettingCompletedIntro);

            // Restart keeps the data folder, so the stored user must bring the app straight back
            // to the shell and its habit list.
            Restart();
            Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.IsType<HabitTodoPage>(Visible());
        }

        [Fact]
        public void AnAccountMadeOnTheAppsPagesLogsInAgainOnANewDataFolder()
        {
            string email = NewEmail();
            StartAsNewUser("Ann", email, "secret123");
            long userID = User.UserID;

            // Start makes a new empty data folder, so there is no stored user; only the server
            // still knows the account.
            Start();
            Assert.Null(User);
            LogIn(email, "secret123");

            // Login finishes through an HTTP call, so wait for the shell rather than checking
            // right after the click.
            Until(() => Application.Current.MainPage is AppShell);
            Assert.Equal((userID, "Ann", email), (User.UserID, User.FirstName, User.Email));
            // The password travels in the request's body, never in an address.
            Assert.DoesNotContain(Requests.ToArray(), n => n.Contains("secret123"));
            Restart();
            Assert.IsType<AppShell>(Application.Current.MainPage);
        }

        [Fact]
        public void AWrongPasswordShowsInvalidLoginAndClearsOnlyThePassword()
        {
            string email = NewEmail();
            StartAsNewUser("Ann", email, "secret123");
            // A second Start leaves the account on the server but not on the device, so the login
            // page shows.
            Start();

            LogIn(email, "secret124");

            Assert.Equal("Invalid login. Please try again.", LastDialog.Message);
            Page login = Assert.IsType<LoginPage>(Visible());
            Assert.Equal(email, Find<Entry>(login, "EntryEmail").Text);
            // The email entry keeps what was typed and only the password entry is emptied.
            Assert.Equal("", Find<Entry>(login, "EntryPassword").Text);
            Assert.Null(User);
        }

        [Fact]
        public void TheForgottenPasswordMessageShowsForATypedEmail()
        {
            Start();
            Find<Entry>(Visible(), "EntryEmail").Text = NewEmail();

            Tap(Forgotten());

            Assert.Equal("If you have an account, you will be emailed your password within 60 seconds.", LastDialog.Message);
        }

        /// <summary>
        /// Each check on the login and sign-up pages, in the order a user meets them; none of them
        /// stores a user or leaves the page.
        /// </summary>
        [Fact]
        public void EachValidationBranchShowsItsAlertAndCreatesNoAccount()
        {
            string taken = NewEmail();
            StartAsNewUser("Ann", taken, "secret123");
            Start();
            Page login = Visible();

            // With a password but no email, login gives the general message; then an email without
            // an at sign makes the forgotten-password link give the email message.
            Find<Entry>(login, "EntryPassword").Text = "secret123";
            Click(login, "ButtonLogin");
            Assert.Equal("Please enter a valid username and password.", LastDialog.Message);
            Find<Entry>(login, "EntryEmail").Text = "no-at-sign.example";
            Tap(Forgotten());
            Assert.Equal("Please enter a valid email address.", LastDialog.Message);

            Click(login, "ButtonCreate");
            Tap(Visible(), "ImageButtonAustralia");
            Page details = Assert.IsType<AccountCreationDetailsPage>(Visible());
            Find<Entry>(details, "EntryFirstName").Text = "Ann";
            Find<Entry>(details, "EntryLastName").Text = "Tester";
            Find<Entry>(details, "EntryPassword").Text = "secret123";
            // The email entry is still empty here, so this check comes before the password length
            // check.
            Assert.Equal("Please complete your name and email address so we can provide support when needed.", Finish(details));

            Find<Entry>(details, "EntryEmail").Text = taken;
            Find<Entry>(details, "EntryPassword").Text = "12345";
            // "12345" has five characters, one below the six-character minimum, so the length
            // check fails before the email is tried.
            Assert.Equal("Your password must be at least 6 characters excluding spaces.", Finish(details));

            Find<Entry>(details, "EntryPassword").Text = "123456";
            // Six characters pass the length check, so the email of the account made at the start
            // is now the reason to refuse.
            Assert.Equal("An account already exists with this email address.", Finish(details));

            Assert.Same(details, Visible());
            // After each refusal the button must be usable again, or the user could not retry.
            Assert.True(Find<Button>(details, "ButtonFinished").IsEnabled);
            Assert.Null(User);
        }

        /// <summary>
        /// A new account has seen no guide: the first habit page opens the habits guide once.
        /// </summary>
        [Fact]
        public void ANewAccountSeesTheHabitsGuideOnceOnItsFirstHabitPage()
        {
            StartAsNewUser();
            Assert.False(User.SettingSeenGuideHabits);
            // The add button is found by its icon file, since the search walks the page's logical
            // children and it has no name to look up.
            ImageButton add = All(Visible()).OfType<ImageButton>().First(b => b.Source is FileImageSource f && f.File == "icons8add96.png");

            Click(add);
            // The guide opens after the tap handler's own work, so wait for it.
            Until(() => Visible() is GuideHabitsPage);
            Assert.True(User.SettingSeenGuideHabits);
            Click(Visible(), "ButtonCircleClose");
            Page habit = Assert.IsType<HabitPage>(Visible());
            Click(habit, "ButtonCircleClose");

            Click(add);
            Assert.IsType<HabitPage>(Visible());
            // Settle gives a late guide time to appear; the page must still be the habit page
            // afterwards, proving the guide showed only once.
            Settle();
            Assert.IsType<HabitPage>(Visible());
        }

        /// <summary>
        /// Clearing first makes a click that shows no alert return null instead of an earlier
        /// message.
        /// </summary>
        static string Finish(Page details)
        {
            ClearDialogs();
            Click(details, "ButtonFinished");
            return LastDialog?.Message;
        }

        /// <summary>
        /// Single fails the test if the link is missing or appears more than once.
        /// </summary>
        static Label Forgotten()
        {
            return All(Visible()).OfType<Label>().Single(l => l.Text == "Forgotten password?");
        }

        /// <summary>
        /// Depth first through logical children, yielding the root before its children, so the
        /// whole page tree is searched.
        /// </summary>
        static IEnumerable<Element> All(Element root)
        {
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                foreach (Element e in All(child))
                {
                    yield return e;
                }
            }
        }
    }
}
