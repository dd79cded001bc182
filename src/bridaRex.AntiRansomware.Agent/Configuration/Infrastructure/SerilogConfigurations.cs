/*
 * Bindable shape for Serilog sink settings: three named default sinks (console, rolling file and
 * Logstash), each with an on/off switch and a minimum-level string.
 */
namespace bridaRex.AntiRansomware.Agent.Configuration.Infrastructure
{
    public class SerilogDefaultSinks
    {
        public SerilogSinkSettings Console { get; set; }
        public SerilogSinkSettings RollingFile { get; set; }
        public SerilogSinkSettings Logstash { get; set; }
    }

    public class SerilogSettings
    {
        public SerilogDefaultSinks DefaultSinks { get; set; }
    }

    public class SerilogSinkSettings
    {
        public bool Enabled { get; set; }
        public string MinimumLevel { get; set; }
    }
}
