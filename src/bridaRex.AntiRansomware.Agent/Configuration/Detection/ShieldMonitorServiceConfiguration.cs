/*
 * Lists shield-monitoring intervals in seconds, one per priority. The factory ignores the settings
 * list and returns an instance whose Intervals is null.
 */
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Entities;

namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public class ShieldMonitorServiceConfiguration
{
    public IEnumerable<ShieldInterval>? Intervals { get; set; }

    internal static ShieldMonitorServiceConfiguration FromSettings(List<SettingEntity>? allSettings)
    {
        return new ShieldMonitorServiceConfiguration();
    }

    public class ShieldInterval
    {
        public enShieldPriority Priority { get; set; }
        /// <summary>
        /// Length in seconds for the paired priority.
        /// </summary>
        public int IntevalSeconds { get; set; }
    }
}
