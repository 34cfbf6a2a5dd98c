/*
 * Edits one habit reminder in a modal page. The constructor takes an existing reminder or builds a
 * default one from the habit, and LoadReminder copies it into the message entry, time picker,
 * seven day switches and phone switch. Save reads the controls back into the same HabitReminder
 * object and sends it to the API. Save and delete both check internet access first. On server
 * success they update the local database and reminder count, post two refresh messages and close
 * the modal.
 */
using SevenDays.Helpers;
using SevenDays.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class HabitReminderPage : ContentPage
  {
    /// <summary>
    /// Shared between loading and saving; a successful save replaces it with the reminder returned
    /// by the API.
    /// </summary>
    private HabitReminderModel HabitReminder;
    public HabitModel Habit;

    public HabitReminderPage(HabitReminderModel reminder, HabitModel habit)
    {
      InitializeComponent();
      Habit = habit;
      // With no reminder passed, the default is 09:00 with the habit's days and phone notification
      // on, so habit must not be null in that case.
      HabitReminder = reminder ?? new HabitReminderModel(){
        DaysArray =  habit.DaysArray,
        Message = "",
        Hour = 9,
        Minute = 0,
        HabitID = habit.HabitID,
        HabitName = habit.Name,
        UserID = ((App)App.Current).GlobalUser.UserID,
        PhoneNotification = 1,
      };
      LoadReminder();
    }

    void LoadReminder(){
      EntryMessage.Text = HabitReminder.Message;
      LoadDayToggles(HabitReminder.DaysArray);
      // Builds the picker time from the stored fields; the default reminder shows 09:00.
      TimePickerTime.Time = new TimeSpan(HabitReminder.Hour, HabitReminder.Minute, 0);
      // Turned on regardless of the stored PhoneNotification value.
      SwitchPhone.IsToggled = true;
    }

    /// <summary>
    /// daysArray is a comma-separated list where "1" is Sunday and "2" to "7" are Monday to
    /// Saturday. For example, "2,4,6" turns on Monday, Wednesday and Friday. Unmatched pieces such
    /// as " 3" with a space are ignored, and duplicates are harmless.
    /// </summary>
    void LoadDayToggles(string daysArray){
      // Clears every switch first so only the listed days end up on, including when the list is
      // empty.
      SwitchMonday.IsToggled = false;
      SwitchTuesday.IsToggled = false;
      SwitchWednesday.IsToggled = false;
      SwitchThursday.IsToggled = false;
      SwitchFriday.IsToggled = false;
      SwitchSaturday.IsToggled = false;
      SwitchSunday.IsToggled = false;

      if(string.IsNullOrWhiteSpace(daysArray)){return;}

      var days = daysArray.Split(',');
      foreach (var value in days){
        if(value == "2"){
          SwitchMonday.IsToggled = true;
        }
        else if(value == "3"){
          SwitchTuesday.IsToggled = true;
        }
        else if(value == "4"){
          SwitchWednesday.IsToggled = true;
        }
        else if(value == "5"){
          SwitchThursday.IsToggled = true;
        }
        else if(value == "6"){
          SwitchFriday.IsToggled = true;
        }
        else if(value == "7"){
          SwitchSaturday.IsToggled = true;
        }
        else if(value == "1"){
          SwitchSunday.IsToggled = true;
        }
      }
    }

    async private void ButtonDeleteReminder_Clicked(object sender, EventArgs e){
      try
      {
        if(!GeneralHelper.HasInternetAccess()){
          await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
          return; 
        }
        IsBusy = true;
        var result = await APIHelper.HabitReminderDelete(HabitReminder);
        // The local copy and counts change only after the server confirms the delete.
        if(result){
          App.Database.HabitReminderDelete(HabitReminder);
          HabitsHelper.UpdateReminderCount(Habit.HabitID);
          // Listening pages reload on these messages before the modal closes.
          MessagingCenter.Send<object,object>(this, "HabitPageRefresh",null);
          MessagingCenter.Send<object,object>(this, "HabitRemindersPageRefresh",null);
          await Shell.Current.Navigation.PopModalAsync();          
        }else{
          await DisplayAlert("7 Days", "Unable to delete reminder. Please try again.", "Close");
        }
      }
      catch (Exception ex)
      {
        await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
      }
      finally
      {
        IsBusy = false;
      }
      
    }

    async private void ButtonSave_Clicked(object sender, EventArgs e){
      try
      {
        if(!GeneralHelper.HasInternetAccess()){
          await DisplayAlert("7 Days", AppConstants.MsgNoInternet, "Close");
          return; 
        }
        // Set before the checks below; the finally block resets it even on the early returns.
        IsBusy = true;
        // LoadReminder turns this switch on, so this only stops the save if the user turned it
        // off.
        if(!SwitchPhone.IsToggled){
          await DisplayAlert("New Reminder", "Please select the type of reminder you would like.", "Close");
          return;
        }
        // Fields are written onto the shared object before validation, so a rejected save still
        // leaves these edits in memory.
        HabitReminder.Message = EntryMessage.Text;
        HabitReminder.Hour = TimePickerTime.Time.Hours;
        HabitReminder.Minute = TimePickerTime.Time.Minutes;
        HabitReminder.Time = CalendarHelper.HourMinToTime(TimePickerTime.Time.Hours, TimePickerTime.Time.Minutes);
        // Both the stored day list and the display label come from the habit's frequency plus the
        // seven switches.
        HabitReminder.DaysArray = CalendarHelper.DaysArray(Habit.FrequencyID,
                                                          SwitchMonday.IsToggled,
                                                          SwitchTuesday.IsToggled,
                                                          SwitchWednesday.IsToggled,
                                                          SwitchThursday.IsToggled,
                                                          SwitchFriday.IsToggled,
                                                          SwitchSaturday.IsToggled,
                                                          SwitchSunday.IsToggled);

        HabitReminder.Days = CalendarHelper.DaysLabel( Habit.FrequencyID,
                                                      SwitchMonday.IsToggled,
                                                      SwitchTuesday.IsToggled,
                                                      SwitchWednesday.IsToggled,
                                                      SwitchThursday.IsToggled,
                                                      SwitchFriday.IsToggled,
                                                      SwitchSaturday.IsToggled,
                                                      SwitchSunday.IsToggled);
        
        // An empty or whitespace label stops the save before any network call.
        if(string.IsNullOrWhiteSpace(HabitReminder.Days)){
          await DisplayAlert("7 Days", "Please select which days you would like to receive your reminder.", "Close");
          return;
        }
        // Always sets 1 here, since an off switch already returned above.
        if(SwitchPhone.IsToggled)
          HabitReminder.PhoneNotification = 1;
        else
          HabitReminder.PhoneNotification = 0;
        HabitReminder.EmailNotification = 0;

        // The save counts as done only when the API returns a reminder with a positive ID.
        HabitReminder = await APIHelper.HabitReminderUpsert(HabitReminder, Habit);
        if(HabitReminder != null && HabitReminder.HabitReminderID > 0)
        {
          App.Database.HabitReminderUpsert(HabitReminder);
          HabitsHelper.UpdateReminderCount(Habit.HabitID);
          MessagingCenter.Send<object,object>(this, "HabitPageRefresh",null);
          MessagingCenter.Send<object,object>(this, "HabitRemindersPageRefresh",null);
          await Shell.Current.Navigation.PopModalAsync();
        }
        else{
          await DisplayAlert("7 Days", "An error occurred creating your reminder.", "Close");
        }
      }
      catch (Exception ex)
      {
        await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
      }
      finally
      {
        IsBusy = false;
      }
      
    }
    private void ButtonCircleClose_Clicked(object sender, EventArgs e){
      try
      {
        IsBusy = true;
        
        // The handler is not async, so the pop is not awaited and IsBusy is reset at once.
        Shell.Current.Navigation.PopModalAsync();
      }
      catch (Exception ex)
      {
        DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
      }
      finally
      {
        IsBusy = false;
      }
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e){
      try
      {
        IsBusy = true;
        
        // Acts as a select-all toggle: with all seven on, every switch turns off; if any is off,
        // all turn on. For example, six on and Sunday off gives all seven on.
        if(SwitchMonday.IsToggled && SwitchTuesday.IsToggled && SwitchWednesday.IsToggled && SwitchThursday.IsToggled && SwitchFriday.IsToggled && SwitchSaturday.IsToggled && SwitchSunday.IsToggled){
          SwitchMonday.IsToggled = false;
          SwitchTuesday.IsToggled = false;
          SwitchWednesday.IsToggled = false;
          SwitchThursday.IsToggled = false;
          SwitchFriday.IsToggled = false;
          SwitchSaturday.IsToggled = false;
          SwitchSunday.IsToggled = false;
        }
        else{
          SwitchMonday.IsToggled = true;
          SwitchTuesday.IsToggled = true;
          SwitchWednesday.IsToggled = true;
          SwitchThursday.IsToggled = true;
          SwitchFriday.IsToggled = true;
          SwitchSaturday.IsToggled = true;
          SwitchSunday.IsToggled = true;
        }
      }
      catch (Exception ex)
      {
        DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
      }
      finally{
        IsBusy = false;
      }
    }
  }
}
