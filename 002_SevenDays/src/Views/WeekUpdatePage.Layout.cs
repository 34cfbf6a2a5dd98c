/*
 * Builds the page's controls in code, stores each named one in its field, registers it in the
 * page's name scope and wires its events, so these fields stay null until InitializeComponent
 * runs.
 */
using Microcharts.Forms;
using SevenDays.CustomElements;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SevenDays.Views
{
    public partial class WeekUpdatePage : ContentPage
    {
        private StackLayout StackLayoutIncrement;
        private StackLayout StackLayoutMetricTracking;
        private Label LabelCurrent;
        private Label LabelGoal;
        private SfCircularProgressBar SFCircProgressCompleted;
        /// <summary>
        /// The add and subtract pairs each share one handler; ClassId "1" marks the hidden ±10
        /// buttons and "0" the single-step ones.
        /// </summary>
        private Button ButtonSubtractIncrement;
        private Button ButtonSubtract;
        private Button ButtonAdd;
        private Button ButtonAddIncrement;
        private Button ButtonDone;
        private Button ButtonHoliday;
        private Button ButtonFailed;
        private Button ButtonReset;
        /// <summary>
        /// Day buttons run from ClassId "2" (Mon, column 0) to "8" (Sun, column 6), so
        /// ButtonMoveDay1 holds Sunday.
        /// </summary>
        private Button ButtonMoveDay1;
        private Button ButtonMoveDay2;
        private Button ButtonMoveDay3;
        private Button ButtonMoveDay4;
        private Button ButtonMoveDay5;
        private Button ButtonMoveDay6;
        private Button ButtonMoveDay7;
        private CustomEntryNoBorder EntryMetric;
        private ImageButton ButtonMetricCharts;
        private ChartView ChartViewProgress;

        private void InitializeComponent()
        {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            void SetName(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            var rootStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgStackLayout"],
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var topLine = new StackLayout
            {
                HeightRequest = 1,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgStackLayout"]
            };
            Grid.SetRow(topLine, 0);
            Grid.SetColumn(topLine, 0);
            rootStack.Children.Add(topLine);

            var scrollView = new ScrollView
            {
                Padding = new Thickness(16),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["StylePrimaryBgScrollView"],
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };

            var mainStack = new StackLayout();

            // Completion ring and increment buttons
            StackLayoutIncrement = new StackLayout
            {
                Margin = new Thickness(0)
            };
            SetName("StackLayoutIncrement", StackLayoutIncrement);

            StackLayoutIncrement.Children.Add(new Label
            {
                Text = "Completed",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = (Style)Application.Current.Resources["StyleSecondaryLabel"],
                Margin = new Thickness(0, 0, 0, 8)
            });

            var gridProgressContent = new Grid
            {
                WidthRequest = 100
            };
            gridProgressContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridProgressContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            LabelCurrent = new Label
            {
                TextColor = Color.FromHex("#2094FA"),
                Margin = new Thickness(0, 0, 0, 0),
                Text = "0",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };
            SetName("LabelCurrent", LabelCurrent);
            gridProgressContent.Children.Add(LabelCurrent);
            Grid.SetRow(LabelCurrent, 0);

            LabelGoal = new Label
            {
                Style = (Style)Application.Current.Resources["StyleSecondaryLabel"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                Text = "Goal: 0"
            };
            SetName("LabelGoal", LabelGoal);
            gridProgressContent.Children.Add(LabelGoal);
            Grid.SetRow(LabelGoal, 1);

            SFCircProgressCompleted = new SfCircularProgressBar
            {
                Margin = new Thickness(0, -20, 0, -20),
                AnimationDuration = 2000,
                Style = (Style)Application.Current.Resources["StyleProgressTrack"],
                HeightRequest = 250,
                WidthRequest = 250,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RangeColors = new RangeColorCollection
                {
                    new RangeColor { Color = Color.FromHex("#787AFF"), Start = 0, End = 20 },
                    new RangeColor { Color = Color.FromHex("#36BBE1"), Start = 20, End = 40 },
                    new RangeColor { Color = Color.FromHex("#28CD41"), Start = 40, End = 60 },
                    new RangeColor { Color = Color.FromHex("#FFDC28"), Start = 60, End = 80 },
                    new RangeColor { Color = Color.FromHex("#E15E0D"), Start = 80, End = 100 }
                },
                Content = gridProgressContent
            };
            SetName("SFCircProgressCompleted", SFCircProgressCompleted);
            StackLayoutIncrement.Children.Add(SFCircProgressCompleted);

            var gridIncrement = new Grid
            {
                ColumnSpacing = 20,
                Margin = new Thickness(0, 10, 0, 6)
            };
            gridIncrement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridIncrement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridIncrement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridIncrement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridIncrement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ButtonSubtractIncrement = new Button
            {
                ClassId = "1",
                IsVisible = false,
                Text = "- 10",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            SetName("ButtonSubtractIncrement", ButtonSubtractIncrement);
            ButtonSubtractIncrement.Clicked += ButtonSubtract_Clicked;
            gridIncrement.Children.Add(ButtonSubtractIncrement);
            Grid.SetRow(ButtonSubtractIncrement, 0);
            Grid.SetColumn(ButtonSubtractIncrement, 0);

            ButtonSubtract = new Button
            {
                ClassId = "0",
                Text = "-",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            SetName("ButtonSubtract", ButtonSubtract);
            ButtonSubtract.Clicked += ButtonSubtract_Clicked;
            gridIncrement.Children.Add(ButtonSubtract);
            Grid.SetRow(ButtonSubtract, 0);
            Grid.SetColumn(ButtonSubtract, 1);

            ButtonAdd = new Button
            {
                ClassId = "0",
                Text = "+",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                BackgroundColor = Color.FromHex("#28CD41"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            SetName("ButtonAdd", ButtonAdd);
            ButtonAdd.Clicked += ButtonAdd_Clicked;
            gridIncrement.Children.Add(ButtonAdd);
            Grid.SetRow(ButtonAdd, 0);
            Grid.SetColumn(ButtonAdd, 2);

            ButtonAddIncrement = new Button
            {
                ClassId = "1",
                IsVisible = false,
                Text = "+ 10",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = Color.FromHex("#28CD41"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            SetName("ButtonAddIncrement", ButtonAddIncrement);
            ButtonAddIncrement.Clicked += ButtonAdd_Clicked;
            gridIncrement.Children.Add(ButtonAddIncrement);
            Grid.SetRow(ButtonAddIncrement, 0);
            Grid.SetColumn(ButtonAddIncrement, 3);

            StackLayoutIncrement.Children.Add(gridIncrement);

            StackLayoutIncrement.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgBoxView"],
                Margin = new Thickness(0, 6, 0, 10)
            });

            mainStack.Children.Add(StackLayoutIncrement);

            // Day selection
            mainStack.Children.Add(new Label
            {
                Text = "Move to...",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = (Style)Application.Current.Resources["StyleSecondaryLabel"],
                Margin = new Thickness(0, 0, 0, 8)
            });

            var gridMoveDays = new Grid
            {
                Margin = new Thickness(0, 0, 0, 4)
            };
            gridMoveDays.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            for (int i = 0; i < 7; i++)
            {
                gridMoveDays.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            Button CreateDayButton(string name, string classId, int column, string text)
            {
                var button = new Button
                {
                    ClassId = classId,
                    Text = text,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    HeightRequest = 40,
                    WidthRequest = 40,
                    CornerRadius = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                SetName(name, button);
                button.Clicked += ButtonMove_Clicked;
                gridMoveDays.Children.Add(button);
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, column);
                return button;
            }

            ButtonMoveDay2 = CreateDayButton("ButtonMoveDay2", "2", 0, "Mon");
            ButtonMoveDay3 = CreateDayButton("ButtonMoveDay3", "3", 1, "Tue");
            ButtonMoveDay4 = CreateDayButton("ButtonMoveDay4", "4", 2, "Wed");
            ButtonMoveDay5 = CreateDayButton("ButtonMoveDay5", "5", 3, "Thu");
            ButtonMoveDay6 = CreateDayButton("ButtonMoveDay6", "6", 4, "Fri");
            ButtonMoveDay7 = CreateDayButton("ButtonMoveDay7", "7", 5, "Sat");
            ButtonMoveDay1 = CreateDayButton("ButtonMoveDay1", "8", 6, "Sun");

            mainStack.Children.Add(gridMoveDays);

            // Metric tracking
            StackLayoutMetricTracking = new StackLayout
            {
                IsVisible = false
            };
            SetName("StackLayoutMetricTracking", StackLayoutMetricTracking);

            StackLayoutMetricTracking.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgBoxView"],
                Margin = new Thickness(0, 4, 0, 10)
            });

            StackLayoutMetricTracking.Children.Add(new Label
            {
                Text = "Metric Tracking",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = (Style)Application.Current.Resources["StyleSecondaryLabel"],
                Margin = new Thickness(0, 0, 0, 0)
            });

            var gridMetric = new Grid
            {
                Margin = new Thickness(0, 0, 0, 4),
                ColumnSpacing = 10
            };
            gridMetric.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridMetric.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridMetric.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridMetric.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var imageStatistics = new Image
            {
                Source = "icons8statistics96.png",
                HeightRequest = 30
            };
            gridMetric.Children.Add(imageStatistics);
            Grid.SetRow(imageStatistics, 0);
            Grid.SetColumn(imageStatistics, 0);

            EntryMetric = new CustomEntryNoBorder
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                Style = (Style)Application.Current.Resources["StyleCustEntryNoBord"]
            };
            SetName("EntryMetric", EntryMetric);
            EntryMetric.TextChanged += EntryMetric_TextChanged;
            gridMetric.Children.Add(EntryMetric);
            Grid.SetRow(EntryMetric, 0);
            Grid.SetColumn(EntryMetric, 1);

            ButtonMetricCharts = new ImageButton
            {
                Margin = new Thickness(0, 0, 4, 0),
                Source = "icons8barchartbutton96.png",
                HeightRequest = 40,
                WidthRequest = 40,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            SetName("ButtonMetricCharts", ButtonMetricCharts);
            ButtonMetricCharts.Clicked += ButtonMetricCharts_Clicked;
            gridMetric.Children.Add(ButtonMetricCharts);
            Grid.SetRow(ButtonMetricCharts, 0);
            Grid.SetColumn(ButtonMetricCharts, 2);

            StackLayoutMetricTracking.Children.Add(gridMetric);
            mainStack.Children.Add(StackLayoutMetricTracking);

            // Actions
            mainStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgBoxView"],
                Margin = new Thickness(0, 4, 0, 10)
            });

            mainStack.Children.Add(new Label
            {
                Text = "Actions",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = (Style)Application.Current.Resources["StyleSecondaryLabel"],
                Margin = new Thickness(0, 0, 0, 6)
            });

            ButtonDone = new Button
            {
                BackgroundColor = Color.FromHex("#28CD41"),
                Margin = new Thickness(0, 4, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            SetName("ButtonDone", ButtonDone);
            ButtonDone.Clicked += ButtonDone_Clicked;
            mainStack.Children.Add(ButtonDone);

            var stackLayoutActions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };

            ButtonHoliday = new Button
            {
                Text = "Holiday",
                BackgroundColor = Color.FromHex("#FF375F"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            SetName("ButtonHoliday", ButtonHoliday);
            ButtonHoliday.Clicked += ButtonHoliday_Clicked;
            stackLayoutActions.Children.Add(ButtonHoliday);

            ButtonFailed = new Button
            {
                Text = "Failed",
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontAttributes = FontAttributes.Bold
            };
            SetName("ButtonFailed", ButtonFailed);
            ButtonFailed.Clicked += ButtonFailed_Clicked;
            stackLayoutActions.Children.Add(ButtonFailed);

            mainStack.Children.Add(stackLayoutActions);

            ButtonReset = new Button
            {
                IsVisible = false,
                BackgroundColor = Color.Gray,
                Text = "Reset to Pending",
                Margin = new Thickness(0, 10, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            SetName("ButtonReset", ButtonReset);
            ButtonReset.Clicked += ButtonReset_Clicked;
            mainStack.Children.Add(ButtonReset);

            // History chart
            mainStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgBoxView"],
                Margin = new Thickness(0, 8, 0, 10)
            });

            mainStack.Children.Add(new Label
            {
                Text = "Last 10 Weeks",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = (Style)Application.Current.Resources["StyleSecondaryLabel"],
                Margin = new Thickness(0, 0, 0, 6)
            });

            ChartViewProgress = new ChartView
            {
                Margin = new Thickness(0, 4, 0, 0),
                HeightRequest = 240,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SetName("ChartViewProgress", ChartViewProgress);
            Grid.SetRow(ChartViewProgress, 2);
            Grid.SetColumn(ChartViewProgress, 0);
            mainStack.Children.Add(ChartViewProgress);

            mainStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Style = (Style)Application.Current.Resources["StyleSecondaryBgBoxView"],
                Margin = new Thickness(0, 10, 0, 10)
            });

            scrollView.Content = mainStack;
            rootStack.Children.Add(scrollView);

            Content = rootStack;
        }
    }
}
