/*
 * Endpoint service settings with no members; the factory ignores the settings list and always
 * returns null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Device;

public class EndPointServiceConfigurations
{
    internal static EndPointServiceConfigurations FromSettings(List<SettingEntity> allSettings)
    {
        return null;
    }
}
