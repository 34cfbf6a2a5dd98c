/*
 * Builds the Friends page's whole view tree in code: a four-row grid holds a separator, a toolbar
 * with connect, filter and chats buttons, a second separator, and a pull-to-refresh list of
 * FriendsStats. When that list is empty it shows a connect card and a privacy card instead.
 * InitializeComponent adds the converters and the row template to the page's Resources, and points
 * FriendsItemsPage at the page. LoadFriendItemTemplate then runs for each created row, reads those
 * converters back and binds its commands through FriendsItemsPage. AddFriendFigure builds the
 * repeated value-and-caption columns, and every style lookup goes through FindStyle.
 */
using Xamarin.Forms;

using SevenDays.Converters;

namespace SevenDays.Views
{
    public partial class FriendsPage : ContentPage
    {
        /// <summary>
        /// Set to this page in InitializeComponent and used as the Source of row bindings whose
        /// paths start with BindingContext.
        /// </summary>
        private FriendsPage FriendsItemsPage;
        private CollectionView CollectionViewFriends;

        /// <summary>
        /// Must run once, before any row is created: ResourceDictionary.Add throws on a key that is
        /// already present, and LoadFriendItemTemplate reads the converters back by key. The page
        /// grid's rows are 1, Auto, 1 and Star, so the toolbar takes its 40-unit row plus 6 + 6 of
        /// vertical padding, 52 in all, and the list fills whatever height remains.
        /// </summary>
        private void InitializeComponent()
        {
            FriendsItemsPage = this;

            Title = "Friends";

            // Resources
            Resources.Add("ValueToColourConverter", new ValueToColourConverter());
            Resources.Add("DateIsNullNegativeConverter", new DateIsNullNegativeConverter());
            Resources.Add("StringIsNullNegativeConverter", new StringIsNullNegativeConverter());
            Resources.Add("ImagePaddingConverter", new ImagePaddingConverter());

            DataTemplate friendItemTemplate = new DataTemplate(LoadFriendItemTemplate);
            Resources.Add("FriendItemTemplate", friendItemTemplate);

            // Page Grid
            Grid pageGrid = new Grid
            {
                Style = FindStyle("StyleSecondaryBgStackLayout"),
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Top Separator
            StackLayout topSeparator = new StackLayout
            {
                HeightRequest = 1,
                Style = FindStyle("StyleSecondaryBgStackLayout")
            };
            Grid.SetRow(topSeparator, 0);
            Grid.SetColumn(topSeparator, 0);
            pageGrid.Children.Add(topSeparator);

            // Toolbar
            Grid toolbarGrid = new Grid
            {
                Padding = new Thickness(8, 6, 8, 6),
                Style = FindStyle("StylePrimaryBgGrid"),
                RowSpacing = 0,
                ColumnSpacing = 4
            };
            Grid.SetRow(toolbarGrid, 1);
            Grid.SetColumn(toolbarGrid, 0);
            toolbarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            ImageButton connectButton = new ImageButton
            {
                Source = "icons8addperson100.png",
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 38,
                Padding = new Thickness(4, 1, 4, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            connectButton.SetBinding(ImageButton.CommandProperty, "OnConnectCommand");
            Grid.SetRow(connectButton, 0);
            Grid.SetColumn(connectButton, 0);
            toolbarGrid.Children.Add(connectButton);

            ImageButton filterButton = new ImageButton
            {
                Source = "icons8filter90.png",
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 36,
                Padding = new Thickness(4, 2, 4, 2),
                Margin = new Thickness(0, 0, 1, 0),
                BackgroundColor = Color.Transparent
            };
            filterButton.SetBinding(ImageButton.CommandProperty, "OnFilterCommand");
            Grid.SetRow(filterButton, 0);
            Grid.SetColumn(filterButton, 1);
            toolbarGrid.Children.Add(filterButton);

            ImageButton chatsButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 38,
                Padding = new Thickness(4, 0, 4, 1),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            chatsButton.SetBinding(ImageButton.CommandProperty, "OnChatsCommand");
            chatsButton.SetBinding(ImageButton.SourceProperty, "MessageIcon");
            Grid.SetRow(chatsButton, 0);
            Grid.SetColumn(chatsButton, 2);
            toolbarGrid.Children.Add(chatsButton);

            pageGrid.Children.Add(toolbarGrid);

            // Bottom Separator
            StackLayout bottomSeparator = new StackLayout
            {
                HeightRequest = 1,
                Style = FindStyle("StyleSecondaryBgStackLayout")
            };
            Grid.SetRow(bottomSeparator, 2);
            Grid.SetColumn(bottomSeparator, 0);
            pageGrid.Children.Add(bottomSeparator);

            // Friends List
            RefreshView refreshView = new RefreshView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 8, 0, 0)
            };
            Grid.SetRow(refreshView, 3);
            Grid.SetColumn(refreshView, 0);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);
            refreshView.SetBinding(RefreshView.CommandProperty, "OnRefreshCommand");

            CollectionView collectionView = new CollectionView
            {
                ItemTemplate = friendItemTemplate,
                SelectionMode = SelectionMode.None,
                Margin = new Thickness(0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "FriendsStats");
            CollectionViewFriends = collectionView;

            // Empty View
            StackLayout emptyView = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            emptyView.SetBinding(VisualElement.IsVisibleProperty, "NoFriendsMessageVisible");

            // Connect Card
            StackLayout connectCard = new StackLayout
            {
                Padding = new Thickness(10, 2, 12, 0),
                Margin = new Thickness(0)
            };
            TapGestureRecognizer connectTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            connectTap.SetBinding(TapGestureRecognizer.CommandProperty, "OnConnectCommand");
            connectCard.GestureRecognizers.Add(connectTap);

            Frame connectFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 6,
                Padding = new Thickness(18, 22, 18, 22),
                Style = FindStyle("StyleBgFrame")
            };

            StackLayout connectContent = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            connectContent.Children.Add(new Label
            {
                Text = "Connect with Friends",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Style = FindStyle("StylePrimaryLabel"),
                HorizontalOptions = LayoutOptions.Center
            });

            connectContent.Children.Add(new Label
            {
                Margin = new Thickness(0, 4, 0, 0),
                Text = "Sharing your progress with friends is more enjoyable, increases motivation, and makes you more likely to be successful in the long-term.",
                LineHeight = 1.5,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = FindStyle("StylePrimaryLabel"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });

            StackLayout avatars = new StackLayout
            {
                Padding = new Thickness(12, 18, 12, 2),
                Spacing = 12,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            avatars.Children.Add(new Image { Source = "icons8kimkardashian96.png", HeightRequest = 44 });
            avatars.Children.Add(new Image { Source = "icons8neymar96.png", HeightRequest = 44 });
            avatars.Children.Add(new Image { Source = "icons8taylorswift96.png", HeightRequest = 44 });
            avatars.Children.Add(new Image { Source = "icons8rocky96.png", HeightRequest = 44 });
            avatars.Children.Add(new Image { Source = "icons8boliviangirl96.png", HeightRequest = 44 });
            connectContent.Children.Add(avatars);

            connectFrame.Content = connectContent;
            connectCard.Children.Add(connectFrame);
            emptyView.Children.Add(connectCard);

            // Privacy Card
            StackLayout privacyCard = new StackLayout
            {
                Padding = new Thickness(10, 6, 12, 0),
                Margin = new Thickness(0)
            };

            Frame privacyFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 6,
                Padding = new Thickness(18),
                Style = FindStyle("StyleBgFrame")
            };

            StackLayout privacyContent = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            privacyContent.Children.Add(new Label
            {
                Text = "What will my friends see?",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Style = FindStyle("StylePrimaryLabel"),
                HorizontalOptions = LayoutOptions.Center
            });

            privacyContent.Children.Add(new Label
            {
                Margin = new Thickness(0, 4, 0, 6),
                Text = "Your friends will only see an overview of your progress. Your friends will not see your individual habits.",
                LineHeight = 1.5,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Style = FindStyle("StylePrimaryLabel"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            });

            privacyFrame.Content = privacyContent;
            privacyCard.Children.Add(privacyFrame);
            emptyView.Children.Add(privacyCard);

            collectionView.EmptyView = emptyView;
            collectionView.GroupFooterTemplate = new DataTemplate(LoadFriendsFooterTemplate);

            refreshView.Content = collectionView;
            pageGrid.Children.Add(refreshView);

            Content = pageGrid;
        }

        /// <summary>
        /// Builds one friend row for the list DataTemplate. The commands live on the page's view
        /// model, so they bind through FriendsItemsPage; the row's own context (a
        /// FriendsStatsModel) supplies everything else and the command parameter.
        /// </summary>
        private object LoadFriendItemTemplate()
        {
            // The indexer throws if a key is absent, so this works only after InitializeComponent
            // has added the converters; every row shares the same converter instances.
            IValueConverter colourConverter = (IValueConverter)Resources["ValueToColourConverter"];
            IValueConverter stringConverter = (IValueConverter)Resources["StringIsNullNegativeConverter"];
            IValueConverter imagePaddingConverter = (IValueConverter)Resources["ImagePaddingConverter"];

            StackLayout rowLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 12, 6),
                Margin = new Thickness(0)
            };
            TapGestureRecognizer rowTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            rowTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = FriendsItemsPage, Path = "BindingContext.ItemTapped" });
            // Path "." binds to the row's current BindingContext, so the parameter follows the
            // item whenever that context changes.
            rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });
            rowLayout.GestureRecognizers.Add(rowTap);

            Frame rowFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 6,
                Padding = new Thickness(12, 10, 8, 10),
                Style = FindStyle("StyleBgFrame")
            };

            Grid rowGrid = new Grid
            {
                RowSpacing = 2,
                ColumnSpacing = 10
            };
            // Two auto rows hold the name line over the detail line; of the six columns, 0 is the
            // picture, 1 (Star) takes the leftover width, 2 to 4 are the figures and 5 is the
            // message button.
            rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rowGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Profile picture, clipped to a circle
            Frame imageFrame = new Frame
            {
                CornerRadius = 22,
                Padding = new Thickness(0),
                HasShadow = false,
                IsClippedToBounds = true,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            // Width and height get the same converted ProfileImage value, keeping the frame
            // square; with CornerRadius 22 it is a full circle when that value is 44.
            imageFrame.SetBinding(VisualElement.HeightRequestProperty, new Binding("ProfileImage", converter: imagePaddingConverter));
            imageFrame.SetBinding(VisualElement.WidthRequestProperty, new Binding("ProfileImage", converter: imagePaddingConverter));
            Image profileImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            profileImage.SetBinding(Image.SourceProperty, "ProfileImage");
            imageFrame.Content = profileImage;
            Grid.SetRow(imageFrame, 0);
            // Spanning both rows centres the picture beside the name and detail lines.
            Grid.SetRowSpan(imageFrame, 2);
            Grid.SetColumn(imageFrame, 0);
            rowGrid.Children.Add(imageFrame);

            // Name, led by the rank on the user's own row
            StackLayout nameLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                VerticalOptions = LayoutOptions.End
            };
            Label rankLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Style = FindStyle("StylePrimaryLabel")
            };
            rankLabel.SetBinding(Label.TextProperty, "FriendsRank");
            // Visibility comes from the same FriendsRank value through the string converter, so
            // the label can be hidden while its text binding stays in place.
            rankLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FriendsRank", converter: stringConverter));
            nameLayout.Children.Add(rankLabel);
            Label nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = FindStyle("StylePrimaryLabel")
            };
            // One line with tail truncation keeps a long name inside the Star column instead of
            // wrapping or widening the row.
            nameLabel.SetBinding(Label.TextProperty, "Name");
            nameLayout.Children.Add(nameLabel);
            // The name aligns to the bottom of row 0 and the detail line to the top of row 1, so
            // both lines sit together around the row's middle.
            Grid.SetRow(nameLayout, 0);
            Grid.SetColumn(nameLayout, 1);
            rowGrid.Children.Add(nameLayout);

            // Last action (coloured dot and time) and the group badge
            StackLayout detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 6,
                VerticalOptions = LayoutOptions.Start
            };
            // An 8 by 8 frame with CornerRadius 4, half its side, draws a round dot.
            Frame actionDot = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                HeightRequest = 8,
                WidthRequest = 8,
                CornerRadius = 4,
                VerticalOptions = LayoutOptions.Center
            };
            actionDot.SetBinding(VisualElement.BackgroundColorProperty, "LastActionColour");
            detailLayout.Children.Add(actionDot);
            Label actionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                MaxLines = 1,
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("StylePrimaryLabel")
            };
            actionLabel.SetBinding(Label.TextProperty, "LastActionDaysAgo");
            detailLayout.Children.Add(actionLabel);
            Frame groupBadge = new Frame
            {
                Padding = new Thickness(6, 1, 6, 1),
                HasShadow = false,
                CornerRadius = 8,
                VerticalOptions = LayoutOptions.Center
            };
            // The badge colour is derived from GroupColourID by the colour converter, and the
            // label on it is fixed white.
            groupBadge.SetBinding(VisualElement.BackgroundColorProperty, new Binding("GroupColourID", converter: colourConverter));
            Label groupLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = Color.White,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            groupLabel.SetBinding(Label.TextProperty, "GroupName");
            groupBadge.Content = groupLabel;
            detailLayout.Children.Add(groupBadge);
            Grid.SetRow(detailLayout, 1);
            Grid.SetColumn(detailLayout, 1);
            rowGrid.Children.Add(detailLayout);

            // Figures: this week's %, the day streak and the joint (team) day streak
            AddFriendFigure(rowGrid, 2, "WeekCompleteText", "Week");
            AddFriendFigure(rowGrid, 3, "DayStreak", "Streak");
            // Only the joint figure's layout is kept, so its visibility can follow
            // FriendButtonsEnabled; the week and streak figures show on every row.
            StackLayout jointFigure = AddFriendFigure(rowGrid, 4, "TeamDayStreak", "Joint");
            jointFigure.SetBinding(VisualElement.IsVisibleProperty, "FriendButtonsEnabled");

            // Motivational message, only on a friend's row
            ImageButton messageButton = new ImageButton
            {
                Source = "icons8send96.png",
                HeightRequest = 28,
                WidthRequest = 28,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center
            };
            messageButton.SetBinding(ImageButton.CommandProperty, new Binding { Source = FriendsItemsPage, Path = "BindingContext.OnMessageCommand" });
            messageButton.SetBinding(ImageButton.CommandParameterProperty, new Binding { Path = "." });
            // Shares the FriendButtonsEnabled flag with the joint figure, so both appear and hide
            // together.
            messageButton.SetBinding(VisualElement.IsVisibleProperty, "FriendButtonsEnabled");
            Grid.SetRow(messageButton, 0);
            Grid.SetRowSpan(messageButton, 2);
            Grid.SetColumn(messageButton, 5);
            rowGrid.Children.Add(messageButton);

            rowFrame.Content = rowGrid;
            rowLayout.Children.Add(rowFrame);
            return rowLayout;
        }

        /// <summary>
        /// A bold value over a small caption, spanning both rows of the friend row's grid.
        /// </summary>
        private StackLayout AddFriendFigure(Grid rowGrid, int column, string path, string caption)
        {
            StackLayout figure = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            Label valueLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Style = FindStyle("StylePrimaryLabel")
            };
            // Only the value is bound, to the given path on the row's item; the caption is fixed
            // text.
            valueLabel.SetBinding(Label.TextProperty, path);
            figure.Children.Add(valueLabel);
            figure.Children.Add(new Label
            {
                Text = caption,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                Style = FindStyle("StylePrimaryLabel")
            });
            Grid.SetRow(figure, 0);
            Grid.SetRowSpan(figure, 2);
            Grid.SetColumn(figure, column);
            rowGrid.Children.Add(figure);
            // Returned so the caller can add bindings, as the joint column does for its
            // visibility.
            return figure;
        }

        /// <summary>
        /// The list is not grouped, so the footer never shows; it is the empty zero-height view.
        /// </summary>
        private object LoadFriendsFooterTemplate()
        {
            return CreateEmptyTemplate().CreateContent();
        }

        private Style FindStyle(string key)
        {
            // Looks in the page's own Resources first, then the application's. A key that holds
            // something other than a Style gives null from the as-cast rather than an exception.
            // InitializeComponent puts only converters and the row template in the page Resources,
            // so keys such as StyleBgFrame are found only if the application defines them.
            if (Resources.TryGetValue(key, out object value))
            {
                return value as Style;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            // Null when neither dictionary has the key; a null Style leaves the element's default
            // look.
            return null;
        }
    }
}
