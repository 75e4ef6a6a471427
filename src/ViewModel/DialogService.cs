/*
 * Shows windows, message boxes and file dialogs owned by the window that contains a given element.
 * The owner window is looked up on first use and then kept. The dispatcher is fixed at
 * construction: the element's own, or the constructing thread's when the element is null. Message
 * boxes marshal to that dispatcher when called from another thread, while the other dialogs run on
 * the calling thread.
 */
namespace Ixmebex.KnxPanel.ViewModel
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Ixmebex.KnxPanel.View;

    internal sealed class DialogService : IDialogService
    {
        private Window _owner;
        private readonly DependencyObject _dependencyObject;
        private readonly Dispatcher _dispatcher;

        public DialogService(DependencyObject owner)
        {
            this._dependencyObject = owner;
            this._dispatcher = owner != null ? owner.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        public Window Owner
        {
            get
            {
                // Resolution order is Window.GetWindow on the element, then a walk up the visual
                // tree until a Window is met, then the application's main window; a non-null
                // result is cached for every later call.
                if (this._owner == null)
                {
                    this._owner = this._dependencyObject != null ? Window.GetWindow(this._dependencyObject) : null;
                    if (this._owner == null)
                    {
                        this._dependencyObject?.GetType();
                        DependencyObject dobj = this._dependencyObject;
                        while (dobj != null && !(dobj is Window))
                        {
                            dobj = VisualTreeHelper.GetParent(dobj);
                        }

                        this._owner = dobj as Window;
                    }

                    if (this._owner == null)
                    {
                        this._owner = Application.Current.MainWindow;
                    }
                }

                return this._owner;
            }
        }

        /// <summary>
        /// dialogType must be a Window type with a public parameterless constructor, or the
        /// creation or cast throws; the view model becomes its DataContext and the call blocks
        /// until the window closes.
        /// </summary>
        public bool? ShowDialog(ViewModelBase viewModel, Type dialogType)
        {
            var window = (Window)Activator.CreateInstance(dialogType);
            window.DataContext = viewModel;
            window.Owner = this.Owner;
            return window.ShowDialog();
        }

        public MessageBoxResult ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            if (this._dispatcher.CheckAccess())
            {
                return MessageBox.Show(this.Owner, message, Properties.Resources.Title, button, icon, defaultResult);
            }

            return this._dispatcher.Invoke(() => MessageBox.Show(this.Owner, message, Properties.Resources.Title, button, icon, defaultResult));
        }

        public string ShowOpenFileDialog(string initialDirectory, string filter, string defaultExt)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = initialDirectory,
                Filter = filter,
                DefaultExt = defaultExt
            };
            // A cancelled or closed dialog yields null instead of a path.
            return dlg.ShowDialog(Owner) == true ? dlg.FileName : null;
        }

        public string ShowSaveFileDialog(string initialDirectory, string filter, string defaultName)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Filter = filter,
                FileName = defaultName,
                InitialDirectory = initialDirectory
            };
            return dlg.ShowDialog(Owner) == true ? dlg.FileName : null;
        }
    }
}
