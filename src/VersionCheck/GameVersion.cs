using System;
using System.Globalization;
using System.Text;

namespace VersionCheck
{
    /// <summary>
    /// A dotted version such as 0.1.0.0, of up to <see cref="MaxGroups"/> groups. Any text after the
    /// first line is ignored.
    /// </summary>
    public readonly struct GameVersion : IComparable<GameVersion>
    {
        /// <summary>
        /// The most groups a version may hold; a text with more is not read as a version.
        /// </summary>
        public const int MaxGroups = 6;

        /// <summary>
        /// Null in default(GameVersion). GroupCount reads that as no groups, so default prints as
        /// empty and compares equal to 0.0.
        /// </summary>
        private readonly int[] _groups;

        private GameVersion(int[] groups)
        {
            _groups = groups;
        }

        private int GroupCount => _groups == null ? 0 : _groups.Length;

        /// <summary>A group it lacks reads zero, 0.7 and 0.7.0.0 being the same version.</summary>
        private int GroupAt(int index)
        {
            return index < GroupCount ? _groups[index] : 0;
        }

        /// <summary>
        /// Reads a version from the first line of the text, false where there is none: empty, a
        /// group no number, more than <see cref="MaxGroups"/> groups.
        /// </summary>
        public static bool TryParse(string text, out GameVersion version)
        {
            // An out value is set before any early return; a failed parse leaves default.
            version = default(GameVersion);

            string first = FirstLine(text);
            if (first.Length == 0)
            {
                return false;
            }

            // '+' carries the build metadata given to a semantic version; every group is then
            // checked all the same.
            string[] parts = first.Split(new char[] { '.', '+' });
            if (parts.Length > MaxGroups)
            {
                return false;
            }

            var groups = new int[parts.Length];

            for (var index = 0; index < parts.Length; index++)
            {
                int number;
                // Split keeps empty entries, so "1..2" or a trailing dot gives an empty part,
                // which is rejected. NumberStyles.None refuses signs and spaces. A group past
                // int.MaxValue, such as 99999999999, fails TryParse and the whole text is no
                // version.
                if (!IsAsciiDigits(parts[index])
                    || !int.TryParse(parts[index], NumberStyles.None, CultureInfo.InvariantCulture,
                                     out number))
                {
                    return false;
                }

                groups[index] = number;
            }

            version = new GameVersion(groups);
            return true;
        }

        /// <summary>
        /// The first line of the text, trimmed - empty where there is no text.
        /// </summary>
        public static string FirstLine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // A byte order mark is not whitespace to Trim(), so it is dropped on its own.
            string line = text.Trim().TrimStart('\uFEFF').TrimStart();

            // The text is trimmed before the cut, so leading blank lines are skipped:
            // "\n\n0.7\nnotes" gives "0.7".
            int newline = line.IndexOfAny(new char[] { '\r', '\n' });
            if (newline >= 0)
            {
                line = line.Substring(0, newline);
            }

            return line.Trim();
        }

        /// <summary>
        /// A run of ASCII digits only: char.IsDigit() would also pass other scripts' digits.
        /// </summary>
        private static bool IsAsciiDigits(string value)
        {
            if (value.Length == 0)
            {
                return false;
            }

            foreach (char c in value)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares group by group over the longer of the two, a group one lacks read as zero.
        /// 0.7.70.321 compares greater than 0.7.70.319 - the reason this is not a string comparison.
        /// </summary>
        public int CompareTo(GameVersion other)
        {
            int count = Math.Max(GroupCount, other.GroupCount);

            for (var index = 0; index < count; index++)
            {
                int comparison = GroupAt(index).CompareTo(other.GroupAt(index));
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            return 0;
        }

        /// <summary>The groups joined by dots, no padding.</summary>
        public override string ToString()
        {
            if (GroupCount == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            var first = true;
            // The groups are printed as parsed, so 0.7 and 0.7.0 compare equal yet print
            // differently.
            for (var index = 0; index < _groups.Length; index++)
            {
                if (!first)
                {
                    sb.Append('.');
                }

                sb.Append(_groups[index].ToString(CultureInfo.InvariantCulture));
                first = false;
            }

            return sb.ToString();
        }
    }
}
