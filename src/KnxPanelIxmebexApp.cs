/*
 * Connects the panel app to the ETS add-in host. Initialize keeps the project and registers the
 * host's notification, resources and a logger factory as global services. GetDcaUi then builds the
 * main view model from those services, the selected devices and the stored project, so it depends
 * on Initialize having run first. The dialog service needs the view, so it is registered only once
 * the view exists.
 */
namespace Ixmebex.KnxPanel
{
    using System.AddIn;
    using System.Collections.Generic;
    using System.Windows;

    using Ixmebex.KnxPanel.Service;
    using Ixmebex.KnxPanel.View;
    using Ixmebex.KnxPanel.ViewModel;

    using Knx.Ets.Sdk;
    using Knx.Ets.Sdk.AddIns.AddInViews;
    using Knx.Ets.Sdk.Project;

    /// <summary>
    /// The add-in that ETS loads for the panel device.
    /// </summary>
    [AddIn(ManufacturerConstants.AppName, Publisher = ManufacturerConstants.CompanyName)]
    public class KnxPanelIxmebexApp : IDeviceConfigurationApp
    {
        private Project _project;

        /// <summary>
        /// Static and created with the type, so every instance of the app writes under the same
        /// logger name.
        /// </summary>
        public static Logger Logger { get; } = new Logger(ManufacturerConstants.AppName);

        public string AppId
        {
            get { return ManufacturerConstants.AppId; }
        }

        /// <summary>
        /// Keeps the project and registers the host's services for the view models.
        /// </summary>
        public void Initialize(AddInContext context)
        {
            this._project = context.Project;
            ServiceProvider.AddGlobalService(typeof(IHostNotification), context.HostNotification);
            ServiceProvider.AddGlobalService(typeof(ICommonResources), new EtsCommonResources(context.EtsResources, "Resources"));
            ServiceProvider.AddGlobalService(typeof(ILoggerFactory), new EtsLoggerFactory());
        }

        public FrameworkElement GetDcaUi(IEnumerable<Device> devices)
        {
            var viewModel = new IxmebexAppVm(ServiceProvider.Global, devices, () => ManufacturerConstants.AppName, this._project);
            var view = new IxmebexAppView { DataContext = viewModel };
            ServiceProvider.AddGlobalService(typeof(IDialogService), new DialogService(view));
            return view;
        }
    }
}
