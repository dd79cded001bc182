/*
 * Polls waitpid without blocking, on the calling thread, until cancelled, and raises a
 * SuspectedProcess for each child process whose state changed. Start keeps its caller busy in this
 * loop, so it needs a thread of its own. Stop cancels the linked token source, which ends the
 * loop.
 */
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

using Mono.Unix.Native;

using System;
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.Process;

public class MacOsProcessMonitor : IMonitor
{
    private CancellationTokenSource? _cancellationTokenSource;

    public event Action<ISuspect> EventDetected;

    public void Start(CancellationToken cancellationToken)
    {
        _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        while (!_cancellationTokenSource.Token.IsCancellationRequested)
        {
            // A pid of -1 waits for any child, and WNOHANG makes the call return 0 at once instead
            // of blocking when no child has changed state.
            int result = Syscall.waitpid(-1, out int status, Mono.Unix.Native.WaitOptions.WNOHANG);

            if (result > 0)
            {
                OnEventDetected(new SuspectedProcess() { ProcessId = (uint)result});
            }
            else if (result == 0)
            {
                // Children exist, but none has changed state yet.
                Thread.Sleep(100);  // Avoid busy-waiting.
            }
            else
            {
                // Error occurred.
                const Errno noChild = Errno.ECHILD;
                // ECHILD means the process has no children at all, which leads only to another
                // sleep; any other errno ends Start with an exception.
                if (Stdlib.GetLastError() != noChild)
                {
                    throw new Exception(Stdlib.GetLastError().ToString());
                }
                Thread.Sleep(100);  // Avoid busy-waiting.
            }
        }
    }

    public void Stop()
    {
        if (_cancellationTokenSource is not null)
        {
            _cancellationTokenSource.Cancel(); 
        }
    }

    public virtual void OnEventDetected(ISuspect suspect)
        => EventDetected?.Invoke(suspect);


}
