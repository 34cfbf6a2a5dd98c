/*
 * Shows a caller-supplied image in an editor control, lets the user rotate or crop it, then
 * uploads the result and records it on either the user's profile or a goal. The footer toolbar
 * runs a fixed sequence: Crop, then Finished Cropping, then Save Image. Each step replaces the
 * previous toolbar items. Saving is intercepted in SFImageEdit_ImageSaving, which resizes and
 * uploads the edited image, updates the stored record, and closes the modal page.
 */
using Acr.UserDialogs;
using SevenDays.Helpers;
using SevenDays.Models;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SevenDays.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEditorPage : ContentPage
    {
        /// <summary>
        /// 1 stores the upload as the user's profile image, 2 sets it on goal GoalID; any other
        /// value uploads the image but records it nowhere.
        /// </summary>
        private int ImgType;
        private string NameSplit;
        private int GoalID;

        public ImageEditorPage(Stream stream, int imgType, string nameSplit, int goalID)
        {
            InitializeComponent();
            ImgType = imgType;
            NameSplit = nameSplit;
            GoalID = goalID;

            SFImageEdit.Source = ImageSource.FromStream(() => { return stream; });

            // The editor's default items are removed so only Crop and Rotate appear at first.
            SFImageEdit.ToolbarSettings.ToolbarItems.Clear();
            FooterToolbarItem crop = new FooterToolbarItem
            {
                Text = "Crop",
            };
            FooterToolbarItem rotate = new FooterToolbarItem
            {
                Text = "Rotate",
            };
            this.SFImageEdit.ToolbarSettings.ToolbarItems.Add(crop);
            this.SFImageEdit.ToolbarSettings.ToolbarItems.Add(rotate);
            // Items are matched by their Text, so these strings must equal the labels created in
            // this constructor. Rotate is offered only before Crop is pressed, because each step
            // clears the toolbar.
            this.SFImageEdit.ToolbarSettings.ToolbarItemSelected += (object sender, ToolbarItemSelectedEventArgs e) =>
             {
                 if (e.ToolbarItem.Text == "Crop")
                 {
                     SFImageEdit.ToggleCropping(1, 1, false);
                     SFImageEdit.ToolbarSettings.ToolbarItems.Clear();
                     FooterToolbarItem save = new FooterToolbarItem
                     {
                         Text = "Finished Cropping",
                     };
                     this.SFImageEdit.ToolbarSettings.ToolbarItems.Add(save);
                 }
                 else if (e.ToolbarItem.Text == "Save Image")
                 {
                     // Save raises the editor's ImageSaving event, handled by
                     // SFImageEdit_ImageSaving.
                     SFImageEdit.Save();
                 }
                 else if (e.ToolbarItem.Text == "Finished Cropping")
                 {
                     SFImageEdit.Crop();
                     SFImageEdit.ToolbarSettings.ToolbarItems.Clear();
                     FooterToolbarItem save = new FooterToolbarItem
                     {
                         Text = "Save Image",
                     };
                     this.SFImageEdit.ToolbarSettings.ToolbarItems.Add(save);
                 }
                 else if (e.ToolbarItem.Text == "Rotate")
                 {
                     SFImageEdit.Rotate();
                 }
             };

        }

        private void ButtonCircleClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;

                // PopModalAsync is not awaited, so IsBusy is cleared as soon as the pop has
                // started.
                Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void SFImageEdit_ImageSaving(object sender, ImageSavingEventArgs e)
        {
            try
            {
                // Cancelling stops the editor's own save; the edited image in e.Stream is resized
                // and uploaded here instead.
                e.Cancel = true;

                Stream stream = DependencyService.Get<IPicturePicker>().ResizeImageStream(e.Stream);
                // The loading dialog closes when this block ends, before the page is popped.
                using (var _ = UserDialogs.Instance.Loading("Saving Image...", maskType: MaskType.Black))
                {
                    UserModel user = App.Database.UserGet();
                    string blob = await ImageHelper.SaveImageToAzure(stream, "images", user.UserID, NameSplit);
                    if (ImgType == 1)
                    {
                        user.ProfileImage = blob;

                        // The profile image is written to the local database first and then sent
                        // through APIHelper.UserUpdate.
                        App.Database.UserUpdate(user);
                        await APIHelper.UserUpdate(user);
                    }
                    else if (ImgType == 2)
                    {
                        // Profile pictures store the bare blob name, while goals store a full URL
                        // built from it on the same images base.
                        string imageUrl = AppConstants.UserPictureUrl + blob;

                        GoalModel goal = App.Database.GoalGet(GoalID);
                        goal.ImageUrl = imageUrl;
                        App.Database.GoalUpdate(goal);
                        // Subscribers to "GoalPageRefresh" can reload the goal with its new URL;
                        // no payload is sent.
                        MessagingCenter.Send<Object, Object>(this, "GoalPageRefresh", null);
                    }
                }
                stream.Dispose();

                await Shell.Current.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Failures in resizing, uploading or updating show the logged error, and the page
                // stays open.
                await DisplayAlert("7 Days", ErrorHelper.LogError(ex), "Close");
            }
        }
    }
}
