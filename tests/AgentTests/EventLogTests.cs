using System.Collections.Concurrent;
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection.Helper;
using bridaRex.AntiRansomware.Agent.Detection.LogEvent;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using bridaRex.AntiRansomware.Agent.Monitoring.Providers.EventLog;
using Xunit;
using static AgentTests.AgentStack;

namespace AgentTests;

[Collection(nameof(AgentStack))]
public class EventLogTests(AgentStack stack)
{
    private static readonly string Sample = File.ReadAllText(Path.Combine(RepositoryRoot, "tools", "Sigma", "Samples", "vssadmin_delete_shadows.xml"));

    private static void Drop(string eventLog, string name, string content)
    {
        var folder = Directory.CreateDirectory(Path.Combine(eventLog, "Microsoft-Windows-Sysmon", "Operational")).FullName;
        // The Guid suffix keeps repeated drops of the same sample from overwriting each other.
        File.WriteAllText(Path.Combine(folder, name + "-" + Guid.NewGuid() + ".xml"), content);
    }

    [Fact]
    public void SysmonRecordMatchingTheShippedRuleIsLoggedAsAnomaly()
    {
        Drop(stack.EventLog, "vssadmin", Sample);
        WaitUntil(() => stack.AgentOutput.Contains("Sigma Rule Engine detected anomalies"));
    }

    [Fact]
    public void MonitorReportsOnlyHighHitsWithTheRecordsFieldsAndSkipsOtherFiles()
    {
        var rules = Directory.CreateTempSubdirectory("rules-").FullName;
        File.Copy(Directory.GetFiles(Path.Combine(RepositoryRoot, "tools", "Sigma", "Rules"))[0], Path.Combine(rules, "high.yml"));
        File.WriteAllText(Path.Combine(rules, "medium.yml"), """
            title: Whoami
            id: 0e2d4c07-5a4b-4c5e-9b0d-2f6c3f1b7a11
            logsource:
                product: windows
                category: process_creation
            detection:
                selection:
                    Image|endswith: '\whoami.exe'
                condition: selection
            level: medium
            """);
        var eventLog = Directory.CreateTempSubdirectory("eventlog-").FullName;
        // This sets the variable only for the test process, whose in-process monitor watches the
        // fresh folder. The agent child keeps the EventLog folder that Run gave it.
        Environment.SetEnvironmentVariable("ARW_EVENTLOG_PATH", eventLog);
        var monitor = new EventLogMonitor(new EventLogMonitorConfiguration
        {
            SigmaVerificationServiceConfiguration = new SigmaVerificationServiceConfiguration { RulePath = rules }
        });
        var suspects = new BlockingCollection<ISuspect>();
        var records = 0;
        monitor.EventDetected += suspects.Add;
        // The file whose root is Notes is not an event record, so only the three records that
        // follow are counted.
        monitor.EventRecordWritten += (_, _) => Interlocked.Increment(ref records);
        monitor.Start(CancellationToken.None);
        try
        {
            Drop(eventLog, "1-not-a-record", "<Notes>nothing to see</Notes>");
            // Both the command line and the image are swapped, so this record hits only the medium
            // rule.
            Drop(eventLog, "2-medium", Sample.Replace("vssadmin.exe delete shadows /all /quiet", "whoami.exe /all").Replace(@"System32\vssadmin.exe", @"System32\whoami.exe"));
            // Every occurrence of vssadmin is replaced, so no rule matches this record.
            Drop(eventLog, "3-clean", Sample.Replace("vssadmin", "notepad"));
            Drop(eventLog, "4-high", Sample);
            // The first suspect to arrive must be the high hit. Its fields below are the ones the
            // shipped sample carries.
            Assert.True(suspects.TryTake(out var suspect, 30_000));
            var log = Assert.IsType<SuspectedLog>(suspect);
            Assert.Equal(6120u, log.ProcessId);
            Assert.Equal(@"C:\Windows\System32\vssadmin.exe", log.Image);
            Assert.Equal("vssadmin.exe delete shadows /all /quiet", log.CommandLine);
            Assert.Equal(@"WORKSTATION-01\alice", log.User);
            Assert.Equal(new DateTime(2025, 1, 15, 10, 21, 7, 440), log.EventDatetime);
            // By the time all three records have been seen, no second suspect may have been
            // queued, whether from the medium hit or from the clean record.
            WaitUntil(() => records == 3);
            Assert.Empty(suspects);
        }
        finally
        {
            // The monitor is stopped in finally, so a failed assert does not leave it watching the
            // folder.
            monitor.Stop();
        }
    }

    [Fact]
    public void MissingOrUnparsableFieldsFallBackToDefaults()
    {
        var log = new SuspectedLog();
        // The fallback time must lie between this moment and the assert.
        var before = DateTime.UtcNow;
        EventLogHelper.FillLogFields(new Event
        {
            EventData = [new EventData { Name = "ProcessId", Value = "not a number" }, new EventData { Name = "UtcTime", Value = "yesterday" }]
        }, log);
        Assert.Equal(0u, log.ProcessId);
        Assert.Equal(Guid.Empty, log.ProcessGuid);
        Assert.Null(log.Image);
        Assert.False(log.IsExecutable);
        Assert.InRange(log.EventDatetime!.Value, before, DateTime.UtcNow);
        Assert.Null(log.TimeEventLogged);
    }
}
