using System.Diagnostics;
using Xunit;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class ShieldToolTests(AgentStack stack)
{
    /// <summary>Runs the built shield tool as a user does, with the stack's registry.</summary>
    internal static int RunShieldTool(AgentStack stack, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ShieldTool.dll"));
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        info.Environment["ARW_REGISTRY_PATH"] = stack.Registry;
        using var process = Process.Start(info)!;
        process.StandardOutput.ReadToEndAsync();
        process.StandardError.ReadToEndAsync();
        Assert.True(process.WaitForExit(120_000));
        return (sbyte)process.ExitCode;
    }

    [Fact]
    public void ShieldWithoutAgentExitsMinusOneAndAnUnknownActionThrows()
    {
        stack.StopAgent();
        try
        {
            var file = Path.GetTempFileName();
            Assert.Equal(-1, RunShieldTool(stack, "Shield", file));
            // The action is parsed before the agent is called: the throw ends the process.
            Assert.DoesNotContain(RunShieldTool(stack, "Explode", file), new[] { 0, -1 });
        }
        finally
        {
            stack.StartAgent();
        }
    }
}
