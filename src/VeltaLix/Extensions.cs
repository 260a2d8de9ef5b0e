using QBFC13Lib;

namespace net.Extensions
{
    /// <summary>
    /// String helpers used throughout the program.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The string, or "" for null.
        /// </summary>
        public static string MakeStr(this string value) => value ?? string.Empty;

        /// <summary>
        /// The string's whole number, or 0 when it is not one.
        /// </summary>
        public static int MakeInt(this string value) => int.TryParse(value, out int number) ? number : 0;

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// The text of a QuickBooks value, or null when QuickBooks left the element out.
        /// </summary>
        public static string CheckNullAndReturnString(this QBValue<string> value) => value?.GetValue();
    }

    public static class ConvertHelpers
    {
        /// <summary>
        /// Null for a blank value or for the value that stands for empty, else the value.
        /// </summary>
        public static string NullIfEmpty(string value, string emptyValue)
        {
            return string.IsNullOrWhiteSpace(value) || value == emptyValue ? null : value;
        }
    }
}
