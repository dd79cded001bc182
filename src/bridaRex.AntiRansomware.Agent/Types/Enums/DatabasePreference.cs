/*
 * Choices passed to ConfigurationManager.GetConnectionString; Default is the only value.
 */
namespace bridaRex.AntiRansomware.Agent.Types.Enums
{
    public enum DatabasePreference
    {
        Default
    }
}
