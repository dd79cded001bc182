using System;
using System.IO;
using bridaRex.AntiRansomware.Agent.Extensions;
using Serilog;
using Serilog.Events;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Common
{
    /// <summary>
    /// Sets up the process-wide Serilog logger: the console and a daily rolling file under the
    /// program's logs folder. Events marked with SuppressLogging are left out.
    /// </summary>
    public static class LogManager
    {
        public static ILogger Initialize(bool verbose)
        {
            var name = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "agent";
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Is(verbose ? LogEventLevel.Debug : LogEventLevel.Information)
                .Filter.ByExcluding(logEvent => logEvent.IsSuppressed())
                .WriteTo.Console()
                .WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", name + "-.log"),
                    rollingInterval: RollingInterval.Day)
                .CreateLogger();
            return Log.Logger;
        }

        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Fatal(e.ExceptionObject as Exception, "Unhandled exception, terminating: {IsTerminating}", e.IsTerminating);
            if (e.IsTerminating)
                Log.CloseAndFlush();
        }
    }
}
