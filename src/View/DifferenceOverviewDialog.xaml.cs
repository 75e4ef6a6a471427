namespace Ixmebex.KnxPanel.View
{
    using System.ComponentModel;
    using System.Windows;

    using Ixmebex.KnxPanel.ViewModel;

    /// <summary>
    /// Lists the connected group objects that an import changes; the answer goes to the view
    /// model's Result.
    /// </summary>
    public partial class DifferenceOverviewDialog : Window
    {
        public DifferenceOverviewDialog()
        {
            this.InitializeComponent();
        }

        private void OnYes(object sender, RoutedEventArgs e)
        {
            ((DifferenceOverviewDialogVM)this.DataContext).Result = MessageBoxResult.Yes;
            this.DialogResult = true;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Closing without Yes, by No or by the window's close button, answers No.
            var viewModel = (DifferenceOverviewDialogVM)this.DataContext;
            if (viewModel.Result != MessageBoxResult.Yes)
            {
                viewModel.Result = MessageBoxResult.No;
            }
        }
    }
}
