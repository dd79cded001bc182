/*
 * Keeps a task-queue configuration: it starts as a default one, and Init replaces it, falling back
 * to a new default on null.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.TaskQueue;

public class ConcurrentTaskQueue
{
    private ConcurrentTaskQueueConfiguration _configuration = new();

    public void Init(ConcurrentTaskQueueConfiguration configuration)
    {
        _configuration = configuration ?? new();
    }
}
