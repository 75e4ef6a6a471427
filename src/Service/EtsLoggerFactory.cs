/*
 * Hands the SDK loggers named with the app-name constant, a dot and the requested name, each
 * wrapped in an EtsLogger.
 */
namespace Ixmebex.KnxPanel.Service
{
    using System.ComponentModel;
    using Knx.Ets.Sdk;

    internal sealed class EtsLoggerFactory : ILoggerFactory
    {
        public ILogger GetLogger([Localizable(false)] string name)
        {
            return new EtsLogger(new Logger(ManufacturerConstants.AppName + "." + name));
        }
    }
}
