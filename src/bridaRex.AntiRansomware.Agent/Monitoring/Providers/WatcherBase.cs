/*
 * Base for watchers that are switched on and off through SetState. SaveState records IsRunning so
 * that RestoreState can apply it again later; with nothing saved, RestoreState does nothing.
 */
using bridaRex.AntiRansomware.Agent.Monitoring.Interfaces;
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers
{
    public abstract class WatcherBase : IWatcher
    {
        private bool? _savedState;

        protected abstract void SetState(bool enabled);

        public void Start(CancellationToken cancellationToken = default)
        {
            cancellationToken.Register(Stop);
            SetState(true);
        }

        public void Stop() => SetState(false);


        public abstract bool IsRunning();

        public void SaveState() => _savedState = IsRunning();

        public void RestoreState()
        {
            // The saved value is never cleared, so each later restore applies the same state
            // again.
            if (!_savedState.HasValue)
                return;

            SetState(_savedState.Value);
        }
    }
}
