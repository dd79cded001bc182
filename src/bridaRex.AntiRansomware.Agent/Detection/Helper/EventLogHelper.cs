/*
 * Copies named fields from a parsed event-log record into a suspected-log object. Each field is
 * looked up by name in the record's data entries and converted; a missing field, or text that
 * fails to convert, falls back to a per-field default.
 */
using System;
using System.Linq;
using bridaRex.AntiRansomware.Agent.Detection.LogEvent;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

namespace bridaRex.AntiRansomware.Agent.Detection.Helper;

public static class EventLogHelper
{
    
    public static void FillLogFields(Event logEvent, SuspectedLog suspectedLog)
    {
               // A missing or unparsable ProcessId becomes 0, the uint default. A bad ProcessGuid
               // becomes Guid.Empty.
               suspectedLog.ProcessId = GetFieldValue(logEvent, "ProcessId", uint.Parse);
               suspectedLog.ProcessGuid = GetFieldValue(logEvent, "ProcessGuid", Guid.Parse, Guid.Empty);
               suspectedLog.User = GetFieldValue(logEvent, "User", value => value);
               suspectedLog.CommandLine = GetFieldValue(logEvent, "CommandLine", value => value);
               suspectedLog.Image = GetFieldValue(logEvent, "Image", value => value);
               // A missing or unparsable UtcTime falls back to the current UTC time.
               // DateTime.Parse uses the current culture.
               suspectedLog.EventDatetime = GetFieldValue(logEvent, "UtcTime", DateTime.Parse,DateTime.UtcNow);
               suspectedLog.FileFullName = suspectedLog.Image;
               // Any non-empty Image marks the item executable, with no extension check.
               suspectedLog.IsExecutable = !string.IsNullOrEmpty(suspectedLog.Image);
               suspectedLog.TimeEventLogged = logEvent.System?.TimeCreated?.SystemTime;
               suspectedLog.EventDatas = logEvent.EventData;
    }
    private static T GetFieldValue<T>(Event logEvent, string fieldName,  
        Func<string, T> parseFunc =null,T defaultValue=default)
    {
        try
        {
            // Takes the first entry with a matching name. If EventData is null, the exception is
            // caught below and the default is returned.
            var field = logEvent.EventData.FirstOrDefault(ed => ed.Name == fieldName);
            return (field != null) ? (parseFunc != null ? parseFunc(field.Value) : (T)Convert.ChangeType(field.Value, typeof(T))) : defaultValue;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }
}
