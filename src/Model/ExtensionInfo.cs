/*
 * Converts between a manufacturer id with a file extension and a string made of Identifier, four
 * characters of id, the separator and the extension. For example, manufacturer 0x00C5 with "abc"
 * gives "##FF00C5|abc".
 */
using System;
using System.Linq;

namespace Ixmebex.KnxPanel.Model
{
    public class ExtensionInfo
    {
        public static string Identifier = "##FF";

        public string KnxManufacturerId { get; }
        public string FileExtension { get; }
        public static char Separator = '|';

        /// <summary>
        /// Requires more than 10 characters, the "##FF" prefix and the separator at index 8, which
        /// leaves an extension of at least two characters; any other input throws. The four id
        /// characters are taken as they are and not checked as hex.
        /// </summary>
        public ExtensionInfo(string extensionString)
        {
            if (!string.IsNullOrEmpty(extensionString) && extensionString.Length > 10 && extensionString.StartsWith(Identifier))
            {
                if (extensionString.ElementAt(4 + 4).Equals(Separator))
                {
                    this.KnxManufacturerId = extensionString.Substring(4, 4);
                    this.FileExtension = extensionString.Substring(4 + 4 + 1);
                    return;
                }
            }

            throw new Exception(Properties.Resources.ErrorMessage_InvalidFormat);
        }

        public ExtensionInfo(ushort manufacturerId, string extension)
        {
            // X4 pads to four uppercase hex digits, the width the parsing constructor expects.
            this.KnxManufacturerId = string.Format("{0:X4}", manufacturerId);
            this.FileExtension = extension;
        }

        public string ExtensionInfoAsString()
        {
            return Identifier + this.KnxManufacturerId + Separator + this.FileExtension;
        }

    }
}
