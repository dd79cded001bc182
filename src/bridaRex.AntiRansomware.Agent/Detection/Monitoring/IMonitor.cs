/*
 * Contract for monitors that are started with a cancellation token and stopped explicitly.
 */
using System.Threading;
using bridaRex.AntiRansomware.Agent.Enums;

namespace bridaRex.AntiRansomware.Agent.Detection.Monitoring;

public interface IMonitor
{
    void Start(CancellationToken cancellationToken);
    void Stop();
}
