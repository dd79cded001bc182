/*
 * Contract exposing only starting the engine with a cancellation token.
 */
using System.Threading;

namespace bridaRex.AntiRansomware.Agent.Services
{
    public interface ICoreEngine
    {
        void Start(CancellationToken stoppingToken);
    }
}
