/*
 * Lets view models open dialogs without direct WPF window code: a dialog window for a view model,
 * a message box, and open and save file dialogs that return a string.
 */
using System.Windows;

namespace Ixmebex.KnxPanel.ViewModel
{
    public interface IDialogService
    {
        bool? ShowDialog(ViewModelBase viewModel, System.Type dialogType);
        MessageBoxResult ShowMessageBox(string message, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult);
        string ShowOpenFileDialog(string initialDirectory, string filter, string defaultExt);
        string ShowSaveFileDialog(string initialDirectory, string filter, string defaultName);
    }
}
