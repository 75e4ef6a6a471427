/*
 * Exports a device to a temporary .ksp file and reads it back with the import side, so the writer
 * and the reader are checked against each other. The device has three byte-array parameters and
 * names with umlauts and a colon. The test expects the import checks to pass, the fourth file part
 * to hold one blob's bytes, and the JSON in the fifth part to keep the accents while the colon is
 * dropped from the project name.
 */
using System.IO;
using System.Linq;
using System.Text;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Operation;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;
using Newtonsoft.Json;
using Xunit;

namespace Ixmebex.KnxPanel.Tests
{
    public class ExportConfigurationTests
    {
        [Fact]
        public void ExportedFilePassesTheImportChecksAndKeepsAccentedNames()
        {
            var project = new Project { Name = "Müller: Haus" };
            var kitchen = new BuildingPart { Name = "Küche" };
            project.DefaultInstallation.Buildings.Add(kitchen);
            var device = new Device { Name = "Panel", IndividualAddressString = "1.1.5", Building = kitchen };
            foreach (var blob in new[] { "P-2_R-2", "P-3_R-3", "P-4_R-4" })
                device.ParameterInstanceRefs.Add(new ParameterInstanceRef { Id = "M-0004_A-0131_" + blob, Value = new byte[] { 1, 2 } });
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ksp");

            new ExportConfiguration(new Logger("test"), 4, ".ksp").Export(project, Devices.Wrap(device), path);

            // Only the path and the 4 given to the exporter are set; the other arguments are null
            // because only the checks run.
            var importer = new ImportConfiguration(null, null, path, null, 4);
            importer.Initialize(".ksp");
            importer.CheckVersion();
            importer.CheckFileExtensionAndManufacturer();
            importer.CheckDeviceInfo();
            var parts = FkpFile.GetImportFileParts(path).ToList();
            Assert.Equal(new byte[] { 1, 2 }, parts[3]);
            // The part's first four bytes are skipped and the rest is zlib-inflated and read as
            // UTF-8 JSON.
            var info = JsonConvert.DeserializeObject<DeviceInfo>(Encoding.UTF8.GetString(FkpFile.ZlibUncompress(parts[4].Skip(4).ToArray())));
            Assert.Equal(new[] { "Müller Haus", "Küche", "Panel", "1.1.5" }, new[] { info.project, info.location, info.name, info.address });
            Assert.Equal(new[] { "Küche" }, info.rooms);
        }
    }
}
