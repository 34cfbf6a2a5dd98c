/*
 * Scrolls the goals list so the item at the index given in args sits at the top, without
 * animation.
 */
using System;
using SevenDays.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    public partial class GoalsPage : ContentPage
    {
        private void OnScrollToGoal(object sender, object args)
        {
            try
            {
                // Null converts to 0; values that cannot convert, or a failing scroll, throw and
                // are swallowed below.
                var index = Convert.ToInt32(args);
                CollectionViewGoals.ScrollTo(index, position: ScrollToPosition.Start, animate: false);  
            }
            catch { }
        
          }
    }
}
