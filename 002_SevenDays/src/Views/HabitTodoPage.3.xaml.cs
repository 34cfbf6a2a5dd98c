using System;
using Xamarin.Forms;

using SevenDays.ViewModels;

namespace SevenDays.Views
{
    public partial class HabitTodoPage : ContentPage
    {
        public HabitTodoPage()
        {
            try
            {
                InitializeComponent();

                CollectionViewHabitTodos.Scrolled += (s, a) =>
                {
                    try
                    {
                        // ScrollTo runs only when the event args' text converts to an integer
                        // index; any conversion or scroll failure is swallowed by the empty catch.
                        CollectionViewHabitTodos.ScrollTo(Convert.ToInt32(a.ToString()));
                    }
                    catch { }
                };
            }
            catch (Exception ex) { throw ex; }
        }

        void Scrolled(object sender, object args)
        {
			try
			{
				// args must convert to an Int32 item index; that item is brought to the top
				// without animation, and failures are ignored.
				CollectionViewHabitTodos.ScrollTo(Convert.ToInt32(args), position: ScrollToPosition.Start, animate: false);
			}
			catch { }
        }
    } /* End of HTP */
}  /* End of NPS */
