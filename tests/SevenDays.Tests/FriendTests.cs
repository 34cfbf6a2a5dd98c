/*
 * Tests the friend features: connection codes, the leaderboard, the friend page, groups, chat,
 * motivational messages and starting from a notification. It also tests FriendsHelper's sorting
 * and filtering rules directly on fixed figures. The app runs as the local user. The other side of
 * each friendship is an account made straight on the server API through Call, and Phone holds that
 * account's ID, token and code. Connected sets up the usual pair: a server user Bob, connected
 * from a new local user Ann through the connect page. The page helpers find controls in the
 * logical tree and build list rows from their templates so that rows can be tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microcharts.Forms;
using Newtonsoft.Json;
using SevenDays.Helpers;
using SevenDays.Models;
using SevenDays.ViewModels;
using SevenDays.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;

namespace SevenDays.Tests
{
    public class FriendTests
    {
        [Fact]
        public void SharingMyCodeHandsTheShareSheetMyEightCharacterCode()
        {
            StartAsNewUser();
            Page connect = OpenConnectPage();
            // The send button passes the code to the share sheet, whose requests Share.Requests
            // records.
            Click(connect, "ButtonSend");

            // The server is asked for the same user's code, and the shared text must carry exactly
            // that code.
            string code = Call<KeyValueModel>("friends/connectcode", Me()).Value;
            Assert.Equal(8, code.Length);
            Assert.Contains("connection code is: " + code + ".", Share.Requests.Last().Text);
        }

        [Fact]
        public void EnteringAFriendsCodeConnectsAndBothSeeEachOtherWithTheirWeekPercent()
        {
            Phone bob = Connected();
            Assert.Equal("Connection successful.", DialogsShown.Last(d => d.Kind == "Alert").Message);

            FriendsStatsModel row = Assert.Single(Leaderboard().FriendsStats);
            // Bob's row shows his full name and the 60% that SecondUser posted for this week.
            Assert.Equal(("Bob Friend", "60%"), (row.Name, row.WeekCompleteText));
            FriendsStatsModel ann = Assert.Single(Call<List<FriendsStatsModel>>("friends/listwithstats?me=0", bob));
            // Ann has posted no weekly figures, so Bob sees her at 0.
            Assert.Equal(("Ann", 0m), (ann.FirstName, ann.WeekComplete));
        }

        [Theory]
        [InlineData("", "Please enter your friends connection code.")]
        [InlineData("ABCDEFG", "You have entered an incorrect connection code. All codes are 8 characters/digits long.")]
        [InlineData("mine", "You have entered your own connection code. Please enter your friends code.")]
        public void AWrongCodeShowsItsAlertAndConnectsNobody(string code, string alert)
        {
            StartAsNewUser();
            Page connect = OpenConnectPage();
            // "mine" stands for the user's own code, fetched from the server. Any other value is
            // typed as given.
            Find<Entry>(connect, "EntryCode").Text = code == "mine" ? Call<KeyValueModel>("friends/connectcode", Me()).Value : code;
            Click(connect, "ButtonConnect");

            Assert.Equal(alert, LastDialog.Message);
            // The friend list on the server stays empty after each rejected code.
            Assert.Empty(Call<List<FriendsStatsModel>>("friends/listwithstats?me=0", Me()));
        }

        [Fact]
        public void FriendPageShowsTheFriendsFiguresAndWeeklyChart()
        {
            Connected();
            Page page = OpenFriend();

            // SecondUser posted one week at 60% with a 3-day streak, so the best week equals this
            // week.
            Assert.Equal(("Bob Friend", "60%", "3", "Best: 60%"), (Find<Label>(page, "LabelName").Text, Find<Label>(page, "LabelWeekCompleteText").Text,
                Find<Label>(page, "LabelDayStreak").Text, Find<Label>(page, "LabelBestWeekCompleteText").Text));
            ChartView chart = Find<ChartView>(page, "ChartViewWeekCompletion");
            Until(() => chart.Chart != null);
            // Only one week was posted, so the chart has a single 60 entry. The chart is built
            // later, so the test waits for it.
            Assert.Equal(60f, Assert.Single(chart.Chart.Entries).Value);
        }

        [Fact]
        public void DisconnectingRemovesTheFriendOnBothSides()
        {
            Phone bob = Connected();
            Page page = OpenFriend();
            Answer("Disconnect");
            // The "Disconnect" reply is given first. Then the page's first button is clicked, and
            // the test relies on that button raising the confirmation.
            Click(All(page).OfType<Button>().First());

            FriendsViewModel board = Leaderboard();
            // The list reloads asynchronously, so the test waits for the no-friends message before
            // checking the rows.
            Until(() => board.NoFriendsMessageVisible);
            Assert.Empty(board.FriendsStats);
            Assert.Empty(Call<List<FriendsStatsModel>>("friends/listwithstats?me=0", bob));
        }

        [Fact]
        public void AFriendPutInANewGroupIsTheOnlyOneTheGroupFilterShows()
        {
            Connected();
            Phone carl = SecondUser("Carl", 20);
            // Ann connects to Carl through the API with her own credentials, so the leaderboard
            // holds two friends, but only Bob goes into the group.
            Call<KeyValueModel>("friends/connect?connectcode=" + carl.Code, Me(), "POST");
            Page friend = OpenFriend();
            Tap(friend, "StackLayoutGroupsList");
            Page assign = Assert.IsType<FriendGroupsAssignPage>(Visible());
            // A new user has no groups, so the list's EmptyView holds the button that opens the
            // new-group page.
            Click(All((View)Find<CollectionView>(assign, "CollectionViewFriendGroups").EmptyView).OfType<Button>().First());
            Page create = Assert.IsType<FriendGroupsPage>(Visible());
            Find<Entry>(create, "EntryGroupName").Text = "Gym";
            Click(create, "ButtonSave");
            Assert.Same(assign, Visible());
            FriendsGroupModel gym = Assert.Single(((FriendGroupsAssignPage)assign).FriendGroups);
            // The new group's row shows with its switch on, which marks it for saving.
            Row(Find<CollectionView>(assign, "CollectionViewFriendGroups"), gym);
            Click(assign, "ButtonSave");
            // Saving on the assign page puts the group on the friend page, which shows Gym as its
            // only group.
            Assert.Equal("Gym", Assert.Single(((FriendPage)friend).FriendGroups).Name);

            Shell.Current.Navigation.PopAsync(); // back to the leaderboard
            Settle();
            // The filter icon on the leaderboard opens the page where the group filter is chosen.
            Click(Icon(Visible(), "icons8filter90.png"));
            Page settings = Visible();
            Picker groups = Find<Picker>(settings, "PickerFriendsGroup");
            // The picker's items are KeyValueModel entries, and the one whose Value is "Gym" is
            // selected.
            groups.SelectedItem = groups.ItemsSource.Cast<KeyValueModel>().Single(n => n.Value == "Gym");
            Click(settings, "ButtonSave");

            FriendsViewModel board = Leaderboard();
            // Carl has no group, so the Gym filter leaves Bob alone. The reload is asynchronous,
            // so the test waits for the count.
            Until(() => board.FriendsStats.Count == 1);
            Assert.Equal(("Bob Friend", "Gym"), (board.FriendsStats[0].Name, board.FriendsStats[0].GroupName));

            // On a new install the group isn't on the phone yet; the friend still opens.
            string email = User.Email;
            Start();
            LogIn(email, "secret123");
            // Logging in finishes asynchronously, and the shell only appears once it's done.
            Until(() => Application.Current.MainPage is AppShell);
            Assert.Empty(((FriendPage)OpenFriend()).FriendGroups);
        }

        [Fact]
        public void AChatMessageReachesTheServerAndTheFriendsReplyShowsAfterARefresh()
        {
            Phone bob = Connected();
            Leaderboard();
            Click(Icon(Visible(), "icons8chat96.png"));
            Page chats = Assert.IsType<ChatsPage>(Visible());
            // Tapping the first label of the only chat's row opens that chat's messages.
            Tap(All(Row(Find<CollectionView>(chats, "CollectionViewChats"), ((ChatsPage)chats).Chats.Single())).OfType<Label>().First());
            Page chat = Assert.IsType<ChatMessagesPage>(Visible());
            Find<Editor>(chat, "EditorMessage").Text = "Walk at six?";
            Click(chat, "ImageButtonSend");

            // Bob's side of the API sees the message, which shows the send reached the server.
            ChatMessageModel sent = Assert.Single(Call<List<ChatMessageModel>>("chat/messages?frienduserid=" + User.UserID, bob));
            Assert.Equal("Walk at six?", sent.Message);
            Call<ChatMessageModel>("chat/messageinsert", bob, "POST", new ChatMessageModel { FriendUserID = User.UserID, Message = "Yes!" });
            // The page picks up the reply by polling, so the test waits up to 8000 ms.
            Until(() => ((ChatMessagesPage)chat).ChatMessages.Any(n => n.Message == "Yes!"), 8000);

            // Back to the chats list while a poll waits on a server that doesn't answer: once that
            // poll fails, the page's polling timer stays stopped.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            APIEndPointHelper.apiUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/api/";
            // Leaving the page only after a poll has reached the silent address makes sure a
            // request is pending when the page goes.
            Until(() => Requests.ToArray().Any(n => n.StartsWith(APIEndPointHelper.apiUrl + "chat/messages")), 8000);
            Shell.Current.Navigation.PopAsync();
            // Stopping the listener ends the waiting connection, so that poll fails. The URL is
            // then set back for the rest of the test.
            silent.Stop();
            APIEndPointHelper.apiUrl = ApiUrl;
            Settle();
            // The poll count is taken after the failure, and it must not grow during the
            // six-second wait.
            int polls = Requests.ToArray().Count(n => n.Contains("chat/messages"));
            Thread.Sleep(6000);
            Assert.Equal(polls, Requests.ToArray().Count(n => n.Contains("chat/messages")));
        }

        [Fact]
        public void AMotivationalMessageIsSavedAndSentToTheFriend()
        {
            Phone bob = Connected();
            FriendsStatsModel row = Leaderboard().FriendsStats.Single();
            // The friend's row has a single image button, which opens the motivational messages
            // page.
            Click(All(Row(Find<CollectionView>(Visible(), "CollectionViewFriends"), row)).OfType<ImageButton>().Single());
            Page page = Assert.IsType<FriendsMotivationalMessagesPage>(Visible());
            Entry custom = Find<Entry>(page, "CustEntry100");
            custom.Text = "You can do it!";
            // Both buttons share the entry's grid. The test takes the first as save and the second
            // as send.
            List<ImageButton> buttons = ((Grid)custom.Parent).Children.OfType<ImageButton>().ToList();
            Click(buttons[0]);
            Assert.Equal("You can do it!", App.Database.MotivationMessagesList().Single(n => n.MsgID == 100).Message);

            Click(buttons[1]);
            Assert.Equal("You can do it!", Assert.Single(Call<List<ChatMessageModel>>("chat/messages?frienduserid=" + User.UserID, bob)).Message);
            // Sending the message closes the page.
            Assert.IsNotType<FriendsMotivationalMessagesPage>(Visible());
        }

        [Fact]
        public void StartingFromAFriendProgressNotificationOpensTheFriendsTab()
        {
            StartAsNewUser();
            // The relaunch carries a friend-progress argument, as a start from that notification
            // would.
            Restart("friendprogressuserid=5");

            Assert.IsType<FriendsPage>(Visible());
        }

        //[----- FriendsHelper rules -----]
        [Theory]
        [InlineData(0, "Ann Zed,Bea Young,Cal Xu")]
        [InlineData(1, "Cal Xu,Bea Young,Ann Zed")]
        [InlineData(2, "Bea Young,Ann Zed,Cal Xu")]   // "2 groups", "Gym", "No groups"
        [InlineData(3, "Cal Xu,Ann Zed,Bea Young")]   // newest action first
        [InlineData(4, "Bea Young,Cal Xu,Ann Zed")]   // week %, ties by name
        [InlineData(5, "Ann Zed,Bea Young,Cal Xu")]   // day streak
        [InlineData(6, "Cal Xu,Bea Young,Ann Zed")]   // joint streak
        public void TheLeaderboardSortsByTheChosenOrder(int sort, string names)
        {
            // Examples from Stats: sort 3 puts Cal (now) before Ann (2 days ago) and Bea (5 days
            // ago). Sort 5 orders streaks 9, 7, 5, which is Ann, Bea, Cal. Sort 6 orders joint
            // streaks 3, 2, 1, which is Cal, Bea, Ann. Under sort 4, Bea and Cal tie at 80, so the
            // name order puts Bea before Ann at 40.
            Assert.Equal(names, string.Join(",", FriendsHelper.FriendsStatsCleanAndSort(Stats(), sort, 0, false).Select(n => n.Name)));
        }

        [Theory]
        [InlineData(1, "Cal Xu")]            // no groups
        [InlineData(2, "Bea Young")]         // more than one group
        [InlineData(10, "Ann Zed,Bea Young")] // one group, alone or among others
        [InlineData(11, "Bea Young")]
        public void TheGroupFilterKeepsOnlyItsFriends(int filter, string names)
        {
            // Examples: filter 10 keeps Ann ("10") and Bea ("10,11"). Filter 11 keeps only Bea.
            // Filter 1 keeps Cal, whose GroupIDs is empty, and filter 2 keeps Bea, the only friend
            // in two groups.
            Assert.Equal(names, string.Join(",", FriendsHelper.FriendsStatsCleanAndSort(Stats(), 0, filter, false).Select(n => n.Name)));
        }

        [Fact]
        public void IncludeMePinsMeFirstWithADenseRankAndNamesTheGroups()
        {
            List<FriendsStatsModel> stats = Stats();
            stats.Add(new FriendsStatsModel { UserID = User.UserID, FirstName = "Me", LastName = "Self", DayStreak = 7, WeekComplete = 80 });
            List<FriendsStatsModel> list = FriendsHelper.FriendsStatsCleanAndSort(stats, 0, 0, true);

            // The current user is listed first with the friend buttons off, even though sort 0
            // orders by name.
            Assert.Equal(("Me Self", "2nd", false), (list[0].Name, list[0].FriendsRank, list[0].FriendButtonsEnabled));
            // Group names come from the local groups: "Gym" for 10, "2 groups" for "10,11" and "No
            // groups" for an empty list.
            Assert.Equal(new[] { "Gym", "2 groups", "No groups" }, list.Skip(1).Select(n => n.GroupName));
            Assert.True(list.Skip(1).All(n => n.FriendButtonsEnabled && n.FriendsRank == null));
        }

        //[----- helpers -----]
        // Three friends of a user with the local groups 10 "Gym" and 11 "Run".
        static List<FriendsStatsModel> Stats()
        {
            // Each call starts a new user, so the two local groups belong to that user only.
            StartAsNewUser();
            App.Database.FriendGroupUpsert(new FriendsGroupModel { GroupID = 10, Name = "Gym", ColourID = 3, UserID = User.UserID });
            App.Database.FriendGroupUpsert(new FriendsGroupModel { GroupID = 11, Name = "Run", ColourID = 4, UserID = User.UserID });
            DateTime now = DateTime.Now;
            return new List<FriendsStatsModel>
            {
                new FriendsStatsModel { UserID = 901, FirstName = "Ann", LastName = "Zed", GroupIDs = "10", LastAction = now.AddDays(-2), WeekComplete = 40, DayStreak = 9, TeamDayStreak = 1 },
                new FriendsStatsModel { UserID = 902, FirstName = "Bea", LastName = "Young", GroupIDs = "10,11", LastAction = now.AddDays(-5), WeekComplete = 80, DayStreak = 7, TeamDayStreak = 2 },
                new FriendsStatsModel { UserID = 903, FirstName = "Cal", LastName = "Xu", GroupIDs = "", LastAction = now, WeekComplete = 80, DayStreak = 5, TeamDayStreak = 3 },
            };
        }

        class Phone
        {
            public long UserID;
            public string Token;
            public string Code;
        }

        static Phone Me()
        {
            // The local user's credentials are wrapped as a Phone so that Call can act as this
            // user.
            return new Phone { UserID = User.UserID, Token = User.Token };
        }

        // Another phone's account on the server, with this week's figures and a 3-day streak.
        static Phone SecondUser(string firstName, decimal weekComplete = 60)
        {
            // A null phone adds no credentials to the URL, which is how a new account is created.
            UserModel user = Call<UserModel>("users/insert", null);
            Phone phone = new Phone { UserID = user.UserID, Token = user.Token };
            Call<bool>("users/update", phone, "POST", new UserModel { FirstName = firstName, LastName = "Friend", CountryID = 186, Country = "United Kingdom" });
            // The figures are posted for the Monday of the current week, so they count as this
            // week's.
            Call<bool>("stats/weeklyheadlinesupsert", phone, "POST", new FriendsStatsModel { Week = CalendarHelper.GetMonday(DateTime.Now), WeekComplete = weekComplete, DayStreak = 3 });
            phone.Code = Call<KeyValueModel>("friends/connectcode", phone).Value;
            return phone;
        }

        // A new user "Ann" who entered Bob's code on the connect page and closed it.
        static Phone Connected()
        {
            // Bob is created on the server before Ann exists, so his code is ready to type.
            Phone bob = SecondUser("Bob");
            StartAsNewUser("Ann");
            Page connect = OpenConnectPage();
            Find<Entry>(connect, "EntryCode").Text = bob.Code;
            Click(connect, "ButtonConnect");
            Click(connect, "ButtonCircleClose");
            return bob;
        }

        static Page OpenConnectPage()
        {
            // The add-person icon shows the guide page first, and closing the guide leaves the
            // connect page showing.
            Click(Icon(OpenTab("Friends"), "icons8addperson100.png"));
            Until(() => Visible() is GuideFriendsPage);
            Click(Visible(), "ButtonCircleClose");
            return Assert.IsType<FriendsConnectPage>(Visible());
        }

        static FriendsViewModel Leaderboard()
        {
            FriendsViewModel board = (FriendsViewModel)Assert.IsType<FriendsPage>(OpenTab("Friends")).BindingContext;
            // The test waits until the load finishes with either rows or the no-friends message,
            // since both are valid end states.
            Until(() => !board.IsBusy && (board.FriendsStats.Count > 0 || board.NoFriendsMessageVisible));
            return board;
        }

        static Page OpenFriend()
        {
            // The first row is tapped. With the default sort that is Bob in these tests.
            FriendsStatsModel row = Leaderboard().FriendsStats.First();
            Tap(Row(Find<CollectionView>(Visible(), "CollectionViewFriends"), row));
            return Assert.IsType<FriendPage>(Visible());
        }

        // The row a list shows for an item, built from its template as the list's renderer does.
        static View Row(ItemsView list, object item)
        {
            // A DataTemplateSelector is asked for the template of this item. A plain template is
            // used as it is.
            DataTemplate template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
            View row = (View)template.CreateContent();
            // Parent puts the row in the list's tree, and BindingContext binds its labels and
            // commands to the item.
            row.Parent = list;
            row.BindingContext = item;
            return row;
        }

        static IEnumerable<Element> All(Element root)
        {
            // Yields lazily in pre-order, the root before its descendants.
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                foreach (Element e in All(child))
                {
                    yield return e;
                }
            }
        }

        static ImageButton Icon(Element root, string file)
        {
            // First throws when no image button uses that file, which fails the test.
            return All(root).OfType<ImageButton>().First(b => (b.Source as FileImageSource)?.File == file);
        }

        static readonly HttpClient http = new HttpClient();

        // The server's API as another phone calls it.
        static T Call<T>(string path, Phone phone, string method = "GET", object body = null)
        {
            // Example: "friends/listwithstats?me=0" with Bob's phone becomes ApiUrl +
            // "friends/listwithstats?me=0&userid=<id>&token=<token>". A path without "?" gets "?"
            // instead of "&".
            string url = ApiUrl + path + (phone == null ? "" : (path.Contains("?") ? "&" : "?") + "userid=" + phone.UserID + "&token=" + phone.Token);
            HttpResponseMessage response = method == "POST"
                ? http.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result
                : http.GetAsync(url).Result;
            // Any status outside the success range fails the test, and the message names the path
            // and status.
            Assert.True(response.IsSuccessStatusCode, path + ": " + response.StatusCode);
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
