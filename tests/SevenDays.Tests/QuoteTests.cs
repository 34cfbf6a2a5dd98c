/*
 * Drives the quote screens end to end through the harness. Each test starts a fresh app, opens the
 * quote list from the More tab, acts on controls found by name, and then checks three things: the
 * view model's list, the dialogs shown, and the server's answers read over its HTTP API. The
 * helpers at the bottom open the list, read its bound quotes, run a search through the search
 * bar's controller, and open a quote by executing the list's tap command. Each helper calls Settle
 * so pending work finishes before anything is asserted. Server reads go through Get, which adds
 * the stored user's id and token, so they reflect whoever is logged in at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Launcher = Android.App.Launcher;
using Notification = Android.App.Notification;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;
using static SevenDays.Tests.UiFind;

namespace SevenDays.Tests
{
    using Launcher = Android.App.Launcher;

    public class QuoteTests
    {
        /// <summary>
        /// Pointing the API at an unreachable address makes the first load come back empty.
        /// Switching to another tab and back to More makes the page load again, and it then shows
        /// exactly one quote, the one the server returns for quoteid=0.
        /// </summary>
        [Fact]
        public void QuotesListTodaysQuoteAndSearchListsThatPersonsQuotesInTheSameColours()
        {
            StartAsNewUser();
            // A list that the server couldn't give loads when the page next appears.
            SevenDays.Helpers.APIEndPointHelper.apiUrl = Unreachable();
            QuoteManagementPage page = OpenQuotes();
            Assert.Empty(Quotes(page));
            SevenDays.Helpers.APIEndPointHelper.apiUrl = ApiUrl;
            OpenTab("7 Days");
            OpenTab("More");
            QuoteModel today = Assert.Single(Quotes(page));
            Assert.Equal(Get("quote/details?quoteid=0").GetProperty("QuoteID").GetInt32(), today.QuoteID);

            string colour = today.QuoteTypeColour;
            // Split(' ')[1] takes the second space-separated word of the person's name, so Person
            // needs at least two words. The word is lower-cased and padded with spaces, yet the
            // result count must equal the server's count for the plain word.
            Search(page, " " + today.Person.Split(' ')[1].ToLower() + " ");

            Assert.Equal(Get("quote/search?searchterm=" + today.Person.Split(' ')[1]).GetArrayLength(), Quotes(page).Count);
            Assert.All(Quotes(page), n => Assert.Equal(today.Person, n.Person));
            // Today's quote must keep the colour it had in the list when it appears again in the
            // search results.
            Assert.Equal(colour, Quotes(page).Single(n => n.QuoteID == today.QuoteID).QuoteTypeColour);
        }

        /// <summary>
        /// Both terms have two letters. The padded one is six characters long and still gets the
        /// refusal, so the length is judged after trimming.
        /// </summary>
        [Theory]
        [InlineData("ab")]
        [InlineData("  ab  ")]
        public void SearchingFewerThanThreeLettersKeepsTheList(string term)
        {
            StartAsNewUser();
            QuoteManagementPage page = OpenQuotes();
            Search(page, term);

            Assert.Equal("Please enter 3 or more characters and try again.", LastDialog.Message);
            // The list still holds the single quote it opened with, so the refused search did not
            // replace it.
            Assert.Single(Quotes(page));
        }

        [Fact]
        public void LikingAQuoteKeepsItLikedUntilUnlikedAndTheBookLinkOpensTheBrowser()
        {
            StartAsNewUser();
            QuoteManagementPage page = OpenQuotes();
            // Today's quote is noted so the quote picked from the "Mara" search is a different
            // one. First throws if the search returns nothing but today's quote.
            int today = Quotes(page)[0].QuoteID;
            Search(page, "Mara");
            QuoteModel quote = Quotes(page).First(n => n.QuoteID != today);

            QuotePage quotePage = OpenQuote(page, quote);
            Assert.Equal("\"" + quote.Quote + "\"", Find<Label>(quotePage, "LabelQuote").Text);
            Tap(quotePage, "ImageLike");
            // LikedOnServer reads quote/todayliked, so the like must reach the server on the tap
            // itself, before the page is closed.
            Assert.Contains(LikedOnServer(), n => n == quote.QuoteID);

            Tap(TextElement<Label>(quotePage, "Purchase book on Amazon"));
            Assert.Equal(new Uri(quote.SalesLink), Browser.OpenedUris.Last());

            Click(quotePage, "ButtonCircleClose");
            // After closing, the list's own copy of the quote has a non-null Liked, so the detail
            // page's change shows up in the list item.
            Assert.NotNull(Quotes(page).Single(n => n.QuoteID == quote.QuoteID).Liked);

            // Popping and reopening the page reloads the list. The quote must still be listed and
            // liked, so the like comes back from the server.
            Shell.Current.Navigation.PopAsync();
            page = OpenQuotes();
            QuoteModel listed = Assert.Single(Quotes(page), n => n.QuoteID == quote.QuoteID);
            Assert.NotNull(listed.Liked);

            quotePage = OpenQuote(page, listed);
            // A second tap on the like image turns the like off: the quote leaves the server's
            // liked list and its Liked in the list becomes null.
            Tap(quotePage, "ImageLike");
            Assert.DoesNotContain(LikedOnServer(), n => n == quote.QuoteID);
            Click(quotePage, "ButtonCircleClose");
            Assert.Null(Quotes(page).Single(n => n.QuoteID == quote.QuoteID).Liked);
        }

        [Fact]
        public void TheDailyReminderAt0730IsStoredOnTheServerAndShownAgain()
        {
            StartAsNewUser();
            QuoteManagementPage page = OpenQuotes();
            // A new user starts with the reminder switched off and the time set to 8:00.
            Assert.False(Find<Switch>(page, "SwitchReminder").IsToggled);
            Assert.Equal(new TimeSpan(8, 0, 0), Find<TimePicker>(page, "TimePickerTime").Time);

            // The time is set first and the switch second; Settle lets the resulting save finish
            // before the server is read.
            Find<TimePicker>(page, "TimePickerTime").Time = new TimeSpan(7, 30, 0);
            Find<Switch>(page, "SwitchReminder").IsToggled = true;
            Settle();
            // The stored reminder is read back through the upsert endpoint with action=0, and the
            // answer must hold hour 7 and minute 30.
            JsonElement server = Get("quote/reminderdetailsupsert?action=0&hour=0&minute=0", "POST");
            Assert.Equal(7, server.GetProperty("Hour").GetInt32());
            Assert.Equal(30, server.GetProperty("Minute").GetInt32());

            Shell.Current.Navigation.PopAsync();
            page = OpenQuotes();
            Assert.True(Find<Switch>(page, "SwitchReminder").IsToggled);
            Assert.Equal(new TimeSpan(7, 30, 0), Find<TimePicker>(page, "TimePickerTime").Time);

            Find<Switch>(page, "SwitchReminder").IsToggled = false;
            Settle();
            // After the switch is turned off, the server's reminder answer has a null UserID.
            Assert.Equal(JsonValueKind.Null, Get("quote/reminderdetailsupsert?action=0&hour=0&minute=0", "POST").GetProperty("UserID").ValueKind);
        }

        [Fact]
        public void EachQuoteNotificationOrAQuoteidStartOpensItsQuoteOverTheShell()
        {
            StartAsNewUser();
            // Restarting with quoteid=3 as the start argument must open quote 3 over the shell for
            // the logged-in user.
            Restart("quoteid=3");
            AssertShowsQuote(3);

            foreach (int quoteID in new[] { 4, 5 })
            {
                // Two notifications are delivered, each with a message and a quoteid, and both
                // stay active until one is tapped.
                NotificationHub.Deliver(new Dictionary<string, string> { { "message", "Quote " + quoteID }, { "quoteid", quoteID.ToString() } });
            }
            Assert.Equal(2, Launcher.Notifications.Active.Count);
            Launcher.Tap(Launcher.Notifications.Active.Values.Single(n => n.Text == "Quote 4"));
            Settle();
            AssertShowsQuote(4);
            // Tapping the Quote 4 notification opens quote 4 and leaves no active notification,
            // not even the untapped Quote 5.
            Assert.Empty(Launcher.Notifications.Active);
        }

        [Fact]
        public void AQuoteidStartWithoutALoggedInUserStaysOnTheLoginPage()
        {
            // Starting with quoteid=3 but no stored user must keep the login page and push no
            // modal page over it.
            Start("quoteid=3");

            Assert.IsType<LoginPage>(Visible());
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
        }

        static QuoteManagementPage OpenQuotes()
        {
            // MoreRow opens the More tab and taps the Quotes row; Until waits for the page to be
            // visible before it is cast.
            MoreRow("Quotes");
            Until(() => Visible() is QuoteManagementPage);
            return (QuoteManagementPage)Visible();
        }

        static IList<QuoteModel> Quotes(Page page)
        {
            // The list comes from the page's view model, so the assertions see exactly what the
            // page binds to.
            return ((QuoteManagementViewModel)page.BindingContext).Quotes;
        }

        static void Search(Page page, string term)
        {
            SearchBar bar = Find<SearchBar>(page, "SearchBarQuote");
            // Setting Text alone does not search. The controller call acts as a press of the
            // search button, and Settle waits for the result.
            bar.Text = term;
            ((ISearchBarController)bar).OnSearchButtonPressed();
            Settle();
        }

        /// <summary>
        /// A tap on a list row runs the list's ItemTapped command with the row's quote.
        /// </summary>
        static QuotePage OpenQuote(Page page, QuoteModel quote)
        {
            ((QuoteManagementViewModel)page.BindingContext).ItemTapped.Execute(quote);
            Settle();
            // Settle lets the navigation finish, so the visible page is the QuotePage that was
            // just opened.
            return Assert.IsType<QuotePage>(Visible());
        }

        static List<int> LikedOnServer()
        {
            // Keeps the entries whose Liked is not JSON null and returns their QuoteIDs.
            return Get("quote/todayliked").EnumerateArray().Where(n => n.GetProperty("Liked").ValueKind != JsonValueKind.Null).Select(n => n.GetProperty("QuoteID").GetInt32()).ToList();
        }

        static void AssertShowsQuote(int quoteID)
        {
            Assert.IsType<AppShell>(Application.Current.MainPage);
            QuotePage page = Assert.IsType<QuotePage>(Visible());
            // The label must show the server's quote text wrapped in double quotes.
            Assert.Equal("\"" + Get("quote/details?quoteid=" + quoteID).GetProperty("Quote").GetString() + "\"", Find<Label>(page, "LabelQuote").Text);
        }
    }
}
