/*
 * Holds a YARA rules path and a search pattern string.
 */
namespace bridaRex.AntiRansomware.Agent.Configuration.Detection;

public class YaraVerifierConfig
{
    public string Rulespath { get; set; }
    public string SearchPattern { get; set; }
}
