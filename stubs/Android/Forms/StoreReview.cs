// Stands in for the Play Store's in-app review flow: it counts the review requests.
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public static class StoreReview
    {
        private static int requests;

        public static int Requests
        {
            get { return requests; }
        }

        public static void RequestReview()
        {
            Interlocked.Increment(ref requests);
        }

        internal static void Reset()
        {
            Interlocked.Exchange(ref requests, 0);
        }
    }
}
