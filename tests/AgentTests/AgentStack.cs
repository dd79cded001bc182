using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace AgentTests;

/// <summary>
/// The agent service started as the README starts it, with the backend and Sigma engine stand-ins,
/// the registry and event log stand-ins in a temporary folder and the shipped tools folder.
/// </summary>
public sealed class AgentStack : IDisposable
{
    public const int EndpointId = 7;
    /// <summary>
    /// Four levels up from bin/AgentTests/&lt;configuration&gt;/net10.0/ is the repository root.
    /// StandIn assumes the same bin layout.
    /// </summary>
    public static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", ".."));
    public readonly string Root = Directory.CreateTempSubdirectory("arw-").FullName;
    public string Registry => Path.Combine(Root, "registry");
    public string EventLog => Path.Combine(Root, "eventlog");
    public string BackendData => Path.Combine(Root, "backend");
    private readonly StringBuilder _agentOutput = new();
    public readonly FakeClient Client = new();
    private readonly Process _backend, _sigma;
    private Process _agent;

    public AgentStack()
    {
        var key = Path.Combine(Registry, "HKEY_LOCAL_MACHINE", "SOFTWARE", "bridaRex", "ARW");
        Directory.CreateDirectory(key);
        File.WriteAllText(Path.Combine(key, "URI"), "http://127.0.0.1:5081");
        File.WriteAllText(Path.Combine(key, "EpId"), EndpointId.ToString());
        File.WriteAllText(Path.Combine(key, "ToolsPath"), Path.Combine(RepositoryRoot, "tools"));
        _backend = Run(StandIn("Backend"), "--urls", "http://127.0.0.1:5081", "--data", BackendData);
        _sigma = Run(StandIn("SigmaEngine"));
        WaitForPort(5081);
        WaitForPort(58380);
        using var http = new HttpClient();
        var token = http.PostAsync("http://127.0.0.1:5081/Auth/GetToken",
            new StringContent("{\"email\":\"tests@localhost\",\"password\":\"tests\"}", Encoding.UTF8, "application/json")).Result;
        // The token is written before StartAgent. WithForgedToken in ShieldTests later swaps this
        // same file.
        File.WriteAllText(Path.Combine(key, "Token"), token.Content.ReadAsStringAsync().Result);
        StartAgent();
    }

    public string AgentOutput { get { lock (_agentOutput) return _agentOutput.ToString(); } }

    public void StartAgent()
    {
        // The count is taken before the start, so a restart after StopAgent waits for a new line
        // and does not accept an old one.
        var reports = StatusReports().Length;
        _agent = Run(Path.Combine(AppContext.BaseDirectory, "AgentService.dll"));
        // Output arrives on another thread while tests read AgentOutput, so both sides lock the
        // builder.
        _agent.OutputDataReceived += (_, e) => { lock (_agentOutput) _agentOutput.AppendLine(e.Data); };
        _agent.BeginOutputReadLine();
        // The endpoint is reported online once detection has started.
        WaitUntil(() => StatusReports().Length > reports);
    }

    /// <summary>Stops the agent with SIGTERM, as a service manager does.</summary>
    public void StopAgent()
    {
        // Process.Kill would send SIGKILL. A SIGTERM lets the agent shut down and report itself
        // offline. The agent must then exit within 30 s.
        Process.Start("kill", ["-TERM", _agent.Id.ToString()])!.WaitForExit();
        Assert.True(_agent.WaitForExit(30_000));
    }

    public string TokenFile => Path.Combine(Registry, "HKEY_LOCAL_MACHINE", "SOFTWARE", "bridaRex", "ARW", "Token");

    /// <summary>The agent's row for a path in the Shields table, as column name to value.</summary>
    public static Dictionary<string, object> ShieldRow(string path)
    {
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection(
            bridaRex.AntiRansomware.Agent.Infrastructure.Common.ConfigurationManager.GetConnectionString(bridaRex.AntiRansomware.Agent.Types.Enums.DatabasePreference.Default));
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT * FROM Shields WHERE FullPath = $path";
        command.Parameters.AddWithValue("$path", path);
        using var reader = command.ExecuteReader();
        // Returns null when no row matches. A SQL NULL column comes back as DBNull.Value, not
        // null.
        return reader.Read() ? Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue) : null;
    }

    public string StoredFile(object fileGuid) => Path.Combine(BackendData, "files", fileGuid.ToString());

    /// <summary>The file's State stream, as the powershell stand-in writes it.</summary>
    public static string State(string path)
    {
        // If the attribute is missing, stdout stays empty, so the result is "". getfattr's message
        // goes to the redirected stderr.
        var info = new ProcessStartInfo("getfattr", ["--only-values", "-n", "user.State", path]) { RedirectStandardOutput = true, RedirectStandardError = true };
        using var process = Process.Start(info)!;
        var value = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return value;
    }

    /// <summary>The status reports the backend stand-in has recorded, one line each.</summary>
    public string[] StatusReports()
    {
        var log = Path.Combine(BackendData, "endpoints", "status.log");
        // Before the backend records its first report, this returns an empty array.
        return File.Exists(log) ? File.ReadAllLines(log) : [];
    }

    public static void WaitUntil(Func<bool> condition, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        // The condition is checked before the deadline, so a condition that turns true on the last
        // poll still passes. Polls are 200 ms apart.
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(200);
        }
    }

    private static string StandIn(string name)
    {
        // For example, a BaseDirectory of bin/AgentTests/Debug/net10.0/ gives "Debug", and the
        // backend is then found at bin/Backend/Debug/net10.0/Backend.dll.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        return Path.Combine(RepositoryRoot, "bin", name, configuration, "net10.0", name + ".dll");
    }

    private Process Run(string dll, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(dll) };
        info.ArgumentList.Add(dll);
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        info.Environment["ARW_REGISTRY_PATH"] = Registry;
        info.Environment["ARW_EVENTLOG_PATH"] = EventLog;
        info.Environment["PATH"] = Path.Combine(RepositoryRoot, "stubs", "powershell") + ":" + Environment.GetEnvironmentVariable("PATH");
        return Process.Start(info)!;
    }

    private static void WaitForPort(int port) => WaitUntil(() =>
    {
        // The connection succeeds only once something listens on the port. A refused connection
        // throws SocketException and the poll goes on.
        try { using var client = new TcpClient("127.0.0.1", port); return true; }
        catch (SocketException) { return false; }
    });

    public void Dispose()
    {
        // The HasExited check skips processes that have already stopped. Kill(true) also ends
        // their child processes.
        foreach (var process in new[] { _agent, _sigma, _backend })
            if (!process.HasExited)
                process.Kill(true);
        Client.Dispose();
    }
}

/// <summary>
/// Each class in this collection gets the same AgentStack instance. xUnit runs the tests of one
/// collection one after another, so state such as Client.Confirm and the token file carries from
/// one test to the next.
/// </summary>
[CollectionDefinition(nameof(AgentStack))]
public class AgentStackCollection : ICollectionFixture<AgentStack>;
