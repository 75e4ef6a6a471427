/*
 * Builds a temporary .ksp file for tests by merging six parts with FkpFile.MergeExportFileParts:
 * zlib-compressed version JSON, the compressed panel JSON, two empty parts, device info and a
 * null-terminated extension string. Write puts the file in the temp directory under a random name
 * and returns its path. Its parameters let a test change the ixmebex or device major version, the
 * panel, the extension text or the file extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ixmebex.KnxPanel.Model;

namespace Ixmebex.KnxPanel.Tests
{
    /// <summary>
    /// Builds a .ksp file laid out as ExportConfiguration writes it.
    /// </summary>
    internal static class KspFile
    {
        /// <summary>
        /// Two elements map function keys to items 1 and 2. Item 1 has status number 3 and command
        /// number 4, and item 2 has only status number 5, so the tests expect objects 3, 4 and 5.
        /// </summary>
        public const string Panel = @"{
  ""elements"": { ""objects_list"": {
    ""e1"": { ""@class"": ""psoe_button"", ""function_map"": { ""switch"": ""1"" } },
    ""e2"": { ""@class"": ""psoe_value"", ""function_map"": { ""value"": ""2"" } } } },
  ""items"": { ""objects_list"": {
    ""1"": { ""status"": ""3"", ""command"": ""4"", ""name"": ""Light"", ""type"": ""dpt_1"", ""typeformat"": ""1"" },
    ""2"": { ""status"": ""5"", ""name"": ""Temperature"", ""type"": ""dpt_9"" } } }
}";

        public static byte[] Compressed(string json)
        {
            // The JSON is turned into ASCII bytes first, because FkpFile compresses bytes, not
            // strings.
            return FkpFile.ZlibCompressed(Encoding.ASCII.GetBytes(json));
        }

        public static string Write(
            string ixmebexMajor = "1",
            string deviceMajor = "",
            string panel = Panel,
            string extensionInfo = null,
            string fileExtension = ".ksp")
        {
            var versions = Compressed(
                $@"{{ ""ixmebex"": {{ ""major"": ""{ixmebexMajor}"", ""minor"": ""2"", ""revision"": ""3"" }},
                     ""configurator"": {{ ""major"": """" }}, ""device"": {{ ""major"": ""{deviceMajor}"" }} }}");
            // The device info part is the plain identifier bytes followed directly by compressed
            // project JSON, all in one part.
            var deviceInfo = new List<byte>(Encoding.ASCII.GetBytes(DeviceInfo.Identifier));
            deviceInfo.AddRange(Compressed(@"{ ""project"": ""Home"", ""name"": ""Panel"", ""rooms"": [ ""Kitchen"" ] }"));
            // A null extensionInfo falls back to the text built from ExtensionInfo(4, "ksp").
            var extension = extensionInfo ?? new ExtensionInfo(4, "ksp").ExtensionInfoAsString();

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + fileExtension);
            // The order of the list fixes which part is which in the merged file, so the two empty
            // arrays keep the device info and extension in fifth and sixth place.
            FkpFile.MergeExportFileParts(new List<byte[]>
            {
                versions,
                Compressed(panel),
                new byte[0],
                new byte[0],
                deviceInfo.ToArray(),
                Encoding.ASCII.GetBytes(extension + '\0')
            }, path);
            return path;
        }
    }
}
