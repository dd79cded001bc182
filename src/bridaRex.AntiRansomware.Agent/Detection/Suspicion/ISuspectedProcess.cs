/*
 * Internal contract exposing a suspect's numeric process id.
 */
namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion;

internal interface ISuspectedProcess
{
    uint ProcessId { get; set; }
}
