/*
 * Builds the page in code: a header with week navigation, progress and action buttons bound by
 * path to the view model, above a pull-to-refresh list whose item template a selector picks.
 */
using System;
using SevenDays.Converters;
using SevenDays.DataTemplateSelectors;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class HabitTodoPage : ContentPage
    {
        /// <summary>
        /// Self-reference assigned in InitializeComponent; the templates bind the view model's
        /// commands through it.
        /// </summary>
        private HabitTodoPage HabitTodosListPage;
        private CollectionView CollectionViewHabitTodos;

        private static Style AppStyle(string key)
        {
            // The cast fails if the resource under the key is not a Style.
            return (Style)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            HabitTodosListPage = this;
            StyleId = "HabitTodosListPage";
            Title = "7 Days";

            Resources.Add("ValueToColourConverter", new ValueToColourConverter());

            var dayHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate);
            Resources.Add("DayHeaderTemplate", dayHeaderTemplate);
            var dayItemTemplate = new DataTemplate(LoadHabitTodoTemplate);
            Resources.Add("DayItemTemplate", dayItemTemplate);
            var noHabitsCreated = new DataTemplate(LoadNoHabitsCreatedTemplate);
            Resources.Add("NoHabitsCreated", noHabitsCreated);
            var upToDate = new DataTemplate(LoadUpToDateTemplate);
            Resources.Add("UpToDate", upToDate);

            var habitTodoSelector = new HabitTodoDataTemplateSelector
            {
                DayHeaderTemplate = dayHeaderTemplate,
                DayItemTemplate = dayItemTemplate,
                NoHabitsCreated = noHabitsCreated,
                UpToDate = upToDate
            };
            Resources.Add("HabitTodoSelector", habitTodoSelector);

            var mainGrid = new Grid
            {
                Style = AppStyle("StyleSecondaryBgGrid"),
                RowSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var topLine = new BoxView
            {
                HeightRequest = 1,
                Style = AppStyle("StyleSecondaryBgBoxView")
            };
            Grid.SetRow(topLine, 0);
            Grid.SetColumn(topLine, 0);
            mainGrid.Children.Add(topLine);

            var headerGrid = new Grid
            {
                Padding = new Thickness(8, 6, 8, 6),
                Style = AppStyle("StylePrimaryBgGrid"),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Grid.SetRow(headerGrid, 1);
            Grid.SetColumn(headerGrid, 0);
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var previousWeekButton = new ImageButton
            {
                Source = "simplemenuleft.png",
                HeightRequest = 32,
                Padding = new Thickness(4),
                Margin = new Thickness(0, 4, 0, 0),
                BackgroundColor = Color.Transparent
            };
            previousWeekButton.SetBinding(ImageButton.CommandProperty, "PreviousWeekTappedCommand");
            Grid.SetRow(previousWeekButton, 0);
            Grid.SetColumn(previousWeekButton, 0);
            headerGrid.Children.Add(previousWeekButton);

            var currentWeekButton = new ImageButton
            {
                Source = "navtoday.png",
                HeightRequest = 34,
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.Transparent
            };
            currentWeekButton.SetBinding(ImageButton.CommandProperty, "CurrentWeekTappedCommand");
            Grid.SetRow(currentWeekButton, 0);
            Grid.SetColumn(currentWeekButton, 1);
            headerGrid.Children.Add(currentWeekButton);

            var nextWeekButton = new ImageButton
            {
                Source = "simplemenuright.png",
                HeightRequest = 32,
                Padding = new Thickness(4),
                Margin = new Thickness(0, 4, 0, 0),
                BackgroundColor = Color.Transparent
            };
            nextWeekButton.SetBinding(ImageButton.CommandProperty, "NextWeekTappedCommand");
            Grid.SetRow(nextWeekButton, 0);
            Grid.SetColumn(nextWeekButton, 2);
            headerGrid.Children.Add(nextWeekButton);

            var weekProgressLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 4,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(14, 10, 14, 0)
            };
            Grid.SetRow(weekProgressLayout, 0);
            Grid.SetColumn(weekProgressLayout, 3);

            var weekCompleteLabel = new Label
            {
                Style = AppStyle("StylePrimaryLabel"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            weekCompleteLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.WeekComplete", BindingMode.OneWay, source: this));
            weekProgressLayout.Children.Add(weekCompleteLabel);

            var weekProgressBar = new ProgressBar
            {
                ProgressColor = Color.FromRgb(40, 205, 65),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            weekProgressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("BindingContext.WeekCompleteValue", BindingMode.OneWay, source: this));
            weekProgressLayout.Children.Add(weekProgressBar);
            headerGrid.Children.Add(weekProgressLayout);

            var filterButton = new ImageButton
            {
                Source = "icons8filter90.png",
                HeightRequest = 36,
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(0, 0, 8, 0),
                BackgroundColor = Color.Transparent
            };
            filterButton.SetBinding(ImageButton.CommandProperty, "OnFilterCommand");
            Grid.SetRow(filterButton, 0);
            Grid.SetColumn(filterButton, 4);
            headerGrid.Children.Add(filterButton);

            var habitsButton = new ImageButton
            {
                Source = "icons8add96.png",
                HeightRequest = 36,
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            habitsButton.SetBinding(ImageButton.CommandProperty, "OnHabitsCommand");
            Grid.SetRow(habitsButton, 0);
            Grid.SetColumn(habitsButton, 5);
            headerGrid.Children.Add(habitsButton);

            mainGrid.Children.Add(headerGrid);

            var bottomLine = new StackLayout
            {
                HeightRequest = 1,
                Style = AppStyle("StyleSecondaryBgStackLayout")
            };
            Grid.SetRow(bottomLine, 2);
            Grid.SetColumn(bottomLine, 0);
            mainGrid.Children.Add(bottomLine);

            var refreshView = new RefreshView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRow(refreshView, 3);
            Grid.SetColumn(refreshView, 0);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.TwoWay);
            refreshView.SetBinding(RefreshView.CommandProperty, "OnRefreshCommand");

            CollectionViewHabitTodos = new CollectionView
            {
                StyleId = "CollectionViewHabitTodos",
                ItemTemplate = habitTodoSelector,
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            CollectionViewHabitTodos.SetBinding(ItemsView.ItemsSourceProperty, "HabitTodos");

            refreshView.Content = CollectionViewHabitTodos;
            mainGrid.Children.Add(refreshView);

            Content = mainGrid;
        }
    }
}
