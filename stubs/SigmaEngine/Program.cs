// STAND-IN for the Sigma rule engine process.
//
// The agent service (src/bridaRex.AntiRansomware.Agent/Detection/Verification/SigmaRuleVerificationService.cs) talks to a
// separate Sigma engine over gRPC (service SigmaEngineCommunicationRpc in ShieldService.proto).
// That engine is not part of this repository, so this small program plays its part on Linux:
//
//   * It serves SigmaEngineCommunicationRpc with Grpc.Core on localhost:58380 (the Sigma port;
//     an optional first argument overrides it) until SIGTERM or SIGINT.
//   * SetRuleDirectory loads every *.yml / *.yaml Sigma rule below the given folder (recursively)
//     with YamlDotNet. It answers Success only when the folder exists, at least one rule loaded
//     and every rule parsed; otherwise the rules loaded before stay in force.
//   * VerifyEventLog reads a Windows event record as XML (root Event in the event schema
//     namespace; EventData/Data[@Name] give the fields, a few System values are added) and
//     matches each rule's `detection`: selections of field → value(s) with the modifiers
//     contains / startswith / endswith / all / re, `*` and `?` wildcards, case-insensitive, lists
//     of maps (any), keyword lists, and a condition of selection names with and / or / not /
//     parentheses / `1 of x*` / `all of x*` / `them`. Rules whose logsource category names a
//     Sysmon event type are only tried on Sysmon records with that event id.
//   * A hit answers Malicious with the JSON that EventSigmaRuleHit reads:
//       {"Hash": "<sha-256 hex of the XML>", "sigma_rule_hits": [{"sigma_rule_score": "High", "Id": "<rule id>"}]}
//     No hit answers Clean with an empty Message; XML that cannot be read answers Clean with the
//     reason in Message.
//
// Not supported (such a rule fails to load, with the reason printed): aggregations (`| count`),
// `near`, rule collections (several YAML documents in one file), and unknown field modifiers.
//
// Run: dotnet run --project stubs/SigmaEngine [port]

using System.Runtime.InteropServices;
using bridaRex.AntiRansomware.Agent.Protos;
using Grpc.Core;

namespace SigmaEngine;

public static class Program
{
    public const int DefaultPort = 58380;

    public static int Main(string[] args)
    {
        int port = DefaultPort;
        if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
        {
            Console.Error.WriteLine($"Usage: SigmaEngine [port]   (default {DefaultPort}); '{args[0]}' is not a port.");
            return 2;
        }

        var stop = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        void OnSignal(PosixSignalContext context)
        {
            context.Cancel = true; // shut down cleanly below instead of being killed
            Log($"{context.Signal} received, stopping.");
            stop.TrySetResult();
        }
        using var sigTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
        using var sigInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);

        // SO_REUSEPORT off: a second copy must fail to bind instead of silently sharing the port.
        var server = new Server(new[] { new ChannelOption(ChannelOptions.SoReuseport, 0) })
        {
            Services = { SigmaEngineCommunicationRpc.BindService(new SigmaEngineService()) },
            Ports = { new ServerPort("localhost", port, ServerCredentials.Insecure) },
        };

        try
        {
            server.Start();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Could not listen on localhost:{port}: {ex.Message}");
            return 1;
        }

        Log($"Sigma engine stand-in listening on localhost:{port}.");
        stop.Task.GetAwaiter().GetResult();
        server.ShutdownAsync().GetAwaiter().GetResult();
        Log("Stopped.");
        return 0;
    }

    public static void Log(string message)
        => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [SigmaEngine] {message}");
}
