using Microsoft.Azure.Storage.Blob;
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using SevenDays.Controls;
using SevenDays.CustomRenders;
using SevenDays.Models;
using SevenDays.Services;
using SevenDays.Styles;
using SevenDays.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    public partial class FriendsPage : ContentPage
    {
        /// <summary>
        /// Each use of the template builds a new StackLayout, so every row gets its own empty view
        /// rather than sharing one instance.
        /// </summary>
        private DataTemplate CreateEmptyTemplate()
        {
            // Zero height and a transparent background make the row take no space and show
            // nothing.
            return new DataTemplate(() => new StackLayout
            {
                HeightRequest = 0,
                BackgroundColor = Color.Transparent
            });
        }
    }
}
