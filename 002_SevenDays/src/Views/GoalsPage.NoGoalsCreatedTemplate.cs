/*
 * Builds, in code, a card prompting the user to create a first goal, and returns it wrapped in a
 * padded StackLayout. A bold label shows the inherited binding context's Name, a fixed hint line
 * follows, then a row of three images whose middle one changes with the app theme. The button's
 * command is bound to the view model of the GoalItemsPage element rather than to the card's own
 * context. The frame's style comes from the page resources or, failing that, from the application
 * resources.
 */
using Xamarin.Forms;

namespace SevenDays.Views
{
    public partial class GoalsPage : ContentPage
    {
        /// <summary>
        /// Each call builds a new, separate view tree, so no views are shared between the cards it
        /// returns.
        /// </summary>
        object LoadNoGoalsCreatedTemplate()
        {
            // The page's own dictionary is tried first so that a page-level StyleBgFrame overrides
            // the app-wide one; the application lookup is the last fallback and has no default of
            // its own.
            object frameStyle;
            if (!Resources.TryGetValue("StyleBgFrame", out frameStyle))
                frameStyle = Application.Current.Resources["StyleBgFrame"];

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            // The path "Name" is resolved against whatever BindingContext the card inherits, so
            // the label stays blank until that context supplies a Name.
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var themedImage = new Image
            {
                HeightRequest = 48,
                IsAnimationPlaying = true
            };
            // SetOnAppTheme takes the light value first and the dark value second: the animated
            // gif shows in light theme and mission.png in dark; IsAnimationPlaying only affects
            // the gif.
            themedImage.SetOnAppTheme<ImageSource>(Image.SourceProperty, "icons8pullups.gif", "mission.png");

            var newGoalButton = new Button
            {
                BackgroundColor = Color.FromRgb(0, 180, 255),
                HeightRequest = 34,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 6, 0, 3),
                Padding = new Thickness(18, 0, 18, 0),
                Text = "Create My First Goal"
            };
            // The command lives on the view model of the element named "GoalItemsPage", not on
            // this card's own binding context, so the binding sets that element as source and
            // walks through its BindingContext.
            newGoalButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.OnNewGoalCommand", source: GoalItemsPage));

            // The resource found above is cast to Style here, so a StyleBgFrame entry of any other
            // type throws at this point.
            var frame = new Frame
            {
                Style = (Style)frameStyle,
                HasShadow = false,
                Padding = new Thickness(12, 22, 12, 22),
                CornerRadius = 6,
                GestureRecognizers = {
                    new TapGestureRecognizer{NumberOfTapsRequired=1}
                },
                Content = new StackLayout
                {
                    Margin = 0,
                    Padding = 0,
                    Spacing = 14,
                    Children =
                    {
                        nameLabel,

                        new Label
                        {
                            Text ="Get started by creating your first goal.",
                            FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                            FontAttributes=FontAttributes.None,
                            HorizontalTextAlignment=TextAlignment.Center,
                        },

                        new StackLayout
                        {
                            Margin=new Thickness(0,6,0,0),
                            Padding=0,
                            Spacing=2,
                            Orientation=StackOrientation.Horizontal,
                            HorizontalOptions=LayoutOptions.Center,
                            Children=
                            {
                                new Image
                                {
                                    Source="icons8trekking96.png",
                                    HeightRequest=48
                                },
                                themedImage,
                                new Image
                                {
                                    Source="icons8skiingskintype396.png",
                                    HeightRequest=44,
                                    Margin=new Thickness(0,4,0,0)
                                },
                            }
                        },
                        newGoalButton,
                    },
                },
            };
            Grid.SetRow(frame, 0);
            Grid.SetColumn(frame, 0);

            // The outer padding is uneven (10 left, 12 right, 14 bottom) and sets the card's
            // distance from the edges of whatever contains it.
            return new StackLayout
            {
                Padding = new Thickness(10, 10, 12, 14),
                Margin = 0,
                Spacing = 12,
                Children =
                {
                  frame,
                }
            };
        }
    }
}
