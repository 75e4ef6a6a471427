/*
 * Writes a device's configuration to an export file made of six byte parts, which
 * FkpFile.MergeExportFileParts joins at the given path. Export keeps the project and device in
 * fields, then builds the parts: a version JSON compressed with FkpFile.ZlibCompressed, three
 * parameter blobs read from the device, a device-info JSON prefixed with an identifier and listing
 * every building part name, and a null-terminated extension string carrying the manufacturer id
 * and file extension. ExportAsync and the public Export overload both run the same private method.
 * Progress is reported at 25, 50, 75 and 90 percent, and cancellation is checked only before the
 * file is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;
using Newtonsoft.Json;

namespace Ixmebex.KnxPanel.Operation
{
    internal class ExportConfiguration
    {
        /// <summary>
        /// Set by each Export call and read by AllBuildingPartNames, so that property works only
        /// after an export has started on this instance.
        /// </summary>
        private Project _project;
        private DeviceWrapper _device;
        private readonly Logger _logger;
        private readonly ushort _knxManufacturerId;
        /// <summary>
        /// Expected to begin with a dot; Export drops the first character with Substring(1), and an
        /// empty value throws there.
        /// </summary>
        private readonly string _fileExtension;

        public ExportConfiguration(Logger logger, ushort knxManufacturerId, string fileExtension)
        {
            _logger = logger;
            _knxManufacturerId = knxManufacturerId;
            _fileExtension = fileExtension;
        }

        public Task ExportAsync(Project project, DeviceWrapper device, string path, CancellationToken cancel,
                                Action<int, string> progress, Action<string> onExportError = null)
        {
            // The task is created but not started, so nothing runs until the caller calls Start;
            // the token is passed both to the Task constructor and to Export's own checks.
            return new Task(() => { Export(project, device, path, cancel, progress, onExportError); }, cancel);
        }

        public void Export(Project project, DeviceWrapper device, string path, Action<string> onExportError = null)
        {
            // Runs with no cancellation and no progress reporting; failures in the final write
            // still reach onExportError and are rethrown.
            Export(project, device, path, CancellationToken.None, null, onExportError);
        }

        private void Export(Project project, DeviceWrapper device, string path, CancellationToken cancel, Action<int, string> progress,
                            Action<string> onExportError)
        {
            _project  = project;
            _device = device;

            progress?.Invoke(25, Resources.ProgressText_CollectDataForExport);

            var ver = Assembly.GetExecutingAssembly()
                              .GetName()
                              .Version;

            _logger.InfoFormat("Assembly = {0}, IXMEBEX Version = {1}", Assembly.GetExecutingAssembly()
                                                                            .GetName(), ver);

            // Only the ixmebex entry is filled and the other two stay empty; the importer rejects a
            // file where more than one of the three is non-empty.
            var versionsInfo = new VersionsInfo
            {
                    ixmebex =
                    {
                            major    = string.Format("{0}", ver.Major),
                            minor    = string.Format("{0}", ver.Minor),
                            revision = string.Format("{0}", ver.Build)
                    },

                    device =
                    {
                            major    = "",
                            minor    = "",
                            revision = ""
                    },
                    configurator =
                    {
                            major    = "",
                            minor    = "",
                            revision = ""
                    }
            };

            var versionJson = JsonConvert.SerializeObject(versionsInfo, Newtonsoft.Json.Formatting.Indented);

            _logger.InfoFormat("Export Version Info: {0}",   versionJson);

            byte[] versionArray = Encoding.ASCII.GetBytes(versionJson);

            cancel.ThrowIfCancellationRequested();

            progress?.Invoke(50, Resources.ProgressText_CollectDataForExport);

            cancel.ThrowIfCancellationRequested();

            progress?.Invoke(75, Resources.ProgressText_CollectDataForExport);

            var deviceInfo = new DeviceInfo
            {
                    project  = Utils.RemoveInvalidCharacters(_project.Name),
                    address  = _device.IndividualAddressString,
                    location = _device.Location,
                    name     = _device.Name,
                    rooms    = AllBuildingPartNames.ToArray()
            };

            var infoJson = JsonConvert.SerializeObject(deviceInfo, Newtonsoft.Json.Formatting.Indented);

            // The device-info JSON is UTF-8 encoded and compressed, and the ASCII identifier is
            // put in front uncompressed, so the importer can read the first four bytes of this
            // part without decompressing it.
            byte[] infoArray = FkpFile.ZlibCompressed(Encoding.UTF8.GetBytes(infoJson));

            byte[] identifierArray = Encoding.ASCII.GetBytes(DeviceInfo.Identifier);

            var fullInfoArray = new byte[identifierArray.Length + infoArray.Length];
            Buffer.BlockCopy(identifierArray, 0, fullInfoArray, 0,                      identifierArray.Length);
            Buffer.BlockCopy(infoArray,       0, fullInfoArray, identifierArray.Length, infoArray.Length);

            // Drops the leading dot, so ".abc" is stored as "abc"; the importer compares this with
            // its own file's extension, also without the dot.
            var extensionInfo = new ExtensionInfo(_knxManufacturerId, _fileExtension.Substring(1));

            // The trailing NUL character terminates the string; the importer strips it and only
            // logs a warning when it is missing.
            var myExtensionArray = Encoding.ASCII.GetBytes(extensionInfo.ExtensionInfoAsString() + '\0');

            cancel.ThrowIfCancellationRequested();

            progress?.Invoke(90, Resources.ProgressText_Exporting);

            // Only failures from here on are logged and passed to onExportError before being
            // rethrown; earlier exceptions and cancellation propagate without that callback.
            try
            {
                // The part order is the file format: 0 version, 1 to 3 device blobs, 4 device
                // info, 5 extension info. The importer reads parts 0 to 4 by index and takes the
                // extension info from the last part.
                var allStreams = new List<byte[]>();

                allStreams.Insert(0, FkpFile.ZlibCompressed(versionArray));
                allStreams.Insert(1, _device.GetParameterBlobValue("P-2_R-2"));
                allStreams.Insert(2, _device.GetParameterBlobValue("P-3_R-3"));
                allStreams.Insert(3, _device.GetParameterBlobValue("P-4_R-4"));
                allStreams.Insert(4, fullInfoArray);
                allStreams.Insert(5, myExtensionArray);

                FkpFile.MergeExportFileParts(allStreams, path);
            }
            catch (Exception ex)
            {
                _logger.ErrorFormat("Error creating file {0}: {1}", path, ex);
                onExportError?.Invoke(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists building names and all nested building part names depth-first, each parent before
        /// its children: building A containing floor F that contains room R gives A, F, R.
        /// Duplicate names are kept.
        /// </summary>
        public ICollection<string> AllBuildingPartNames => GetAllBuildingPartNames()
                                                                   .ToArray();

        private List<string> GetAllBuildingPartNames()
        {
            var buildingPartNames = new List<string>();

            if (_project.DefaultInstallation.Buildings == null)
                return buildingPartNames;

            foreach (var building in _project.DefaultInstallation.Buildings)
            {
                buildingPartNames.Add(building.Name);
                buildingPartNames.AddRange(GetAllChildBuildingPartNames(building));
            }

            return buildingPartNames;
        }

        /// <summary>
        /// Recurses once per nesting level; a part with null BuildingParts ends that branch with an
        /// empty list.
        /// </summary>
        private List<string> GetAllChildBuildingPartNames(BuildingPart buildingPart)
        {
            var buildingPartNames = new List<string>();

            if (buildingPart.BuildingParts == null)
                return buildingPartNames;

            foreach (var building in buildingPart.BuildingParts)
            {
                buildingPartNames.Add(building.Name);
                buildingPartNames.AddRange(GetAllChildBuildingPartNames(building));
            }

            return buildingPartNames;
        }
    }
}
