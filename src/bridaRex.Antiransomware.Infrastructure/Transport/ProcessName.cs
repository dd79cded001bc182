/*
 * Names the agent's processes. The members take the default values 0 through 3.
 */
namespace bridaRex.Antiransomware.Infrastructure.Transport
{
    public enum ProcessName
    {
        AgentClient,
        AgentService,
        Shield,
        SigmaEngine,
    }
}
