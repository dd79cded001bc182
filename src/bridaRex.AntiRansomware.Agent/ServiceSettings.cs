/*
 * Declares an empty settings type, held statically on Core as ServiceSettings.
 */
namespace bridaRex.AntiRansomware.Agent;

public class ServiceSettings
{
}
