/*
 * Exercises the More tab and the pages reached from it: profile editing, photo picking and
 * cropping, data deletion and reset, log out, the contact form, share and terms. Each test starts
 * the app through the harness, acts on controls found by name or, through UiFind, by their text.
 * It then checks the local database, the dialogs shown and the server's copy of the user read over
 * HTTP. UiFind walks an element's logical children depth first to reach controls that only have
 * text. Its Get builds API URLs from the stored user's id and token, so server reads follow
 * whoever is logged in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using SevenDays.Models;
using SevenDays.Views;
using SkiaSharp;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static SevenDays.Tests.AppHarness;
using static SevenDays.Tests.UiFind;

namespace SevenDays.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MoreTabShowsNameEmailAndAppVersion()
        {
            string email = NewEmail();
            StartAsNewUser("Ann", email);
            Page more = OpenTab("More");

            // The label shows the first name and the surname separated by a space; the surname is
            // the one StartAsNewUser sets.
            Assert.Equal("Ann Tester", Find<Label>(more, "LabelName").Text);
            Assert.Equal(email, Find<Label>(more, "LabelEmail").Text);
            // After the fixed prefix the version must be two dot-separated numbers, such as 1.4.
            Assert.Matches(@"^App Version: \d+\.\d+$", Find<Label>(more, "LabelVersion").Text);
        }

        [Fact]
        public void EditingTheProfileSavesTheNameLocallyAndOnTheServer()
        {
            StartAsNewUser();
            Tap(OpenTab("More"), "LabelName");
            Page profile = Assert.IsType<ProfileDetailsPage>(Visible());
            // The padded entry " Bea " is stored as "Bea" both locally and on the server, so Save
            // trims the entry first.
            Find<Entry>(profile, "EntryFirstName").Text = " Bea ";
            Click(profile, "ButtonSave");

            Assert.IsType<SettingsPage>(Visible());
            Assert.Equal("Bea", User.FirstName);
            Assert.Equal("Bea", ServerUser().GetProperty("FirstName").GetString());
            // Back on the settings page, the name label already shows the new first name without
            // the tab being reopened.
            Assert.Equal("Bea Tester", Find<Label>(Visible(), "LabelName").Text);
        }

        [Theory]
        [InlineData("", "ann@mail.example", "Please complete all fields.")]
        [InlineData("Bea", "a@b.com", "Please complete all fields.")]
        [InlineData("Bea", "taken", "An account already exists with this email address.")]
        public void ProfileSaveRefusesIncompleteFieldsAndATakenEmail(string firstName, string email, string message)
        {
            if (email == "taken")
            {
                email = NewEmail();
                StartAsNewUser("Other", email);
            }
            // A second new user is started here, so in the taken case this user is the one trying
            // to claim the first account's email.
            StartAsNewUser();
            string before = User.FirstName;
            Tap(OpenTab("More"), "LabelName");
            Page profile = Visible();
            Find<Entry>(profile, "EntryFirstName").Text = firstName;
            Find<Entry>(profile, "EntryEmail").Text = email;
            Click(profile, "ButtonSave");

            Assert.Equal(message, LastDialog.Message);
            Assert.IsType<ProfileDetailsPage>(Visible());
            // A refused save leaves the profile page open and the stored first name unchanged.
            Assert.Equal(before, User.FirstName);
        }

        [Fact]
        public void APickedPhotoIsCroppedSavedToBlobStorageAndNamedInTheProfile()
        {
            UseBlobStorage();
            StartAsNewUser();
            string path = Path.Combine(DataDir, "photo.png");
            // A blank 300x200 PNG is written as the photo the picker will return. The saved result
            // must be a 200x200 JPEG, a square as large as the shorter side.
            using (SKBitmap bitmap = new SKBitmap(300, 200))
            using (SKData data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100))
            using (FileStream file = File.Create(path))
            {
                data.SaveTo(file);
            }
            MediaPicker.PickPhotoPath = path;
            // PickPhotoPath is cleared in finally, so a failing tap cannot leave later tests
            // picking this file.
            try
            {
                Tap(OpenTab("More"), "ImageProfile");
            }
            finally
            {
                MediaPicker.PickPhotoPath = null;
            }
            ToolbarSettings toolbar = Find<SfImageEditor>(Assert.IsType<ImageEditorPage>(Visible()), "SFImageEdit").ToolbarSettings;
            // The editor toolbar items are tapped in this order, with a Settle after each one so
            // each step finishes before the next.
            foreach (string item in new[] { "Crop", "Finished Cropping", "Save Image" })
            {
                toolbar.TapItem(toolbar.ToolbarItems.Single(n => n.Text == item));
                Settle();
            }
            Until(() => Visible() is SettingsPage);

            string blobName = User.ProfileImage;
            // The blob name starts with the user id and a dash, and the server's profile holds the
            // same name.
            Assert.StartsWith(User.UserID + "-", blobName);
            Assert.Equal(blobName, ServerUser().GetProperty("ProfileImage").GetString());
            Uri shown = ((UriImageSource)Find<Image>(Visible(), "ImageProfile").Source).Uri;
            // The shown image is downloaded from its URI and decoded, so the stored format and
            // size can be checked.
            using (HttpClient client = new HttpClient())
            using (SKCodec image = SKCodec.Create(new MemoryStream(client.GetByteArrayAsync(shown).Result)))
            {
                Assert.EndsWith("/images/" + blobName, shown.AbsoluteUri);
                Assert.Equal(SKEncodedImageFormat.Jpeg, image.EncodedFormat);
                Assert.Equal(new SKSizeI(200, 200), image.Info.Size);
            }
        }

        [Fact]
        public void ACancelledPhotoPickChangesNothing()
        {
            // No photo path is set here, and the tap must leave the settings page, the profile
            // image and the dialog list untouched.
            StartAsNewUser();
            Tap(OpenTab("More"), "ImageProfile");

            Assert.IsType<SettingsPage>(Visible());
            Assert.Null(User.ProfileImage);
            Assert.Empty(DialogsShown);
        }

        [Fact]
        public void DeleteAllMyDataBlanksTheServerAccountAndClearsLocalHabits()
        {
            StartAsNewUser();
            long userID = User.UserID;
            AddHabit();
            Tap(OpenTab("More"), "LabelName");
            // The reply Delete is set before the button is clicked, because the confirmation it
            // answers comes from that click.
            Answer("Delete");
            Click(Visible(), "ButtonDelete");
            Until(() => Visible() is SettingsPage);

            Assert.Empty(App.Database.HabitList());
            // The local user keeps its id but loses its email, and on the server both Email and
            // FirstName become JSON null.
            Assert.Equal(userID, User.UserID);
            Assert.Null(User.Email);
            JsonElement server = ServerUser();
            Assert.Equal(JsonValueKind.Null, server.GetProperty("Email").ValueKind);
            Assert.Equal(JsonValueKind.Null, server.GetProperty("FirstName").ValueKind);
        }

        [Fact]
        public void ResetClearsLocalDataOnlyWhenConfirmedAndTheAppStaysUsable()
        {
            StartAsNewUser();
            AddHabit();
            Page more = OpenTab("More");
            // No reply is set for this first click, so the reset does not go ahead and the habit
            // remains.
            Click(ButtonWithText(more, "Reset All Data"));
            Assert.Single(App.Database.HabitList());

            // With the reply DELETE ALL DATA the reset goes ahead: the habits are gone but the
            // local user row remains.
            Answer("DELETE ALL DATA");
            Click(ButtonWithText(more, "Reset All Data"));
            Assert.Empty(App.Database.HabitList());
            Assert.NotNull(User);

            // After a restart the app opens straight into the shell with the user's name. No
            // dialog starting with "An error occurred" may have been shown at any point.
            Restart();
            Assert.IsType<AppShell>(Application.Current.MainPage);
            OpenTab("More");
            Assert.Equal("Ann Tester", Find<Label>(Visible(), "LabelName").Text);
            Assert.DoesNotContain(DialogsShown, n => n.Message != null && n.Message.StartsWith("An error occurred"));
        }

        [Fact]
        public void LogOutReturnsToLoginAndKeepsTheLocalData()
        {
            string email = NewEmail();
            StartAsNewUser("Ann", email);
            AddHabit();
            // Logging out shows the login page. After a restart and a fresh log in with the same
            // email, the habit is still in the local database.
            Click(ButtonWithText(OpenTab("More"), "Log Out"));

            Assert.IsType<LoginPage>(Visible());
            Restart();
            LogIn(email, "secret123");
            Until(() => Application.Current.MainPage is Shell);
            Assert.Single(App.Database.HabitList());
        }

        [Fact]
        public void TheContactFormNeedsAMessageThenReachesTheServer()
        {
            StartAsNewUser();
            MoreRow("Contact Us");
            Page form = Assert.IsType<ContactFormPage>(Visible());
            // The form opens with the user's first name filled in. With no message, Save shows a
            // prompt and the form stays open.
            Assert.Equal("Ann", Find<Entry>(form, "EntryFirstName").Text);
            Click(form, "ButtonSave");
            Assert.Equal("Please complete the form and try again.", LastDialog.Message);

            Find<Editor>(form, "EditorMessage").Text = "Hello";
            Click(form, "ButtonSave");
            // Once a message is entered, sending succeeds, shows a confirmation and returns to the
            // settings page.
            Assert.Equal("Message sent successfully.", LastDialog.Message);
            Assert.IsType<SettingsPage>(Visible());
        }

        [Fact]
        public void ShareHandsOverTheServersShareUrl()
        {
            StartAsNewUser();
            // Earlier share requests are cleared so Assert.Single sees only the one the Share row
            // makes.
            Share.Requests.Clear();
            MoreRow("Share");

            ShareTextRequest request = Assert.Single(Share.Requests);
            Assert.Equal(Get("general/appshareurl").GetProperty("Value").GetString(), request.Uri);
        }

        [Fact]
        public void TermsShowBothDocumentsFromTheAccountDetailsAndFromMore()
        {
            Start();
            // With no user, ButtonCreate and then ImageButtonAustralia lead to a page whose terms
            // link opens the documents.
            Click(Visible(), "ButtonCreate");
            Tap(Visible(), "ImageButtonAustralia");
            Tap(TextElement<Label>(Visible(), "7 Days Privacy Policy and Terms and Conditions."));
            AssertShowsBothDocuments();

            // The second half starts again as a logged-in user and reaches the same documents from
            // the More tab.
            StartAsNewUser();
            MoreRow("Terms & Privacy");
            AssertShowsBothDocuments();
        }

        static void AssertShowsBothDocuments()
        {
            Page web = Assert.IsType<WebPage>(Visible());
            string html = ((HtmlWebViewSource)Find<WebView>(web, "WebViewPage").Source).Html;
            // The web page's HTML must contain both server documents, docid 1 and docid 2.
            Assert.Contains(Get("documents/html?docid=1").GetProperty("Document").GetString(), html);
            Assert.Contains(Get("documents/html?docid=2").GetProperty("Document").GetString(), html);
        }

        static void AddHabit()
        {
            // The habit is written straight to the local database, and Single confirms it is the
            // only one before the test goes on.
            App.Database.HabitAdd(new HabitModel { Name = "Walk", Complete = true, UserID = User.UserID });
            Assert.Single(App.Database.HabitList());
        }
    }

    /// <summary>
    /// Finds elements that have no x:Name by their text, and reads the server's data over its HTTP API.
    /// </summary>
    static class UiFind
    {
        /// <summary>
        /// Searches root and all its logical descendants for the first T whose Label or Button text
        /// equals text exactly. A miss fails the test with a message naming the type, the text and
        /// the root.
        /// </summary>
        public static T TextElement<T>(Element root, string text) where T : Element
        {
            T found = All(root).OfType<T>().FirstOrDefault(n => (n as Label)?.Text == text || (n as Button)?.Text == text);
            Assert.True(found != null, "No " + typeof(T).Name + " \"" + text + "\" on " + root);
            return found;
        }

        /// <summary>
        /// Opens the More tab and taps its row with this text.
        /// </summary>
        public static void MoreRow(string text)
        {
            Tap(TextElement<Label>(OpenTab("More"), text));
        }

        public static Button ButtonWithText(Element root, string text)
        {
            return TextElement<Button>(root, text);
        }

        /// <summary>
        /// Yields each parent before its children, depth first, so FirstOrDefault returns the match
        /// earliest in the logical tree.
        /// </summary>
        static IEnumerable<Element> All(Element root)
        {
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                foreach (Element e in All(child))
                {
                    yield return e;
                }
            }
        }

        public static JsonElement Get(string call, string method = "GET")
        {
            // Before an account exists, the call goes without credentials.
            UserModel user = App.Database.UserGet();
            // Credentials are added with "&" when the call already has a query and with "?"
            // otherwise. For user 5, users/details becomes users/details?userid=5&token=…, while
            // quote/details?quoteid=3 becomes quote/details?quoteid=3&userid=5&token=….
            string url = ApiUrl + call + (user == null ? "" : (call.Contains("?") ? "&" : "?") + "userid=" + user.UserID + "&token=" + user.Token);
            using (HttpClient client = new HttpClient())
            {
                // The request is sent synchronously so each check stays in step with the test. A
                // status other than success throws and fails the test.
                HttpResponseMessage response = client.Send(new HttpRequestMessage(new HttpMethod(method), url));
                response.EnsureSuccessStatusCode();
                // Clone lets the returned element outlive the JsonDocument it was parsed into.
                return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement.Clone();
            }
        }

        public static JsonElement ServerUser()
        {
            // Returns the server's record for the user stored in the local database.
            return Get("users/details");
        }
    }
}
