using SevenDays.Helpers;
using SevenDays.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;


namespace SevenDays.Views
{
    public partial class GroupsPage : ContentPage
    {
        int HabitID;
        int GoalID;

        List<GroupModel> Groups;

        bool _loaded = false;

        /// <summary>
        /// Initialise page.
        /// </summary>
        /// <param name="habitID"></param>
        /// <param name="goalID"></param>
        /// <param name="showExistingGroups"></param>
        public GroupsPage(int habitID = 0, int goalID = 0, bool showExistingGroups = true)
        {
            InitializeComponent();

            HabitID = habitID;
            GoalID = goalID;
            StackLayoutExistingGroups.IsVisible = showExistingGroups;

            LoadGroups();

            _loaded = true;
        }


        /// <summary>
        /// Load groups and update source.
        /// </summary>
        private void LoadGroups()
        {
            Groups = App.Database.GroupGetList();
            // GroupID 1 is the built-in default category. Filtering it out keeps it from being
            // renamed or deleted on this page.
            Groups = Groups.Where(n => n.GroupID != 1).OrderBy(n => n.Name).ToList(); //Ignore the first group, as users cannot edit or delete these.

            CollectionViewGroups.ItemsSource = Groups;
        }


        /// <summary>
        /// Close page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                // PopModalAsync is not awaited, so an error during navigation is not caught here.
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception exc)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Create new group.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                if (string.IsNullOrWhiteSpace(EntryGroupName.Text))
                {
                    DisplayAlert("Category", "Please enter a category name.", "Close");

                    return;
                }

                string groupName = EntryGroupName.Text.Trim();

                GroupModel g = new GroupModel
                {
                    Name = groupName,
                    UserID = ((App)App.Current).GlobalUser.UserID
                };

                App.Database.GroupAdd(g);

                //Refresh groups from local db.
                List<GroupModel> groups = App.Database.GroupGetList();

                // HabitID takes priority. When both IDs are set, only the habit is reassigned.
                if (HabitID > 0)
                {
                    HabitModel habit = App.Database.HabitGet(HabitID);


                    // Looks up the new group by exact trimmed name because GroupAdd's result is
                    // not used. If an older group has the same name, FirstOrDefault may return
                    // that group's ID instead.
                    habit.GroupID = (from n in groups where n.Name == groupName select n).FirstOrDefault().GroupID;
                    App.Database.HabitUpdate(habit);

                    // This tells the habit page to reload so it shows the new category.
                    MessagingCenter.Send<object, object>(this, "HabitPageRefresh", null);
                }
                else if (GoalID > 0)
                {
                    GoalModel goal = App.Database.GoalGet(GoalID);

                    // Same name lookup as for habits. A duplicate name can link the goal to an
                    // older group of that name.
                    goal.GroupID = (from n in groups where n.Name == groupName select n).FirstOrDefault().GroupID;
                    App.Database.GoalUpdate(goal);

                    MessagingCenter.Send<object, object>(this, "GoalPageRefresh", null);
                }

                // IsBusy is cleared before navigation. The finally block clears it again on every
                // path, including the early return for an empty name.
                IsBusy = false;
                EntryGroupName.Text = "";

                //Pop current page if new group created from another page.
                if (HabitID > 0 || GoalID > 0)
                {
                    Shell.Current.Navigation.PopModalAsync();
                }
                else
                {
                    LoadGroups();
                }
            }
            catch (Exception exc)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// On Click handler for deleting a selected Group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDelete(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                //Get selected group.
                int.TryParse(((Button)sender).ClassId, out int groupID);

                //Only allow delete if no related habits or goals.
                List<HabitModel> habits = App.Database.HabitList();
                List<GoalModel> goals = App.Database.GoalList();

                int habitCount = (from n in habits where n.GroupID == groupID select n).Count();
                int goalCount = (from n in goals where n.GroupID == groupID select n).Count();

                // The delete is refused while any habit or goal still points at the group, so none
                // is left with a group that no longer exists.
                if (habitCount == 0 && goalCount == 0)
                {
                    App.Database.GroupDelete(groupID);
                    LoadGroups();
                }
                else
                {
                    DisplayAlert("Delete Category", "You cannot delete a category assigned to 1 or more habits or goals.", "Close");
                }
            }
            catch (Exception exc)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Handler for the Group Name editor losing focus.
        /// Saves name to local database.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CustomEntryNoBorder_TextChanged(object sender, FocusEventArgs e)
        {
            try
            {
                // Bindings can raise Unfocused while the constructor fills the list. Skipping
                // until _loaded is set stops those events from writing to the database.
                if (!_loaded)
                {
                    return;
                }

                CustomElements.CustomEntryNoBorder entry = (CustomElements.CustomEntryNoBorder)sender;

                //Get the passed in group id and group name fields.
                int.TryParse(entry.ClassId, out int groupID);
                // Text can be null here when the box was cleared, so the Length check below can
                // throw; the catch turns that into an error alert.
                string groupName = entry.Text;

                //Find the stored group for the passed in id.
                GroupModel g = (from n in Groups where n.GroupID == groupID select n).FirstOrDefault();

                //Ensure that we have a group and the updated group name is not empty.
                if (g != null && groupName.Length > 0)
                {
                    // The change is made to the cached Groups item as well, so the on-screen list
                    // stays in step without a reload.
                    g.Name = groupName;
                    App.Database.GroupUpdate(g);
                }
            }
            catch (Exception exc)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(exc), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
