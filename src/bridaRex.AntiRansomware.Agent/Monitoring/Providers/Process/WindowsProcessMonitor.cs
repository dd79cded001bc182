/*
 * Reports new Windows processes whose executable path was not already running when monitoring
 * started. Start first takes a snapshot of every running process whose main module can be read. It
 * then starts a WMI watcher on Win32_Process creation events, polled each second. Each event's
 * executable path is compared against the snapshot, and an unseen path produces a SuspectedProcess
 * carrying the path and process id. Cancelling the start token calls Stop, which stops the
 * watcher.
 */
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.Process; 
public class WindowsProcessMonitor : MonitorBase
{
    /// <summary>
    /// Snapshot tuples of main module, its file name and the process, replaced on each Start.
    /// </summary>
    List<(System.Diagnostics.ProcessModule, string, System.Diagnostics.Process)> Processes = new();
    private readonly WqlEventQuery query;
    private readonly ManagementEventWatcher watcher;
    public WindowsProcessMonitor()
    {
        query = new WqlEventQuery("__InstanceCreationEvent",
            new TimeSpan(0, 0, 1),
            "TargetInstance isa \"Win32_Process\"");
        watcher = new ManagementEventWatcher { Query = query };
        watcher.Options.Timeout = new TimeSpan(0, 0, 500);
        watcher.EventArrived += new EventArrivedEventHandler(watcher_EventArrived);
    }


    public IMonitor Init() => this;
    public override void Start(CancellationToken cancellationToken)
    {
        CollectAllRunningProcesses();
        cancellationToken.Register(Stop);
        watcher.Start();

    }

    /// <summary>
    /// Reading MainModule throws for processes the caller cannot access, such as protected or
    /// system processes; those are mapped to a null module and dropped.
    /// </summary>
    private void CollectAllRunningProcesses()
    {
        // Getting only running processes with file attaached
        Processes = System.Diagnostics.Process
            .GetProcesses()
            .Select(c =>
            {
                try
                {
                    return (c.MainModule, c.MainModule.FileName, c);
                }
                catch
                {
                    return (null, null, c);
                }
            })
            .Where(x => x.MainModule != null)
            .ToList();
    }

    public override void Stop()
        => watcher.Stop();

    private void watcher_EventArrived(object sender, EventArrivedEventArgs e)
    {
        var process = (ManagementBaseObject)e.NewEvent["TargetInstance"];
        var executablePath = process["ExecutablePath"]?.ToString();

        // Processes without a readable executable path are ignored.
        if (string.IsNullOrWhiteSpace(executablePath))
            return; 

        // Matching uses the exact, case-sensitive path string, so a new instance of an executable
        // that was running at Start is never reported.
        if (Processes.Select(x => x.Item2).Contains(executablePath))
            return;

        uint processId = (uint)process["ProcessId"];

        // The process may already have exited; GetProcessById then throws, the empty catch absorbs
        // it, and the suspect is still reported.
        try
        {
            var nativeProcess = System.Diagnostics.Process.GetProcessById((int)processId);
            nativeProcess.Exited += Process_Exited;
        }
        catch{}
         
        var suspectedProcess = new SuspectedProcess()
        {
            FileFullName = executablePath,
            ProcessId = processId,
        };
         
        OnEventDetected(suspectedProcess);
    }

    private void Process_Exited(object sender, EventArgs e)
    {
    }
}
