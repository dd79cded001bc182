using Xunit;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class AgentServiceTests(AgentStack stack)
{
    [Fact]
    public void StartReportsOnlineAndSigtermReportsOffline()
    {
        Assert.EndsWith($"\t{AgentStack.EndpointId}\ttrue", stack.StatusReports()[^1]);
        stack.StopAgent();
        Assert.EndsWith($"\t{AgentStack.EndpointId}\tfalse", stack.StatusReports()[^1]);
        stack.StartAgent();
    }
}
