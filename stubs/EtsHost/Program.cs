// Stand-in for ETS, the host program: it builds a small project with one panel device, initializes
// the app and asks it for the device's UI as ETS does, and shows that view in a window. Help shows a
// message box and the host's icons are blank.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixmebex.KnxPanel;
using Knx.Ets.Common.Resources;
using Knx.Ets.Common.Resources.Enumerations;
using Knx.Ets.Common.Types.Enumerations;
using Knx.Ets.Sdk.AddIns.AddInViews;
using Knx.Ets.Sdk.MasterData;
using Knx.Ets.Sdk.Product;
using Knx.Ets.Sdk.Project;

namespace EtsHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var application = new Application();
            var project = new Project { Name = "Example house", Root = new ProjectRoot { ProductLanguage = CultureInfo.GetCultureInfo("en") } };
            var switching = new DatapointType { Id = "DPT-1", SizeInBit = 1 };
            switching.DatapointSubtypes.Add(new DatapointSubtype { Id = "DPST-1-1", DatapointType = switching });
            project.Root.KnxMasterData.DatapointTypes.Add(switching);
            project.Root.KnxMasterData.DatapointTypes.Add(new DatapointType { Id = "DPT-5", SizeInBit = 8 });
            project.Root.KnxMasterData.DatapointTypes.Add(new DatapointType { Id = "DPT-9", SizeInBit = 16 });

            var room = new BuildingPart { Name = "Living room" };
            var building = new BuildingPart { Name = "House" };
            building.BuildingParts.Add(room);
            project.DefaultInstallation.Buildings.Add(building);

            var device = new Device
            {
                Name = "Panel", IndividualAddress = 0x1105, Address = 5, IndividualAddressString = "1.1.5",
                Root = project.Root, ParentProject = project, Building = room, CompletionStatus = CompletionStatus.Editing
            };
            var number = new ParameterRef { Parameter = new Parameter { ParameterType = new ParameterTypeNumber { NumberType = NumberTypes.Unsigned } } };
            var blob = new ParameterRef { Parameter = new Parameter { ParameterType = new ParameterType() } };
            device.ParameterInstanceRefs.Add(new ParameterInstanceRef { Id = "M-0004_A-0131_P-1_R-1", IsActive = true, Value = 0u, ParameterRef = number });
            for (int n = 2; n <= 4; n++)
            {
                device.ParameterInstanceRefs.Add(new ParameterInstanceRef { Id = $"M-0004_A-0131_P-{n}_R-{n}", IsActive = true, Value = new byte[0], ParameterRef = blob });
            }

            for (uint i = 0; i < 4; i++)
            {
                device.ActiveComObjectInstanceRefs.Add(new ComObjectInstanceRef
                {
                    Number = i, ChannelId = i < 2 ? "Channel A" : "Channel B", Text = $"Object {i}",
                    ComObjectRef = new ComObjectRef { FunctionText = "Panel function", SizeInBit = i % 2 == 0 ? 1u : 16u }
                });
                for (uint p = 2 * i + 14; p <= 2 * i + 15; p++)
                {
                    device.ParameterInstanceRefs.Add(new ParameterInstanceRef { Id = $"M-0004_A-0131_P-{p}_R-{p}", IsActive = true, Value = 0u, ParameterRef = number });
                }
            }

            var app = new KnxPanelIxmebexApp();
            app.Initialize(new AddInContext { Project = project, HostNotification = new HostNotification(), EtsResources = new BlankResources() });
            var window = new Window { Title = "ETS", Width = 1000, Height = 700, Content = app.GetDcaUi(new[] { device }) };
            application.Run(window);
        }

        private class HostNotification : IHostNotification
        {
            public void ShowAppHelp()
            {
                MessageBox.Show("The app's help opens here.", "ETS");
            }
        }

        private class BlankResources : IEtsResources
        {
            public ImageSource GetImage(EtsImageResource resource)
            {
                return BitmapSource.Create(16, 16, 96, 96, PixelFormats.Bgra32, null, new byte[16 * 16 * 4], 16 * 4);
            }
        }
    }
}
