/*
 * Creates a local Scheduler in the constructor and registers an empty action on it, passing a
 * one-second span and the cron expression "* * * * *"; Init does nothing.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;


namespace bridaRex.AntiRansomware.Agent.Infrastructure.Recurrence;

public class ScheduledJobsService
{
    public ScheduledJobsService(ScheduledJobsServiceConfiguration configs)
    {
        Scheduler scheduler = new Scheduler();
        scheduler.ScheduleTask(() =>{}, TimeSpan.FromSeconds(1), "* * * * *");

    }
    internal void Init()
    { }
}
