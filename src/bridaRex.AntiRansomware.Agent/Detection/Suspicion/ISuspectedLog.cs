using System;
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Detection.LogEvent;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion;

/// <summary>
/// A suspect taken from an event-log record.
/// </summary>
public interface ISuspectedLog
{
    /// <summary>
    /// When the record was written to the log.
    /// </summary>
    DateTime? TimeEventLogged { get; set; }

    /// <summary>
    /// The record's named data fields.
    /// </summary>
    List<EventData> EventDatas { get; set; }
}
