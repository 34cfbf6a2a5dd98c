/*
 * Builds the modal page's layout in code: a title bar with a close button, a separator and a
 * scrolling list of nine message rows. CreateMessageFrame builds each row from an entry plus save
 * and send buttons, and gives both buttons the row's ClassId, because every row's buttons share
 * the same two click handlers. FindStyle looks up each named style.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Microsoft.Azure.Storage.Auth;
using Plugin.LatestVersion;
using Xamarin.Essentials;
using SevenDays.CustomElements;

namespace SevenDays.Views
{
	public partial class FriendsMotivationalMessagesPage : ContentPage
	{
		private Label LabelModalTitle;
		private ImageButton ButtonCircleClose;
		private CustomEntryNoBorder CustEntry1;
		private CustomEntryNoBorder CustEntry2;
		private CustomEntryNoBorder CustEntry3;
		private CustomEntryNoBorder CustEntry4;
		private CustomEntryNoBorder CustEntry5;
		private CustomEntryNoBorder CustEntry6;
		private CustomEntryNoBorder CustEntry7;
		private CustomEntryNoBorder CustEntry8;
		/// <summary>
		/// Backs the ninth row, whose ClassId is "100" rather than "9".
		/// </summary>
		private CustomEntryNoBorder CustEntry100;

		/// <summary>
		/// Builds the page in code: a fixed 50-unit title row, a 1-unit separator row, then a row
		/// that fills the rest of the page with the scrollable message list.
		/// </summary>
		private void InitializeComponent()
		{
			Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
			Style = FindStyle("LightContentPageBgColour");

			var rootGrid = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			// Title bar
			var titleBar = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(titleBar, 0);
			Grid.SetColumn(titleBar, 0);

			LabelModalTitle = new Label
			{
				Margin = new Thickness(12, 0, 0, 0),
				Text = "Motivation Messages",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
				Style = FindStyle("StylePrimaryLabel")
			};
			titleBar.Children.Add(LabelModalTitle);

			ButtonCircleClose = new ImageButton
			{
				Source = ImageSource.FromFile("icons8macosclose90.png"),
				WidthRequest = 24,
				HeightRequest = 24,
				Margin = new Thickness(0, 0, 12, 0),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End
			};
			ButtonCircleClose.Clicked += ButtonCircleClose_Clicked;
			titleBar.Children.Add(ButtonCircleClose);

			rootGrid.Children.Add(titleBar);

			// Separator line
			var separator = new StackLayout
			{
				HeightRequest = 1,
				Style = FindStyle("StyleSecondaryBgStackLayout")
			};
			Grid.SetRow(separator, 1);
			Grid.SetColumn(separator, 0);
			rootGrid.Children.Add(separator);

			// Message list
			var contentHolder = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(contentHolder, 2);
			Grid.SetColumn(contentHolder, 0);

			var scrollView = new ScrollView
			{
				Padding = new Thickness(12),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				VerticalScrollBarVisibility = ScrollBarVisibility.Never
			};

			var messageList = new StackLayout
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				Spacing = 10
			};

			CustEntry1 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry1, "1"));
			CustEntry2 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry2, "2"));
			CustEntry3 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry3, "3"));
			CustEntry4 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry4, "4"));
			CustEntry5 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry5, "5"));
			CustEntry6 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry6, "6"));
			CustEntry7 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry7, "7"));
			CustEntry8 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry8, "8"));
			CustEntry100 = new CustomEntryNoBorder();
			messageList.Children.Add(CreateMessageFrame(CustEntry100, "100"));

			scrollView.Content = messageList;
			contentHolder.Children.Add(scrollView);
			rootGrid.Children.Add(contentHolder);

			Content = rootGrid;
		}

		/// <summary>
		/// Wraps the given entry in a styled frame and returns it. The caller keeps the entry in a
		/// field so its text can be read later.
		/// </summary>
		private Frame CreateMessageFrame(CustomEntryNoBorder entry, string classId)
		{
			var frame = new Frame
			{
				Style = FindStyle("StyleBgFrame"),
				HasShadow = false,
				Padding = new Thickness(12),
				Margin = new Thickness(0),
				CornerRadius = 6
			};

			var grid = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				ColumnSpacing = 10
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Column 0 takes the width the two Auto columns leave over, so the entry stretches
			// while the buttons keep their size.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			Grid.SetRow(entry, 0);
			Grid.SetColumn(entry, 0);
			entry.MaxLength = 500;
			entry.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
			entry.Style = FindStyle("StyleCustEntryNoBord");
			entry.Margin = new Thickness(0);
			entry.Placeholder = "Enter a custom message";
			grid.Children.Add(entry);

			var saveButton = new ImageButton
			{
				Source = ImageSource.FromFile("icons8save96.png"),
				HeightRequest = 22,
				ClassId = classId,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(saveButton, 0);
			Grid.SetColumn(saveButton, 1);
			// Every row's save button shares this handler. The button's ClassId carries the row's
			// number.
			saveButton.Clicked += ImageButtonSave_Clicked;
			grid.Children.Add(saveButton);

			var sendButton = new ImageButton
			{
				Source = ImageSource.FromFile("icons8send96.png"),
				HeightRequest = 32,
				ClassId = classId,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(sendButton, 0);
			Grid.SetColumn(sendButton, 2);
			sendButton.Clicked += ImageButton_Clicked;
			grid.Children.Add(sendButton);

			frame.Content = grid;
			return frame;
		}

		/// <summary>
		/// Page resources are searched before application resources. Null comes back when neither
		/// has the key or the value is not a Style.
		/// </summary>
		private Style FindStyle(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value as Style;
			if (Application.Current != null && Application.Current.Resources != null
				&& Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;
			return null;
		}
	}
}
