using System;
using System.Text.RegularExpressions;

namespace CloudConnector.Utilities
{
    public static class TextUtility
    {
        /// <summary>
        /// Appends the line on a new line of the text. A null or empty text gives the line, a null or empty line leaves the text as it is.
        /// </summary>
        public static string AppendLine(this string text, string line)
        {
            if (string.IsNullOrEmpty(text))
            {
                return line;
            }

            return string.IsNullOrEmpty(line) ? text : text + Environment.NewLine + line;
        }

        public static bool IsValidEmailAddress(this string text)
        {
            return Regex.IsMatch(text.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Digits, optionally after a leading +, with spaces, slashes, hyphens and parentheses between them.
        /// </summary>
        public static bool IsValidTelefoneNumber(this string text)
        {
            return Regex.IsMatch(text.Trim(), @"^\+?[\d /()-]*\d[\d /()-]*$");
        }
    }
}
