// Stands in for Android.Content and Android.Content.PM (Mono.Android): Context, Intent and the manifest enums.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
        public const string NotificationService = "notification";

        /// <summary>
        /// Runtime permissions the app holds; a phone keeps them across launches.
        /// </summary>
        internal static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        /// <summary>
        /// Every permission request, in order.
        /// </summary>
        public static List<string> RequestedPermissions { get; } = new List<string>();

        public object GetSystemService(string name)
        {
            if (name == NotificationService)
            {
                return NotificationManager.Tray;
            }
            return null;
        }

        public Permission CheckSelfPermission(string permission)
        {
            lock (GrantedPermissions)
            {
                return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }
    }

    public class Intent
    {
        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            ActivityType = type;
        }

        /// <summary>
        /// The activity class this intent starts (the component of a real intent).
        /// </summary>
        public Type ActivityType { get; set; }

        /// <summary>
        /// Null until an extra is put, as on Android.
        /// </summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null)
            {
                Extras = new Bundle();
            }
            Extras.PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        Standard = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }
}
