using System.Diagnostics;
using Xunit;

namespace AgentTests;

public class ShieldToolTests
{
    /// <summary>Runs the built shield tool with an empty registry, so it starts no client.</summary>
    internal static int RunShieldTool(params string[] args)
    {
        var registry = Directory.CreateTempSubdirectory().FullName;
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ShieldTool.dll"));
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        info.Environment["ARW_REGISTRY_PATH"] = registry;
        using var process = Process.Start(info)!;
        process.StandardOutput.ReadToEndAsync();
        process.StandardError.ReadToEndAsync();
        Assert.True(process.WaitForExit(60_000));
        return process.ExitCode;
    }

    [Fact]
    public void ShieldWithoutAgentExitsMinusOne()
    {
        var file = Path.GetTempFileName();
        Assert.Equal(-1, (sbyte)RunShieldTool("Shield", file));
    }
}
