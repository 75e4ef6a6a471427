// Stand-in for ETS's Knx.Ets.Common.Resources: ETS is the host program and no registry serves it.
using System.Windows.Media;
using Knx.Ets.Common.Resources.Enumerations;

namespace Knx.Ets.Common.Resources
{
    public interface IEtsResources
    {
        ImageSource GetImage(EtsImageResource resource);
    }
}

namespace Knx.Ets.Common.Resources.Enumerations
{
    public enum EtsImageResource
    {
        Area,
        Line,
        ImportFromExternalFile,
        Device
    }
}
