using Acr.UserDialogs;
using Newtonsoft.Json;
using SevenDays.Helpers;
using SevenDays.Helpers.AppData;
using SevenDays.Models;
using System.Net.Http;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class GoalsPage : ContentPage
    {
    }
}
