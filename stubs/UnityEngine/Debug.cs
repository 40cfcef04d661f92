// Stand-in for the Unity engine (not Unity itself): logging through a settable log handler that at
// first writes to the console, and the attributes that mark the scripts' fields.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }

    public enum LogOption
    {
        None,
        NoStacktrace,
    }

    public interface ILogHandler
    {
        void LogException(Exception exception, Object context);
        void LogFormat(LogType logType, Object context, string format, params object[] args);
    }

    public class Logger
    {
        public ILogHandler logHandler { get; set; }
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger { logHandler = new ConsoleLogHandler() };

        public static void LogException(Exception exception)
        {
            unityLogger.logHandler.LogException(exception, null);
        }

        public static void LogError(object message)
        {
            unityLogger.logHandler.LogFormat(LogType.Error, null, "{0}", message);
        }

        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args)
        {
            unityLogger.logHandler.LogFormat(logType, context, format, args);
        }

        private class ConsoleLogHandler : ILogHandler
        {
            public void LogException(Exception exception, Object context)
            {
                Console.Error.WriteLine(exception);
            }

            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                Console.WriteLine(logType + ": " + string.Format(format, args));
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(params Type[] types)
        {
        }
    }
}
