/*
 * Declares a licence-manager class that has no members.
 */
namespace bridaRex.AntiRansomware.Agent.Licence;

public class LicenceManager
{
}
