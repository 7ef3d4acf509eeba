using System;
using System.IO;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Shared;

namespace SelreRia.Utilities
{
    /// <summary>
    /// The program's logger over NLog. Each line reads "date time|level|source|name|method|text": it goes to the
    /// log file under the program's data folder and to <see cref="LogSink"/>, which the developer console shows.
    /// </summary>
    public class Logger : IVelririxLogger
    {
        /// <summary>
        /// One rendered log line.
        /// </summary>
        public sealed class LogEntry
        {
            /// <summary>
            /// Creates the entry for a rendered line.
            /// </summary>
            public LogEntry(string log)
            {
                Log = log;
            }

            /// <summary>
            /// The line: "date time|level|source|name|method|text".
            /// </summary>
            public string Log { get; }
        }

        private const string SourceProperty = "source";
        private const string MethodProperty = "method";

        /// <summary>
        /// The exception part, preceded by a space, appears only when the event carries an
        /// exception.
        /// </summary>
        private static readonly Layout LineLayout = Layout.FromString(
            "${longdate}|${level:uppercase=true}|${event-properties:item=" + SourceProperty + "}|${logger}|${event-properties:item="
            + MethodProperty + "}|${message}${onexception:inner= ${exception:format=tostring}}");

        /// <summary>
        /// Lines are pushed to subscribers synchronously, on the thread that writes the log.
        /// </summary>
        private static readonly Subject<LogEntry> Sink = new Subject<LogEntry>();

        /// <summary>
        /// Empty until Init runs. Loggers without their own source use it, and it is read at each
        /// write.
        /// </summary>
        private static string _app = string.Empty;

        private readonly NLog.Logger _log;
        private readonly string _source;

        private Logger(string source, string name)
        {
            _source = source;
            _log = LogManager.GetLogger(name);
        }

        /// <summary>
        /// The log lines as they are written (after <see cref="Init"/>).
        /// </summary>
        public static IObservable<LogEntry> LogSink => Sink;

        /// <summary>
        /// Starts logging for the program <paramref name="app"/> into the file <paramref name="file"/>.log of the
        /// Logs folder under the program's data folder.
        /// </summary>
        public static void Init(string app, string file)
        {
            _app = app;

            // The file is archived above 10 × 1024 × 1024 = 10,485,760 bytes, and at most 5
            // archives are kept.
            var fileTarget = new FileTarget("file")
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Velririx", "Data", "Logs", file + ".log"),
                Layout = LineLayout,
                KeepFileOpen = true,
                ArchiveAboveSize = 10 * 1024 * 1024,
                MaxArchiveFiles = 5
            };
            // The sink renders with the same layout as the file, so both show identical lines.
            var sinkTarget = new MethodCallTarget("sink", (logEvent, args) => Sink.OnNext(new LogEntry(LineLayout.Render(logEvent))));

            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(fileTarget);
            config.AddRuleForAllLevels(sinkTarget);
            // Assigning the configuration also reconfigures loggers created earlier. A second Init
            // replaces both targets.
            LogManager.Configuration = config;
        }

        /// <summary>
        /// A logger named after <paramref name="name"/>.
        /// </summary>
        public static Logger Create(string name)
        {
            // A null source makes Write fall back to the program name set by Init.
            return new Logger(null, name);
        }

        /// <summary>
        /// A logger named after <paramref name="type"/>.
        /// </summary>
        public static Logger Create(Type type)
        {
            return Create(type.Name);
        }

        /// <summary>
        /// A logger for <paramref name="owner"/>: named after the string itself, or else after <typeparamref name="T"/>.
        /// </summary>
        public static Logger Create<T>(T owner)
        {
            // A string owner names the logger by its value. Any other owner is named after the
            // compile-time type T, not the runtime type of owner.
            return owner is string name ? Create(name) : Create(typeof(T));
        }

        /// <summary>
        /// A logger for another part of the program, named "source|name" (or just "name").
        /// </summary>
        public static IVelririxLogger Generic(string name)
        {
            var split = name.IndexOf('|');
            // Splits at the first '|': "net|Client" gives source "net" and name "Client". A name
            // without '|' gets the program name as its source.
            return split < 0 ? Create(name) : new Logger(name.Substring(0, split), name.Substring(split + 1));
        }

        /// <inheritdoc />
        public void Debug(string data, [CallerMemberName] string methodName = "")
        {
            Write(LogLevel.Debug, data, null, methodName);
        }

        /// <inheritdoc />
        public void Trace(string data, [CallerMemberName] string methodName = "")
        {
            Write(LogLevel.Trace, data, null, methodName);
        }

        /// <inheritdoc />
        public void Info(string data, [CallerMemberName] string methodName = "")
        {
            Write(LogLevel.Info, data, null, methodName);
        }

        /// <inheritdoc />
        public void Error(string data, Exception ex = null, [CallerMemberName] string methodName = "")
        {
            Write(LogLevel.Error, data, ex, methodName);
        }

        /// <inheritdoc />
        public void Fatal(string data, Exception ex = null, [CallerMemberName] string methodName = "")
        {
            Write(LogLevel.Fatal, data, ex, methodName);
        }

        private void Write(LogLevel level, string data, Exception ex, string methodName)
        {
            var logEvent = new LogEventInfo(level, _log.Name, data) { Exception = ex };
            // A logger's own source wins. Otherwise the program name from Init is used.
            logEvent.Properties[SourceProperty] = _source ?? _app;
            logEvent.Properties[MethodProperty] = methodName;
            _log.Log(logEvent);
        }
    }
}
