/*
 * Runs the agent as a hosted service: it builds the host, sets up logging, prepares the database,
 * starts a local gRPC server for shield requests, configures the core engine and then blocks in
 * host.Run. The gRPC server is the endpoint that the Shield tool reaches through a client created
 * for ProcessName.AgentService. It is shut down in the finally block when the host stops or
 * startup throws. CreateRegistryKey adds a shell context-menu command that launches the Shield
 * tool with the Toggle action and the clicked path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using bridaRex.AntiRansomware.Agent.Communication;
using bridaRex.AntiRansomware.Agent.Configuration;
using bridaRex.AntiRansomware.Agent.Configuration.Communication;
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection;
using bridaRex.AntiRansomware.Agent.Devices;
using bridaRex.AntiRansomware.Agent.Infrastructure.Common;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Infrastructure.Helpers;
using bridaRex.AntiRansomware.Agent.Monitoring;
using bridaRex.AntiRansomware.Agent.Protection;
using bridaRex.AntiRansomware.Agent.Services;
using bridaRex.AntiRansomware.Agent.Shield;
using bridaRex.Antiransomware.Infrastructure.Transport;
using bridaRex.AntiRansomware.Agent.Protos;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.Runtime;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Grpc.Core;

namespace bridaRex.AntiRansomware.Agent;

internal class Program
{
    private static ILogger _logger;
    public static readonly string SocketPath = Path.Combine(
        Path.GetTempPath(),
        Assembly.GetExecutingAssembly().GetName().Name + ".socket.tmp"
    );

    private static void Main(string[] args)
    {
        Server server = null;


        try
        {
            Trace.Listeners.Add(new ConsoleTraceListener());

            // UseWindowsService lets the host run under the Windows service manager.
            // CoreBackgroundService is the only hosted service registered here.
            var host = Host
                .CreateDefaultBuilder(args)
                .UseWindowsService(config =>
                {
                    config.ServiceName = "bridaRex Antiransomware Agent";
                })
                .ConfigureServices(services =>
                {
                    services.AddHostedService<CoreBackgroundService>();
                })
                .Build();

            // Logging starts only after the host is built, so an error while building the host is
            // not written to the log file.
            _logger = LogManager.Initialize(false).ForContext<Program>();

            AppDomain.CurrentDomain.UnhandledException += LogManager.OnUnhandledException;

            // The database is initialised and migrated before the server starts and before the
            // engine is configured.
            DbManager.Init();
            DbManager.MigrateDatabase();

            // The port comes from ProcessPort for AgentService, the same process name the Shield
            // tool uses to build its client.
            server = new Server
            {
                Services = { ShieldCommunicationRpc.BindService(new ShieldCommunicationService()) },
                Ports = { new ServerPort("localhost", ProcessPort.Of(ProcessName.AgentService), ServerCredentials.Insecure) }
            };

            server.Start();



            /* App Start */


            CoreEngine.Instance.Init(new ServiceConfigurations
            {
                ApiComunicationService = new ApiCommunicationServiceConfiguration
                {
                    ApiUrl = RegistrationService.GetApiUri()
                },
                DetectionService = new DetectionServiceConfiguration
                {
                    EventLogMonitor = new EventLogMonitorConfiguration
                    {
                        SigmaVerificationServiceConfiguration = new SigmaVerificationServiceConfiguration
                        {
                            RulePath = Path.Combine(RegistrationService.GetToolsPath(), "Sigma", "Rules")
                        }
                    },
                    VerificationService = new VerificationConfigurations
                    {
                        YaraVerifier = new YaraVerifierConfig
                        {
                            Rulespath = Path.Combine(RegistrationService.GetToolsPath(), "YARA", "Rules"),
                            SearchPattern = "*.yara"
                        }
                    }
                }
            }
            );

            // Run blocks until the host stops, so the finally block runs only after shutdown.
            host.Run();
        }
        finally
        {
            // server is null if startup threw before it was created, and the null check then skips
            // shutdown.
            server?.ShutdownAsync().Wait();
        }
    }

    private static void CreateRegistryKey(string subKeyPath)
    {
        // The registry exists only on Windows, so other platforms add no menu entry.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return;

        var iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "Assets", "protect-logo.ico");

        // After the platform guard, the name always ends in ".exe".
        var assemblyName = ProcessName.Shield + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ".exe" : "");

        // Swaps the service's name for the Shield tool's name anywhere in the base directory path.
        // RunAgentService in the Shield program does the reverse.
        var binPath = AppDomain.CurrentDomain.BaseDirectory.Replace(ProcessName.AgentService.ToString(), ProcessName.Shield.ToString());

        // The action is written as its numeric value, which Enum.Parse in the Shield tool accepts.
        // The shell replaces "%1" with the clicked item's path, which becomes the tool's second
        // argument.
        var commandPath = $@"""{Path.Combine(binPath, assemblyName)}"" {(int)ShieldRequest.Types.ShieldActionType.Toggle:D} ""%1""";

        using var key = Registry.ClassesRoot;
        using var subKey = key.CreateSubKey(subKeyPath);
        using var command = subKey.CreateSubKey("command");
        // The subkey's default value is the menu text. The default value of "command" holds the
        // command line to run.
        subKey.SetValue("", "Shield/Unshield");
        subKey.SetValue("Icon", iconPath);
        command.SetValue("", commandPath);
    }

}
