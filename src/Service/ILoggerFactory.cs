/*
 * Supplies an ILogger for a name; the name is marked as not localizable.
 */
using System.ComponentModel;

namespace Ixmebex.KnxPanel.Service
{
    public interface ILoggerFactory
    {
        ILogger GetLogger([Localizable(false)]string name);
    }
}
