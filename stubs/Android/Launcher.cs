// Stands in for the phone's launcher: starts the main activity with extras, opens tapped notifications and tells what is on screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public static class Launcher
    {
        /// <summary>
        /// The activity started last.
        /// </summary>
        public static Activity Current { get; private set; }

        /// <summary>
        /// The phone's notification tray.
        /// </summary>
        public static NotificationManager Notifications
        {
            get { return NotificationManager.Tray; }
        }

        /// <summary>
        /// Starts the [Activity(MainLauncher = true)] activity with extras given as "key=value".
        /// </summary>
        public static Activity Start(params string[] extras)
        {
            Intent intent = new Intent(Application.Instance, FindMainLauncher());
            foreach (string extra in extras ?? new string[0])
            {
                int split = extra.IndexOf('=');
                if (split > 0)
                {
                    intent.PutExtra(extra.Substring(0, split), extra.Substring(split + 1));
                }
            }
            return Start(intent);
        }

        /// <summary>
        /// Creates the activity that the intent names, hands it the intent and calls OnCreate.
        /// </summary>
        public static Activity Start(Intent intent)
        {
            Activity activity = (Activity)Activator.CreateInstance(intent.ActivityType);
            activity.Intent = intent;
            Current = activity;
            activity.OnCreate(null);
            return activity;
        }

        /// <summary>
        /// The user taps a notification in the tray: it is removed when it auto-cancels, and the
        /// activity of its content intent starts with the intent's extras.
        /// </summary>
        public static Activity Tap(Notification notification)
        {
            if (notification.AutoCancel)
            {
                foreach (KeyValuePair<int, Notification> entry in NotificationManager.Tray.Active.ToList())
                {
                    if (entry.Value == notification)
                    {
                        NotificationManager.Tray.Cancel(entry.Key);
                    }
                }
            }
            if (notification.ContentIntent == null)
            {
                return null;
            }
            return Start(notification.ContentIntent.Intent);
        }

        /// <summary>
        /// Waits until what Describe reports stays the same for 300 ms, at most maxMilliseconds.
        /// </summary>
        public static void WaitForIdle(int maxMilliseconds = 2000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(maxMilliseconds);
            string last = Describe();
            int stable = 0;
            while (DateTime.UtcNow < end && stable < 3)
            {
                Thread.Sleep(100);
                string now = Describe();
                stable = now == last ? stable + 1 : 0;
                last = now;
            }
        }

        /// <summary>
        /// The page that the app shows (type and title; for a Shell its current page and tabs; the
        /// top modal page) and each dialog that it raised.
        /// </summary>
        public static string Describe()
        {
            StringBuilder text = new StringBuilder();
            Xamarin.Forms.Application app = Xamarin.Forms.Application.Current;
            Page main = app == null ? null : app.MainPage;
            text.AppendLine("Page: " + Name(main));
            if (main is Shell shell)
            {
                text.AppendLine("Current page: " + Name(shell.CurrentPage));
                if (shell.CurrentItem != null)
                {
                    text.AppendLine("Tabs: " + string.Join(", ", shell.CurrentItem.Items.Select(s => s.Title)));
                    if (shell.CurrentItem.CurrentItem != null)
                    {
                        text.AppendLine("Selected tab: " + shell.CurrentItem.CurrentItem.Title);
                    }
                }
            }
            else if (main is NavigationPage navigation)
            {
                text.AppendLine("Current page: " + Name(navigation.CurrentPage));
            }
            if (main != null && main.Navigation.ModalStack.Count > 0)
            {
                Page modal = main.Navigation.ModalStack[main.Navigation.ModalStack.Count - 1];
                text.AppendLine("Modal page: " + Name(modal));
                if (modal is NavigationPage modalNavigation)
                {
                    text.AppendLine("Modal current page: " + Name(modalNavigation.CurrentPage));
                }
            }
            List<DialogRecord> shown;
            lock (Dialogs.Shown)
            {
                shown = Dialogs.Shown.ToList();
            }
            foreach (DialogRecord dialog in shown)
            {
                text.AppendLine(dialog.ToString());
            }
            return text.ToString();
        }

        /// <summary>
        /// Forgets what the phone recorded (a fresh install): permissions, the notification tray,
        /// the hub registration, dialogs, opened URIs and review requests.
        /// </summary>
        public static void Reset()
        {
            lock (Context.GrantedPermissions)
            {
                Context.GrantedPermissions.Clear();
                Context.RequestedPermissions.Clear();
            }
            NotificationManager.Tray.Reset();
            NotificationHub.Reset();
            Dialogs.Clear();
            lock (AndroidPlatformServices.OpenedUris)
            {
                AndroidPlatformServices.OpenedUris.Clear();
            }
            StoreReview.Reset();
        }

        private static string Name(Page page)
        {
            if (page == null)
            {
                return "(none)";
            }
            return page.GetType().FullName + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");
        }

        /// <summary>
        /// Looks in the loaded assemblies, then in the app's folder, as a phone reads the manifest.
        /// </summary>
        private static Type FindMainLauncher()
        {
            Type type = FindMainLauncher(AppDomain.CurrentDomain.GetAssemblies());
            if (type != null)
            {
                return type;
            }
            HashSet<string> loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            List<Assembly> more = new List<Assembly>();
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    if (!loaded.Contains(name.Name))
                    {
                        more.Add(Assembly.Load(name));
                    }
                }
                catch (BadImageFormatException)
                {
                }
            }
            type = FindMainLauncher(more);
            if (type == null)
            {
                throw new InvalidOperationException("No [Activity(MainLauncher = true)] activity was found.");
            }
            return type;
        }

        private static Type FindMainLauncher(IEnumerable<Assembly> assemblies)
        {
            foreach (Assembly assembly in assemblies)
            {
                // Only an assembly built against this host can hold an activity.
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(n => n.Name == "Mono.Android"))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (!typeof(Activity).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    ActivityAttribute attribute = type.GetCustomAttribute<ActivityAttribute>();
                    if (attribute != null && attribute.MainLauncher)
                    {
                        return type;
                    }
                }
            }
            return null;
        }
    }
}
