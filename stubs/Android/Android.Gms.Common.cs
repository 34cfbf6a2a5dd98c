// Stands in for Google Play Services Base (Android.Gms.Common): the availability check.
using Android.Content;

namespace Android.Gms.Common
{
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// The stand-in phone has Play Services.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }
    }

    public class ConnectionResult
    {
        public const int Success = 0;
    }
}
