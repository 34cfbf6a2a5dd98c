/*
 * Builds the template used for group headers on the goals page. Each header is a one-row grid with
 * the group name and year text on the left, a progress bar in the middle and a completion label on
 * the right. All three parts bind by name to header properties of GoalsDisplayModel, so the
 * header's binding context must supply them.
 */
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.Views
{
	public partial class GoalsPage : ContentPage
	{
		#region Methods

		DataTemplate CreateGroupHeaderTemplate()
		{
			// The factory lambda runs for each header created, so every header gets its own grid
			// and controls rather than sharing one instance.
			return new DataTemplate(() => {
				var grid = new Grid {Style = (Style)FindResource("StyleSecondaryBgGrid"), HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 5), Padding = new Thickness(8, 4, 9, 4) };
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// The star column takes whatever width is left after the fixed 100 and 50 unit
				// columns that follow.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

				//Group Header name and Years, on the left
				var groupNameAndYearsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 };
				// Styles come from the page's resources or, failing that, the application's.
				var groupNameLabel = new Label { Style = (Style)FindResource("StyleGroupHeaderLabel"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center};
				// Using nameof keeps the binding path matched to the property name if it is
				// renamed.
				groupNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(GoalsDisplayModel.HeaderGroupName)));
				var groupYearsLabel = new Label { Style = (Style)FindResource("StyleGroupHeaderSecondaryLabel"), FontSize = 12, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center};
				groupYearsLabel.SetBinding(Label.TextProperty, new Binding(nameof(GoalsDisplayModel.HeaderYearLabel)));
				groupNameAndYearsLayout.Children.Add(groupNameLabel);
				groupNameAndYearsLayout.Children.Add(groupYearsLabel);
				grid.Children.Add(groupNameAndYearsLayout, 0, 0);

				//Progress bar, in the middle
				var progressBar = new ProgressBar { ProgressColor = Color.FromRgba(40, 205, 65, 255), VerticalOptions = LayoutOptions.Center };
				// ProgressBar clamps Progress to the range 0 to 1, so a value of 0.5 fills half of
				// the 100 unit column, while a value of 50 shows as full.
				progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding(nameof(GoalsDisplayModel.HeaderCompletePercentage)));
				grid.Children.Add(progressBar, 1, 0);


				// End alignment pushes the text to the right edge of the 50 unit last column.
				var groupCompleteLabel = new Label { FontSize = 12, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center, Style = (Style)FindResource("StyleGroupHeaderSecondaryLabel")};
				groupCompleteLabel.SetBinding(Label.TextProperty, new Binding(nameof(GoalsDisplayModel.HeaderCompleteLabel)));
				grid.Children.Add(groupCompleteLabel, 2, 0);

				return grid;
			});
		}
		#endregion

	}

}
