/*
 * Rebuilds a device's parameter values and communication objects from the P-2_R-2 blob and
 * function texts the device already stores. The blob is decoded twice, once as the new item set
 * and once as the old, so Utils.GetDifferences compares the stored configuration with itself; the
 * unchanged object numbers it yields feed ComObjectsToRelease.Retrieve. The rest follows Import in
 * ImportConfiguration: zero the parameters of active objects not released, set the computed
 * parameter values, write the blob back and update communication objects, all under one undo
 * marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Sdk;
using Knx.Ets.Sdk.Project;

namespace Ixmebex.KnxPanel.Operation
{
    class UpdateFromDevice
    {
        public Task UpdateAsync(Project                project, DeviceWrapper device,
                                Logger                 logger,  CancellationToken cancel,   Action<int, string> progress,
                                Action<List<string>> onImportError = null)
        {
            // The task is created without being started, so Update runs only after the caller
            // calls Start.
            return new Task(() => { Update(project, device, logger, cancel, progress); }, cancel);
        }

        public void Update(Project project, DeviceWrapper device, Logger logger)
        {
            Update(project, device, logger, CancellationToken.None, null);
        }

        private void Update(Project project, DeviceWrapper device,
                                Logger                 logger,  CancellationToken cancel,
                                Action<int, string>    progress)
        {
            // Function texts are taken from the device itself rather than from a file.
            var functionTextByteArrayWithoutIdentifier = device.GetBinaryData("FunctionTexts");
            // The panel configuration the device stores; a device holding none returns below.
            var newObjectItemsBytes                    = device.GetParameterBlobValue("P-2_R-2") ?? new byte[0];

            if (newObjectItemsBytes.Length == 0)
                return;

            Dictionary<uint, ObjectItem> newObjectItems = ObjectItems.Retrieve(newObjectItemsBytes, logger);

            var oldObjectItems = ObjectItems.Retrieve(device.GetParameterBlobValue("P-2_R-2"), logger);

            Utils.GetDifferences(oldObjectItems, newObjectItems, device, logger, out List<uint> comObjectUnchanged);

            var comObjectsToRelease = ComObjectsToRelease.Retrieve(newObjectItems, functionTextByteArrayWithoutIdentifier,
                                                                   project.Root.ProductLanguage.TwoLetterISOLanguageName,
                                                                   comObjectUnchanged, logger, cancel, progress);

            var identifierToLength    = device.GetDictionaryDPTypeIdToLengthInBits();
            var parameterIdToValue = ComObjectsToRelease.GetParameterIdToValue(comObjectsToRelease, identifierToLength);

            // Unlike Import, the completion status is left as it is, and no version or function
            // text is written.
            using (Knx.Ets.Sdk.UndoRedo.Marker marker = project.UndoManager.OpenMarker("Update"))
            {
                try
                {
                    cancel.ThrowIfCancellationRequested();

                    var verificationComObjectArray = new Dictionary<string, uint>();

                    progress?.Invoke(0, Resources.ProgressText_UpdateDevice);

                    int index = 0;

                    foreach (uint number in device.GetActiveComObjectNumbers())
                    {
                        // Uses the same formula as Import, 80 times the number of zeroed objects
                        // so far divided by the active count: 2 of 5 gives 32.
                        progress?.Invoke(80 * index / device.GetActiveComObjectNumbers().Count(),
                                         Resources.ProgressText_UpdateDevice);

                        if (!comObjectsToRelease.ContainsKey(number))
                        {
                            // Object n maps to P-(2n+14) and P-(2n+15), so object 0 clears
                            // P-14_R-14 and P-15_R-15.
                            verificationComObjectArray.Add($"P-{2 * number + 14}_R-{2 * number + 14}", 0);
                            verificationComObjectArray.Add($"P-{2 * number + 15}_R-{2 * number + 15}", 0);

                            index++;
                        }
                    }

                    if (verificationComObjectArray.Any())
                    {
                        device.SetParameterValues(verificationComObjectArray);
                    }

                    progress?.Invoke(80, Resources.ProgressText_UpdateDevice);

                    // Set after the zeroing, so these values win for any parameter present in both
                    // dictionaries.
                    device.SetParameterValues(parameterIdToValue);

                    // The stored panel configuration is written back on every update.
                    device.SetParameterBlobValue("P-2_R-2", newObjectItemsBytes);

                    device.UpdateCommunicationObjects(comObjectsToRelease);

                    progress?.Invoke(100, Resources.ProgressText_UpdateDevice);

                    marker?.Commit();
                }
                catch (Exception ex)
                {
                    // Logs the error, discards every change made under the marker and rethrows;
                    // failures before the marker opens, such as while decoding the blob, are not
                    // logged here.
                    logger?.ErrorFormat("Error setting values for parameter {0}: {1}", device.DisplayName, ex);

                    marker?.Discard();

                    throw;
                }
            }
        }
    }
}
