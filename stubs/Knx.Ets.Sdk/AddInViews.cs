// Stand-in for ETS's Knx.Ets.Sdk.AddIns.AddInViews: ETS is the host program and no registry serves it.
namespace Knx.Ets.Sdk.AddIns.AddInViews
{
    public interface IHostNotification
    {
        void ShowAppHelp();
    }
}
