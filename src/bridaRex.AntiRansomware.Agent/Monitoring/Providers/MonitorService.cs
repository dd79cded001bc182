/*
 * Relays suspects from the file-system monitor to a single handler. Init configures the monitor,
 * subscribes MonitorEventDetected to it and builds the monitor list. BindVerifier sets the handler
 * that MonitorEventDetected forwards each suspect to. Start launches every monitor and ties Stop
 * to the cancellation token.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using bridaRex.AntiRansomware.Agent.Monitoring.Providers.FileSystem;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers;

public class MonitorService
{
    public FileSystemMonitor filesystemMonitor = new FileSystemMonitor();
    IEnumerable<IMonitor> monitors;
        
    public MonitorService BindVerifier(Action<ISuspect> eventhandler)
    {
        // Inside the declaring class this assigns the event's delegate, so it replaces any earlier
        // handler instead of adding to it.
        EventDetected = eventhandler;
        return this;
    }
    public event Action<ISuspect> EventDetected;

    public MonitorService Init(ShieldMonitorServiceConfiguration configs)
    {
        filesystemMonitor.Init(new FileSystemMonitorConfig());
        filesystemMonitor.EventDetected += MonitorEventDetected;
        monitors = new IMonitor[] { filesystemMonitor };
        return this;
    }

    private void MonitorEventDetected(ISuspect e)
    {
        EventDetected?.Invoke(e);
    }

    public void Start(CancellationToken stoppingToken)
    {
        foreach (IMonitor monitor in monitors)
        {
            monitor.Start(stoppingToken);
        }
        // Init must run before Start, or monitors is null. If the token is already cancelled,
        // Register runs Stop at once.
        stoppingToken.Register(Stop);
    }

    public void Stop() 
    {
        foreach (IMonitor monitor in monitors)
        {
            monitor.Stop();
        }

    }

    
}
