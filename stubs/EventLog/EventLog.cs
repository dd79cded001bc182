// Stand-in for the Windows Event Log reader types in System.Diagnostics.Eventing.Reader
// (EventLogQuery, PathType, EventLogWatcher, EventRecordWrittenEventArgs, EventRecord). The real
// package throws PlatformNotSupportedException on Linux.
//
// How it works: event records are XML files in a folder. The root folder is named by the
// environment variable ARW_EVENTLOG_PATH (when unset, ~/.arw-eventlog); a log such as
// "Microsoft-Windows-Sysmon/Operational" is the subfolder Microsoft-Windows-Sysmon/Operational of
// it, created when missing. While a watcher is enabled, each *.xml file that appears in that folder
// (created there, or renamed into it; writing to a temporary name and renaming is the safest way to
// deliver one) raises EventRecordWritten once, in arrival order and one at a time. A file is read
// once its writer has finished: reading is retried briefly while the file cannot be opened or does
// not yet hold a whole XML document. A document whose root is an Event element in the
// http://schemas.microsoft.com/win/2004/08/events/event namespace (as Windows renders records)
// gives an EventRecord whose ToXml() returns that element; any other file gives arguments with a
// null EventRecord and EventException set, as the real watcher reports a record it cannot read.
// Files already present when the watcher is enabled are not raised. An exception thrown by a
// handler is reported through Trace and does not stop the watcher.

using System;
using System.IO;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace System.Diagnostics.Eventing.Reader;

public enum PathType
{
    LogName = 1,
    FilePath = 2,
}

public class EventLogQuery
{
    public EventLogQuery(string path, PathType pathType)
    {
        Path = path ?? throw new ArgumentNullException(nameof(path));
        PathType = pathType;
    }

    internal string Path { get; }

    internal PathType PathType { get; }
}

public class EventRecord
{
    private readonly string _xml;

    internal EventRecord(string xml) => _xml = xml;

    public string ToXml() => _xml;
}

public sealed class EventRecordWrittenEventArgs : EventArgs
{
    internal EventRecordWrittenEventArgs(EventRecord record, Exception exception)
    {
        EventRecord = record;
        EventException = exception;
    }

    public EventRecord EventRecord { get; }

    public Exception EventException { get; }
}

public class EventLogWatcher : IDisposable
{
    private const string EventNamespace = "http://schemas.microsoft.com/win/2004/08/events/event";
    private static readonly TimeSpan ReadPatience = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan ReadRetryDelay = TimeSpan.FromMilliseconds(50);

    private readonly EventLogQuery _query;
    private readonly object _gate = new();
    private FileSystemWatcher _folderWatcher;
    private Channel<Arrival> _arrivals;
    private CancellationTokenSource _stop;
    private bool _disposed;

    public EventLogWatcher(EventLogQuery eventQuery)
    {
        _query = eventQuery ?? throw new ArgumentNullException(nameof(eventQuery));
    }

    public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

