/*
 * Reads an export file back into a device. Initialize must run first; it checks the extension and
 * splits the file into byte parts with FkpFile.GetImportFileParts. Then come the checks:
 * CheckVersion reads part 0 and keeps the chosen version in _versionInfo, CheckDeviceInfo parses
 * part 4, and CheckFileExtensionAndManufacturer validates the last part. AnalyzeImportFile then
 * locates the function texts, decodes the new object items from part 1 and compares them with the
 * device's current blob, returning difference messages and keeping the unchanged object numbers.
 * Import uses all of this state to rewrite parameters, blobs and communication objects inside one
 * undo marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Common.Types;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixmebex.KnxPanel.Operation
{
    internal class ImportConfiguration
    {
        private Project                     _project;
        private DeviceWrapper               _device;
        private readonly string                        _path;
        private readonly Logger                        _logger;
        private readonly ushort                        _knxManufacturerId;
        /// <summary>
        /// Parts of the file in stored order; null until Initialize runs, so every other public
        /// method needs Initialize first.
        /// </summary>
        private          List<byte[]>                  _byteArraysInImportFile;
        /// <summary>
        /// Function text bytes with their four-byte identifier removed, or an empty array when no
        /// part carries function texts; set by CheckFunctionTextInfo.
        /// </summary>
        private          byte[]                        _functionTextByteArrayWithoutIdentifier;
        /// <summary>
        /// Filled together with _comObjectUnchanged by AnalyzeImportFile, which must therefore run
        /// before Import.
        /// </summary>
        private          Dictionary<uint, ObjectItem>  _newObjectItems;
        private          List<uint>                    _comObjectUnchanged;
        /// <summary>
        /// Chosen by CheckVersion and written into P-1_R-1 by Import.
        /// </summary>
        private          VersionInfo                   _versionInfo;

        public ImportConfiguration(Project project, DeviceWrapper device, string path, Logger logger, ushort knxManufacturerId)
        {
            _project           = project;
            _device            = device;
            _path              = path;
            _logger            = logger;
            _knxManufacturerId = knxManufacturerId;
        }

        public void Initialize(string fileExtension)
        {
            string extension = Path.GetExtension(_path);

            // The comparison ignores case: with fileExtension ".abc", a file named "x.ABC" passes
            // here. A path without any extension is rejected.
            if (string.IsNullOrEmpty(extension) || !extension.Equals(fileExtension, StringComparison.OrdinalIgnoreCase))
                throw new Exception(Resources.ErrorMessage_InvalidFormat + ": " + extension);

            _byteArraysInImportFile = FkpFile.GetImportFileParts(_path)
                                             .ToList();
        }

        public void CheckVersion()
        {
            var versionsInfo = GetVersionsInfo(_byteArraysInImportFile[0]);

            // These three checks allow at most one of the ixmebex, device and configurator version
            // entries to be filled.
            if (!VersionInfo.IsEmpty(versionsInfo.ixmebex) && !VersionInfo.IsEmpty(versionsInfo.configurator))
                throw new Exception(Resources.ErrorMessage_InvalidVersionInfo);

            if (!VersionInfo.IsEmpty(versionsInfo.device) && !VersionInfo.IsEmpty(versionsInfo.configurator))
                throw new Exception(Resources.ErrorMessage_InvalidVersionInfo);

            if (!VersionInfo.IsEmpty(versionsInfo.ixmebex) && !VersionInfo.IsEmpty(versionsInfo.device))
                throw new Exception(Resources.ErrorMessage_InvalidVersionInfo);

            // With all three entries empty, this default VersionInfo stays in place and the major
            // version check below decides.
            _versionInfo = new VersionInfo();

            if (!VersionInfo.IsEmpty(versionsInfo.ixmebex))
                _versionInfo = versionsInfo.ixmebex;

            if (!VersionInfo.IsEmpty(versionsInfo.device))
                _versionInfo = versionsInfo.device;

            if (!VersionInfo.IsEmpty(versionsInfo.configurator))
                _versionInfo = versionsInfo.configurator;


            var ver = Assembly.GetExecutingAssembly().GetName().Version;

            int versionMajor = VersionInfo.GetVersionMajor(_versionInfo);

            // Only the major number must match the running assembly: a file with major 2 imports
            // into assembly version 2.x whatever its minor and revision, while major 3 is
            // rejected.
            if (versionMajor < 1)
                throw new Exception(string.Format(Resources.ErrorMessage_InvalidMajorVersion, _versionInfo.major));

            if (versionMajor != ver.Major)
            {
                throw new Exception(string.Format(Resources.ErrorMessage_DifferentMajorVersion, _versionInfo.major, ver.Major));
            }
        }

        public void CheckDeviceInfo()
        {
            // Files with four or fewer parts have no device info to check and pass.
            if (_byteArraysInImportFile.Count > 4)
            {
                using (var stream = new MemoryStream(_byteArraysInImportFile[4]))
                {
                    stream.Position = 0;

                    byte[] identifierArray = new byte[4];
                    // Reads the part's first four bytes as its prefix; Export writes
                    // DeviceInfo.Identifier in ASCII before the compressed JSON, so stripping four
                    // bytes assumes a four-character identifier.
                    stream.Read(identifierArray, 0, 4);

                    string identifier = Encoding.ASCII.GetString(identifierArray);

                    if (string.IsNullOrEmpty(identifier))
                        throw new Exception(Resources.ErrorMessage_InvalidFormat);

                    if (identifier.StartsWith(DeviceInfo.Identifier))
                    {
                        var byteArrayWithoutIdentifier = new byte[_byteArraysInImportFile[4].Length - 4];
                        Buffer.BlockCopy(_byteArraysInImportFile[4], 4, byteArrayWithoutIdentifier, 0, byteArrayWithoutIdentifier.Length);

                        GetDeviceInfo(byteArrayWithoutIdentifier);
                    }
                    else if (identifier.StartsWith(ExtensionInfo.Identifier))
                    {
                        // When part 4 holds the extension info instead, the file has no device
                        // info to check.
                        return;
                    }
                    else
                    {
                        // A part without any known prefix is treated as compressed JSON in full.
                        GetDeviceInfo(_byteArraysInImportFile[4]);
                    }
                }
            }
        }

        public void CheckFunctionTextInfo()
        {
            _functionTextByteArrayWithoutIdentifier = new byte[0];

            // Function texts may sit in part 4 or part 5; the first part whose prefix matches
            // wins, and a match in part 4 ends the search before part 5.
            for (int i = 4; i <= 5; i++)
            {
                if (_byteArraysInImportFile.Count > i)
                {
                    using (var stream = new MemoryStream(_byteArraysInImportFile[i]))
                    {
                        stream.Position = 0;

                        byte[] identifierArray = new byte[4];
                        stream.Read(identifierArray, 0, 4);

                        string identifier = Encoding.ASCII.GetString(identifierArray);

                        if (string.IsNullOrEmpty(identifier))
                            throw new Exception(Resources.ErrorMessage_InvalidFormat);

                        if (identifier.StartsWith(FunctionTextInfo.Identifier))
                        {
                            _functionTextByteArrayWithoutIdentifier = new byte[_byteArraysInImportFile[i].Length - 4];
                            Buffer.BlockCopy(_byteArraysInImportFile[i], 4, _functionTextByteArrayWithoutIdentifier, 0,
                                             _functionTextByteArrayWithoutIdentifier.Length);

                            _logger?.InfoFormat("FunctionText in ByteArray {0}", i);

                            return;
                        }
                    }
                }
            }

            _logger?.InfoFormat("No ByteArray FunctionText found");
        }

        public void CheckFileExtensionAndManufacturer(bool ignoreMissingEntry = false)
        {
            int             count         = _byteArraysInImportFile.Count;
            ExtensionInfo   extensionInfo = null;

            // The extension info is looked for only in the last part, and only when the file has
            // at least four parts.
            if (count >= 4)
                extensionInfo = GetExtensionInfo(_byteArraysInImportFile[count - 1]);

            if (extensionInfo != null)
            {
                // The manufacturer id is compared as four uppercase hex digits, so id 197 must be
                // stored as "00C5"; the string comparison is case-sensitive.
                if (extensionInfo.KnxManufacturerId != $"{_knxManufacturerId:X4}")
                    throw new Exception(Resources.ErrorMessage_InvalidFormat);

                string myExtension = Path.GetExtension(_path);
                if (string.IsNullOrEmpty(myExtension))
                    throw new Exception(Resources.ErrorMessage_InvalidFormat);

                // Unlike Initialize, this comparison is case-sensitive: stored "abc" matches a
                // file "x.abc" but not "x.ABC".
                if (!extensionInfo.FileExtension.Equals(myExtension.Substring(1)))
                    throw new Exception(Resources.ErrorMessage_InvalidFormat);
            }
            else
            {
                // With ignoreMissingEntry true, a file whose last part is not extension info, or
                // that has fewer than four parts, passes this check.
                if (!ignoreMissingEntry)
                {
                    _logger?.ErrorFormat("No extension info found for {0:X4} in {1}", _knxManufacturerId, _path);

                    throw new Exception(Resources.ErrorMessage_InvalidFormat);
                }
            }
        }

        /// <summary>
        /// Needs Initialize first. Object items are decoded from part 1 of the file and from the
        /// device's current P-2_R-2 blob; Utils.GetDifferences returns the messages for the caller
        /// and fills _comObjectUnchanged for Import.
        /// </summary>
        public List<string> AnalyzeImportFile()
        {
            CheckFunctionTextInfo();

            _newObjectItems = ObjectItems.Retrieve(_byteArraysInImportFile[1], _logger);

            var oldObjectItems = ObjectItems.Retrieve(_device.GetParameterBlobValue("P-2_R-2"), _logger);

            var messages = Utils.GetDifferences(oldObjectItems, _newObjectItems, _device, _logger, out _comObjectUnchanged);

            return messages;
        }

        public Task ImportAsync(CancellationToken cancel, Action<int, string> progress, Action<List<string>> onImportError = null)
        {
            // Creates the task without starting it, so Import runs only after the caller calls
            // Start.
            return new Task(() => { Import(cancel, progress); }, cancel);
        }

        public void Import()
        {
            Import(CancellationToken.None, null);
        }

        private void Import(CancellationToken cancel, Action<int, string> progress)
        {
            // Computed before the undo marker opens, so a failure here leaves the project
            // untouched and is not logged by this method; the project's product language is passed
            // as a two-letter ISO code.
            var comObjectsToRelease = ComObjectsToRelease.Retrieve(_newObjectItems, _functionTextByteArrayWithoutIdentifier,
                                                                   _project.Root.ProductLanguage
                                                                         .TwoLetterISOLanguageName, _comObjectUnchanged, _logger, cancel,
                                                                   progress);

            var identifierToLength    = _device.GetDictionaryDPTypeIdToLengthInBits();
            var parameterIdToValue = ComObjectsToRelease.GetParameterIdToValue(comObjectsToRelease, identifierToLength);

            // All device changes below are grouped under one undo marker: they are committed
            // together at the end, or discarded when any step throws, after which the exception is
            // rethrown.
            using (Knx.Ets.Sdk.UndoRedo.Marker marker = _project.UndoManager.OpenMarker("Import"))
            {
                try
                {
                    CompletionStatus? completionStatus = default;

                    // A device whose completion status is Disabled or LockedByProgram is switched
                    // to Default while the writes below run, and the saved status is put back
                    // before commit.
                    if (_device.CompletionStatus == CompletionStatus.Disabled ||
                        _device.CompletionStatus == CompletionStatus.LockedByProgram)
                    {
                        completionStatus = _device.CompletionStatus;

                        _device.CompletionStatus = CompletionStatus.Default;
                    }

                    cancel.ThrowIfCancellationRequested();

                    // Written even when no function text part was found, in which case the stored
                    // data becomes an empty array.
                    _device.SetBinaryData("FunctionTexts", _functionTextByteArrayWithoutIdentifier);

                    Dictionary<string, uint> versionSet = new Dictionary<string, uint>();
                    // The version chosen by CheckVersion is stored in P-1_R-1 after
                    // VersionInfo.Convert2UShort turns it into one number.
                    versionSet.Add("P-1_R-1", VersionInfo.Convert2UShort(_versionInfo));
                    _device.SetParameterValues(versionSet);

                    var verificationComObjectArray = new Dictionary<string, uint>();

                    progress?.Invoke(0, Resources.ProgressText_UpdateDevice);

                    int index = 0;

                    // Every active object number not in comObjectsToRelease gets two parameters
                    // zeroed: object n maps to P-(2n+14) and P-(2n+15), so object 3 clears
                    // P-20_R-20 and P-21_R-21.
                    foreach (uint number in _device.GetActiveComObjectNumbers())
                    {
                        // Progress moves from 0 toward 80 but counts only zeroed objects: with 10
                        // active objects of which 4 have been zeroed, it reports 32. With no
                        // active objects the loop body never runs, so the division never sees
                        // zero.
                        progress?.Invoke(80 * index / _device.GetActiveComObjectNumbers().Count(), Resources.ProgressText_UpdateDevice);

                        if (!comObjectsToRelease.ContainsKey(number))
                        {
                            verificationComObjectArray.Add($"P-{2 * number + 14}_R-{2 * number + 14}", 0);
                            verificationComObjectArray.Add($"P-{2 * number + 15}_R-{2 * number + 15}", 0);

                            index++;
                        }
                    }

                    if (verificationComObjectArray.Any())
                    {
                        _device.SetParameterValues(verificationComObjectArray);
                    }

                    progress?.Invoke(80, Resources.ProgressText_UpdateDevice);

                    // Applied after the zeroing, so a parameter present in both dictionaries ends
                    // with the value from parameterIdToValue.
                    _device.SetParameterValues(parameterIdToValue);

                    // An empty blob part leaves the device's current blob unchanged; parts 1 to 3
                    // must exist, otherwise the index throws and the marker is discarded.
                    if (_byteArraysInImportFile[1].Length > 0)
                        _device.SetParameterBlobValue("P-2_R-2", _byteArraysInImportFile[1]);

                    if (_byteArraysInImportFile[2].Length > 0)
                        _device.SetParameterBlobValue("P-3_R-3", _byteArraysInImportFile[2]);

                    if (_byteArraysInImportFile[3].Length > 0)
                        _device.SetParameterBlobValue("P-4_R-4", _byteArraysInImportFile[3]);

                    _device.UpdateCommunicationObjects(comObjectsToRelease);

                    progress?.Invoke(100, Resources.ProgressText_UpdateDevice);

                    if (completionStatus != null)
                    {
                        _device.CompletionStatus = (CompletionStatus)completionStatus;
                    }

                    marker?.Commit();
                }
                catch (Exception ex)
                {
                    _logger?.ErrorFormat("Error setting values for parameter {0}: {1}", _device.DisplayName, ex);

                    marker?.Discard();

                    throw;
                }
            }
        }

        /// <summary>
        /// Returns a VersionsInfo with default entries when the part, or its uncompressed form, is
        /// empty. Otherwise the device, ixmebex and configurator keys are each read only when
        /// present as JSON objects, and a missing key keeps its default entry; invalid JSON makes
        /// JObject.Parse throw.
        /// </summary>
        private VersionsInfo GetVersionsInfo(byte[] versionInfoBytes)
        {
            if (versionInfoBytes.Length > 0)
            {
                byte[] uncompressed = FkpFile.ZlibUncompress(versionInfoBytes);

                if (uncompressed.Length > 0)
                {
                    using (var stream = new MemoryStream(uncompressed))
                    {
                        stream.Position = 0;

                        using (var reader = new StreamReader(stream))
                        {
                            var jobject = JObject.Parse(reader.ReadToEnd());

                            _logger?.InfoFormat("Import: version {0}", jobject);

                            var versionsInfo = new VersionsInfo();

                            if (jobject["device"] is JObject deviceObject)
                            {
                                var device = JsonConvert.DeserializeObject<VersionInfo>(deviceObject.ToString());
                                versionsInfo.device = device;
                            }

                            if (jobject["ixmebex"] is JObject ixmebexObject)
                            {
                                var ixmebex = JsonConvert.DeserializeObject<VersionInfo>(ixmebexObject.ToString());
                                versionsInfo.ixmebex = ixmebex;
                            }

                            if (jobject["configurator"] is JObject configuratorObject)
                            {
                                var configurator = JsonConvert.DeserializeObject<VersionInfo>(configuratorObject.ToString());
                                versionsInfo.configurator = configurator;
                            }

                            return versionsInfo;
                        }
                    }
                }
            }

            return new VersionsInfo();
        }

        /// <summary>
        /// Returns null for an empty part or for text not starting with ExtensionInfo.Identifier,
        /// so callers treat both as a missing entry; the text is decoded with StreamReader's
        /// default UTF-8.
        /// </summary>
        private ExtensionInfo GetExtensionInfo(byte[] extensionInfoBytes)
        {
            if (extensionInfoBytes.Length > 0)
            {
                using (var stream = new MemoryStream(extensionInfoBytes))
                {
                    stream.Position = 0;

                    using (var reader = new StreamReader(stream))
                    {
                        string extensionInfo = reader.ReadToEnd();

                        if (string.IsNullOrEmpty(extensionInfo))
                        {
                            _logger?.Info("Empty string");
                            return null;
                        }

                        if (!extensionInfo.StartsWith(ExtensionInfo.Identifier))
                        {
                            _logger?.InfoFormat("{0}: no Extension Info stream", extensionInfo);
                            return null;
                        }

                        // Export appends one NUL character, which is removed before parsing; a
                        // missing terminator only logs a warning, so text with one trailing NUL
                        // and the same text without it parse alike.
                        if (extensionInfo.EndsWith("\0"))
                        {
                            extensionInfo = extensionInfo.Substring(0, extensionInfo.Length - 1);
                        }
                        else
                        {
                            _logger?.WarnFormat("No Null terminator found: {0}", extensionInfo);
                        }

                        _logger?.InfoFormat("Get Extension Info: extension Info {0}", extensionInfo);

                        try
                        {
                            // Parse errors from ExtensionInfo are logged and rethrown, which fails
                            // the manufacturer and extension check.
                            return new ExtensionInfo(extensionInfo);
                        }
                        catch (Exception ex)
                        {
                            _logger?.Error(ex.Message);

                            throw;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a default DeviceInfo for an empty part or empty uncompressed data; otherwise the
        /// JSON is parsed and deserialized, and malformed JSON throws from JObject.Parse.
        /// </summary>
        private DeviceInfo GetDeviceInfo(byte[] deviceInfoArray)
        {
            var retValue = new DeviceInfo();

            if (deviceInfoArray.Length > 0)
            {
                byte[] uncompressed = FkpFile.ZlibUncompress(deviceInfoArray);

                if (uncompressed.Length > 0)
                {
                    using (var stream = new MemoryStream(uncompressed))
                    {
                        if (stream.Length > 0)
                        {
                            stream.Position = 0;

                            using (var reader = new StreamReader(stream))
                            {
                                var jobject = JObject.Parse(reader.ReadToEnd());

                                if (jobject != null)
                                {
                                    return JsonConvert.DeserializeObject<DeviceInfo>(jobject.ToString());
                                }
                            }
                        }
                    }
                }
            }

            return retValue;
        }
    }
}
