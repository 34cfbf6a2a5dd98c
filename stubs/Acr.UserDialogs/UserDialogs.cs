// Stands in for Acr.UserDialogs: loading indicators that draw nothing, and action sheets through Forms' own dialogs.
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; }
        bool IsShowing { get; }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();

        /// <summary>
        /// Does nothing here, whereas Acr.UserDialogs uses the activity to show its dialogs.
        /// </summary>
        public static void Init(Activity activity)
        {
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new ProgressDialog(title, show);
        }

        /// <summary>
        /// Shown on the current page (the top modal page, or the main page) as a Forms action sheet.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            Page page = Xamarin.Forms.Application.Current.MainPage;
            if (page.Navigation.ModalStack.Count > 0)
            {
                page = page.Navigation.ModalStack[page.Navigation.ModalStack.Count - 1];
            }
            // cancelToken is ignored, so cancelling it never closes the sheet, unlike
            // Acr.UserDialogs, which dismisses the dialog when the token is cancelled.
            return page.DisplayActionSheet(title, cancel, destructive, buttons);
        }

        private class ProgressDialog : IProgressDialog
        {
            public ProgressDialog(string title, bool show)
            {
                Title = title;
                IsShowing = show;
            }

            public string Title { get; }
            public bool IsShowing { get; private set; }

            public void Dispose()
            {
                IsShowing = false;
            }
        }
    }
}
