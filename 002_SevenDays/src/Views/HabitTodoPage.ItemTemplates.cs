/*
 * Builds in code the two item layouts for the habit to-do list. One is a per-habit card: a colour
 * strip, the habit name, a status row and a group badge. Tapping the card sends the item to a
 * command on the HabitTodosListPage element's view model. The other is the empty-state greeting
 * card, whose button does the same through that element's BindingContext. Both methods look up
 * styles and converters through FindResource, so each resource key must exist in the page's or the
 * application's dictionary.
 */
using SevenDays.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    public partial class HabitTodoPage : ContentPage
    {
        /// <summary>
        /// The page's own dictionary is checked first, so a page resource overrides an application
        /// resource with the same key. A key found in neither falls through to the application
        /// dictionary's indexer, which throws rather than returning null.
        /// </summary>
        private object FindResource(string key)
        {
            // The null check keeps a page without its own dictionary from failing before the
            // application-level lookup is tried.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns a fresh view tree for each list item. Its bindings have no source, so they
        /// resolve against the item's BindingContext: HabitColourID, HabitName, StatusColour,
        /// StatusLabel, AppleHealth and GroupName. The only exception is the tap command. The
        /// nesting is root, then colour frame, then card frame, then grid holding the details
        /// column and the group badge.
        /// </summary>
        private View LoadHabitTodoTemplate()
        {
            var root = new StackLayout
            {
                Padding = new Thickness(8, 1, 8, 1),
                Margin = new Thickness(4, 4, 8, 0),
                Style = (Style)FindResource("StyleSecondaryBgStackLayout"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 40
            };

            // The 5-unit left padding leaves a strip of this frame's bound colour showing beside
            // the card. The card frame inside covers the rest of it.
            var colourFrame = new Frame
            {
                Padding = new Thickness(5, 0, 0, 0),
                HasShadow = false,
                CornerRadius = 0,
                BorderColor = Color.Transparent,
                Margin = new Thickness(0, 0, 3, 0)
            };
            // The badge below uses the same path and converter, so the strip and the badge always
            // show the same colour for a habit.
            colourFrame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("HabitColourID", converter: (IValueConverter)FindResource("ValueToColourConverter")));

            var cardFrame = new Frame
            {
                Padding = new Thickness(6, 3, 6, 3),
                CornerRadius = 0,
                Style = (Style)FindResource("StyleBgFrame"),
                HasShadow = false,
                Opacity = 1
            };

            var tap = new TapGestureRecognizer();
            // The explicit source makes the command come from the HabitTodosListPage element's
            // BindingContext instead of the item, so every card shares the one DoneTappedCommand.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.DoneTappedCommand", source: HabitTodosListPage));
            // The "." path passes the item's own BindingContext as the parameter, which tells the
            // shared command which habit was tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            cardFrame.GestureRecognizers.Add(tap);

            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8)
            };
            Grid.SetRow(grid, 0);
            Grid.SetColumn(grid, 0);
            // One star row and two columns: the star column gives the details all remaining width,
            // and the auto column sizes the group badge to its text.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var details = new StackLayout
            {
                Spacing = 2,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(details, 0);
            Grid.SetColumn(details, 0);

            var nameLabel = new Label
            {
                Style = (Style)FindResource("StylePrimaryLabel"),
                MaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("HabitName"));
            // Set after the style, so this local value overrides any font size the
            // StylePrimaryLabel style sets.
            nameLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            details.Children.Add(nameLabel);

            var statusRow = new StackLayout
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 6,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };

            // An 8 by 8 frame with corner radius 4, half its side, draws as a small filled circle
            // in the bound StatusColour.
            var statusDot = new Frame
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = false,
                HeightRequest = 8,
                WidthRequest = 8,
                CornerRadius = 4
            };
            statusDot.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColour"));
            statusRow.Children.Add(statusDot);

            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusLabel"));
            statusLabel.Style = (Style)FindResource("StyleSecondaryLabel");
            // The micro size keeps the status text smaller than the bold small-size name above it.
            statusLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            statusLabel.Padding = new Thickness(0);
            statusLabel.Margin = new Thickness(0);
            statusLabel.HorizontalOptions = LayoutOptions.Center;
            statusLabel.HorizontalTextAlignment = TextAlignment.Center;
            statusLabel.VerticalTextAlignment = TextAlignment.Center;
            statusRow.Children.Add(statusLabel);

            var healthIcon = new Image
            {
                Source = ImageSource.FromFile("icons8heart96.png"),
                HeightRequest = 8,
                VerticalOptions = LayoutOptions.Center
            };
            // The heart icon takes space in the row only while the item's AppleHealth value is
            // true.
            healthIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppleHealth"));
            statusRow.Children.Add(healthIcon);

            details.Children.Add(statusRow);
            grid.Children.Add(details);

            var groupFrame = new Frame
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                CornerRadius = 12,
                Padding = new Thickness(12, 6, 12, 6)
            };
            Grid.SetRow(groupFrame, 0);
            Grid.SetColumn(groupFrame, 1);
            // The badge sits in column 1 and is end-aligned, so it stays at the right edge however
            // long the name is.
            groupFrame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("HabitColourID", converter: (IValueConverter)FindResource("ValueToColourConverter")));
            groupFrame.BorderColor = Color.Transparent;

            // The label has fixed white text and a 12-point size, and truncates to one line, so a
            // long group name cannot widen the auto column without limit.
            var groupLabel = new Label { TextColor = Color.White };
            groupLabel.SetBinding(Label.TextProperty, new Binding("GroupName"));
            groupLabel.MaxLines = 1;
            groupLabel.LineBreakMode = LineBreakMode.TailTruncation;
            groupLabel.HorizontalOptions = LayoutOptions.Center;
            groupLabel.FontSize = 12;
            groupLabel.Padding = new Thickness(0);
            groupFrame.Content = groupLabel;
            grid.Children.Add(groupFrame);

            // The tree is assembled inside out: grid into the card, card into the colour frame,
            // colour frame into the root. Only the root is returned.
            cardFrame.Content = grid;
            colourFrame.Content = cardFrame;
            root.Children.Add(colourFrame);
            return root;
        }

        /// <summary>
        /// Builds the greeting card shown when no habit exists yet: the "Hello" name row, a hint,
        /// three pictures and the "Create My First Habit" button.
        /// </summary>
        private object LoadNoHabitsCreatedTemplate()
        {
            // Returns object rather than View, so a caller must cast it to use it as a view.
            var root = new StackLayout
            {
                Padding = new Thickness(10.0, 10.0, 12.0, 14.0),
                Margin = new Thickness(0.0),
                Spacing = 12.0
            };

            var frame = new Frame
            {
                Style = FindResource("StyleBgFrame") as Style,
                HasShadow = false,
                Padding = new Thickness(12.0, 22.0, 12.0, 22.0),
                CornerRadius = 6f
            };
            Grid.SetRow(frame, 0);
            Grid.SetColumn(frame, 0);
            frame.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1 });

            var cardContent = new StackLayout
            {
                Margin = new Thickness(0.0),
                Padding = new Thickness(0.0),
                Spacing = 14.0
            };

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The greeting's name text comes from the HabitName property of whatever
            // BindingContext the card receives.
            nameLabel.SetBinding(Label.TextProperty, "HabitName");
            cardContent.Children.Add(nameLabel);

            var hintLabel = new Label
            {
                Text = "Get started by creating your first habit.",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.None,
                HorizontalTextAlignment = TextAlignment.Center
            };
            cardContent.Children.Add(hintLabel);

            var imageRow = new StackLayout
            {
                Margin = new Thickness(0.0, 6.0, 0.0, 0.0),
                Padding = new Thickness(0.0),
                Spacing = 2.0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };

            var cyclingImage = new Image
            {
                Source = "icons8cyclingmountainbikeskintype396.png",
                HeightRequest = 48.0
            };
            imageRow.Children.Add(cyclingImage);

            var themedImage = new Image();
            // The first source applies in the light theme and the second in the dark theme. The
            // light theme gets the walking GIF and the dark theme a static running picture.
            themedImage.SetOnAppTheme<ImageSource>(Image.SourceProperty, "icons8walking.gif", "icons8runningskintype296.png");
            themedImage.HeightRequest = 48.0;
            // The animation flag only has a visible effect when the current source is the GIF,
            // that is, in the light theme.
            themedImage.IsAnimationPlaying = true;
            imageRow.Children.Add(themedImage);

            var yogaImage = new Image
            {
                Source = "icons8yogaskintype396.png",
                HeightRequest = 48.0
            };
            imageRow.Children.Add(yogaImage);

            cardContent.Children.Add(imageRow);

            // The fill colour is fixed in code rather than taken from a resource, so it stays the
            // same blue in both themes.
            var button = new Button
            {
                BackgroundColor = Color.FromRgb(0, 180, 255),
                HeightRequest = 34.0,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0.0, 6.0, 0.0, 3.0),
                Padding = new Thickness(18.0, 0.0, 18.0, 0.0),
                Text = "Create My First Habit"
            };
            // The command lives on the page's view model, so the binding goes through
            // BindingContext of the page rather than the card's own context.
            button.SetBinding(Button.CommandProperty, new Binding("BindingContext.OnHabitsCommand", source: HabitTodosListPage));
            cardContent.Children.Add(button);

            frame.Content = cardContent;
            root.Children.Add(frame);
            return root;
        }
	}
}
