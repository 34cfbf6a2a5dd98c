using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.App;
using SevenDays.Helpers;
using SevenDays.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SevenDays.Tests
{
    using Launcher = Android.App.Launcher;

    /// <summary>
    /// Starts the app as the launcher does, on a new data folder, against the replacement API
    /// server and Azurite on 127.0.0.1 (each started once per test run, on free ports), and
    /// drives its pages.
    /// </summary>
    public static class AppHarness
    {
        static Microsoft.AspNetCore.Builder.WebApplication api;
        static Process azurite;
        public static string ApiUrl { get; private set; }
        public static string BlobConnection { get; private set; }

        public static string DataDir { get; private set; }

        static AppHarness()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpCalls());
            int port = FreePort();
            api = ApiServer.ApiServerHost.Start(port, null);
            ApiUrl = "http://127.0.0.1:" + port + "/api/";
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { azurite?.Kill(true); } catch { }
            };
        }

        /// <summary>
        /// Starts Azurite (blob service only) once, for the jobs that use blob storage, and points
        /// the app at it through the launcher's settings.
        /// </summary>
        public static void UseBlobStorage()
        {
            if (azurite == null)
            {
                int port = FreePort();
                string root = RepoRoot();
                string location = Path.Combine(Path.GetTempPath(), "sevendays-azurite-" + Guid.NewGuid().ToString("N"));
                ProcessStartInfo psi = new ProcessStartInfo("node")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                foreach (string arg in new[] { Path.Combine(root, "stubs/azurite/node_modules/azurite/dist/src/blob/main.js"),
                    "--blobHost", "127.0.0.1", "--blobPort", port.ToString(), "--location", location,
                    "--silent", "--loose", "--skipApiVersionCheck", "--disableTelemetry" })
                {
                    psi.ArgumentList.Add(arg);
                }
                azurite = Process.Start(psi);
                azurite.OutputDataReceived += (s, e) => { };
                azurite.ErrorDataReceived += (s, e) => { };
                azurite.BeginOutputReadLine();
                azurite.BeginErrorReadLine();
                Until(() =>
                {
                    try { using (new TcpClient("127.0.0.1", port)) return true; }
                    catch { return false; }
                }, 20000);
                BlobConnection = "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:" + port + "/devstoreaccount1;";
                Environment.SetEnvironmentVariable("SEVENDAYS_BLOB_BACKUPS", BlobConnection);
                Environment.SetEnvironmentVariable("SEVENDAYS_BLOB_IMAGES", BlobConnection);
                Environment.SetEnvironmentVariable("SEVENDAYS_PICTURE_URL", "http://127.0.0.1:" + port + "/devstoreaccount1/images/");
                SevenDays.Launcher.Program.ApplySettings();
            }
        }

        /// <summary>
        /// A fresh install: a new data folder, then the app started as the launcher starts it.
        /// </summary>
        public static App Start(params string[] extras)
        {
            DataDir = Path.Combine(Path.GetTempPath(), "sevendays-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            return Restart(extras);
        }

        /// <summary>
        /// Starts the app again on the same data folder, as a cold start after the app was closed.
        /// </summary>
        public static App Restart(params string[] extras)
        {
            Environment.SetEnvironmentVariable("SEVENDAYS_DATA_DIR", DataDir);
            APIEndPointHelper.apiUrl = ApiUrl;
            // The process lives on between starts; a cold start has no open database yet.
            typeof(App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Launcher.Reset();
            Launcher.Start(extras);
            Settle();
            return (App)Xamarin.Forms.Application.Current;
        }

        /// <summary>
        /// Starts a new user from the first page: New Account, the first country, then the details.
        /// </summary>
        public static App StartAsNewUser(string firstName = "Ann", string email = null, string password = "secret123")
        {
            Start();
            CreateAccount(firstName, email ?? NewEmail(), password);
            return (App)Xamarin.Forms.Application.Current;
        }

        /// <summary>
        /// Logs in on the login page with the given email and password.
        /// </summary>
        public static void LogIn(string email, string password)
        {
            Page login = Assert.IsType<SevenDays.Views.LoginPage>(Visible());
            Find<Entry>(login, "EntryEmail").Text = email;
            Find<Entry>(login, "EntryPassword").Text = password;
            Click(login, "ButtonLogin");
        }

        public static string NewEmail()
        {
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@mail.example";
        }

        public static void CreateAccount(string firstName, string email, string password)
        {
            Click(Visible(), "ButtonCreate");
            Tap(Visible(), "ImageButtonAustralia");
            Page details = Visible();
            Find<Entry>(details, "EntryFirstName").Text = firstName;
            Find<Entry>(details, "EntryLastName").Text = "Tester";
            Find<Entry>(details, "EntryEmail").Text = email;
            Find<Entry>(details, "EntryPassword").Text = password;
            Click(details, "ButtonFinished");
            Until(() => Xamarin.Forms.Application.Current.MainPage is Shell);
            Settle();
        }

        public static UserModel User
        {
            get { return App.Database.UserGet(); }
        }

        /// <summary>
        /// The page in front: the top modal page, else the shell's or navigation's current page.
        /// </summary>
        public static Page Visible()
        {
            Page main = Xamarin.Forms.Application.Current.MainPage;
            Page page = main;
            if (main.Navigation.ModalStack.Count > 0)
            {
                page = main.Navigation.ModalStack.Last();
            }
            else if (main is Shell shell)
            {
                page = shell.CurrentPage;
            }
            while (page is NavigationPage navigation)
            {
                page = navigation.CurrentPage;
            }
            return page;
        }

        /// <summary>
        /// Selects the shell tab with this title, as a tap on the tab bar does.
        /// </summary>
        public static Page OpenTab(string title)
        {
            Shell shell = (Shell)Xamarin.Forms.Application.Current.MainPage;
            shell.CurrentItem.CurrentItem = shell.CurrentItem.Items.First(s => s.Title == title);
            Settle();
            return Visible();
        }

        /// <summary>
        /// An element by its x:Name, or by the field that a page built in code keeps it in.
        /// </summary>
        public static T Find<T>(Element page, string name) where T : class
        {
            T found = null;
            try
            {
                found = page.FindByName<T>(name);
            }
            catch (InvalidOperationException)
            {
            }
            if (found == null)
            {
                for (Type type = page.GetType(); type != null && found == null; type = type.BaseType)
                {
                    found = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(page) as T;
                }
            }
            Assert.True(found != null, "No element " + name + " on " + page.GetType().Name);
            return found;
        }

        public static void Click(Element page, string buttonName)
        {
            Click(Find<VisualElement>(page, buttonName));
        }

        public static void Click(VisualElement button)
        {
            ((IButtonController)button).SendClicked();
            Settle();
        }

        /// <summary>
        /// Taps an element through its tap gesture, or that of the nearest parent that has one.
        /// </summary>
        public static void Tap(Element page, string name)
        {
            Tap(Find<View>(page, name));
        }

        public static void Tap(View view)
        {
            Element element = view;
            while (element is View v && !v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                element = element.Parent;
            }
            Assert.True(element is View, "Nothing to tap at " + view);
            foreach (TapGestureRecognizer tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            {
                tap.SendTapped((View)element);
            }
            Settle();
        }

        /// <summary>
        /// Queues the answers to the next dialogs (an alert's accept text, an action sheet's
        /// button, a prompt's text).
        /// </summary>
        public static void Answer(params string[] answers)
        {
            lock (Dialogs.Answers)
            {
                foreach (string answer in answers)
                {
                    Dialogs.Answers.Enqueue(answer);
                }
            }
        }

        public static List<DialogRecord> DialogsShown
        {
            get
            {
                lock (Dialogs.Shown)
                {
                    return Dialogs.Shown.ToList();
                }
            }
        }

        public static DialogRecord LastDialog
        {
            get { return DialogsShown.LastOrDefault(); }
        }

        public static void ClearDialogs()
        {
            Dialogs.Clear();
        }

        /// <summary>
        /// Lets the app's async work finish: waits until no HTTP call of the app is in flight, no
        /// work is queued, and the screen has stayed the same for 400 ms.
        /// </summary>
        public static void Settle(int maxMilliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string last = Launcher.Describe();
            int stable = 0;
            while (watch.ElapsedMilliseconds < maxMilliseconds && stable < 4)
            {
                Thread.Sleep(100);
                string now = Launcher.Describe();
                stable = now == last && Volatile.Read(ref inFlight) == 0 && ThreadPool.PendingWorkItemCount == 0 ? stable + 1 : 0;
                last = now;
            }
        }

        static int inFlight;

        /// <summary>
        /// Every URL the app has called, in order.
        /// </summary>
        public static readonly List<string> Requests = new List<string>();

        /// <summary>
        /// An API address on this machine where nothing listens, as when the server can't be
        /// reached.
        /// </summary>
        public static string Unreachable()
        {
            return "http://127.0.0.1:" + FreePort() + "/api/";
        }

        /// <summary>
        /// Counts the HTTP requests in flight through the runtime's HttpClient diagnostics.
        /// </summary>
        class HttpCalls : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this);
                }
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    lock (Requests)
                    {
                        Requests.Add(((HttpRequestMessage)e.Value.GetType().GetProperty("Request").GetValue(e.Value)).RequestUri.ToString());
                    }
                    Interlocked.Increment(ref inFlight);
                }
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref inFlight);
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        public static void Until(Func<bool> condition, int maxMilliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < maxMilliseconds, "Timed out. Screen:\n" + Launcher.Describe());
                Thread.Sleep(50);
            }
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string RepoRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "SevenDays.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
