/*
 * Adapts the SDK's Logger to the app's ILogger interface, so code that logs needs only the
 * interface and not the SDK type. Each method and level flag calls the member of the same name on
 * the wrapped logger with the same arguments. It adds no formatting, filtering or state of its
 * own, so output goes wherever that logger writes it. The wrapped logger is set once in the
 * constructor and never replaced.
 */
namespace Ixmebex.KnxPanel.Service
{
    using System;
    using Knx.Ets.Sdk;

    /// <summary>
    /// ILogger over an ETS logger; every call is handed on.
    /// </summary>
    internal sealed class EtsLogger : ILogger
    {
        private readonly Logger _logger;

        /// <summary>
        /// The logger is not checked here; a null one only fails with a NullReferenceException on
        /// the first call that uses it.
        /// </summary>
        public EtsLogger(Logger logger)
        {
            this._logger = logger;
        }

        public void Debug(object message)
        {
            this._logger.Debug(message);
        }

        public void Debug(object message, Exception exception)
        {
            this._logger.Debug(message, exception);
        }

        /// <summary>
        /// The args array is passed on as the array itself, not wrapped in a new one, so
        /// placeholders such as {0} still index into the caller's arguments.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            this._logger.DebugFormat(format, args);
        }

        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            this._logger.DebugFormat(provider, format, args);
        }

        public void Info(object message)
        {
            this._logger.Info(message);
        }

        public void Info(object message, Exception exception)
        {
            this._logger.Info(message, exception);
        }

        public void InfoFormat(string format, params object[] args)
        {
            this._logger.InfoFormat(format, args);
        }

        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            this._logger.InfoFormat(provider, format, args);
        }

        public void Warn(object message)
        {
            this._logger.Warn(message);
        }

        public void Warn(object message, Exception exception)
        {
            this._logger.Warn(message, exception);
        }

        public void WarnFormat(string format, params object[] args)
        {
            this._logger.WarnFormat(format, args);
        }

        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            this._logger.WarnFormat(provider, format, args);
        }

        public void Error(object message)
        {
            this._logger.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            this._logger.Error(message, exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            this._logger.ErrorFormat(format, args);
        }

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            this._logger.ErrorFormat(provider, format, args);
        }

        /// <summary>
        /// Each flag is read from the wrapped logger on every access, so a level change there shows
        /// at once; callers can test a flag before building a costly message.
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return this._logger.IsDebugEnabled; }
        }

        public bool IsInfoEnabled
        {
            get { return this._logger.IsInfoEnabled; }
        }

        public bool IsWarnEnabled
        {
            get { return this._logger.IsWarnEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return this._logger.IsErrorEnabled; }
        }
    }
}
