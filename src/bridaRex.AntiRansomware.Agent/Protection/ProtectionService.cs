/*
 * Declares a protection service class with no members, state or behaviour of its own.
 */
using bridaRex.Antiransomware.Infrastructure.Communication;
using bridaRex.Antiransomware.Infrastructure.Transport;
using bridaRex.AntiRansomware.Agent.Models;
using bridaRex.AntiRansomware.Agent.Monitoring;

namespace bridaRex.AntiRansomware.Agent.Protection;

public class ProtectionService
{

}
