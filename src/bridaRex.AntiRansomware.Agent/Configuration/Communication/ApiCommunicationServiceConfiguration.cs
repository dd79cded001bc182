/*
 * Holds the agent's API address and optional queue and proxy settings, and builds an instance from
 * stored key/value setting entities.
 */
using System.Collections.Generic;
using System.Linq;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Communication;

public class ApiCommunicationServiceConfiguration
{
    public string ApiUrl { get; set; } = "https://test-arwapi.example";
    public Infrastructure.ConcurrentTaskQueueConfiguration? Queue { get; set; }
    public Network.ProxyManagerConfiguration? ProxyConfigurations { get; set; }
    /// <summary>
    /// Only ApiUrl is read, from the first setting whose key is "ApiUrl" (the result of the nameof
    /// expression). A null list or a missing key yields an empty string, which replaces the default
    /// URL. Queue and ProxyConfigurations are left null.
    /// </summary>
    public static ApiCommunicationServiceConfiguration FromSettings(IEnumerable<SettingEntity> allSettings)
    {
        return new ApiCommunicationServiceConfiguration()
        {
            ApiUrl = allSettings?.FirstOrDefault(x => x.Key == nameof(AgentUpdateInformation.ApiUrl))?.Value ?? ""
        };
    }
}
