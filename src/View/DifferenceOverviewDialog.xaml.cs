namespace Ixmebex.KnxPanel.View
{
    using System.Windows;

    using Ixmebex.KnxPanel.ViewModel;

    /// <summary>
    /// Lists the connected group objects that an import changes; Yes and No set the view model's
    /// Result and close the dialog.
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

        private void OnNo(object sender, RoutedEventArgs e)
        {
            ((DifferenceOverviewDialogVM)this.DataContext).Result = MessageBoxResult.No;
            this.DialogResult = false;
        }
    }
}
