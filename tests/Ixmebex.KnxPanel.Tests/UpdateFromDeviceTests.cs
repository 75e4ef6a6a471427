/*
 * Runs UpdateFromDevice on a minimal ETS project. The project has one device whose parameter
 * instance holds the compressed test panel and whose object list holds objects 3, 4 and 5. The
 * test checks that each object's text comes from its item name plus "Status" for status objects,
 * and that its datapoint type comes from the project's master data. It also checks that the
 * existing function text stays unchanged.
 */
using System.Globalization;
using System.Linq;
using Ixmebex.KnxPanel.Operation;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;
using Xunit;

namespace Ixmebex.KnxPanel.Tests
{
    public class UpdateFromDeviceTests
    {
        [Fact]
        public void ComObjectsAreRebuiltFromTheStoredPanelConfiguration()
        {
            var root = new ProjectRoot { ProductLanguage = new CultureInfo("en") };
            var switching = new DatapointType { Id = "DPT-1", SizeInBit = 1 };
            // DPT-1 has a subtype that item 1's "dpt_1" with typeformat "1" resolves to, while
            // DPT-9 has none, so item 2 gets the main type.
            switching.DatapointSubtypes.Add(new DatapointSubtype { Id = "DPST-1-1", DatapointType = switching });
            root.KnxMasterData.DatapointTypes.Add(switching);
            root.KnxMasterData.DatapointTypes.Add(new DatapointType { Id = "DPT-9", SizeInBit = 16 });
            var project = new Project { Root = root };
            var device = new Device { Root = root, ParentProject = project };
            // The panel configuration is stored in this parameter, whose id ends in "P-2_R-2".
            device.ParameterInstanceRefs.Add(new ParameterInstanceRef { Id = "M-0004_A-0131_P-2_R-2", Value = KspFile.Compressed(KspFile.Panel) });
            // These are the status and command numbers from KspFile.Panel, and the preset function
            // text lets the test check that the update keeps it.
            foreach (uint number in new uint[] { 3, 4, 5 })
                device.ActiveComObjectInstanceRefs.Add(new ComObjectInstanceRef { Number = number, ComObjectRef = new ComObjectRef { FunctionText = "Product" } });

            new UpdateFromDevice().Update(project, Devices.Wrap(device), null);

            var comObjects = device.ActiveComObjectInstanceRefs;
            Assert.Equal(new[] { "Light Status", "Light", "Temperature Status" }, comObjects.Select(c => c.Text));
            Assert.Equal(new[] { "DPST-1-1", "DPST-1-1", "DPT-9" }, comObjects.Select(c => c.DatapointTypes.Single().Id));
            Assert.All(comObjects, c => Assert.Equal("Product", c.FunctionText));
        }
    }
}
