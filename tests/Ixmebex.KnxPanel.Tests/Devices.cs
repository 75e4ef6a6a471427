using System.Reflection;
using System.Runtime.CompilerServices;
using Ixmebex.KnxPanel.Model;
using Knx.Ets.Sdk.Project;

namespace Ixmebex.KnxPanel.Tests
{
    /// <summary>
    /// DeviceWrapper's constructor sets up WPF views, and WPF does not run here; its other members
    /// only use the SDK device, so the wrapper is made without the constructor.
    /// </summary>
    internal static class Devices
    {
        public static DeviceWrapper Wrap(Device device)
        {
            var wrapper = (DeviceWrapper)RuntimeHelpers.GetUninitializedObject(typeof(DeviceWrapper));
            typeof(DeviceWrapper).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(wrapper, device);
            return wrapper;
        }
    }
}
