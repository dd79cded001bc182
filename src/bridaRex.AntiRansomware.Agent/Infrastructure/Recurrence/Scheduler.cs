using NCrontab;

namespace bridaRex.AntiRansomware.Agent.Infrastructure.Recurrence;

/// <summary>
/// Runs tasks on a cron schedule, checking every interval whether the next occurrence is due.
/// </summary>
public class Scheduler
{
    private readonly List<Timer> _timers = new();

    public void ScheduleTask(Action action, TimeSpan interval, string cron)
    {
        var schedule = CrontabSchedule.Parse(cron);
        var next = schedule.GetNextOccurrence(DateTime.Now);
        _timers.Add(new Timer(_ =>
        {
            if (DateTime.Now < next)
                return;
            next = schedule.GetNextOccurrence(DateTime.Now);
            action();
        }, null, interval, interval));
    }
}
