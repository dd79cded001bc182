/*
 * Pairs an action that takes a T with a parameterless callback, both fixed once constructed and
 * read-only afterwards.
 */
namespace bridaRex.AntiRansomware.Agent.TaskQueue.Queue;

public class QueueActionCollection<T>
{
    public QueueActionCollection(Action<T> task, Action callback)
    {
        Task = task;
        Callback = callback;
    }

    public Action<T> Task { get; }

    public Action Callback { get; }
}
