/*
 * Checks which page the app shows at launch, and how CalendarHelper.GetMonday finds the start of
 * the week a day falls in.
 */
using System;
using System.Linq;
using SevenDays.Helpers;
using SevenDays.Views;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewInstallShowsLoginPageAndAUserWhoFinishedTheIntroGetsTheShell()
        {
            Start();
            Assert.IsType<LoginPage>(Visible());

            // If no user is stored yet, one with UserID 1 is made. With the intro marked done, the
            // restart must open the shell with five tabs on the habit to-do page.
            var user = App.Database.UserGet() ?? new Models.UserModel { UserID = 1 };
            user.SettingCompletedIntro = true;
            App.Database.UserInsert(user);
            Restart();

            Shell shell = Assert.IsType<AppShell>(Application.Current.MainPage);
            Assert.Equal(new[] { "7 Days", "Friends", "Goals", "Stats", "More" }, shell.CurrentItem.Items.Select(s => s.Title));
            Assert.IsType<HabitTodoPage>(Visible());
        }

        [Theory]
        [InlineData("2026-12-14", "2026-12-14")] // a Monday is its own week
        [InlineData("2026-12-13", "2026-12-07")] // a Sunday ends the week that began the Monday before
        [InlineData("2026-12-16", "2026-12-14")]
        public void GetMondayPicksTheWeekThatTheAppShows(string day, string monday)
        {
            // Weeks run Monday to Sunday, so Wednesday 16 December goes back two days to Monday 14
            // December.
            Assert.Equal(DateTime.Parse(monday), CalendarHelper.GetMonday(DateTime.Parse(day)));
        }
    }
}
