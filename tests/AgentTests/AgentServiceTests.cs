using Xunit;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class AgentServiceTests(AgentStack stack)
{
    [Fact]
    public void StartReportsOnlineAndSigtermReportsOffline()
    {
        AgentStack.WaitUntil(() => File.Exists(stack.EndpointStatusFile) && File.ReadAllText(stack.EndpointStatusFile).Contains("\"endPointStatus\": true"));
        stack.StopAgent();
        Assert.Contains("\"endPointStatus\": false", File.ReadAllText(stack.EndpointStatusFile));
        stack.StartAgent();
    }
}
