namespace Ixmebex.KnxPanel
{
    using Knx.Ets.Sdk;

    /// <summary>
    /// The add-in that ETS loads for the panel device.
    /// </summary>
    public class KnxPanelIxmebexApp
    {
        public static Logger Logger { get; } = new Logger(ManufacturerConstants.AppName);
    }
}
