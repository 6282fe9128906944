/*
 * Cleans user-entered text in place and reports whether the result is usable, meaning at least
 * three characters made of word characters and single spaces.
 */
using UnityEngine;
using System.Text.RegularExpressions;

namespace Helpers
{
    public class StringHelper
    {
        private static readonly Regex InvalidCharsRegex = new Regex(@"[^\w ]", RegexOptions.Compiled);
        private static readonly Regex MultiSpaceRegex = new Regex(@"\s+", RegexOptions.Compiled);

        public static bool TrySanitize(ref string input)
        {
            // Handle null/whitespace first
            if (string.IsNullOrWhiteSpace(input))
            {
                input = string.Empty;
                return false;
            }

            // Trim and remove invalid characters
            string sanitized = input.Trim();
            // This keeps only word characters and literal spaces, so tabs and newlines are removed
            // here too.
            sanitized = InvalidCharsRegex.Replace(sanitized, "");
            // This collapses the runs of spaces that removals leave behind, so "a - b" becomes "a
            // b".
            sanitized = MultiSpaceRegex.Replace(sanitized, " ");

            // Validation failure case
            if (sanitized.Length < 3)
            {
                // On failure input still receives the cleaned text, so "a!" comes back as "a".
                input = sanitized; // Still return cleaned version
                return false;
            }

            // Success case
            input = sanitized;
            return true;
        }
    }
}
