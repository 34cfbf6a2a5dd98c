using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SevenDays.Views
{
    public partial class HabitTodoPage
    {
        private sealed partial class dj
        {
            internal object LoadDataTemplate()
            {
                object FindStaticResource(string key)
                {
                    // Providers are searched in the order of parentValues, so the first one
                    // holding the key wins. A provider whose resources were never created is
                    // skipped rather than queried.
                    foreach (var parent in parentValues)
                    {
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                    // The application's dictionary is checked only after every parent has missed.
                    // A key found nowhere throws instead of returning null.
                    if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                        return appValue;
                    throw new KeyNotFoundException($"StaticResource not found for key {key}");
                }

                object FindByName(string name)
                {
                    foreach (var parent in parentValues)
                    {
                        // A parent with no name scope yields null here and the search moves to the
                        // next parent.
                        if (parent is BindableObject bindable && NameScope.GetNameScope(bindable)?.FindByName(name) is object found)
                            return found;
                    }
                    throw new KeyNotFoundException($"Can not find the object referenced by {name}");
                }

                var stackLayout2 = new StackLayout
                {
                    Padding = new Thickness(10.0, 10.0, 12.0, 14.0),
                    Margin = new Thickness(0.0),
                    Spacing = 12.0
                };
                // The root gets its own name scope so each templated card keeps names apart from
                // other instances. Lookups by name still go through parentValues, not this scope.
                NameScope.SetNameScope(stackLayout2, new NameScope());

                var frame = new Frame
                {
                    Style = FindStaticResource("StyleBgFrame") as Style,
                    HasShadow = false,
                    Padding = new Thickness(12.0, 22.0, 12.0, 22.0),
                    CornerRadius = 6f
                };
                // Row and column take effect only if the frame ends up inside a Grid. Its direct
                // parent here is a StackLayout, which ignores them.
                Grid.SetRow(frame, 0);
                Grid.SetColumn(frame, 0);
                // The recognizer has no command or handler attached, so a tap on the card itself
                // does nothing.
                frame.GestureRecognizers.Add(new TapGestureRecognizer { NumberOfTapsRequired = 1 });

                var stackLayout = new StackLayout
                {
                    Margin = new Thickness(0.0),
                    Padding = new Thickness(0.0),
                    Spacing = 14.0
                };

                var label = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The name is resolved against the card's own binding context, unlike the button's
                // command.
                label.SetBinding(Label.TextProperty, "HabitName");
                stackLayout.Children.Add(label);

                var label1 = new Label
                {
                    Text = "Get started by creating your first habit.",
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    FontAttributes = FontAttributes.None,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                stackLayout.Children.Add(label1);

                var stackLayout1 = new StackLayout
                {
                    Margin = new Thickness(0.0, 6.0, 0.0, 0.0),
                    Padding = new Thickness(0.0),
                    Spacing = 2.0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center
                };

                var image = new Image
                {
                    Source = "icons8cyclingmountainbikeskintype396.png",
                    HeightRequest = 48.0
                };
                stackLayout1.Children.Add(image);

                var image1 = new Image();
                // The first source is used in the light theme and the second in the dark theme.
                // Only this picture changes with the theme.
                image1.SetOnAppTheme<ImageSource>(Image.SourceProperty, "icons8walking.gif", "icons8runningskintype296.png");
                image1.HeightRequest = 48.0;
                // This only has an effect when the chosen source is animated, as the light-theme
                // gif is.
                image1.IsAnimationPlaying = true;
                stackLayout1.Children.Add(image1);

                var image2 = new Image
                {
                    Source = "icons8yogaskintype396.png",
                    HeightRequest = 48.0
                };
                stackLayout1.Children.Add(image2);

                stackLayout.Children.Add(stackLayout1);

                var button = new Button
                {
                    BackgroundColor = new Color(0.0, 0.7058823704719543, 1.0, 1.0),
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
                // BindingContext of the named element rather than the card's own context. If the
                // name is missing from every scope in parentValues, FindByName throws while the
                // template is being built.
                button.SetBinding(Button.CommandProperty, new Binding("BindingContext.OnHabitsCommand", source: FindByName("HabitTodosListPage")));
                stackLayout.Children.Add(button);

                frame.Content = stackLayout;
                stackLayout2.Children.Add(frame);
                return stackLayout2;
            }
        }
    }
}
