namespace Ixmebex.KnxPanel.View
{
    using System.Windows.Controls;

    /// <summary>
    /// The app's main view; its DataContext is an IxmebexAppVm.
    /// </summary>
    public partial class IxmebexAppView : UserControl
    {
        public IxmebexAppView()
        {
            this.InitializeComponent();
        }
    }
}
