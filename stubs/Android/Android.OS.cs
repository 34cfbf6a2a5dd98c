// Stands in for Android.OS (Mono.Android): Bundle and Build.VERSION as MainActivity reads them.
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The stand-in phone runs Android 13.
            /// </summary>
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.Tiramisu; }
            }
        }
    }

    /// <summary>
    /// String values by key, kept in the order they were put.
    /// </summary>
    public class Bundle
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ICollection<string> KeySet()
        {
            return new List<string>(values.Keys);
        }

        public string GetString(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }
    }
}
