/*
 * Wraps each server endpoint in a typed async method that builds a route string, hands it with an
 * optional body, HTTP verb, ID flag and loading flag to APIEndPointHelper.APICall, and turns the
 * response into a model with Json.NET. Each method checks response.Success and, for some,
 * response.StatusCode before reading response.Json. On failure they fall back to null, false, 0,
 * an empty string, or a freshly constructed empty model or list, so callers must know which
 * fallback applies. String query values are passed through Uri.EscapeDataString, with null
 * replaced by an empty string; numeric values are appended as they are. UserInsert and
 * UserNotificationHubInstallUpsert also write the result to the local App.Database. The class
 * holds no state, so the calls do not depend on each other's order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Threading.Tasks;
using SevenDays.Models;


namespace SevenDays.Helpers
{
	public static class APIHelper
	{


		//[----- User  -----]
		public static async Task<UserModel> UserInsert(bool showLoading)
		{
			// Stays null when the call fails, so callers of UserInsert must null-check before use.
			UserModel u = null;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/insert", null, "GET", false, showLoading);
			// Nothing is deserialized or stored locally unless the server reports success.
			if(response.Success)
			{
				// The server's record is deserialized first, and the setting flags below are then
				// overwritten on the client. Whatever the server returned for these settings is
				// replaced before the record is stored.
				u = JsonConvert.DeserializeObject<UserModel>(response.Json);
				//Defaults
				u.SettingWeekPageShowFutureHabits = true;
				u.SettingWeekPageShowCompletedHabits = false;
				u.SettingWeekPageCompletePercentageFullWeek = true;
				u.SettingGoalsPageShowCompletedGoals = true;
				u.SettingGoalsPageCompletePercentageFullYear = true;
				// Stamps the current local time, so the last-asked-to-update value starts at the
				// moment the user is created.
				u.SettingLastAskedToUpdate = DateTime.Now;
				u.SettingSeenGuideGoalSwipeRight = false;
				u.SettingSeenGuideHabits = false;
				u.SettingSeenGuideGoals = false;
				u.SettingPaymentSeenWarning = false;
				// Runs after the defaults are applied, so the local row carries them.
				App.Database.UserInsert(u);
			}
			return u;
		}
		public static async Task<UserModel> UserLogin(string email, string password)
		{
			// Null email or password becomes an empty string, so the POST body always carries both
			// fields. The fourth argument is false, which the trailing comment reads as no ID.
			APIResponseModel response = await APIEndPointHelper.APICall("users/login", new UserModel { Email = email ?? "", Password = password ?? "" }, "POST", false);//false for NO ID
			UserModel user = null;
			if (response.Success)
			{
				user = JsonConvert.DeserializeObject<UserModel>(response.Json);
			}
			return user;
		}
		public static async Task<UserModel> UserSocialLogin(string socialUserID, int providerID)
		{
			// Only the social user ID is escaped. The integer provider ID is appended directly,
			// e.g. "users/sociallogin?socialuserid=abc&providerid=2".
			APIResponseModel response = await APIEndPointHelper.APICall("users/sociallogin" + "?socialuserid=" + Uri.EscapeDataString(socialUserID ?? "") + "&providerid=" + providerID, null, "GET", false);//false for NO ID
			UserModel user = null;
			if (response.Success)
			{
				user = JsonConvert.DeserializeObject<UserModel>(response.Json);
			}
			return user;
		}
		public static async Task<bool> UserSocialLoginUpsert(string socialUserID, int providerID, bool showLoading)
		{
			bool success = false;
			// POST with no body: both values travel in the query string, and the ID flag is true.
			APIResponseModel response = await APIEndPointHelper.APICall("users/socialloginupsert" + "?socialuserid=" + Uri.EscapeDataString(socialUserID ?? "") + "&providerid=" + providerID, null, "POST", true, showLoading);//true for ID
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<bool> UserForgottenPassword(string email)
		{
			bool success = false;
			// The email goes in the query string, not in a body. The result only says whether the
			// request succeeded.
			APIResponseModel response = await APIEndPointHelper.APICall("users/forgottenpassword" + "?email=" + Uri.EscapeDataString(email ?? ""), null, "POST", false);//false for NO ID
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<UserModel> UserDetails()
		{
			UserModel user = null;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/details", null, "GET", true);
			if (response.Success)
			{
				user = JsonConvert.DeserializeObject<UserModel>(response.Json);
			}
			return user;
		}
		public static async Task<bool> UserEmailExists(string email, long userID)
		{
			APIResponseModel response = await APIEndPointHelper.APICall("users/emailunique" + "?email=" + Uri.EscapeDataString(email ?? "") + "&userid=" + userID, null, "GET", false);//false for NO ID
			// Returns false only for a successful call with status 200. Any other outcome returns
			// true, so a network failure or a non-200 success reads as "email exists".
			if (response.Success && response.StatusCode == 200)
				return false;

			return true;
		}
		/// <summary>
		/// showLoading defaults to false, so this update runs without the loading indicator unless
		/// asked.
		/// </summary>
		public static async Task<bool> UserUpdate(UserModel user, bool showLoading = false)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/update", user, "POST", true, showLoading);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<bool> UserSetTimeHourOffset(UserModel user, bool showLoading = false)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/timehouroffset", user, "POST", true, showLoading);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<UserModel> UserNotificationHubInstallUpsert(UserModel user, bool showLoading)
		{
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/notificationhubupsert", user, "POST", true, showLoading);
			if (response.Success)
			{
				// Only NotificationHubInstallationID is copied from the response onto the caller's
				// instance. That same instance is then saved locally and returned, and on failure
				// it comes back unchanged.
				user.NotificationHubInstallationID = JsonConvert.DeserializeObject<UserModel>(response.Json).NotificationHubInstallationID;
				App.Database.UserUpdate(user);
			}
			return user;
		}
		public static async Task<bool> UserDelete()
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/delete", null, "POST", true);
			// Like UserEmailExists, this needs both Success and status 200. Any other successful
			// status counts as failure.
			if (response.Success && response.StatusCode == 200)
				success = true;

			return success;
		}
		public static async Task<bool> UserBackupInsert(RestoreModel restore)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/backupinsert", restore, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<bool> UserBackupDelete(long backupID)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/backupdelete" + "?backupid=" + backupID, null, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<List<RestoreModel>> UserBackups()
		{
			// Starts as an empty list, so a failed call yields an empty list rather than null. A
			// response body of JSON null would still deserialize to null.
			List<RestoreModel> restores = new List<RestoreModel>();

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/backups", null, "GET", true);
			if (response.Success)
			{
				restores = JsonConvert.DeserializeObject<List<RestoreModel>>(response.Json);
			}
			return restores;
		}
		public static async Task<bool> UserPurchaseUpsert(PurchaseModel purchase)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/purchaseupsert", purchase, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<List<TimeZoneModel>> TimeZones()
		{
			List<TimeZoneModel> timeZones = new List<TimeZoneModel>();

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("users/timezones", null, "GET", false);//false for NO ID
			if (response.Success)
			{
				timeZones = JsonConvert.DeserializeObject<List<TimeZoneModel>>(response.Json);
			}
			return timeZones;
		}




		//[----- Habit  -----]
		public static async Task<HabitReminderModel> HabitReminderUpsert(HabitReminderModel habitReminder, HabitModel habit)
		{
			// Copies the habit's name and end date into the caller's reminder before the call.
			// This change stays on the object even if the request fails.
			habitReminder.HabitName = habit.Name;
			habitReminder.EndDate = habit.EndDate;
			APIResponseModel response = await APIEndPointHelper.APICall("habit/reminderupsert", habitReminder, "POST", true);
			if (response.Success)
			{
				HabitReminderModel r = JsonConvert.DeserializeObject<HabitReminderModel>(response.Json);
				// Only the server-assigned HabitReminderID is taken from the response. All other
				// reminder fields keep the caller's values.
				habitReminder.HabitReminderID = r.HabitReminderID;
			}
			return habitReminder;
		}
		public static async Task<bool> HabitReminderDelete(HabitReminderModel habitReminder)
		{
			bool success = false;

			APIResponseModel response = await APIEndPointHelper.APICall("habit/reminderdelete", habitReminder, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<bool> HabitRemindersDeleteAll(int habitID)
		{
			bool success = false;

			// The habit ID is sent as a query parameter. No body is posted.
			APIResponseModel response = await APIEndPointHelper.APICall("habit/reminderdeleteall" + "?habitid=" + habitID, null, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}




		//[----- Goal  -----]
		public static async Task<bool> GoalReminderUpsert(GoalModel goal)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("goal/reminderupsert", goal, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}




		//[----- Friends  -----]
		public static async Task<string> FriendsConnectCode(int refresh = 0)
		{
			// refresh is sent as it is, e.g. 0 gives "friends/connectcode?refresh=0".
			string APIMethod = "friends/connectcode" + "?refresh=" + refresh;
			string code = "";

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall(APIMethod, null, "GET", true);
			KeyValueModel keyValue = new KeyValueModel();
			if (response.Success)
			{
				keyValue = JsonConvert.DeserializeObject<KeyValueModel>(response.Json);
				// The code comes from the Value of the returned key/value pair. On failure the
				// empty string set above is returned.
				code = keyValue.Value;
			}
			return code;
		}
		public static async Task<int> FriendsConnect(string connectCode)
		{
			string APIMethod = "friends/connect" + "?connectcode=" + Uri.EscapeDataString(connectCode ?? "");
			int status = 0;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall(APIMethod, null, "POST", true);
			KeyValueModel keyValue = new KeyValueModel();
			if (response.Success)
			{
				keyValue = JsonConvert.DeserializeObject<KeyValueModel>(response.Json);
				// Convert.ToInt32 turns a null Value into 0 and throws FormatException for
				// non-numeric text. A failed call also returns 0, so 0 cannot tell failure apart
				// from a returned zero status.
				status = Convert.ToInt32(keyValue.Value);
			}
			return status;
		}
		public static async Task<bool> FriendsDisconnect(long friendUserID)
		{
			string APIMethod = "friends/disconnect" + "?frienduserid=" + friendUserID;
			bool success = false;


			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall(APIMethod, null, "POST", true);
			if(response.Success)
			{
				success = true;
			}
			return success;
		}
		public static async Task<List<FriendsStatsModel>> FriendsListWithStats(int me, bool showLoading = true)
		{
			// The integer me is passed through unchanged as a query parameter. showLoading
			// defaults to true here.
			string APIMethod = "friends/listwithstats" + "?me=" + me;
			List<FriendsStatsModel> friends = new List<FriendsStatsModel>();


			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall(APIMethod, null, "GET", true, showLoading);
			if (response.Success)
			{
				friends = JsonConvert.DeserializeObject<List<FriendsStatsModel>>(response.Json);
			}
			return friends;
		}
		public static async Task<bool> HeadlineStatsUpsert(FriendsStatsModel stats)
		{
			bool success = false;

			// The loading flag is passed explicitly as false, so this upsert runs silently.
			APIResponseModel response = await APIEndPointHelper.APICall("stats/weeklyheadlinesupsert", stats, "POST", true, false);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<List<FriendsStatsModel>> HeadlineStatsList(long friendUserID, int weeks)
		{
			// Both friendUserID and the weeks count go in the query string. Neither is
			// range-checked here.
			APIResponseModel response = await APIEndPointHelper.APICall("stats/weeklyheadlineslist" + "?frienduserid=" + friendUserID + "&weeks=" + weeks, null, "GET", true);
			List<FriendsStatsModel> list = new List<FriendsStatsModel>();
			if (response.Success)
			{
				list = JsonConvert.DeserializeObject<List<FriendsStatsModel>>(response.Json);
			}
			return list;
		}
		public static async Task<List<FriendsGroupModel>> FriendGroupsList(bool showLoading = true)
		{
			APIResponseModel response = await APIEndPointHelper.APICall("friends/groupslist", null, "GET", true, showLoading);
			List<FriendsGroupModel> groups = new List<FriendsGroupModel>();
			if(response.Success)
			{
				groups = JsonConvert.DeserializeObject<List<FriendsGroupModel>>(response.Json);
			}
			return groups;
		}
		public static async Task<FriendsGroupModel> FriendsGroupUpsert(FriendsGroupModel friendsGroup)
		{
			APIResponseModel response = await APIEndPointHelper.APICall("friends/groupupsert", friendsGroup, "POST", true);//true for ID
			// On failure this returns a new empty FriendsGroupModel rather than null. Callers must
			// inspect its fields to detect failure.
			FriendsGroupModel group = new FriendsGroupModel();
			if (response.Success)
			{
				group = JsonConvert.DeserializeObject<FriendsGroupModel>(response.Json);
			}
			return group;
		}
		public static async Task<bool> FriendsGroupDelete(long groupID)
		{
			bool success = false;
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("friends/groupdelete" + "?groupid=" + groupID, null, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}
		public static async Task<bool> FriendsGroupAssign(long userID, long groupID, int add)
		{
			bool success = false;
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("friends/usergroupsadd" + "?gid=" + groupID + "&uid=" + userID + "&add=" + add, null, "POST", true);
			if (response.Success)
				success = true;

			return success;
		}




		//[----- Quotes -----]
		public static async Task<QuoteModel> QuoteDetails(int quoteID)
		{
			//API Call
			string APIMethod = "quote/details";
			// A positive ID is appended to the route, e.g. 7 gives "quote/details?quoteid=7". For
			// zero or a negative ID the bare route is sent.
			if (quoteID > 0)
				APIMethod = APIMethod + "?quoteid=" + quoteID;
			APIResponseModel response = await APIEndPointHelper.APICall(APIMethod, null, "GET", true);//true for ID
			QuoteModel quote = new QuoteModel();
			if(response.Success)
			{
				quote = JsonConvert.DeserializeObject<QuoteModel>(response.Json);
			}
			return quote;
		}
		public static async Task<List<QuoteModel>> QuoteTodayLiked()
		{
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("quote/todayliked", null, "GET", true);//true for ID
			List<QuoteModel> quotes = new List<QuoteModel>();
			if (response.Success)
			{
				quotes = JsonConvert.DeserializeObject<List<QuoteModel>>(response.Json);
			}
			return quotes;
		}
		public static async Task<bool> QuoteLike(int quoteID, bool like)
		{
			bool success = false;

			//API Call
			string APIMethod = "quote/like";
			APIMethod = APIMethod + "?quoteid=" + quoteID;
			// like=true is appended only when like is set. For false the parameter is omitted
			// entirely rather than sent as false.
			if (like)
				APIMethod = APIMethod + "&like=true";
			APIResponseModel response = await APIEndPointHelper.APICall(APIMethod, null, "POST", true, false);//false for NO loading dialog
			if (response.Success)
				success = true;


			return success;
		}
		public static async Task<QuoteReminderModel> QuoteReminderDetailsUpsert(int action, int hour, int minute)
		{
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("quote/reminderdetailsupsert" + "?action=" + action + "&hour=" + hour + "&minute=" + minute, null, "POST", true, false);
			QuoteReminderModel quote = new QuoteReminderModel();
			if (response.Success)
			{
				quote = JsonConvert.DeserializeObject<QuoteReminderModel>(response.Json);
			}
			return quote;
		}
		public static async Task<List<QuoteModel>> QuoteSearch(string searchTerm)
		{
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("quote/search" + "?searchterm=" + Uri.EscapeDataString(searchTerm ?? ""), null, "GET", true);
			List<QuoteModel> quotes = new List<QuoteModel>();
			if (response.Success)
			{
				quotes = JsonConvert.DeserializeObject<List<QuoteModel>>(response.Json);
			}
			return quotes;
		}




		//[----- Contact Us -----]
		public static async Task<bool> ContactForm(ContactFormModel cf)
		{
			bool success = false;

			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("logging/contactform", cf, "POST", false, true);//false for NO ID
			// Sent without the ID but with the loading indicator shown.
			if (response.Success)
				success = true;


			return success;
		}

		public static async Task<bool> LogError(ErrorModel error)
		{
			bool success = false;

			// Sent without the ID and with no loading indicator, so error logging does not
			// interrupt the user.
			APIResponseModel response = await APIEndPointHelper.APICall("errors/log", error, "POST", false, false);//false for NO ID
			if (response.Success == true)
				success = true;
			

			return success;
		}
		public static async Task<bool> LogsInsert(List<LogModel> logs)
		{
			bool success = false;
			// The whole list of log entries is posted as one body in a single call.
			APIResponseModel response = await APIEndPointHelper.APICall("logging/logsinsert", logs, "POST", false, false);//false for NO ID
			if (response.Success)
				success = true;

			return success;
		}




		//[----- Documents -----]
		public static async Task<DocumentModel> DocumentGet(int docID)
		{
			// Fetched without the ID. An empty DocumentModel is returned on failure.
			APIResponseModel response = await APIEndPointHelper.APICall("documents/html" + "?docid=" + docID, null, "GET", false, true);
			DocumentModel doc = new DocumentModel();
			if (response.Success)
			{
				doc = JsonConvert.DeserializeObject<DocumentModel>(response.Json);
			}
			return doc;
		}



		//[----- Share App -----]
		public static async Task<KeyValueModel> AppShareUrl()
		{
			//API Call
			APIResponseModel response = await APIEndPointHelper.APICall("general/appshareurl", null, "GET", false, true);//false for NO ID
			KeyValueModel kv = new KeyValueModel();
			if(response.Success)
			{
				// On failure the empty KeyValueModel created above is returned.
				kv = JsonConvert.DeserializeObject<KeyValueModel>(response.Json);
			}
			return kv;
		}





		//[----- Chat -----]
		public static async Task<List<ChatsModel>> Chats(bool showLoading, int justMsgs = 0)
		{
			// justMsgs defaults to 0 and is appended as it is.
			APIResponseModel response = await APIEndPointHelper.APICall("chat/chats" + "?justmsgs=" + justMsgs, null, "GET", true, showLoading);
			List<ChatsModel> chats = new List<ChatsModel>();
			if (response.Success)
			{
				chats = JsonConvert.DeserializeObject<List<ChatsModel>>(response.Json);
			}
			return chats;
		}
		public static async Task<List<ChatMessageModel>> ChatMessages(long friendUserID, long lastMsgID, bool showLoading = false)
		{
			// lastMsgID goes in the query together with the friend's ID. Its value is passed
			// straight through to the server.
			APIResponseModel response = await APIEndPointHelper.APICall("chat/messages" + "?frienduserid=" + friendUserID + "&lastmsgid=" + lastMsgID, null, "GET", true, showLoading);
			List<ChatMessageModel> chats = new List<ChatMessageModel>();
			if (response.Success)
			{
				chats = JsonConvert.DeserializeObject<List<ChatMessageModel>>(response.Json);
			}
			return chats;
		}
		public static async Task<ChatMessageModel> ChatMessageInsert(ChatMessageModel chatMessage, bool showLoading = false)
		{
			APIResponseModel response = await APIEndPointHelper.APICall("chat/messageinsert", chatMessage, "POST", true, showLoading);
			if (response.Success)
			{
				// Returns the server's copy of the inserted message rather than the caller's
				// instance. Unlike most methods here, it returns null on failure.
				return JsonConvert.DeserializeObject<ChatMessageModel>(response.Json);
			}
			return null;
		}
		public static async Task<bool> ChatMessagesMarkRead(long friendUserID, bool showLoading)
		{
			bool success = false;
			APIResponseModel response = await APIEndPointHelper.APICall("chat/markread" + "?frienduserid=" + friendUserID, null, "POST", true, showLoading);
			if (response.Success)
				success = true;
			return success;
		}
		public static async Task<bool> ChatsHasUnread(bool showLoading)
		{
			APIResponseModel response = await APIEndPointHelper.APICall("chat/unread", null, "GET", true, showLoading);
			// True only for a successful call with status 200. A failed call or any other status
			// is reported as no unread chats.
			if (response.Success && response.StatusCode == 200)
				return true;

			return false;
		}
	}
}
