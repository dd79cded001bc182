/*
 * Forwards one shield action for a path to the agent service over gRPC and turns the reply into a
 * process exit code. Main reads the action name and path from the arguments and, if no process
 * with the registered client's name is running, starts the client executable elevated. It then
 * sends a ShieldRequest through a client built by the factory. RunAgentService separately launches
 * the agent service from a sibling directory and reports whether it is still running.
 */
using Grpc.Core;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Infrastructure.Common;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.AntiRansomware.Agent.Services.Factories;
using bridaRex.Antiransomware.Infrastructure.Transport;
using Serilog;
using System.Diagnostics;
using System.Runtime.InteropServices;
using RegistrationService = bridaRex.AntiRansomware.Agent.Devices.RegistrationService;

namespace bridaRex.AntiRansomware.Agent.Shield;

internal class Program
{
    private const string KeyPath = @"SOFTWARE\bridaRex\ARW\";
    private static ILogger _logger;

    private static async Task<int> Main(string[] args)
    {
        Trace.Listeners.Add(new ConsoleTraceListener());

        // With fewer than two arguments the program exits with 0, without logging or contacting
        // the service.
        if (args.Length < 2)
            return 0;

        // Enum.Parse throws on an unknown action name before the logger and the
        // unhandled-exception handler are set up.
        ShieldRequest.Types.ShieldActionType action = Enum.Parse<ShieldRequest.Types.ShieldActionType>(args[0]);
        var path = args[1];

        bool isAgentServiceStarted = false;
        _logger = LogManager.Initialize(false).ForContext<Program>();

        AppDomain.CurrentDomain.UnhandledException += LogManager.OnUnhandledException;
        try
        {
            var clientPath = RegistrationService.GetClientPath();
            var clientName = RegistrationService.GetClientName();

            if(!string.IsNullOrWhiteSpace(clientName))
            {
                // Passing null to ChangeExtension strips the extension, because process names are
                // listed without one: "app.exe" becomes "app".
                var clientProcesses = Process.GetProcessesByName(Path.ChangeExtension(clientName, default));
                if(clientProcesses.Length == 0 )
                {
                    if (!string.IsNullOrWhiteSpace(clientPath))
                    {
                        if (File.Exists(clientPath))
                        {
                            // The "runas" verb asks for elevation and works only with
                            // UseShellExecute set to true.
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = clientPath,
                                Verb = "runas",
                                CreateNoWindow = true,
                                UseShellExecute = true,
                            });
                        }
                    }
                }
            }

            var request = new ShieldRequest
            {
                Path = path,
                ActionType = action,
            };

            ShieldCommunicationRpc.ShieldCommunicationRpcClient agentServiceClient = new ShieldCommunicationRpcClientFactory(ProcessName.AgentService).CreateClient();
            var response = agentServiceClient.ShieldByActionType(request);

            // A successful response maps to exit code 0 and any other response to -1.
            return response.Success ? 0 : -1;
        }
        catch(RpcException rex) when(rex.StatusCode == StatusCode.Unavailable)
        {
            _logger.AsEventEntry().Error(rex, "An error occurred in {MethodName}", nameof(Program));
            return -1;
        }
        catch (Exception e)
        {
            _logger.AsEventEntry().Error(e, "An error occurred in {MethodName}", nameof(Program));
            return -1;
        }
    }

    static bool? RunAgentService()
    {
        // The ".exe" suffix is added only on Windows.
        var serviceFileName = $"{ProcessName.AgentService}{(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ".exe" : "")}";
        // Replace swaps every occurrence of the Shield name in the base directory for the
        // AgentService name.
        var serviceDirectory = AppDomain.CurrentDomain.BaseDirectory.Replace(ProcessName.Shield.ToString(), ProcessName.AgentService.ToString());
        var startInfo = new ProcessStartInfo(Path.Combine(serviceDirectory!, serviceFileName)) { WorkingDirectory = serviceDirectory, UseShellExecute = true, CreateNoWindow = true };

        using var process = Process.Start(startInfo);
        // Waits at most two seconds, so a service that keeps running makes the result true and one
        // that exits makes it false. If Process.Start returned null, the result is null.
        process?.WaitForExit(TimeSpan.FromSeconds(2));

        return !process?.HasExited;
    }
}
