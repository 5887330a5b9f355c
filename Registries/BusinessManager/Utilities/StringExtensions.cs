namespace VeteransAffairs.Registries.BusinessManager.Utilities
{
    public static class StringExtensions
    {
        public static bool NotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>The last count characters, or the whole string when it is shorter; null stays null.</summary>
        public static string LastChars(this string value, int count)
        {
            if (value == null || value.Length <= count)
                return value;
            return value.Substring(value.Length - count);
        }
    }
}
