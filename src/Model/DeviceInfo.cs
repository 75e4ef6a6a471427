/*
 * Plain data holder for a device's project, location, name, address and room names, plus a shared
 * Identifier string.
 */
namespace Ixmebex.KnxPanel.Model
{
    public class DeviceInfo
    {
        public string project { get; set; }
        public string location { get; set; }
        public string name { get; set; }
        public string address { get; set; }

        public string[] rooms { get; set; }

        public static string Identifier = "##00";
    }
}
