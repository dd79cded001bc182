namespace bridaRex.AntiRansomware.Agent.Configuration.Communication;

/// <summary>
/// Update settings of the agent; the names of its properties are the keys in the Settings table.
/// </summary>
public class AgentUpdateInformation
{
    public string ApiUrl { get; set; }
}
