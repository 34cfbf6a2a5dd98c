namespace SevenDays.Helpers
{
    public static class ExtensionHelper
    {
        /// <summary>
        /// False for null, and for a string that is empty or only white space.
        /// </summary>
        public static bool IsObjectFilled(this object obj)
        {
            if (obj is string text)
            {
                return !string.IsNullOrWhiteSpace(text);
            }

            return obj != null;
        }
    }
}
