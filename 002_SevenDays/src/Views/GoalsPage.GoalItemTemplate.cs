/*
 * Builds in code the visual tree for one goal row and returns it as an untyped object. The outer
 * stack carries the tap and right-swipe recognizers. Inside it, a grid pairs a narrow colour
 * stripe with a middle grid: a clipped image frame, then a name above a status dot and label, a
 * target date and a category badge. Styles and converters come from FindResource, which checks the
 * page's resources before the application's. Bindings without a Source resolve against the row's
 * own BindingContext, while the two commands resolve against GoalItemsPage's BindingContext. Each
 * call creates a new, unshared tree.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using Microcharts.Forms;
using Acr.UserDialogs;
using SevenDays.ViewModels;
using SevenDays.Models;

namespace SevenDays.Views
{
	public partial class GoalsPage : ContentPage
	{
		/// <summary>
		/// Looks a key up in the page's own ResourceDictionary first, so a page entry hides an
		/// application entry with the same key.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
				return value;
			// On a miss, TryGetValue sets value to null, so the method returns null when neither
			// dictionary holds the key. The casts at the call sites then pass null through instead
			// of throwing. This line reads Application.Current, which must already exist.
			Application.Current.Resources.TryGetValue(key, out value);
			return value;
		}

		private object LoadGoalItemTemplate()
		{
                StackLayout rowLayout = new StackLayout
                {
                    Padding = new Thickness(8, 1, 10, 1),
                    Margin = new Thickness(4, 4, 8, 0),
                    Style = (Style)FindResource("StyleSecondaryBgStackLayout")
                };

                // A single tap fires the ItemTapped command found on GoalItemsPage's
                // BindingContext. The parameter path "." hands over the row's own BindingContext,
                // which is the item the row shows.
                TapGestureRecognizer _tap = new TapGestureRecognizer();
                _tap.NumberOfTapsRequired = 1;
                _tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding { Source = GoalItemsPage, Path = "BindingContext.ItemTapped" });
                _tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });
                rowLayout.GestureRecognizers.Add(_tap);

                // Only a rightward swipe is recognized, and it calls the ItemDoubleTapped command
                // with the same row item as its parameter.
                SwipeGestureRecognizer _swipe = new SwipeGestureRecognizer();
                _swipe.Direction = SwipeDirection.Right;
                _swipe.SetBinding(SwipeGestureRecognizer.CommandProperty, new Binding { Source = GoalItemsPage, Path = "BindingContext.ItemDoubleTapped" });
                _swipe.SetBinding(SwipeGestureRecognizer.CommandParameterProperty, new Binding { Path = "." });
                rowLayout.GestureRecognizers.Add(_swipe);

                // Both converters are fetched once per call and reused by several bindings below.
                // If a key is missing, the converter is null and those bindings pass the raw value
                // through.
                IValueConverter colourConverter = (IValueConverter)FindResource("ValueToColourConverter");
                IValueConverter imagePaddingConverter = (IValueConverter)FindResource("ImagePaddingConverter");

                Grid gridList = new Grid
                {
                    Style = (Style)FindResource("StylePrimaryBgGridList"),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                gridList.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 is a fixed 5-unit colour stripe, and column 1 takes all the remaining
                // width for the content.
                gridList.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                gridList.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                StackLayout colourStackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The stripe colour comes from ColourID through ValueToColourConverter. The
                // category badge uses the same binding, so the stripe and the badge always show
                // the same colour.
                colourStackLayout.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColourID", converter: colourConverter));
                gridList.Children.Add(colourStackLayout, 0, 0);

                Grid gridMiddle = new Grid
                {
                    Margin = new Thickness(10),
                    RowSpacing = 0,
                    ColumnSpacing = 14
                };

                gridMiddle.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The image column is fixed at 50 units, with 14 units of column spacing before
                // the text column.
                gridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                gridMiddle.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var frame = new Frame
                {
                    CornerRadius = 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    HasShadow = false,
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    IsClippedToBounds = true
                };
                // The frame's height and width both come from ImageUrl through
                // ImagePaddingConverter, the same bindings the image uses. Frame and image
                // therefore share one size, and clipping with CornerRadius 5 rounds the image's
                // corners.
                frame.SetBinding(Frame.HeightRequestProperty, new Binding("ImageUrl", converter: imagePaddingConverter));
                frame.SetBinding(Frame.WidthRequestProperty, new Binding("ImageUrl", converter: imagePaddingConverter));
                var goalImage = new Image
                {
                    StyleId = "ImageGoal",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0)
                };
                // Setting Source to null leaves this binding on the row's BindingContext, the same
                // as the other path-only bindings.
                goalImage.SetBinding(Image.SourceProperty, new Binding { Source = null, Path = "ImageUrl", Mode = BindingMode.Default });
                goalImage.SetBinding(Image.HeightRequestProperty, new Binding("ImageUrl", converter: imagePaddingConverter));
                goalImage.SetBinding(Image.WidthRequestProperty, new Binding("ImageUrl", converter: imagePaddingConverter));

                frame.Content = goalImage;
                gridMiddle.Children.Add(frame, 0, 0);
                StackLayout mainDescStackLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 4,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The goal name stays on one bold line and is cut off with an ellipsis at the end
                // instead of wrapping.
                Label nameLabel = new Label
                {
                    Style = (Style)FindResource("StylePrimaryLabel"),
                    MaxLines = 1,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                mainDescStackLayout.Children.Add(nameLabel);

                Grid gridStatus = new Grid
                {
                    Margin = new Thickness(0, 1, 0, 0),
                    Padding = new Thickness(0),
                    ColumnSpacing = 4
                };

                gridStatus.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The status column is sized to its content, and the badge takes the star column.
                // Because the badge's HorizontalOptions is End, it is pushed to the right edge of
                // the row.
                gridStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                gridStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                StackLayout statusStackLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 4
                };

                StackLayout statusLabelStackLayout = new StackLayout
                {
                    Spacing = 6,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                // A CornerRadius of 4 on an 8 by 8 frame is half its side, which draws a filled
                // circle. The circle's fill comes from StatusColour.
                Frame statusDot = new Frame
                {
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HasShadow = false,
                    HeightRequest = 8,
                    WidthRequest = 8,
                    CornerRadius = 4
                };
                statusDot.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColour"));
                statusLabelStackLayout.Children.Add(statusDot);

                Label statusLabel = new Label
                {
                    Style = (Style)FindResource("StyleSecondaryLabel"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                statusLabel.SetBinding(Label.TextProperty, new Binding("StatusLabel"));
                statusLabelStackLayout.Children.Add(statusLabel);

                statusStackLayout.Children.Add(statusLabelStackLayout);

                StackLayout dateLabelStackLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                // A fixed "Target:" caption sits in the same horizontal stack as the bound
                // DateLabel text, so the two read as one line.
                dateLabelStackLayout.Children.Add(new Label
                {
                    Text = "Target:",
                    Style = (Style)FindResource("StyleSecondaryLabel"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                });

                Label dateLabel = new Label
                {
                    Style = (Style)FindResource("StyleSecondaryLabel"),
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                dateLabel.SetBinding(Label.TextProperty, new Binding("DateLabel"));
                dateLabelStackLayout.Children.Add(dateLabel);

                statusStackLayout.Children.Add(dateLabelStackLayout);

                gridStatus.Children.Add(statusStackLayout, 0, 0);

                // CornerRadius 12 with padding 12, 6 gives a pill-shaped badge. End alignment on
                // both axes pins it to the bottom-right of its cell.
                Frame categoryBadge = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 1),
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    CornerRadius = 12,
                    Padding = new Thickness(12, 6, 12, 6)
                };
                categoryBadge.SetBinding(Frame.BackgroundColorProperty, new Binding("ColourID", converter: colourConverter));
                // A transparent border keeps the badge outline the same colour as its converted
                // background.
                categoryBadge.BorderColor = Color.Transparent;
                Label lblCatName = new Label
                {
                    TextColor = Color.White
                };
                lblCatName.SetBinding(Label.TextProperty, new Binding("GroupName"));
                // The group name is kept to one truncated white line at size 12, so a long name
                // cannot push the badge taller.
                lblCatName.MaxLines = 1;
                lblCatName.LineBreakMode = LineBreakMode.TailTruncation;
                lblCatName.HorizontalOptions = LayoutOptions.Center;
                lblCatName.FontSize = 12;
                lblCatName.Padding = new Thickness(0);
                categoryBadge.Content = lblCatName;
                gridStatus.Children.Add(categoryBadge, 1, 0);

                mainDescStackLayout.Children.Add(gridStatus);

                gridMiddle.Children.Add(mainDescStackLayout, 1, 0);

                // The middle grid goes into column 1, to the right of the stripe in column 0, so
                // both share the single Auto row.
                gridList.Children.Add(gridMiddle, 1, 0);

                // The whole row sits inside rowLayout, so the tap and swipe recognizers added
                // to it cover every part of the row.
                rowLayout.Children.Add(gridList);
                return rowLayout;
        }
    }
}
