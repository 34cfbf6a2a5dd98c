/*
 * Decides when to ask the user for a rating or a payment, and keeps the locally stored
 * subscription expiry in step with in-app purchases. Every check reads the single user record from
 * App.Database, and ShowRatingRequest also writes the time of the prompt back to it.
 * CheckForRenewal calls GetMostRecentPurchase, which opens a billing connection, reads
 * subscription purchases and maps the newest one through InAppPurchaseToModel. It then extends the
 * stored expiry and sends the purchase through APIHelper.UserPurchaseUpsert.
 */
using Plugin.InAppBilling;
using SevenDays.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class PaymentHelper
    {
        /// <summary>
        /// Completed-entry counts that trigger a rating prompt: any count from RatingMin to
        /// RatingMax inclusive, or any count of RatingOver or above.
        /// </summary>
        public static int RatingMin = 50;
        public static int RatingMax = 90;
        public static int RatingOver = 200;

        public static int WarningThreshold = 100;
        public static int PaymentThreshold = 120;
        public static string ApplePaymentDemoEmail = "appstore@demo-store.example";

        /// <summary>
        /// Returns true at most once per seven days while the total of completed calendar entries
        /// is in a rating range; e.g. 60 completions with the last prompt ten days ago returns true
        /// and stamps the current time, so a call on the next day returns false.
        /// </summary>
        public static bool ShowRatingRequest()
        {
            UserModel user = App.Database.UserGet();
            int dateDiff = -7;

            int noCompleted = App.Database.CalendarEntriesTotalComplete();
            if (noCompleted >= RatingMin && noCompleted <= RatingMax)
            {
                if (user.SettingLastAskedForRating < DateTime.Now.AddDays(dateDiff))
                {
                    user.SettingLastAskedForRating = DateTime.Now;
                    App.Database.UserUpdate(user);
                    return true;
                }
            }

            if (noCompleted >= RatingOver)
            {
                if (user.SettingLastAskedForRating < DateTime.Now.AddDays(dateDiff))
                {
                    user.SettingLastAskedForRating = DateTime.Now;
                    App.Database.UserUpdate(user);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires payment once the user has three or more habits and no subscription that expires
        /// in the future; a null habit list counts as having none.
        /// </summary>
        public static bool ShowPaymentRequired()
        {
            UserModel user = App.Database.UserGet();
            List<HabitModel> habits = App.Database.HabitList();
            
            if (UserHasValidSubscription()) { return false; }
            else
            {
                if (habits != null && habits.Count >= 3)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any exception while reading the user, including a null user, is treated as having no
        /// subscription.
        /// </summary>
        public static bool UserHasValidSubscription()
        {
            try
            {
                UserModel user = App.Database.UserGet();
                if (user.SubscriptionExpires != null && user.SubscriptionExpires > DateTime.Now)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// When the stored expiry is less than seven days away or already past, looks up the newest
        /// subscription purchase. If that purchase is under 40 days old, the expiry becomes its
        /// transaction date plus 40 days, is saved locally, and the purchase is sent to the API. A
        /// missing user or missing expiry does nothing.
        /// </summary>
        public static async Task CheckForRenewal()
        {
            UserModel user = App.Database.UserGet();

            if (user != null)
            {
                if (user.SubscriptionExpires != null && user.SubscriptionExpires < DateTime.UtcNow.AddDays(7))
                {
                    PurchaseModel purchase = await GetMostRecentPurchase(AppConstants.MonthlySubscriptionName());

                    if (purchase != null)
                    {
                        if (purchase.TransactionDateUtc.AddDays(40) > DateTime.UtcNow)   // Subscription has been renewed...
                        {
                            user.SubscriptionExpires = purchase.TransactionDateUtc.AddDays(40);  // Transaction date + 40 days of fudge time

                            App.Database.UserUpdate(user);

                            await APIHelper.UserPurchaseUpsert(purchase);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the newest subscription purchase by transaction time as a PurchaseModel. Returns
        /// null when billing cannot connect, when there are no purchases, or when any call throws.
        /// The finally block disconnects on each of these paths.
        /// </summary>
        public static async Task<PurchaseModel> GetMostRecentPurchase(string productId)
        {
            IInAppBilling billing = CrossInAppBilling.Current;
            UserModel user = App.Database.UserGet();

            try
            {
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    return null;
                }

                IEnumerable<InAppBillingPurchase> purchases = await billing.GetPurchasesAsync(ItemType.Subscription);

                InAppBillingPurchase purchase = purchases?.OrderByDescending(n => n.TransactionDateUtc)?.FirstOrDefault();

                if (purchase != null)
                {
                    return InAppPurchaseToModel(purchase, user.UserID);
                }

                return null;
            }
            catch
            {
                return null;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Copies the billing purchase fields onto a PurchaseModel for the given user and stores
        /// the state as the integer of the same PurchaseState member; any state not listed is
        /// stored as Unknown.
        /// </summary>
        public static PurchaseModel InAppPurchaseToModel(InAppBillingPurchase purchase, long userID)
        {
            PurchaseModel ret = new PurchaseModel()
            {
                UserID = userID,
                ProductID = purchase.ProductId,
                ID = purchase.Id,
                TransactionDateUtc = purchase.TransactionDateUtc,
                TransactionIdentifier = purchase.TransactionIdentifier,
                ApplicationUsername = purchase.ApplicationUsername,
                AutoRenewing = purchase.AutoRenewing,
                IsAcknowledged = purchase.IsAcknowledged,
                OriginalJson = purchase.OriginalJson,
                Payload = purchase.Payload,
                PurchaseToken = purchase.PurchaseToken,
                Quantity = purchase.Quantity,
            };

            switch (purchase.State)
            {
                case PurchaseState.Canceled:
                    ret.PurchaseState = (int)PurchaseState.Canceled;
                    break;
                case PurchaseState.Deferred:
                    ret.PurchaseState = (int)PurchaseState.Deferred;
                    break;
                case PurchaseState.Failed:
                    ret.PurchaseState = (int)PurchaseState.Failed;
                    break;
                case PurchaseState.PaymentPending:
                    ret.PurchaseState = (int)PurchaseState.PaymentPending;
                    break;
                case PurchaseState.Purchased:
                    ret.PurchaseState = (int)PurchaseState.Purchased;
                    break;
                case PurchaseState.Purchasing:
                    ret.PurchaseState = (int)PurchaseState.Purchasing;
                    break;
                case PurchaseState.Restored:
                    ret.PurchaseState = (int)PurchaseState.Restored;
                    break;
                default:
                    ret.PurchaseState = (int)PurchaseState.Unknown;
                    break;
            }

            return ret;
        }
    }
}
