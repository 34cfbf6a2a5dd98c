using SevenDays.Droid;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(RequestRating_Android))]
namespace SevenDays.Droid
{
    /// <summary>
    /// Asks the Play Store for its in-app review.
    /// </summary>
    public class RequestRating_Android : IRequestRating
    {
        public void ReqRating()
        {
            StoreReview.RequestReview();
        }
    }
}
