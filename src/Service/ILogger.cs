/*
 * Logging contract with four levels, Debug, Info, Warn and Error. Each level has a plain form, a
 * form with an exception, a format form and a format form with a provider, plus a flag saying
 * whether that level is enabled.
 */
using System;

namespace Ixmebex.KnxPanel.Service
{
    public interface ILogger
    {
        void Debug(object message);
        void Debug(object message, System.Exception exception);
        void DebugFormat(string format, params object[] args);
        void DebugFormat(IFormatProvider provider, string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(IFormatProvider provider, string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);
        /// <summary>
        /// These flags let a caller check a level before building a costly message.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
    }
}
