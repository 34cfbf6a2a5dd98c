/*
 * Sends requests to a web API and wraps each outcome in an APIResponseModel. APICall turns a
 * relative call name into a full address under apiUrl, adding the function key and, when userAuth
 * is true, the current global user's id and token; an address that already starts with apiUrl is
 * used unchanged. MakeCall then sends a JSON POST or a GET, optionally under a loading dialog, and
 * any exception becomes Success false.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SevenDays.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace SevenDays.Helpers
{
    public static class APIEndPointHelper
    {
        public static string apiUrl { get; set; } = "https://functions-host.example/api/";
        static string azureFunctionKey = "YOUR_FUNCTION_KEY";
        static string appJson = "application/json";

        /// <summary>
        /// Starts the query with ? when none exists and with &amp; otherwise: "habits" gives
        /// "habits?code=KEY", while "habits?day=1" gives "habits?day=1&amp;code=KEY". GlobalUser
        /// must be set when userAuth is true, because its fields are read.
        /// </summary>
        private static string appendURl(string uri, bool userAuth)
        {
            UserModel user = ((App)App.Current).GlobalUser;
            if (!uri.Contains("?"))
            {
                uri = uri + "?";
            }
            else
            {
                uri = uri + "&";
            }
            uri = uri + "code=" + azureFunctionKey;
            if (userAuth)
            {
                uri = uri + "&userid=" + user.UserID;
                uri = uri + "&token=" + user.Token;
            }
            return uri;
        }

        public static async Task<APIResponseModel> APICall(string apiCall, Object objectData, string action, bool userAuth = true, bool showLoading = true)
        {
            APIResponseModel arm = new APIResponseModel();
            string uri = "";

            // A full address skips appendURl, so the caller must already include code and any user
            // parameters.
            if (apiCall.StartsWith(apiUrl))
            {
                uri = apiCall;
            }
            else
            {
                uri = appendURl(apiUrl + apiCall, userAuth);
            }

            try
            {
                if (showLoading)
                {                    
                    // Disposing the dialog when the block exits hides it whether MakeCall
                    // completes or throws.
                    using (UserDialogs.Instance.Loading("Loading...", maskType: MaskType.None))
                    {
                        arm = await MakeCall(objectData, action, uri);
                    }
                }
                else
                {
                    arm = await MakeCall(objectData, action, uri);
                }
            }
            catch
            {
                // A failure leaves arm as the fresh model created above, so StatusCode stays 0 and
                // Json stays null.
                arm.Success = false;
            }

            return arm;
        }

        private static async Task<APIResponseModel> MakeCall(Object objectData, string action, string uri)
        {
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(appJson));
            APIResponseModel arm = new APIResponseModel();
            HttpResponseMessage apiResponse;
            // The match is exact and case-sensitive; any other action, including "post", sends a
            // GET and ignores objectData.
            if (action == "POST")
            {
                var postJson = new StringContent(JsonConvert.SerializeObject(objectData), Encoding.UTF8, appJson);
                apiResponse = await client.PostAsync(uri, postJson).ConfigureAwait(false);
            }
            else
            {
                apiResponse = await client.GetAsync(uri).ConfigureAwait(false);
            }
            // The body is read before the status check, so error responses also return their text
            // in Json.
            var result = await apiResponse.Content.ReadAsStringAsync();
            if (apiResponse.IsSuccessStatusCode)
            {
                arm.Success = true;
            }
            else
            {
                arm.Success = false;
            }
            arm.StatusCode = (int)apiResponse.StatusCode;
            arm.Json = result;
            return arm;
        }
    }

}
