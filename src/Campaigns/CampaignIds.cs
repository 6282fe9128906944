using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Campaigns
{
    /// <summary>
    /// Identifiers of campaigns: 128 random bits, as 32 lowercase hexadecimal
    /// characters. They name folders, so they can never carry a separator.
    /// </summary>
    public static class CampaignIds
    {
        public const int Length = 32;

        public static string NewId()
        {
            // Two hex characters per byte: 16 bytes make the 32 characters.
            var bytes = new byte[Length / 2];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            var builder = new StringBuilder(Length);
            foreach (var value in bytes)
            {
                // Invariant culture and lowercase "x2" keep the output within what IsValid
                // accepts.
                builder.Append(value.ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// True for an id that can only name a campaign folder: what reaches the path
        /// building of <c>FileManager</c> has to go through here first.
        /// </summary>
        public static bool IsValid(string id)
        {
            if (string.IsNullOrEmpty(id) || id.Length != Length)
            {
                return false;
            }

            foreach (var character in id)
            {
                // Only lowercase hex passes; an uppercase id is rejected even though NewId could
                // never produce one.
                if (!((character >= '0' && character <= '9') || (character >= 'a' && character <= 'f')))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
