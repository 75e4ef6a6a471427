/*
 * Backs the hosting panel for the devices passed in, though its operations act only on the first
 * device of that set. It exposes import, export, update and help commands, and the first three are
 * enabled only when exactly one device was passed. Each long operation builds a task that reports
 * progress through ReportProgress. A continuation on the synchronization context current at launch
 * logs and shows any failure, and the task is then handed to Run. Dialogs, resources and host help
 * are resolved from the injected service provider at the moment they are needed.
 */
namespace Ixmebex.KnxPanel.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using System.Windows.Data;

    using Ixmebex.KnxPanel.Model;
    using Ixmebex.KnxPanel.Operation;
    using Ixmebex.KnxPanel.Properties;
    using Ixmebex.KnxPanel.View;

    using Knx.Ets.Sdk.AddIns.AddInViews;
    using Knx.Ets.Sdk.Project;
    using Ixmebex.KnxPanel.Service;

    /// <summary>
    /// Hosting control view model.
    /// </summary>
    public class IxmebexAppVm : AsyncViewModelBase
    {
        /// <summary>
        /// Called on every Title read, so the title follows its source rather than a value copied
        /// at construction.
        /// </summary>
        private readonly Func<string> _getTitle;
        private readonly IEnumerable<DeviceWrapper> _devices;
        private readonly DeviceWrapper _device;
        private readonly Project _project;
        private ICommand _importFileCommand;
        private ICommand _exportFileCommand;
        private ICommand _updateCommand;
        private readonly IServiceProvider _serviceProvider;


        /// <summary>
        /// Initializes a new instance of the <see cref="IxmebexAppVm"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="devices">The devices.</param>
        /// <param name="getTitle">The get title.</param>
        public IxmebexAppVm(IServiceProvider serviceProvider,IEnumerable<Device>devices, Func<string> getTitle, Project project)
        {
            this._getTitle = getTitle;
            this._project = project;
            // ToList builds the wrappers once, so the instances used, counted and disposed later
            // are the same ones.
            this._devices = devices.Select(device => new DeviceWrapper(device, KnxPanelIxmebexApp.Logger)).ToList();
            // Moves the default collection view of this list to the first wrapper, so any view
            // bound to the list starts with it current.
            CollectionViewSource.GetDefaultView(this._devices).MoveCurrentToFirst();
            // The first device is the one every operation uses; an empty device set makes
            // ElementAt throw here.
            this._device = this._devices.ElementAt(0);
            this._serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        public DeviceWrapper Device
        {
            get
            {
                return this._device;
            }
        }

        public string Title
        {
            get { return this._getTitle(); }
        }

     
        public string DefaultPath
        {
            get
            {
                // The path is the Documents folder, then the manufacturer directory, then the
                // project name stripped of invalid characters. The trailing backslash makes
                // Path.GetDirectoryName return the project folder itself, so
                // "...\Documents\M\Proj\" gives "...\Documents\M\Proj".
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ManufacturerConstants.ManufacturerDirectory, $@"{Utils.RemoveInvalidCharacters(this._project.Name)}\");
            }
        }

        public string DefaultKnxPanelFileName
        {
            get
            {
                // With an individual address the name is "knxpanel_" plus the address string plus
                // the extension; without one it is "knxpanel" plus the extension.
                return $@"knxpanel{(this._device.IndividualAddress.HasValue? "_" + this._device.IndividualAddressString : string.Empty)}{ManufacturerConstants.FileExtension}";
            }
        }

        /// <summary>
        /// Disposes inner stuff.
        /// </summary>
        public override void Dispose()
        {
            // This view model owns the wrappers, so each is disposed before the base clears its
            // PropertyChanged subscribers.
            foreach (var device in this._devices)
            {
                device.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// Gets value indicating whether more than one device is selected.
        /// </summary>
        public bool MoreThanOneDeviceSelected
        {
            get { return this._devices.Count() > 1; }
        }

        /// <summary>
        /// Gets the import command.
        /// </summary>
        public ICommand ImportFileCommand
        {
            get
            {
                if (this._importFileCommand == null)
                {
                    // The command parameter is the file path, and a null parameter makes
                    // ImportFile ask for one with the open dialog. The can-execute test ignores
                    // the parameter.
                    this._importFileCommand = new RelayCommand<string>(this.ImportFile, _ => this.CanImport);
                }

                return this._importFileCommand;
            }
        }

        /// <summary>
        /// Gets value indicating whether import is enabled.
        /// </summary>
        public bool CanImport
        {
            get
            {
                return this._devices.Count() == 1;
            }
        }

        /// <summary>
        /// Imports file to the selected device.
        /// </summary>
        /// <param name="path">The file path.</param>
        private void ImportFile(string path)
        {
            if (path == null)
            {
                // The open dialog starts in the project folder, so that folder is created first if
                // it is missing.
                if (!Directory.Exists(Path.GetDirectoryName(this.DefaultPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.DefaultPath));
                }
                path = this._serviceProvider.GetService<IDialogService>().ShowOpenFileDialog(
                this.DefaultPath,
                Properties.Resources.FkpFileFilter + "|*" + ManufacturerConstants.FileExtension,
                "ksp"
                );
            }

            // Also covers a cancelled dialog, which yields null.
            if (path == null)
            {
                return;
            }


            var importer = new ImportConfiguration(this._project, this._device, path, KnxPanelIxmebexApp.Logger, ManufacturerConstants.KnxManufacturerId);
            // Initialize runs first, then three checks in a fixed order: version, then file
            // extension and manufacturer, then device info. The first check that throws shows its
            // message, or a resource text when that message is null, and stops the import.
            importer.Initialize(ManufacturerConstants.FileExtension);

            try
            {
                importer.CheckVersion();
            }
            catch (Exception ex)
            {
                var dialog = this._serviceProvider.GetService<IDialogService>();
                dialog?.ShowMessageBox(ex.Message ?? Properties.Resources.ErrorMessage_InvalidVersionInfo, MessageBoxButton.OK,
                    MessageBoxImage.Hand, MessageBoxResult.OK);
                return;
            }

            try
            {
                importer.CheckFileExtensionAndManufacturer(ManufacturerConstants.IgnoreMissingExtensionInfo);
            }
            catch (Exception ex)
            {
                var dialog = this._serviceProvider.GetService<IDialogService>();
                dialog?.ShowMessageBox(ex.Message ?? Properties.Resources.ErrorMessage_InvalidFormat, MessageBoxButton.OK,
                    MessageBoxImage.Hand, MessageBoxResult.OK);
                return;
            }
            try
            {
                importer.CheckDeviceInfo();
            }
            catch (Exception ex)
            {
                var dialog = this._serviceProvider.GetService<IDialogService>();
                dialog?.ShowMessageBox(ex.Message ?? Properties.Resources.ErrorMessage_InvalidFormat, MessageBoxButton.OK,
                    MessageBoxImage.Hand, MessageBoxResult.OK);
                return;
            }

            // AnalyzeImportFile returns the differences to confirm; when ContinueImport returns
            // false, nothing is imported.
            if (!ContinueImport(importer.AnalyzeImportFile()))
                return;

            // Progress callbacks are forwarded as percent and text to ReportProgress, and the
            // inherited CancellationToken lets the operation be stopped.
            var task = importer.ImportAsync(
                CancellationToken,
                (percent, text) =>
                {
                    this.ReportProgress(percent, text);
                },
                null);

            // The continuation is attached before Run and scheduled on the synchronization context
            // captured here, so its message box opens on the thread that started the import.
            task.ContinueWith(
                t =>
                {
                    // CanImport is re-raised through the dispatcher after the task ends, whether
                    // it failed or not, so bindings on it re-read the value.
                    this.Dispatcher.BeginInvoke(new Action(() => { this.OnPropertyChanged(() => this.CanImport); }));
                    if (t.Exception != null)
                    {
                        KnxPanelIxmebexApp.Logger.ErrorFormat($"{t.Exception}");
                        var dialog = this._serviceProvider.GetService<IDialogService>();
                        // Flatten merges nested AggregateExceptions so that each inner failure's
                        // message appears on its own line.
                        dialog?.ShowMessageBox(string.Join(Environment.NewLine, t.Exception.Flatten().InnerExceptions.Select(d => d.Message)),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

            this.Run(task);
        }

        /// <summary>
        /// A null or empty difference list, or a missing dialog service, lets the import go on
        /// without asking. Otherwise the overview dialog is shown modally. A null dialog result or
        /// a Result of No stops the import, and any other outcome continues it.
        /// </summary>
        public bool ContinueImport(List<string> list)
        {
            if (list != null && list.Any())
            {
                var dialogService = this._serviceProvider.GetService<IDialogService>();
                if (dialogService != null)
                {
                    var vm = new DifferenceOverviewDialogVM(list);

                    if (dialogService.ShowDialog(vm, typeof(DifferenceOverviewDialog)) == null || vm.Result == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the export command.
        /// </summary>
        public ICommand ExportFileCommand
        {
            get
            {
                if (this._exportFileCommand == null)
                {
                    // Unlike import, export takes no parameter and always asks for a target with
                    // the save dialog.
                    this._exportFileCommand = new RelayCommand(this.ExportFile, () => this.CanExport);
                }

                return this._exportFileCommand;
            }
        }

        /// <summary>
        /// Gets value indicating whether export is enabled.
        /// </summary>
        public bool CanExport
        {
            get
            {
                return this._devices.Count() == 1;
            }
        }

        /// <summary>
        /// Exports file from the selected device.
        /// </summary>
        private void ExportFile()
        {
            if (!Directory.Exists(Path.GetDirectoryName(this.DefaultPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(this.DefaultPath));
            }
           

            // Proposes DefaultKnxPanelFileName in the project folder; a cancelled dialog gives
            // null, and an empty string is treated the same way.
            var path = this._serviceProvider.GetService<IDialogService>().ShowSaveFileDialog(
                this.DefaultPath,
                Properties.Resources.FkpFileFilter + "|*" + ManufacturerConstants.FileExtension, DefaultKnxPanelFileName);

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The folder of the chosen path is created if it is missing before the export starts.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            var exporter = new ExportConfiguration(KnxPanelIxmebexApp.Logger, ManufacturerConstants.KnxManufacturerId, ManufacturerConstants.FileExtension);
            var task = exporter.ExportAsync(this._project, this._device, path,
                this.CancellationToken,
                (percent, text) =>
                {
                    this.ReportProgress(percent, text);
                },
                null);

            // Same handling as import: CanImport is re-raised after the task ends, and any failure
            // is logged and shown as one message per inner exception.
            task.ContinueWith(
                t =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() => { this.OnPropertyChanged(() => this.CanImport); }));
                    if (t.Exception != null)
                    {
                        KnxPanelIxmebexApp.Logger.ErrorFormat($"{t.Exception}");
                        var dialog = this._serviceProvider.GetService<IDialogService>();
                        dialog?.ShowMessageBox(string.Join(Environment.NewLine, t.Exception.Flatten().InnerExceptions.Select(d => d.Message)),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

            this.Run(task);
        }

        /// <summary>
        /// Gets the command that rebuilds the com objects from what the device stores.
        /// </summary>
        public ICommand UpdateCommand
        {
            get
            {
                if (this._updateCommand == null)
                {
                    // Enabled by the same single-device rule as import.
                    this._updateCommand = new RelayCommand(this.Update, () => this.CanImport);
                }

                return this._updateCommand;
            }
        }

        /// <summary>
        /// Updates the selected device from its stored configuration.
        /// </summary>
        private void Update()
        {
            // Runs UpdateFromDevice for the first device, with progress forwarded as in the other
            // operations; its continuation only logs and shows failures and raises no property
            // change.
            var task = new UpdateFromDevice().UpdateAsync(this._project, this._device, KnxPanelIxmebexApp.Logger,
                this.CancellationToken,
                (percent, text) =>
                {
                    this.ReportProgress(percent, text);
                });

            task.ContinueWith(
                t =>
                {
                    if (t.Exception != null)
                    {
                        KnxPanelIxmebexApp.Logger.ErrorFormat($"{t.Exception}");
                        var dialog = this._serviceProvider.GetService<IDialogService>();
                        dialog?.ShowMessageBox(string.Join(Environment.NewLine, t.Exception.Flatten().InnerExceptions.Select(d => d.Message)),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

            this.Run(task);
        }

        /// <summary>
        /// Gets the help command.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                // A new command is created on each read, and the host notification service is
                // looked up only when the command executes.
                return
                    new RelayCommand(
                        () =>
                            ((IHostNotification)
                                this._serviceProvider.GetService(typeof(IHostNotification)))
                                .ShowAppHelp());
            }
        }

        public string LinkForDownload
        {
            get { return Properties.Resources.LinkForDownload; }
        }

        public ICommonResources Resources
        {
            // Resolved from the provider on each read rather than stored.
            get { return this._serviceProvider.GetService<ICommonResources>(); }
        }

        public string QRCodeIcon
        {
            get
            {
                // The path is relative, "Resources/" followed by the configured file name; with no
                // file configured the icon is null.
                if (!string.IsNullOrEmpty(ManufacturerConstants.QRCodeFile))
                {
                    return $"Resources/{ManufacturerConstants.QRCodeFile}";
                }

                return null;
            }
        }

        public bool QRCodeDefined
        {
            get
            {
                return !string.IsNullOrEmpty(ManufacturerConstants.QRCodeFile);
            }
        }

        /// <summary>
        /// The complement of QRCodeDefined, for bindings that show content only when no QR code
        /// file is configured.
        /// </summary>
        public bool NoQRCodeDefined
        {
            get
            {
                return !this.QRCodeDefined;
            }
        }
    }
}
