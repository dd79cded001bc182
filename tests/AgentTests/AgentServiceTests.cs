using Xunit;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class AgentServiceTests(AgentStack stack)
{
    [Fact]
    public void StartReportsOnlineAndSigtermReportsOffline()
    {
        // Each status line ends with the endpoint id and the online flag, tab-separated. [^1] is
        // the newest report, and StartAgent has already waited for it.
        Assert.EndsWith($"\t{AgentStack.EndpointId}\ttrue", stack.StatusReports()[^1]);
        stack.StopAgent();
        Assert.EndsWith($"\t{AgentStack.EndpointId}\tfalse", stack.StatusReports()[^1]);
        // All test classes share one agent through the collection fixture, so it is started again
        // for the tests that run after this one.
        stack.StartAgent();
    }

    [Fact]
    public void WindowsDeviceIdIsTheSameOnEveryRunAndTakesAProductIdWithLetters()
    {
        void Set(string key, string name, string value)
        {
            var folder = Path.Combine(stack.Registry, "HKEY_LOCAL_MACHINE", key);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), value);
        }
        Set("SOFTWARE/Microsoft/SQMClient", "MachineId", "{5c1f3a2e-8d4b-4f6a-9e21-7b3c0d9a1f42}");
        Set("SOFTWARE/Microsoft/Cryptography", "MachineGuid", "0b7e6c1d-2f3a-4e5b-8c9d-a1b2c3d4e5f6");
        Set("SOFTWARE/Microsoft/Windows NT/CurrentVersion", "ProductId", "00330-80000-00000-AA123");
        // Run sets this variable only for the child processes. The provider below runs in the test
        // process, so it is set here as well.
        Environment.SetEnvironmentVariable("ARW_REGISTRY_PATH", stack.Registry);

        Guid DeviceId() => new bridaRex.AntiRansomware.Agent.Devices.DeviceIdprovider.WindowsDeviceIdProvider()
            .UseMachineId().UseMachineGuid().UseProductId().DeviceId;

        // Two separate providers must derive the same Guid from the same three registry values.
        Assert.Equal(DeviceId(), DeviceId());
    }
}
