using SevenDays.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using Syncfusion.XForms.ProgressBar;
using System;
using Microcharts;
using SkiaSharp;

namespace SevenDays.Views
{
    public partial class FriendPage : ContentPage
    {
        void ActiveGroupSelected(System.Object sender, System.Object args)
        {
            try
            {
                // If args is not a UserGroupsModel, the cast throws, the catch swallows it, and
                // nothing reloads.
                UserGroupsModel Groups = (UserGroupsModel)args;
                // Set the group IDs before reloading, so LoadGroups reads the new selection.
                Stats.GroupIDs = Groups.GroupIDsCSV;
                LoadGroups();
            }
            catch { }
        }
    }
}
