// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: shows the Forms application without drawing it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Xamarin.Forms.Application application;

        /// <summary>
        /// Sets the application, marks its pages as shown (platform-enabled), starts it and makes
        /// its main page appear, as the Android platform does once the activity is on screen.
        /// </summary>
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            this.application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);

            application.DescendantAdded += (sender, e) => Show(e.Element);
            application.ModalPushed += (sender, e) => OnModalPushed(e.Modal);
            application.ModalPopped += (sender, e) => OnModalPopped();
            application.PropertyChanging += OnApplicationPropertyChanging;
            application.PropertyChanged += OnApplicationPropertyChanged;

            Show(application.MainPage);
            application.SendStart();
            Appear(application.MainPage);
        }

        /// <summary>
        /// The app goes to the background.
        /// </summary>
        public void OnPause()
        {
            if (application != null)
            {
                application.SendSleep();
            }
        }

        /// <summary>
        /// The app comes back to the foreground.
        /// </summary>
        public void OnResume()
        {
            if (application != null)
            {
                application.SendResume();
            }
        }

        /// <summary>
        /// A modal page covers the page in front, which disappears until the modal page closes
        /// and it appears again. The modal page appears; under the Shell the Shell makes it appear.
        /// </summary>
        private void OnModalPushed(Page modal)
        {
            IReadOnlyList<Page> modals = application.MainPage.Navigation.ModalStack;
            (modals.Count > 1 ? modals[modals.Count - 2] : application.MainPage).SendDisappearing();
            Show(modal);
            if (!(application.MainPage is Shell))
            {
                modal.SendAppearing();
            }
        }

        private void OnModalPopped()
        {
            IReadOnlyList<Page> modals = application.MainPage.Navigation.ModalStack;
            (modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage).SendAppearing();
        }

        private void OnApplicationPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && application.MainPage != null)
            {
                application.MainPage.SendDisappearing();
                if (application.MainPage is Shell shell)
                {
                    shell.PropertyChanged -= OnShellPropertyChanged;
                }
            }
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && application.MainPage != null)
            {
                Show(application.MainPage);
                Appear(application.MainPage);
            }
        }

        private void Appear(Page page)
        {
            if (page == null)
            {
                return;
            }
            page.SendAppearing();
            if (page is Shell shell)
            {
                shell.PropertyChanged += OnShellPropertyChanged;
                ShowShellContent(shell);
            }
        }

        private void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Shell.CurrentState))
            {
                ShowShellContent((Shell)sender);
            }
        }

        /// <summary>
        /// A Shell builds the page of a tab only when the platform asks for it; the Android
        /// platform does so for the tab on screen.
        /// </summary>
        private static void ShowShellContent(Shell shell)
        {
            ShellContent content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content != null)
            {
                Show(((IShellContentController)content).GetOrCreateContent());
            }
        }

        private static void Show(Element element)
        {
            if (element == null)
            {
                return;
            }
            Enable(element);
            foreach (Element descendant in element.Descendants())
            {
                Enable(descendant);
            }
        }

        /// <summary>
        /// Marks a page as shown. A list's header and footer views become its children, as the
        /// Android platform makes them, so they bind to the list's data.
        /// </summary>
        private static void Enable(Element element)
        {
            Page page = element as Page;
            if (page != null && !page.IsPlatformEnabled)
            {
                page.IsPlatformEnabled = true;
            }
            if (element is StructuredItemsView list)
            {
                foreach (object part in new[] { list.Header, list.Footer })
                {
                    if (part is View view && view.Parent == null)
                    {
                        list.AddLogicalChild(view);
                    }
                }
            }
        }
    }
}
