/*
 * Watches the Sysmon operational event log and sends each record's XML to the Sigma verification
 * service. When the verdict is Malicious, the message is parsed as JSON rule hits. If any hit
 * scores at least High, the same XML is deserialized into an Event, turned into a SuspectedLog,
 * enriched and passed to OnEventDetected. Start enables the watcher and ties Stop to the
 * cancellation token, and Stop disables it. After each record, subscribers of EventRecordWritten
 * are raised.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection.Helper;
using bridaRex.AntiRansomware.Agent.Detection.LogEvent;
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using bridaRex.AntiRansomware.Agent.Detection.Sigma;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using bridaRex.AntiRansomware.Agent.Detection.Verification;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Protos;
using System.Diagnostics.Eventing.Reader;
using System.Xml.Serialization;
using Event = bridaRex.AntiRansomware.Agent.Detection.LogEvent.Event;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.EventLog;

using Serilog;

/// <summary>
/// Sends every Sysmon operational log record to the Sigma verifier and raises a suspect for
/// malicious matches scoring at least High.
/// </summary>
public class EventLogMonitor : MonitorBase
{
    private static readonly ILogger _logger = Log.ForContext<EventLogMonitor>();
    // List of event log to monitor/watch out
    private const string LogName = "Microsoft-Windows-Sysmon/Operational";

    /// <summary>
    /// Created once in the constructor from a query on the log name; records are delivered only
    /// while Enabled is true.
    /// </summary>
    private readonly EventLogWatcher _watcher;
    private readonly SigmaRuleVerificationService sigmaRuleVerificationService;

    /// <summary>
    /// Text placed in the Doubt field of every suspect this monitor raises.
    /// </summary>
    private const string AnomalyDetected = "Sigma Engine Service has detected critical anomaly on the system.";


    public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;
    public EventLogMonitor(EventLogMonitorConfiguration configuration)
    {
        sigmaRuleVerificationService =  new(configuration.SigmaVerificationServiceConfiguration);
        var query = new EventLogQuery(LogName, PathType.LogName);
        _watcher = new EventLogWatcher(query);
        _watcher.EventRecordWritten += OnEventRecordWritten;
        _watcher.EventRecordWritten += EventRecordWritten;
    
    }

    /// <summary>
    /// Built once per monitor for the Event type and reused for each matching record, since
    /// constructing an XmlSerializer is costly.
    /// </summary>
    private readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(Event));
    /// <summary>
    /// As an async void handler it returns to the watcher at the first await, so the watcher does
    /// not wait for verification before delivering the next record.
    /// </summary>
    private async void OnEventRecordWritten(object sender, EventRecordWrittenEventArgs e)
    {
        EventRecord eventRecord = e.EventRecord;
        // A record can be null, for instance when the watcher reports a read error through the
        // event arguments; such records are dropped.
        if (eventRecord == null) return;

        string xmlString = eventRecord.ToXml();

        VerifyEventLogResponse result = await sigmaRuleVerificationService.VerifyEventLog(xmlString);
        try
        {
            if (result.Status == VerifyEventLogResponse.Types.MatchStatus.Malicious)
            {
                // Captured right after the verdict, so VerifyDatetime marks verification while
                // MonitorDateTime is taken later, when the suspect is built.
                DateTime verifiedTime = DateTime.UtcNow;
                EventSigmaRuleHit ruleHit = Newtonsoft.Json.JsonConvert.DeserializeObject<EventSigmaRuleHit>(result.Message);
                // The score threshold is inclusive; a hit scoring High is reported, and one scoring
                // Medium is not.
                if (ruleHit is not null && ruleHit.SigmaRuleHits.Any(hit => hit.SigmaRuleScore >= SigmaRuleScore.High))
                {
                    // Create the logEvent object with the desired content
                    Event logEvent;
                    using (StringReader reader = new StringReader(xmlString))
                    {
                        // The XML sent to the verifier is parsed into the Event model so that
                        // EventLogHelper can copy its fields onto the suspect.
                        logEvent = (Event)xmlSerializer.Deserialize(reader);
                    }
                    // MonitorName falls back to an empty string when the sender is null.
                    SuspectedLog suspectedLog = new SuspectedLog
                    {
                        Doubt = AnomalyDetected,
                        EventType = e.GetType().Name,
                        MonitorName = sender?.GetType().ToString() ?? string.Empty,
                        VerifierName = nameof(SigmaRuleVerificationService),
                        VerifyDatetime = verifiedTime,
                        MonitorDateTime = DateTime.UtcNow
                    };

                    // !IMPORTANT:
                    // Enrich log event with important details about the detection
                    EventLogHelper.FillLogFields(logEvent, suspectedLog);
                    OnEventDetected(suspectedLog);
                }
            }
        }
        catch(Exception ex)
        {
            // Only the message is logged, and the record is still forwarded to EventRecordWritten
            // below.
            _logger.Error("Unexpected error while processing event: " + ex.Message);
        }

        EventRecordWritten?.Invoke(this, e);
    }

    public override void Start(CancellationToken cancellationToken)
    {
        // Cancelling the token disables the watcher through Stop.
        cancellationToken.Register(Stop);

        _watcher.Enabled = true;
    }

    public override void Stop()
        => _watcher.Enabled = false;
};
