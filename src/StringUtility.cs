using System.Text;

namespace EFR_Lib
{
    public class StringUtility
    {
        /// <summary>
        /// Pads the string with spaces to make it the length passed in
        /// </summary>
        /// <param name="input">original value</param>
        /// <param name="totalLength">desired length of new string</param>
        /// <returns>padding(if needed) + original</returns>
        public static string GetPaddedString(string input, int totalLength)
        {
            var builder = new System.Text.StringBuilder(totalLength);
            // Input at or beyond totalLength gets no padding and is never truncated, e.g. "abc"
            // with 5 gives "  abc".
            for (int i = input.Length; i < totalLength; i++)
            {
                builder.Append(' ');
            }
            builder.Append(input);
            return builder.ToString();
        }
    }
}
