/*
 * VersionInfo holds a major.minor.revision version as strings and packs it into 16 bits: 5 bits of
 * major, 5 of minor and 6 of revision. VersionsInfo groups three of these, and its constructor
 * creates all three non-null.
 */
using System;

namespace Ixmebex.KnxPanel.Model
{
    public class VersionInfo
    {
        public string major { get; set; }
        public string minor { get; set; }
        public string revision { get; set; }

        /// <summary>
        /// Example: 2.1.3 gives (2&lt;&lt;11)|(1&lt;&lt;6)|3 = 4163. Empty parts count as 0, and
        /// parts wider than their field are masked, so major 33 packs as 1. Non-numeric text or
        /// values over 255 make Convert.ToByte throw.
        /// </summary>
        public static ushort Convert2UShort(VersionInfo versionInfo)
        {
            byte major = string.IsNullOrEmpty(versionInfo.major) ? Convert.ToByte(0) : Convert.ToByte(versionInfo.major);
            byte minor = string.IsNullOrEmpty(versionInfo.minor) ? Convert.ToByte(0) : Convert.ToByte(versionInfo.minor);
            byte revision = string.IsNullOrEmpty(versionInfo.revision) ? Convert.ToByte(0) : Convert.ToByte(versionInfo.revision);

            return (ushort)((((major & 0x1F) << 11) | ((minor & 0x1F) << 6) | (revision & 0x3F)));
        }

        /// <summary>
        /// Reverses Convert2UShort, so 4163 yields "2", "1" and "3". Values lost to masking are not
        /// recovered.
        /// </summary>
        public static VersionInfo Convert2VersionInfo(ushort version)
        {
            return new VersionInfo
            {
                major = string.Format("{0}", (byte)((version >> 11) & 0x1F)),
                minor = string.Format("{0}", (byte)((version >> 6) & 0x1F)),
                revision = string.Format("{0}", (byte)(version & 0x3F))
            };
        }

        public static int GetVersionMajor(VersionInfo versionInfo)
        {
            if (!string.IsNullOrEmpty(versionInfo.major))
            {
                return Convert.ToByte(versionInfo.major);
            }

            return Convert.ToByte(0);
        }

        /// <summary>
        /// Only major is checked, so a version with minor or revision set but no major still counts
        /// as empty.
        /// </summary>
        public static bool IsEmpty(VersionInfo versionInfo)
        {
            if (string.IsNullOrEmpty(versionInfo.major))
            {
                return true;
            }

            return false;
        }
    }

    public class VersionsInfo
    {
        public VersionsInfo()
        {
            ixmebex = new VersionInfo();
            configurator = new VersionInfo();
            device = new VersionInfo();
        }
        public VersionInfo ixmebex { get; set; }
        public VersionInfo configurator { get; set; }
        public VersionInfo device { get; set; }
    }
}
