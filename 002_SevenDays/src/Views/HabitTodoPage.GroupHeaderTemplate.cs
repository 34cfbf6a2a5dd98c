/*
 * Builds in code a one-row header layout: title and date labels on the left, a progress bar in a
 * fixed 100-unit middle column, and a completion label in a 50-unit right column. Each element
 * binds by property name to HabitTodoDisplayModel, so the binding context the header receives must
 * expose those header properties. Styles come from FindHeaderStyle, which checks the page's
 * resources before the application's.
 */
using SevenDays.Models;
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class HabitTodoPage : ContentPage
    {
        private object LoadGroupHeaderTemplate()
        {
            var header = new Grid();
            header.HorizontalOptions = LayoutOptions.FillAndExpand;
            header.VerticalOptions = LayoutOptions.FillAndExpand;
            header.Style = FindHeaderStyle("StyleSecondaryBgGrid");
            header.Padding = new Thickness(8, 4, 9, 4);
            // The bottom margin of 5 leaves a gap between this header and the content below it.
            header.Margin = new Thickness(0, 0, 0, 5);

            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The star column takes whatever width remains after the fixed 100 and 50 columns, so
            // long titles are squeezed rather than pushing the progress bar off screen.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var headerStackLayout = new StackLayout();
            Grid.SetRow(headerStackLayout, 0);
            Grid.SetColumn(headerStackLayout, 0);
            headerStackLayout.Orientation = StackOrientation.Horizontal;
            headerStackLayout.Spacing = 4.0;

            var headerTitleLabel = new Label();
            // The path is resolved against the binding context at runtime; nameof keeps it in step
            // if the model property is renamed.
            headerTitleLabel.SetBinding(Label.TextProperty, nameof(HabitTodoDisplayModel.HeaderName));
            // A locally set value such as this size overrides a matching setter in the style,
            // whichever is assigned first.
            headerTitleLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            headerTitleLabel.Style = FindHeaderStyle("StyleGroupHeaderLabel");
            headerTitleLabel.FontAttributes = FontAttributes.Bold;
            headerTitleLabel.VerticalOptions = LayoutOptions.Center;
            headerTitleLabel.VerticalTextAlignment = TextAlignment.Center;
            headerStackLayout.Children.Add(headerTitleLabel);

            var headerDateLabel = new Label();
            headerDateLabel.SetBinding(Label.TextProperty, nameof(HabitTodoDisplayModel.HeaderDateLabel));
            headerDateLabel.VerticalOptions = LayoutOptions.Center;
            headerDateLabel.VerticalTextAlignment = TextAlignment.Center;
            headerDateLabel.FontSize = 12;
            headerDateLabel.Style = FindHeaderStyle("StyleGroupHeaderSecondaryLabel");
            headerDateLabel.HorizontalOptions = LayoutOptions.Start;
            headerStackLayout.Children.Add(headerDateLabel);

            header.Children.Add(headerStackLayout);

            var headerProgressbar = new ProgressBar();
            Grid.SetRow(headerProgressbar, 0);
            Grid.SetColumn(headerProgressbar, 1);
            headerProgressbar.ProgressColor = Color.FromRgb(40, 205, 65);
            // Progress runs from 0 to 1, so the bound value must be a fraction, such as 0.4 for 40
            // percent; out-of-range values are clamped, so 40 would show a full bar.
            headerProgressbar.SetBinding(ProgressBar.ProgressProperty, nameof(HabitTodoDisplayModel.HeaderCompletePercentage));
            headerProgressbar.VerticalOptions = LayoutOptions.Center;
            header.Children.Add(headerProgressbar);

            var headerCompleteLabel = new Label();
            Grid.SetRow(headerCompleteLabel, 0);
            Grid.SetColumn(headerCompleteLabel, 2);
            headerCompleteLabel.VerticalOptions = LayoutOptions.Center;
            headerCompleteLabel.VerticalTextAlignment = TextAlignment.Center;
            headerCompleteLabel.SetBinding(Label.TextProperty, nameof(HabitTodoDisplayModel.HeaderCompleteLabel));
            headerCompleteLabel.FontSize = 12;
            headerCompleteLabel.Style = FindHeaderStyle("StyleGroupHeaderSecondaryLabel");
            // End aligns the text to the right edge of the 50-unit column.
            headerCompleteLabel.HorizontalOptions = LayoutOptions.End;
            header.Children.Add(headerCompleteLabel);

            return header;
        }

        /// <summary>
        /// The page's own dictionary wins over an application style with the same key. A key
        /// missing from both throws KeyNotFoundException, and a non-Style value throws
        /// InvalidCastException.
        /// </summary>
        private Style FindHeaderStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}
