/*
 * Carries one settable Url string, with no default value or validation.
 */
namespace bridaRex.AntiRansomware.Agent.Types
{
    public class LogstashSettings
    {
        public string Url { get; set; }
    }
}
