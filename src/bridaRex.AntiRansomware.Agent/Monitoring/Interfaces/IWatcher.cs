/*
 * Lifecycle contract for a watcher: start with optional cancellation, stop, query running, and
 * save or restore state.
 */
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Interfaces
{
    public interface IWatcher
    {
        void Start(CancellationToken cancellationToken = default);

        void Stop();


        bool IsRunning();

        public void RestoreState();
        public void SaveState();


    }
}