    public bool Enabled
    {
        get
        {
            lock (_gate)
                return _folderWatcher != null;
        }
        set
        {
            lock (_gate)
            {
                if (value && _disposed)
                    throw new ObjectDisposedException(nameof(EventLogWatcher));
                if (value && _folderWatcher == null)
                    Start();
                else if (!value && _folderWatcher != null)
                    Stop();
            }
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_folderWatcher != null)
                Stop();
            _disposed = true;
        }
    }

    private void Start()
    {
        var folder = LogFolder(_query);
        Directory.CreateDirectory(folder);

        var arrivals = Channel.CreateUnbounded<Arrival>(new UnboundedChannelOptions { SingleReader = true });
        var stop = new CancellationTokenSource();
        var folderWatcher = new FileSystemWatcher(folder, "*.xml")
        {
            NotifyFilter = NotifyFilters.FileName,
            IncludeSubdirectories = false,
        };
        folderWatcher.Created += (_, e) => arrivals.Writer.TryWrite(new Arrival(e.FullPath, null));
        folderWatcher.Renamed += (_, e) =>
        {
            if (e.FullPath.EndsWith(".xml", StringComparison.Ordinal))
                arrivals.Writer.TryWrite(new Arrival(e.FullPath, null));
        };
        folderWatcher.Error += (_, e) => arrivals.Writer.TryWrite(new Arrival(null, e.GetException()));

        _ = Task.Run(() => RaiseArrivalsAsync(arrivals.Reader, stop.Token));
        folderWatcher.EnableRaisingEvents = true;

        _arrivals = arrivals;
        _stop = stop;
        _folderWatcher = folderWatcher;
    }

    private void Stop()
    {
        _folderWatcher.EnableRaisingEvents = false;
        _folderWatcher.Dispose();
        _folderWatcher = null;
        _stop.Cancel();
        _stop = null;
        _arrivals.Writer.TryComplete();
        _arrivals = null;
    }

    // The one consumer of a run's arrivals, so records are raised in order and never concurrently.
    private async Task RaiseArrivalsAsync(ChannelReader<Arrival> arrivals, CancellationToken stop)
    {
        try
        {
            await foreach (var arrival in arrivals.ReadAllAsync(stop))
            {
                if (arrival.Path != null && Directory.Exists(arrival.Path))
                    continue;
                var args = arrival.Path == null
                    ? new EventRecordWrittenEventArgs(null, arrival.Error)
                    : await ReadRecordAsync(arrival.Path, stop);
                if (stop.IsCancellationRequested)
                    return;
                try
                {
                    EventRecordWritten?.Invoke(this, args);
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"EventRecordWritten handler failed: {ex}");
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    // Reads the file once its writer has finished: retries while it cannot be opened or does not
    // parse yet, and gives up after ReadPatience with the last failure.
    private static async Task<EventRecordWrittenEventArgs> ReadRecordAsync(string path, CancellationToken stop)
    {
        var deadline = DateTime.UtcNow + ReadPatience;
        while (true)
        {
            Exception failure;
            try
            {
                string text;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                    text = await reader.ReadToEndAsync(stop);
                return new EventRecordWrittenEventArgs(new EventRecord(EventXml(path, text)), null);
            }
            catch (FileNotFoundException ex)
            {
                return new EventRecordWrittenEventArgs(null, ex);
            }
            catch (IOException ex)
            {
                failure = ex;
            }
            catch (XmlException ex)
            {
                failure = new InvalidDataException($"{path} is not an XML document: {ex.Message}", ex);
            }
            catch (InvalidDataException ex)
            {
                return new EventRecordWrittenEventArgs(null, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                return new EventRecordWrittenEventArgs(null, ex);
            }

            if (DateTime.UtcNow >= deadline)
                return new EventRecordWrittenEventArgs(null, failure);
            await Task.Delay(ReadRetryDelay, stop);
        }
    }

    // The record's XML (the Event element, without any XML declaration); throws XmlException when
    // the text is not a whole XML document and InvalidDataException when it is not an event record.
    private static string EventXml(string path, string text)
    {
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        XDocument document;
        using (var reader = XmlReader.Create(new StringReader(text), settings))
            document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
        var root = document.Root;
        if (root.Name.LocalName != "Event" || root.Name.NamespaceName != EventNamespace)
            throw new InvalidDataException($"{path} is not an event record: its root element is {root.Name}, not {{{EventNamespace}}}Event.");
        return root.ToString(SaveOptions.DisableFormatting);
    }

    private static string LogFolder(EventLogQuery query)
    {
        if (query.PathType != PathType.LogName)
            throw new NotSupportedException("Only a query of a log by name can be watched; a query of a log file cannot.");
        var root = Environment.GetEnvironmentVariable("ARW_EVENTLOG_PATH");
        if (string.IsNullOrEmpty(root))
            root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".arw-eventlog");
        var parts = query.Path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || Array.Exists(parts, part => part == "." || part == ".." || part.Contains('\\')))
            throw new ArgumentException($"Not a log name: {query.Path}", nameof(query));
        return Path.Combine(root, Path.Combine(parts));
    }

    private sealed record Arrival(string Path, Exception Error);
}
