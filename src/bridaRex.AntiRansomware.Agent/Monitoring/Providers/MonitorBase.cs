/*
 * Abstract base for monitors. Subclasses implement Start and Stop and call OnEventDetected, which
 * passes each suspect to any EventDetected subscribers.
 */
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers;

public abstract class MonitorBase : IMonitor
{
    public event Action<ISuspect> EventDetected;

    public abstract void Start(CancellationToken cancellationToken);
    public abstract void Stop();
    public virtual void OnEventDetected(ISuspect suspect)
    {
        EventDetected?.Invoke(suspect);
    }
        
}
