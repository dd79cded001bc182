/*
 * Task-queue tuning with these defaults: a CPU usage limit of 50, 100 tasks per call, and a
 * one-second interval.
 */
using System;

namespace bridaRex.AntiRansomware.Agent.Configuration.Infrastructure;

public class ConcurrentTaskQueueConfiguration
{
    public int MaxCpuUsage { get; set; } = 50;
    public int TaskPerCallLimit { get; set; } = 100;
    public TimeSpan Interval { get; set; } = new(0, 0, 1);
}
