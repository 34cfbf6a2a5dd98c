using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using SevenDays.Models;
using SevenDays.Abstractions;
using SevenDays.Services;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoalsPage : ContentPage
    {

        private DateTime sevenDaysStart;
        public DateTime SevenDaysStart { get => sevenDaysStart; set => sevenDaysStart = value; }

        private string selectedGoalCategory = "Exercise";
        /// <summary>
        /// The change notice uses a literal name rather than nameof, so renaming this property
        /// means updating the string too. The default category is "Exercise".
        /// </summary>
        public string SelectedGoalCategory { get => selectedGoalCategory; set { selectedGoalCategory = value; OnPropertyChanged("SelectedGoalCategory"); } }

        public bool bedAndWakeSelected = false;

        private DateTime selectedWakeTime;

        public DateTime SelectedWakeTime
        {
            get { return selectedWakeTime; }
            set { selectedWakeTime = value; OnPropertyChanged(nameof(SelectedWakeTime)); }
        }

        private DateTime selectedBedTime;

        public DateTime SelectedBedTime
        {
            get { return selectedBedTime; }
            set { selectedBedTime = value; OnPropertyChanged(nameof(SelectedBedTime)); }
        }


        public List<GoalsCompletedListItem> goalsCompletedList = null;

        FileData fd;


        private List<PublicTemplatesModel> allDownloadedTopActivities = null;
        public List<PublicTemplatesModel> AllDownloadedTopActivities
        {
            set { allDownloadedTopActivities = value; OnPropertyChanged(nameof(AllDownloadedTopActivities)); }
            get { return allDownloadedTopActivities; }
        }


        private List<CategoryGoalDisplayModel> categoryGoalList = null;
        public List<CategoryGoalDisplayModel> CategoryGoalList
        {
            set { categoryGoalList = value; OnPropertyChanged(nameof(CategoryGoalList)); }
            get { return categoryGoalList; }
        }

        private List<TimeWheelDisplayModel> goalsTimePeriodList;
        public List<TimeWheelDisplayModel> GoalsTimePeriodList
        {
            get { return goalsTimePeriodList; }
            // This setter raises no OnPropertyChanged, so bindings do not see a new list assigned
            // here. The same holds for SevenDaysStart.
            set { goalsTimePeriodList = value; }
        }





        private List<GoalsDisplayModel> goalsList;
        public List<GoalsDisplayModel> GoalsList
        {
            get { return goalsList; }
            set { goalsList = value; OnPropertyChanged(nameof(GoalsList)); }
        }

        private List<GoalsDisplayModel> allGoalsList;

        private int requiredDaysPerWeek;

        public int RequiredDaysPerWeek
        {
            get { return requiredDaysPerWeek; }
            set { requiredDaysPerWeek = value; OnPropertyChanged(nameof(RequiredDaysPerWeek)); }
        }

        private List<Models.DayAndWeeklyProgressModel> goalsCompletedData;
        public List<Models.DayAndWeeklyProgressModel> GoalsCompletedData
        {
            get { return goalsCompletedData; }
            set { goalsCompletedData = value; OnPropertyChanged(nameof(GoalsCompletedData)); }
        }

        private bool completedToday;
        public bool CompletedToday
        {
            get { return completedToday; }
            set { completedToday = value; OnPropertyChanged(nameof(CompletedToday)); }
        }


        private bool completedFranklyNotRemarkably;
        public bool CompletedFranklyNotRemarkably
        {
            get { return completedFranklyNotRemarkably; }
            set { completedFranklyNotRemarkably = value; OnPropertyChanged(nameof(CompletedFranklyNotRemarkably)); }
        }

        

        private string upsellCheckRequired;
        public string UpsellCheckRequired
        {
            get { return upsellCheckRequired; }
            set { upsellCheckRequired = value; OnPropertyChanged(nameof(UpsellCheckRequired)); }
        }

        public bool christmasList = false;
        private DateTime nextChristmasDay;

        public DateTime NextChristmasDay
        {
            get { return nextChristmasDay; }
            set { nextChristmasDay = value; OnPropertyChanged(nameof(NextChristmasDay)); }
        }



        private DateTime now;
        public DateTime Now
        {
            set { now = value; OnPropertyChanged(nameof(Now)); }
            get { return now; }
        }

        /// <summary>
        /// The field is public. Writing it directly skips the change notice, so only the
        /// CurrentDate setter updates bindings. The same applies to firstList and FirstList.
        /// </summary>
        public DateTime currentDate;
        public DateTime CurrentDate
        {
            get => currentDate;
            set
            {
                currentDate = value;
                OnPropertyChanged(nameof(CurrentDate));
            }
        }

       
        public List<string> firstList = null;
        public List<string> FirstList
        {
            get { return firstList; }
            set { firstList = value; OnPropertyChanged(nameof(FirstList)); }
        }

        private List<GoalsDisplayModel> displayGoalCategories;
        public List<GoalsDisplayModel> DisplayGoalCategories
        {
            get { return displayGoalCategories; }
            set { displayGoalCategories = value; OnPropertyChanged(nameof(DisplayGoalCategories)); }
        }

        public List<GoalsDisplayModel> starterList = null;

        List<GoalsCompletedListItem> goalsListFour = new List<GoalsCompletedListItem>();

        public List<GoalsCompletedListItem> speedList = new List<GoalsCompletedListItem>();

        private List<GoalsCompletedListItem> goalsListSix;

        public List<GoalsCompletedListItem> GoalsListSix
        {
            set { goalsListSix = value; OnPropertyChanged(nameof(GoalsListSix)); }
            get { return goalsListSix; }
        }

        public List<GoalsCompletedListItem> goalsListSeven = new List<GoalsCompletedListItem>();

        public GoalsPage()
        {
            InitializeComponent();
            
        }

        protected override void OnBindingContextChanged()
        {
            // Base runs first so the BindingContextChanged event and the hand-off of the new
            // context to child elements happen before the command is wired.
            base.OnBindingContextChanged();

            // Wires pull-to-refresh on LoadRefreshListView to the view model's
            // ReCalculateGoalsCommand. The pattern test already rejects null, and any other
            // context type leaves whatever RefreshCommand the list view already had.
            if (BindingContext != null && BindingContext is GoalsViewModel vm)
            {
                LoadRefreshListView.RefreshCommand = vm.ReCalculateGoalsCommand;
            }
        }

        // Binding to the name of a goal item
        private static Binding CreateGoalNameBinding()
        {
            // The path comes from nameof, so renaming GoalsDisplayModel.Name carries over here. It
            // resolves against each item's binding context.
            return new Binding(nameof(GoalsDisplayModel.Name));
        }

        // Item template that takes up no space
        private static DataTemplate CreateEmptyItemTemplate()
        {
            // The factory runs once per item, giving every row its own zero-height, transparent
            // layout with nothing visible to draw.
            return new DataTemplate(() => new StackLayout
            {
                HeightRequest = 0,
                BackgroundColor = Color.Transparent
            });
        }
    }
}
