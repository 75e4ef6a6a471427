/*
 * Carries the list of difference texts into the difference dialog and holds the MessageBoxResult
 * it chooses, None until set.
 */
namespace Ixmebex.KnxPanel.ViewModel
{
    using System.Collections.Generic;
    using System.Windows;

    internal class DifferenceOverviewDialogVM : ViewModelBase
    {
        public DifferenceOverviewDialogVM(List<string> differenceList)
        {
            this.DifferenceList = differenceList;
        }

        public MessageBoxResult Result { get; set; }
        public List<string> DifferenceList { get; }
    }
}
