/*
 * Holds process-wide static settings and the current device licence, readable and replaceable by
 * any caller.
 */
using bridaRex.AntiRansomware.Agent.Communication;
using Serilog;

namespace bridaRex.AntiRansomware.Agent;

public class Core
{
    public static ServiceSettings ServiceSettings { get; set; }
    public static DeviceLicence CurrentLicense { get; set; }
}
