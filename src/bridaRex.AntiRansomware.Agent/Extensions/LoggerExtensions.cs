/*
 * Tags Serilog events with context properties: a scoped flag that marks events as suppressed, and
 * ForContext markers that route a logger's events to the console and the event log.
 */
using Serilog;
using Serilog.Events;
using Serilog.Context;

namespace bridaRex.AntiRansomware.Agent.Extensions;

public static class LoggerExtensions
{
    private const string SuppressLoggingProperty = "SuppressLogging";

    /// <summary>
    /// Events written before the returned handle is disposed carry the flag, and disposing pops it.
    /// </summary>
    public static IDisposable SuppressLogging()
    {
        return LogContext.PushProperty(SuppressLoggingProperty, true);
    }

    /// <summary>
    /// Strips the flag once read so later sinks never see it, and reports suppression only for a
    /// scalar true.
    /// </summary>
    public static bool IsSuppressed(this LogEvent logEvent)
    {
        if (logEvent.Properties.TryGetValue(SuppressLoggingProperty, out LogEventPropertyValue value))
        {
            logEvent.RemovePropertyIfPresent(SuppressLoggingProperty);

            return value is ScalarValue { Value: true };
        }
        return false;

    }

    [Obsolete]
    public static ILogger AsConsoleLog(this ILogger logger)
    {
        return logger.ForContext("ToConsoleLog", true);
    }

    public static ILogger AsEventLog(this ILogger logger)
    {
        return logger.ForContext("ToEventLog", true);
    }

    public static ILogger AsEventEntry(this ILogger logger)
    {
        return logger.AsConsoleLog().AsEventLog();
    }
}
