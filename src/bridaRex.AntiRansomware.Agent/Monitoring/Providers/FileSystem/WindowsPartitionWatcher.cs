/*
 * Subscribes through WMI to creation events for Win32_USBHub instances, polled at a one-second
 * interval. Start and Stop control the event watcher, and Stop is also tied to the start token.
 * The arrival handler only reads the new instance.
 */
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;

using Serilog;

using System.Management;
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.FileSystem;

public class WindowsPartitionWatcher : MonitorBase
{
    private readonly WqlEventQuery query;
    private readonly ManagementEventWatcher watcher;

    public event Action OnDeviceInserted;
    public event Action OnDeviceRemoved;

    public override void Start(CancellationToken cancellationToken)
    {
        cancellationToken.Register(Stop);

        watcher.Start();
    }

    public override void Stop()
    => watcher.Stop();

    public WindowsPartitionWatcher()
    {
        query = new WqlEventQuery("__InstanceCreationEvent",
            new TimeSpan(0, 0, 1),
            "TargetInstance ISA 'Win32_USBHub'");
        watcher = new ManagementEventWatcher { Query = query };
        // 0 hours, 0 minutes and 500 seconds, which TimeSpan normalizes to 8 minutes 20 seconds.
        watcher.Options.Timeout = new TimeSpan(0, 0, 500);
        watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
    }
    public IMonitor Init() => this;
    private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
    }
}
