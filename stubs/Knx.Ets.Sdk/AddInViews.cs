// Stand-in for ETS's Knx.Ets.Sdk.AddIns.AddInViews: ETS is the host program and no registry serves it.
using System.Collections.Generic;
using System.Windows;
using Knx.Ets.Common.Resources;

namespace Knx.Ets.Sdk.AddIns.AddInViews
{
    public interface IHostNotification
    {
        void ShowAppHelp();
    }

    /// <summary>
    /// A device-configuration app: the host finds it by AppId, initializes it once and then asks it
    /// for the UI of the selected devices.
    /// </summary>
    public interface IDeviceConfigurationApp
    {
        string AppId { get; }

        void Initialize(AddInContext context);

        FrameworkElement GetDcaUi(IEnumerable<Project.Device> devices);
    }

    /// <summary>
    /// What the host hands to an app when it initializes it.
    /// </summary>
    public class AddInContext
    {
        public Project.Project Project { get; set; }
        public IHostNotification HostNotification { get; set; }
        public IEtsResources EtsResources { get; set; }
    }
}
