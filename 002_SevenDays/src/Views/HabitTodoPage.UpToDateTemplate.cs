/*
 * Builds, in code, the view shown when the habit to-do list is up to date: a vertical stack
 * holding an icon, a centered message and a bold "Refresh" label. The method returns the stack
 * typed as object, so the caller decides where it appears. Refreshing works only through the tap
 * binding, which finds its command at run time.
 */
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class HabitTodoPage : ContentPage
    {
        private object LoadUpToDateTemplate()
        {
            // A top padding of 50 pushes the content down from the top edge, and a spacing of 12
            // separates the three children.
            var layout = new StackLayout
            {
                Padding = new Thickness(14, 50, 14, 14),
                Margin = new Thickness(0),
                Spacing = 12
            };

            var image = new Image
            {
                Source = ImageSource.FromFile("icons8facebooklike96.png"),
                HeightRequest = 24
            };
            layout.Children.Add(image);

            var messageLabel = new Label
            {
                Text = "You are up to date!",
                FontAttributes = FontAttributes.None
            };
            // The page's own resources are checked first, then the application's; that fallback
            // indexer throws if neither holds the key.
            messageLabel.Style = (Style)(Resources.TryGetValue("StyleSecondaryLabel", out var style)
                ? style
                : Application.Current.Resources["StyleSecondaryLabel"]);
            // A locally set size outranks any FontSize the style supplies.
            messageLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            messageLabel.HorizontalOptions = LayoutOptions.Fill;
            messageLabel.HorizontalTextAlignment = TextAlignment.Center;
            layout.Children.Add(messageLabel);

            var refreshLabel = new Label
            {
                Text = "Refresh",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromRgb(5, 163, 230),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center
            };

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Binds through the page, so the tap runs the page's BindingContext.LoadItemsCommand.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.LoadItemsCommand", source: HabitTodosListPage));
            refreshLabel.GestureRecognizers.Add(tapGesture);
            layout.Children.Add(refreshLabel);

            return layout;
        }
    }
}
