// Part of the replacement for the app's remote API: the endpoints, the routes APIHelper calls, working on the data in Store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ApiServer
{
    public class Api
    {
        const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        readonly Store store;
        readonly Catalogue catalogue;
        StoreData D => store.Data;

        public Api(Store store, Catalogue catalogue)
        {
            this.store = store;
            this.catalogue = catalogue;
        }

        public void Map(RouteGroupBuilder api)
        {
            //[----- User -----]
            api.MapGet("users/insert", () =>
            {
                lock (store.Lock)
                {
                    UserModel u = new UserModel
                    {
                        UserID = D.NextUserID++,
                        Token = NewToken(),
                        SettingLastAskedToUpdate = DateTime.Now
                    };
                    D.Users.Add(u);
                    store.Save();
                    return Json(u);
                }
            });
            api.MapPost("users/login", async (HttpRequest req) =>
            {
                (_, UserModel body) = await ReadBody<UserModel>(req);
                string email = (body?.Email ?? "").Trim();
                string password = body?.Password;
                lock (store.Lock)
                {
                    UserModel u = D.Users.FirstOrDefault(n => SameEmail(n.Email, email));
                    if (email == "" || u == null || string.IsNullOrEmpty(u.Password) || u.Password != password)
                    {
                        return Results.StatusCode(401);
                    }
                    return Json(u);
                }
            });
            api.MapGet("users/sociallogin", (HttpRequest req) =>
            {
                string socialUserID = Q(req, "socialuserid");
                int providerID = (int)QLong(req, "providerid");
                lock (store.Lock)
                {
                    SocialLoginRecord s = D.SocialLogins.FirstOrDefault(n => n.ProviderID == providerID && n.SocialUserID == socialUserID);
                    UserModel u = s == null ? null : D.Users.FirstOrDefault(n => n.UserID == s.UserID);
                    if (socialUserID == "" || u == null)
                    {
                        return Results.NotFound();
                    }
                    return Json(u);
                }
            });
            api.MapPost("users/socialloginupsert", (HttpRequest req) =>
            {
                string socialUserID = Q(req, "socialuserid");
                int providerID = (int)QLong(req, "providerid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (socialUserID == "" || providerID <= 0)
                    {
                        return Results.BadRequest();
                    }
                    D.SocialLogins.RemoveAll(n => n.ProviderID == providerID && (n.SocialUserID == socialUserID || n.UserID == me.UserID));
                    D.SocialLogins.Add(new SocialLoginRecord { ProviderID = providerID, SocialUserID = socialUserID, UserID = me.UserID });
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("users/forgottenpassword", (HttpRequest req) =>
            {
                // No mail is sent from here; the reply is the same whether the address is known or not.
                return Json(true);
            });
            api.MapGet("users/details", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    return me == null ? Results.Unauthorized() : Json(me);
                }
            });
            api.MapGet("users/emailunique", (HttpRequest req) =>
            {
                string email = Q(req, "email").Trim();
                long userID = QLong(req, "userid");
                lock (store.Lock)
                {
                    if (email != "" && D.Users.Any(n => n.UserID != userID && SameEmail(n.Email, email)))
                    {
                        return Results.Conflict();
                    }
                    return Json(true);
                }
            });
            api.MapPost("users/update", async (HttpRequest req) =>
            {
                (bool ok, UserModel body) = await ReadBody<UserModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null)
                    {
                        return Results.BadRequest();
                    }
                    string email = body.Email?.Trim();
                    if (!string.IsNullOrEmpty(email) && D.Users.Any(n => n.UserID != me.UserID && SameEmail(n.Email, email)))
                    {
                        return Results.Conflict();
                    }
                    me.FirstName = body.FirstName;
                    me.LastName = body.LastName;
                    me.Email = email;
                    if (!string.IsNullOrEmpty(body.Password))
                    {
                        me.Password = body.Password;
                    }
                    me.CountryID = body.CountryID;
                    me.Country = body.Country;
                    me.DateOfBirth = body.DateOfBirth;
                    me.TimeHourOffset = body.TimeHourOffset;
                    me.ProfileImage = body.ProfileImage;
                    me.DeviceID = body.DeviceID;
                    me.SettingWeekPageShowFutureHabits = body.SettingWeekPageShowFutureHabits;
                    me.SettingWeekPageShowCompletedHabits = body.SettingWeekPageShowCompletedHabits;
                    me.SettingWeekPageCompletePercentageFullWeek = body.SettingWeekPageCompletePercentageFullWeek;
                    me.SettingWeekPageSort = body.SettingWeekPageSort;
                    me.SettingGoalsPageShowCompletedGoals = body.SettingGoalsPageShowCompletedGoals;
                    me.SettingGoalsPageCompletePercentageFullYear = body.SettingGoalsPageCompletePercentageFullYear;
                    me.SettingGoalsPageSort = body.SettingGoalsPageSort;
                    me.SettingFriendsPageGroups = body.SettingFriendsPageGroups;
                    me.SettingFriendsPageSort = body.SettingFriendsPageSort;
                    me.SettingFriendsPageMe = body.SettingFriendsPageMe;
                    me.SettingLastAskedToUpdate = body.SettingLastAskedToUpdate;
                    me.SettingLastAskedForRating = body.SettingLastAskedForRating;
                    me.SettingSeenGuideGoalSwipeRight = body.SettingSeenGuideGoalSwipeRight;
                    me.SettingSeenGuideHabits = body.SettingSeenGuideHabits;
                    me.SettingSeenGuideGoals = body.SettingSeenGuideGoals;
                    me.SettingSeenGuideFriends = body.SettingSeenGuideFriends;
                    me.SettingSeenGuideAppleHealth = body.SettingSeenGuideAppleHealth;
                    me.SettingPaymentSeenWarning = body.SettingPaymentSeenWarning;
                    me.SettingCompletedIntro = body.SettingCompletedIntro;
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("users/timehouroffset", async (HttpRequest req) =>
            {
                (bool ok, UserModel body) = await ReadBody<UserModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || body.TimeHourOffset < -14 || body.TimeHourOffset > 14)
                    {
                        return Results.BadRequest();
                    }
                    me.TimeHourOffset = body.TimeHourOffset;
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("users/notificationhubupsert", async (HttpRequest req) =>
            {
                (bool ok, UserModel body) = await ReadBody<UserModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok)
                    {
                        return Results.BadRequest();
                    }
                    if (string.IsNullOrEmpty(me.NotificationHubInstallationID))
                    {
                        me.NotificationHubInstallationID = string.IsNullOrEmpty(body?.NotificationHubInstallationID) ? Guid.NewGuid().ToString() : body.NotificationHubInstallationID;
                        store.Save();
                    }
                    return Json(me);
                }
            });
            api.MapPost("users/delete", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    DeleteAccount(me);
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("users/backupinsert", async (HttpRequest req) =>
            {
                (bool ok, RestoreModel body) = await ReadBody<RestoreModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || string.IsNullOrWhiteSpace(body.BlobName))
                    {
                        return Results.BadRequest();
                    }
                    RestoreModel r = new RestoreModel { BackupID = D.NextBackupID++, UserID = me.UserID, BackedUp = DateTime.Now, BlobName = body.BlobName };
                    D.Backups.Add(r);
                    store.Save();
                    return Json(r);
                }
            });
            api.MapGet("users/backups", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    return Json(D.Backups.Where(n => n.UserID == me.UserID).OrderByDescending(n => n.BackedUp).ToList());
                }
            });
            api.MapPost("users/backupdelete", (HttpRequest req) =>
            {
                long backupID = QLong(req, "backupid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (D.Backups.RemoveAll(n => n.BackupID == backupID && n.UserID == me.UserID) == 0)
                    {
                        return Results.NotFound();
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("users/purchaseupsert", async (HttpRequest req) =>
            {
                (bool ok, PurchaseModel body) = await ReadBody<PurchaseModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || (string.IsNullOrEmpty(body.ID) && string.IsNullOrEmpty(body.TransactionIdentifier) && string.IsNullOrEmpty(body.PurchaseToken)))
                    {
                        return Results.BadRequest();
                    }
                    body.UserID = me.UserID;
                    D.Purchases.RemoveAll(n => n.UserID == me.UserID &&
                        ((!string.IsNullOrEmpty(body.ID) && n.ID == body.ID) ||
                         (!string.IsNullOrEmpty(body.TransactionIdentifier) && n.TransactionIdentifier == body.TransactionIdentifier) ||
                         (!string.IsNullOrEmpty(body.PurchaseToken) && n.PurchaseToken == body.PurchaseToken)));
                    D.Purchases.Add(body);
                    // PurchaseState 0 = Purchased, 5 = Restored (Plugin.InAppBilling order); the app grants 40 days from the transaction.
                    if (body.PurchaseState == null || body.PurchaseState == 0 || body.PurchaseState == 5)
                    {
                        DateTime expires = body.TransactionDateUtc.ToUniversalTime().AddDays(40).ToLocalTime();
                        if (me.SubscriptionExpires == null || me.SubscriptionExpires < expires)
                        {
                            me.SubscriptionExpires = expires;
                        }
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapGet("users/timezones", () => Json(catalogue.TimeZones));

            //[----- Habit / goal reminders -----]
            api.MapPost("habit/reminderupsert", async (HttpRequest req) =>
            {
                (bool ok, HabitReminderModel body) = await ReadBody<HabitReminderModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || body.Hour < 0 || body.Hour > 23 || body.Minute < 0 || body.Minute > 59)
                    {
                        return Results.BadRequest();
                    }
                    body.UserID = me.UserID;
                    if (body.HabitReminderID == 0)
                    {
                        body.HabitReminderID = D.NextHabitReminderID++;
                    }
                    else if (D.HabitReminders.RemoveAll(n => n.HabitReminderID == body.HabitReminderID && n.UserID == me.UserID) == 0)
                    {
                        return Results.NotFound();
                    }
                    D.HabitReminders.Add(body);
                    store.Save();
                    return Json(body);
                }
            });
            api.MapPost("habit/reminderdelete", async (HttpRequest req) =>
            {
                (bool ok, HabitReminderModel body) = await ReadBody<HabitReminderModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null)
                    {
                        return Results.BadRequest();
                    }
                    if (D.HabitReminders.RemoveAll(n => n.HabitReminderID == body.HabitReminderID && n.UserID == me.UserID) == 0)
                    {
                        return Results.NotFound();
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("habit/reminderdeleteall", (HttpRequest req) =>
            {
                long habitID = QLong(req, "habitid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    D.HabitReminders.RemoveAll(n => n.UserID == me.UserID && n.HabitID == habitID);
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("goal/reminderupsert", async (HttpRequest req) =>
            {
                (bool ok, GoalModel body) = await ReadBody<GoalModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || body.GoalID <= 0)
                    {
                        return Results.BadRequest();
                    }
                    body.UserID = me.UserID;
                    D.GoalReminders.RemoveAll(n => n.UserID == me.UserID && n.GoalID == body.GoalID);
                    // ReminderID 0 is "No reminder".
                    if (body.ReminderID != 0)
                    {
                        D.GoalReminders.Add(body);
                    }
                    store.Save();
                    return Json(true);
                }
            });

            //[----- Friends / stats -----]
            api.MapGet("friends/connectcode", (HttpRequest req) =>
            {
                long refresh = QLong(req, "refresh");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (refresh != 0 || !D.ConnectCodes.ContainsKey(me.UserID))
                    {
                        string code;
                        do
                        {
                            code = "";
                            for (int i = 0; i < 8; i++)
                            {
                                code += CodeChars[RandomNumberGenerator.GetInt32(CodeChars.Length)];
                            }
                        }
                        while (D.ConnectCodes.ContainsValue(code));
                        D.ConnectCodes[me.UserID] = code;
                        store.Save();
                    }
                    return Json(new KeyValueModel { Key = "connectcode", Value = D.ConnectCodes[me.UserID] });
                }
            });
            api.MapPost("friends/connect", (HttpRequest req) =>
            {
                string code = Q(req, "connectcode").Trim().ToUpperInvariant();
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    // 1 = no such code, 3 = own code, 10 = connected.
                    int status;
                    long owner = D.ConnectCodes.Where(n => n.Value == code).Select(n => n.Key).FirstOrDefault();
                    if (code.Length != 8 || owner == 0)
                    {
                        status = 1;
                    }
                    else if (owner == me.UserID)
                    {
                        status = 3;
                    }
                    else
                    {
                        if (Pair(me.UserID, owner) == null)
                        {
                            D.Friendships.Add(new FriendshipRecord { UserID = Math.Min(me.UserID, owner), FriendUserID = Math.Max(me.UserID, owner), Connected = DateTime.Now });
                            store.Save();
                        }
                        status = 10;
                    }
                    return Json(new KeyValueModel { Key = "connect", Value = status.ToString(), ValueInt = status });
                }
            });
            api.MapPost("friends/disconnect", (HttpRequest req) =>
            {
                long friendID = QLong(req, "frienduserid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    FriendshipRecord f = Pair(me.UserID, friendID);
                    if (f == null)
                    {
                        return Results.NotFound();
                    }
                    Unfriend(f);
                    store.Save();
                    return Json(true);
                }
            });
            api.MapGet("friends/listwithstats", (HttpRequest req) =>
            {
                long meToo = QLong(req, "me");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    List<long> ids = FriendIDs(me.UserID).ToList();
                    if (meToo == 1)
                    {
                        ids.Insert(0, me.UserID);
                    }
                    List<FriendsStatsModel> list = new List<FriendsStatsModel>();
                    foreach (long id in ids)
                    {
                        UserModel u = D.Users.FirstOrDefault(n => n.UserID == id);
                        if (u != null)
                        {
                            list.Add(StatsRow(me, u));
                        }
                    }
                    return Json(list);
                }
            });
            api.MapGet("friends/groupslist", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    return Json(D.Groups.Where(n => n.UserID == me.UserID).OrderBy(n => n.GroupID).ToList());
                }
            });
            api.MapPost("friends/groupupsert", async (HttpRequest req) =>
            {
                (bool ok, FriendsGroupModel body) = await ReadBody<FriendsGroupModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || string.IsNullOrWhiteSpace(body.Name))
                    {
                        return Results.BadRequest();
                    }
                    FriendsGroupModel g;
                    if (body.GroupID == 0)
                    {
                        g = new FriendsGroupModel { UserID = me.UserID, GroupID = D.NextGroupID++ };
                        D.Groups.Add(g);
                    }
                    else
                    {
                        g = D.Groups.FirstOrDefault(n => n.GroupID == body.GroupID && n.UserID == me.UserID);
                        if (g == null)
                        {
                            return Results.NotFound();
                        }
                    }
                    g.Name = body.Name.Trim();
                    g.ColourID = body.ColourID;
                    store.Save();
                    return Json(g);
                }
            });
            api.MapPost("friends/groupdelete", (HttpRequest req) =>
            {
                long groupID = QLong(req, "groupid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (D.Groups.RemoveAll(n => n.GroupID == groupID && n.UserID == me.UserID) == 0)
                    {
                        return Results.NotFound();
                    }
                    D.GroupMembers.RemoveAll(n => n.GroupID == groupID);
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("friends/usergroupsadd", (HttpRequest req) =>
            {
                long groupID = QLong(req, "gid");
                long friendID = QLong(req, "uid");
                long add = QLong(req, "add");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!D.Groups.Any(n => n.GroupID == groupID && n.UserID == me.UserID))
                    {
                        return Results.NotFound();
                    }
                    if (Pair(me.UserID, friendID) == null)
                    {
                        return Results.StatusCode(403);
                    }
                    D.GroupMembers.RemoveAll(n => n.GroupID == groupID && n.FriendUserID == friendID);
                    if (add == 1)
                    {
                        D.GroupMembers.Add(new GroupMemberRecord { GroupID = groupID, FriendUserID = friendID });
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("stats/weeklyheadlinesupsert", async (HttpRequest req) =>
            {
                (bool ok, FriendsStatsModel body) = await ReadBody<FriendsStatsModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || body.Week == default(DateTime))
                    {
                        return Results.BadRequest();
                    }
                    // The body carries UserID null: the week belongs to the caller.
                    WeeklyStatsRecord w = D.WeeklyStats.FirstOrDefault(n => n.UserID == me.UserID && n.Week.ToUniversalTime() == body.Week.ToUniversalTime());
                    if (w == null)
                    {
                        w = new WeeklyStatsRecord { UserID = me.UserID, Week = body.Week };
                        D.WeeklyStats.Add(w);
                    }
                    w.WeekComplete = body.WeekComplete;
                    w.DayStreak = body.DayStreak;
                    w.WeekStreak = body.WeekStreak;
                    w.Updated = DateTime.Now;
                    foreach (long friendID in FriendIDs(me.UserID))
                    {
                        UpdateTeamBests(Pair(me.UserID, friendID));
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapGet("stats/weeklyheadlineslist", (HttpRequest req) =>
            {
                long friendID = QLong(req, "frienduserid");
                long weeks = QLong(req, "weeks", 12);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (friendID != me.UserID && Pair(me.UserID, friendID) == null)
                    {
                        return Results.StatusCode(403);
                    }
                    DateTime from = DateTime.Now.AddDays(-7 * Math.Clamp(weeks, 1, 520));
                    List<FriendsStatsModel> list = D.WeeklyStats
                        .Where(n => n.UserID == friendID && n.Week.ToLocalTime() > from)
                        .OrderBy(n => n.Week.ToUniversalTime())
                        .Select(n => new FriendsStatsModel { UserID = n.UserID, Week = n.Week, WeekComplete = n.WeekComplete, DayStreak = n.DayStreak, WeekStreak = n.WeekStreak, LastAction = n.Updated })
                        .ToList();
                    return Json(list);
                }
            });

            //[----- Quotes -----]
            api.MapGet("quote/details", (HttpRequest req) =>
            {
                long quoteID = QLong(req, "quoteid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    QuoteModel q = quoteID > 0 ? catalogue.Quotes.FirstOrDefault(n => n.QuoteID == quoteID) : TodaysQuote(me);
                    if (q == null)
                    {
                        return Results.NotFound();
                    }
                    return Json(QuoteFor(me, q));
                }
            });
            api.MapGet("quote/todayliked", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    List<QuoteModel> list = new List<QuoteModel>();
                    QuoteModel today = TodaysQuote(me);
                    if (today != null)
                    {
                        list.Add(QuoteFor(me, today));
                    }
                    foreach (QuoteLikeRecord like in D.QuoteLikes.Where(n => n.UserID == me.UserID).OrderByDescending(n => n.Liked))
                    {
                        QuoteModel q = catalogue.Quotes.FirstOrDefault(n => n.QuoteID == like.QuoteID);
                        if (q != null && !list.Any(n => n.QuoteID == q.QuoteID))
                        {
                            list.Add(QuoteFor(me, q));
                        }
                    }
                    return Json(list);
                }
            });
            api.MapPost("quote/like", (HttpRequest req) =>
            {
                long quoteID = QLong(req, "quoteid");
                bool like = string.Equals(Q(req, "like"), "true", StringComparison.OrdinalIgnoreCase);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!catalogue.Quotes.Any(n => n.QuoteID == quoteID))
                    {
                        return Results.NotFound();
                    }
                    D.QuoteLikes.RemoveAll(n => n.UserID == me.UserID && n.QuoteID == quoteID);
                    if (like)
                    {
                        D.QuoteLikes.Add(new QuoteLikeRecord { UserID = me.UserID, QuoteID = (int)quoteID, Liked = DateTime.Now });
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("quote/reminderdetailsupsert", (HttpRequest req) =>
            {
                long action = QLong(req, "action");
                long hour = QLong(req, "hour");
                long minute = QLong(req, "minute");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    // action 0 = read, 1 = on at hour:minute, 2 = off.
                    if (action < 0 || action > 2 || (action == 1 && (hour < 0 || hour > 23 || minute < 0 || minute > 59)))
                    {
                        return Results.BadRequest();
                    }
                    QuoteReminderRecord r = D.QuoteReminders.FirstOrDefault(n => n.UserID == me.UserID);
                    if (action != 0)
                    {
                        if (r == null)
                        {
                            r = new QuoteReminderRecord { UserID = me.UserID };
                            D.QuoteReminders.Add(r);
                        }
                        r.Enabled = action == 1;
                        if (action == 1)
                        {
                            r.Hour = (int)hour;
                            r.Minute = (int)minute;
                        }
                        store.Save();
                    }
                    if (r == null || !r.Enabled)
                    {
                        return Json(new QuoteReminderModel());
                    }
                    return Json(new QuoteReminderModel { UserID = me.UserID, Hour = r.Hour, Minute = r.Minute });
                }
            });
            api.MapGet("quote/search", (HttpRequest req) =>
            {
                string term = Q(req, "searchterm").Trim();
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    List<QuoteModel> list = term == "" ? new List<QuoteModel>() : catalogue.Quotes
                        .Where(n => n.Person != null && n.Person.Contains(term, StringComparison.OrdinalIgnoreCase))
                        .Select(n => QuoteFor(me, n))
                        .ToList();
                    return Json(list);
                }
            });

            //[----- Logging, documents, sharing -----]
            api.MapPost("logging/contactform", async (HttpRequest req) =>
            {
                (bool ok, ContactFormModel body) = await ReadBody<ContactFormModel>(req);
                if (!ok || body == null || string.IsNullOrWhiteSpace(body.Message))
                {
                    return Results.BadRequest();
                }
                lock (store.Lock)
                {
                    body.ContactID = D.NextContactID++;
                    body.Logged = DateTime.Now;
                    D.ContactMessages.Add(body);
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("errors/log", async (HttpRequest req) =>
            {
                (bool ok, ErrorModel body) = await ReadBody<ErrorModel>(req);
                if (!ok || body == null)
                {
                    return Results.BadRequest();
                }
                lock (store.Lock)
                {
                    body.Logged = DateTime.Now;
                    D.Errors.Add(body);
                    store.Save();
                    return Json(true);
                }
            });
            api.MapPost("logging/logsinsert", async (HttpRequest req) =>
            {
                (bool ok, List<LogModel> body) = await ReadBody<List<LogModel>>(req);
                if (!ok || body == null)
                {
                    return Results.BadRequest();
                }
                lock (store.Lock)
                {
                    foreach (LogModel log in body.Where(n => n != null))
                    {
                        log.LogID = D.NextLogID++;
                        D.Logs.Add(log);
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapGet("documents/html", (HttpRequest req) =>
            {
                long docID = QLong(req, "docid");
                DocumentModel doc = catalogue.Documents.FirstOrDefault(n => n.DocID == docID);
                return doc == null ? Results.NotFound() : Json(doc);
            });
            api.MapGet("general/appshareurl", () => Json(new KeyValueModel { Key = "appshareurl", Value = catalogue.AppShareUrl }));

            //[----- Chat -----]
            api.MapGet("chat/chats", (HttpRequest req) =>
            {
                long justMsgs = QLong(req, "justmsgs");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    List<ChatsModel> list = new List<ChatsModel>();
                    foreach (long friendID in FriendIDs(me.UserID))
                    {
                        UserModel f = D.Users.FirstOrDefault(n => n.UserID == friendID);
                        List<ChatMessageModel> msgs = Conversation(me.UserID, friendID).ToList();
                        if (f == null || (justMsgs == 1 && msgs.Count == 0))
                        {
                            continue;
                        }
                        ChatMessageModel last = msgs.LastOrDefault();
                        list.Add(new ChatsModel
                        {
                            UserID = me.UserID,
                            FriendUserID = friendID,
                            FirstName = f.FirstName,
                            LastName = f.LastName,
                            ProfileImage = f.ProfileImage,
                            LastMsgID = last?.MsgID ?? 0,
                            LastSent = last?.Sent,
                            LastMessage = last?.Message,
                            Unread = msgs.Count(n => n.UserID == friendID && n.Read == null)
                        });
                    }
                    return Json(list.OrderByDescending(n => n.LastMsgID).ToList());
                }
            });
            api.MapGet("chat/messages", (HttpRequest req) =>
            {
                long friendID = QLong(req, "frienduserid");
                long lastMsgID = QLong(req, "lastmsgid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (Pair(me.UserID, friendID) == null)
                    {
                        return Results.StatusCode(403);
                    }
                    return Json(Conversation(me.UserID, friendID).Where(n => n.MsgID > lastMsgID).ToList());
                }
            });
            api.MapPost("chat/messageinsert", async (HttpRequest req) =>
            {
                (bool ok, ChatMessageModel body) = await ReadBody<ChatMessageModel>(req);
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    if (!ok || body == null || string.IsNullOrWhiteSpace(body.Message))
                    {
                        return Results.BadRequest();
                    }
                    if (Pair(me.UserID, body.FriendUserID) == null)
                    {
                        return Results.StatusCode(403);
                    }
                    ChatMessageModel m = new ChatMessageModel { MsgID = D.NextMsgID++, UserID = me.UserID, FriendUserID = body.FriendUserID, Message = body.Message.Trim(), Sent = DateTime.Now };
                    D.Messages.Add(m);
                    store.Save();
                    return Json(m);
                }
            });
            api.MapPost("chat/markread", (HttpRequest req) =>
            {
                long friendID = QLong(req, "frienduserid");
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    DateTime now = DateTime.Now;
                    foreach (ChatMessageModel m in D.Messages.Where(n => n.UserID == friendID && n.FriendUserID == me.UserID && n.Read == null))
                    {
                        m.Read = now;
                    }
                    store.Save();
                    return Json(true);
                }
            });
            api.MapGet("chat/unread", (HttpRequest req) =>
            {
                lock (store.Lock)
                {
                    UserModel me = Auth(req);
                    if (me == null)
                    {
                        return Results.Unauthorized();
                    }
                    // The app counts only status 200 as "has unread".
                    bool unread = D.Messages.Any(n => n.FriendUserID == me.UserID && n.Read == null && Pair(me.UserID, n.UserID) != null);
                    return unread ? Json(true) : Results.NoContent();
                }
            });
        }

        //[----- Helpers (call inside store.Lock) -----]
        UserModel Auth(HttpRequest req)
        {
            string token = Q(req, "token");
            if (!long.TryParse(Q(req, "userid"), out long userID) || token == "")
            {
                return null;
            }
            return D.Users.FirstOrDefault(n => n.UserID == userID && n.Token == token);
        }

        FriendshipRecord Pair(long a, long b)
        {
            return D.Friendships.FirstOrDefault(n => n.UserID == Math.Min(a, b) && n.FriendUserID == Math.Max(a, b));
        }

        IEnumerable<long> FriendIDs(long userID)
        {
            return D.Friendships.Where(n => n.UserID == userID || n.FriendUserID == userID)
                .OrderBy(n => n.Connected)
                .Select(n => n.UserID == userID ? n.FriendUserID : n.UserID)
                .ToList();
        }

        void Unfriend(FriendshipRecord f)
        {
            D.Friendships.Remove(f);
            HashSet<long> groupsA = D.Groups.Where(n => n.UserID == f.UserID).Select(n => n.GroupID).ToHashSet();
            HashSet<long> groupsB = D.Groups.Where(n => n.UserID == f.FriendUserID).Select(n => n.GroupID).ToHashSet();
            D.GroupMembers.RemoveAll(n => (groupsA.Contains(n.GroupID) && n.FriendUserID == f.FriendUserID) || (groupsB.Contains(n.GroupID) && n.FriendUserID == f.UserID));
        }

        void DeleteAccount(UserModel me)
        {
            long id = me.UserID;
            foreach (FriendshipRecord f in D.Friendships.Where(n => n.UserID == id || n.FriendUserID == id).ToList())
            {
                Unfriend(f);
            }
            HashSet<long> own = D.Groups.Where(n => n.UserID == id).Select(n => n.GroupID).ToHashSet();
            D.GroupMembers.RemoveAll(n => own.Contains(n.GroupID));
            D.Groups.RemoveAll(n => n.UserID == id);
            D.SocialLogins.RemoveAll(n => n.UserID == id);
            D.ConnectCodes.Remove(id);
            D.WeeklyStats.RemoveAll(n => n.UserID == id);
            D.Messages.RemoveAll(n => n.UserID == id || n.FriendUserID == id);
            D.HabitReminders.RemoveAll(n => n.UserID == id);
            D.GoalReminders.RemoveAll(n => n.UserID == id);
            D.QuoteLikes.RemoveAll(n => n.UserID == id);
            D.QuoteReminders.RemoveAll(n => n.UserID == id);
            D.Backups.RemoveAll(n => n.UserID == id);
            D.Purchases.RemoveAll(n => n.UserID == id);
            // The device keeps using UserID and Token afterwards, so the row stays with its personal fields blanked.
            UserModel blank = new UserModel { UserID = id, Token = me.Token, TimeHourOffset = me.TimeHourOffset, SettingLastAskedToUpdate = DateTime.Now };
            D.Users[D.Users.IndexOf(me)] = blank;
        }

        FriendsStatsModel StatsRow(UserModel me, UserModel u)
        {
            List<WeeklyStatsRecord> stats = D.WeeklyStats.Where(n => n.UserID == u.UserID).ToList();
            WeeklyStatsRecord latest = stats.OrderByDescending(n => n.Updated).FirstOrDefault();
            DateTime now = DateTime.Now;
            WeeklyStatsRecord current = stats.FirstOrDefault(n => n.Week.ToLocalTime() <= now && now < n.Week.ToLocalTime().AddDays(7));
            FriendsStatsModel row = new FriendsStatsModel
            {
                UserID = u.UserID,
                FirstName = u.FirstName,
                LastName = u.LastName,
                CountryID = u.CountryID ?? 0,
                Country = u.Country,
                ProfileImage = u.ProfileImage ?? "",
                LastAction = latest?.Updated,
                Week = current?.Week ?? now.Date.AddDays(-(((int)now.DayOfWeek + 6) % 7)),
                WeekComplete = current?.WeekComplete ?? 0,
                BestWeekComplete = stats.Count == 0 ? 0 : stats.Max(n => n.WeekComplete),
                DayStreak = latest?.DayStreak ?? 0,
                DayStreakBest = stats.Count == 0 ? 0 : stats.Max(n => n.DayStreak),
                WeekStreak = latest?.WeekStreak ?? 0,
                WeekStreakBest = stats.Count == 0 ? 0 : stats.Max(n => n.WeekStreak),
                IsMe = u.UserID == me.UserID
            };
            if (u.UserID == me.UserID)
            {
                row.GroupIDs = "";
                return row;
            }
            HashSet<long> myGroups = D.Groups.Where(n => n.UserID == me.UserID).Select(n => n.GroupID).ToHashSet();
            row.GroupIDs = string.Join(",", D.GroupMembers.Where(n => n.FriendUserID == u.UserID && myGroups.Contains(n.GroupID)).Select(n => n.GroupID).OrderBy(n => n));
            FriendshipRecord f = Pair(me.UserID, u.UserID);
            (int teamDay, int teamWeek) = TeamStreaks(me.UserID, u.UserID);
            row.TeamDayStreak = teamDay;
            row.TeamWeekStreak = teamWeek;
            row.TeamDayStreakBest = Math.Max(f?.TeamDayStreakBest ?? 0, teamDay);
            row.TeamWeekStreakBest = Math.Max(f?.TeamWeekStreakBest ?? 0, teamWeek);
            return row;
        }

        /// <summary>
        /// Joint streaks of two friends: the lower of their latest day (and week) streaks.
        /// </summary>
        (int, int) TeamStreaks(long a, long b)
        {
            WeeklyStatsRecord sa = D.WeeklyStats.Where(n => n.UserID == a).OrderByDescending(n => n.Updated).FirstOrDefault();
            WeeklyStatsRecord sb = D.WeeklyStats.Where(n => n.UserID == b).OrderByDescending(n => n.Updated).FirstOrDefault();
            if (sa == null || sb == null)
            {
                return (0, 0);
            }
            return (Math.Min(sa.DayStreak, sb.DayStreak), Math.Min(sa.WeekStreak, sb.WeekStreak));
        }

        void UpdateTeamBests(FriendshipRecord f)
        {
            (int teamDay, int teamWeek) = TeamStreaks(f.UserID, f.FriendUserID);
            f.TeamDayStreakBest = Math.Max(f.TeamDayStreakBest, teamDay);
            f.TeamWeekStreakBest = Math.Max(f.TeamWeekStreakBest, teamWeek);
        }

        IEnumerable<ChatMessageModel> Conversation(long a, long b)
        {
            return D.Messages.Where(n => (n.UserID == a && n.FriendUserID == b) || (n.UserID == b && n.FriendUserID == a)).OrderBy(n => n.MsgID);
        }

        /// <summary>
        /// One catalogue quote per day, by the user's local date (UTC plus TimeHourOffset).
        /// </summary>
        QuoteModel TodaysQuote(UserModel me)
        {
            if (catalogue.Quotes.Count == 0)
            {
                return null;
            }
            long day = DateTime.UtcNow.AddHours(me.TimeHourOffset).Date.Ticks / TimeSpan.TicksPerDay;
            return catalogue.Quotes[(int)(day % catalogue.Quotes.Count)];
        }

        QuoteModel QuoteFor(UserModel me, QuoteModel q)
        {
            return new QuoteModel
            {
                UserID = me.UserID,
                QuoteID = q.QuoteID,
                Quote = q.Quote,
                Person = q.Person,
                Photo = q.Photo,
                PhotoURL = q.PhotoURL,
                SalesLink = q.SalesLink,
                QuoteType = q.QuoteType,
                Liked = D.QuoteLikes.FirstOrDefault(n => n.UserID == me.UserID && n.QuoteID == q.QuoteID)?.Liked
            };
        }

        static bool SameEmail(string a, string b)
        {
            return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }

        static string Q(HttpRequest req, string name)
        {
            return req.Query[name].FirstOrDefault() ?? "";
        }

        static long QLong(HttpRequest req, string name, long def = 0)
        {
            return long.TryParse(Q(req, name), out long v) ? v : def;
        }

        static IResult Json(object value)
        {
            return Results.Json(value, ApiServerHost.JsonOptions);
        }

        /// <summary>
        /// Reads a JSON body; the literal null (sent by the app for POSTs without an object) gives (true, null).
        /// </summary>
        static async Task<(bool, T)> ReadBody<T>(HttpRequest req) where T : class
        {
            try
            {
                return (true, await JsonSerializer.DeserializeAsync<T>(req.Body, ApiServerHost.JsonOptions));
            }
            catch (JsonException)
            {
                return (false, null);
            }
        }
    }
}
