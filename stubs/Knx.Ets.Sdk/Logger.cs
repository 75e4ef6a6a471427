// Stand-in for ETS's SDK (Knx.Ets.Sdk): ETS is the host program and no registry serves it.
using System;
using System.Diagnostics;

namespace Knx.Ets.Sdk
{
    public class Logger
    {
        private readonly string _name;

        public Logger(string name)
        {
            _name = name;
        }

        public bool IsDebugEnabled => true;
        public bool IsInfoEnabled => true;
        public bool IsWarnEnabled => true;
        public bool IsErrorEnabled => true;

        public void Debug(object message) => Write("DEBUG", message);
        public void Debug(object message, Exception exception) => Write("DEBUG", message + " " + exception);
        public void DebugFormat(string format, params object[] args) => Write("DEBUG", string.Format(format, args));
        public void DebugFormat(IFormatProvider provider, string format, params object[] args) => Write("DEBUG", string.Format(provider, format, args));

        public void Info(object message) => Write("INFO", message);
        public void Info(object message, Exception exception) => Write("INFO", message + " " + exception);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void InfoFormat(IFormatProvider provider, string format, params object[] args) => Write("INFO", string.Format(provider, format, args));

        public void Warn(object message) => Write("WARN", message);
        public void Warn(object message, Exception exception) => Write("WARN", message + " " + exception);
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void WarnFormat(IFormatProvider provider, string format, params object[] args) => Write("WARN", string.Format(provider, format, args));

        public void Error(object message) => Write("ERROR", message);
        public void Error(object message, Exception exception) => Write("ERROR", message + " " + exception);
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args) => Write("ERROR", string.Format(provider, format, args));

        private void Write(string level, object message)
        {
            Trace.WriteLine($"{_name} {level} {message}");
        }
    }

    public class DomObject
    {
        public string Id { get; set; }
    }
}
