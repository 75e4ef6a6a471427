/*
 * Provides shared WPF icons, and an icon loaded from a named resource file at a given size.
 */
using System.Windows.Media;

namespace Ixmebex.KnxPanel.ViewModel
{
    public interface ICommonResources
    {
        ImageSource ImportIcon { get; }
        ImageSource AreaIcon { get; }
        ImageSource LineIcon { get; }
        ImageSource DeviceIcon { get; }
        ImageSource GetIconFromResourceFile(string resourceFileName, int size);
    }
}
