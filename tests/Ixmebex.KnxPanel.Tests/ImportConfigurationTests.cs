/*
 * Runs ImportConfiguration's checks, the com-object reader and the parameter reader against .ksp
 * files written by KspFile. Each named argument to KspFile.Write spoils one part of an otherwise
 * valid file. Initialized sets only a path and the 4 also used by the export test, then runs
 * Initialize, which already checks the extension. The version, manufacturer and device-info checks
 * run only when called. A failing check throws a plain Exception whose message is the formatted
 * resource text, and Assert.Throws matches that exact type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixmebex.KnxPanel.Model;
using Ixmebex.KnxPanel.Operation;
using Ixmebex.KnxPanel.Properties;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;
using Xunit;

namespace Ixmebex.KnxPanel.Tests
{
    public class ImportConfigurationTests
    {
        private static ImportConfiguration Initialized(string path)
        {
            var importer = new ImportConfiguration(null, null, path, null, 4);
            importer.Initialize(".ksp");
            return importer;
        }

        [Fact]
        public void ExportedFilePassesTheChecksAndGivesComObjectsAndParameters()
        {
            var path = KspFile.Write();
            var importer = Initialized(path);
            importer.CheckVersion();
            importer.CheckFileExtensionAndManufacturer();
            importer.CheckDeviceInfo();
            importer.CheckFunctionTextInfo();

            var items = ObjectItems.Retrieve(FkpFile.GetImportFileParts(path).ElementAt(1), null);
            var comObjects = ComObjectsToRelease.Retrieve(items, new byte[0], "en", new List<uint> { 3 }, null, CancellationToken.None, null);

            Assert.Equal(new uint[] { 3, 4, 5 }, comObjects.Keys.OrderBy(k => k));
            Assert.Equal("Light Status", comObjects[3].Name);
            Assert.Null(comObjects[3].Flags);
            Assert.Equal("Light", comObjects[4].Name);
            Assert.Equal("CWTU", comObjects[4].Flags);
            Assert.Equal(1u, comObjects[4].DptNumber);
            Assert.Equal(1u, comObjects[4].DpstNumber);
            Assert.Equal("Temperature Status", comObjects[5].Name);
            Assert.Equal(9u, comObjects[5].DptNumber);
            Assert.Null(comObjects[5].DpstNumber);

            // The asserted values fit two parameters per object n: P-(2n+14) holds the size in
            // bits and P-(2n+15) the DPT main number. Object 5 gives P-24 = 16 from "dpt-9" and
            // P-25 = 9, and three objects give six entries.
            var lengths = new Dictionary<string, uint> { { "DPT-1", 1 }, { "DPST-1-1", 1 }, { "dpt-9", 16 } };
            var parameters = ComObjectsToRelease.GetParameterIdToValue(comObjects, lengths);
            Assert.Equal(1u, parameters["P-20_R-20"]);
            Assert.Equal(1u, parameters["P-23_R-23"]);
            Assert.Equal(16u, parameters["P-24_R-24"]);
            Assert.Equal(9u, parameters["P-25_R-25"]);
            Assert.Equal(6, parameters.Count);
        }

        [Fact]
        public void SignedParameterTakesTheNegativeValueOfItsBitPattern()
        {
            var signed = new ParameterInstanceRef
            {
                Id = "M-0004_A-0131_P-9_R-9",
                ParameterRef = new ParameterRef { Parameter = new Parameter { ParameterType = new ParameterTypeNumber { NumberType = NumberTypes.Signed } } }
            };
            var device = new Device();
            device.ParameterInstanceRefs.Add(signed);

            // The key is the parameter id without its M-0004_A-0131_ prefix. unchecked((uint)-2)
            // is 0xFFFFFFFE, and for a signed number type the value is stored back as a boxed int
            // -2. Assert.Equal(-2, object) compares boxed values, so it passes only if the stored
            // value is an int.
            Devices.Wrap(device).SetParameterValues(new Dictionary<string, uint> { { "P-9_R-9", unchecked((uint)-2) } });

            Assert.Equal(-2, signed.Value);
        }

        [Fact]
        public void FileWithAnotherExtensionIsRefused()
        {
            // Initialize refuses the file before any Check method runs, and the message ends with
            // a colon and the refused extension.
            var ex = Assert.Throws<Exception>(() => Initialized(KspFile.Write(fileExtension: ".txt")));
            Assert.Equal(Resources.ErrorMessage_InvalidFormat + ": .txt", ex.Message);
        }

        [Fact]
        public void VersionRules()
        {
            // Each of the three files spoils the version in a different way and gets its own
            // message; the expected major version is 1, so a file claiming 2 names both numbers.
            var twoEntries = Initialized(KspFile.Write(deviceMajor: "1"));
            Assert.Equal(Resources.ErrorMessage_InvalidVersionInfo, Assert.Throws<Exception>(() => twoEntries.CheckVersion()).Message);

            var otherMajor = Initialized(KspFile.Write(ixmebexMajor: "2"));
            Assert.Equal(string.Format(Resources.ErrorMessage_DifferentMajorVersion, "2", 1),
                         Assert.Throws<Exception>(() => otherMajor.CheckVersion()).Message);

            // An empty major version is reported as invalid rather than as a major version
            // different from 1.
            var noVersion = Initialized(KspFile.Write(ixmebexMajor: ""));
            Assert.Equal(string.Format(Resources.ErrorMessage_InvalidMajorVersion, ""),
                         Assert.Throws<Exception>(() => noVersion.CheckVersion()).Message);
        }

        [Theory]
        [InlineData("##FF0005|ksp")]
        [InlineData("##FF0004|abc")]
        public void AnotherManufacturerOrStoredExtensionIsRefused(string extensionInfo)
        {
            var importer = Initialized(KspFile.Write(extensionInfo: extensionInfo));
            var ex = Assert.Throws<Exception>(() => importer.CheckFileExtensionAndManufacturer());
            Assert.Equal(Resources.ErrorMessage_InvalidFormat, ex.Message);
        }

        [Fact]
        public void MissingExtensionInfoIsAcceptedOnlyWhenAskedFor()
        {
            // The same importer is used for both calls: with false the check throws, and with true
            // it passes, so a failed check leaves the importer usable.
            var importer = Initialized(KspFile.Write(extensionInfo: "none"));
            Assert.Throws<Exception>(() => importer.CheckFileExtensionAndManufacturer(false));
            importer.CheckFileExtensionAndManufacturer(true);
        }
    }
}
