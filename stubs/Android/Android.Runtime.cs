// Stands in for Android.Runtime (Mono.Android): the attribute and resource hook that generated code uses.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// On a phone this fills the Resource ids of the app package; there is no package here, so
        /// there is nothing to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
