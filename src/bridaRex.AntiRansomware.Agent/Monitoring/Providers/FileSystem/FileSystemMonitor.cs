/*
 * Reports file creations and changes under registered paths as suspects, skipping directories,
 * temporary files and anything on two exclusion lists. AddWatcher creates one watcher per path and
 * routes both its created and changed events to OnFileChanged. Init loads the lists from
 * ExclusionFiles.txt and ExclusionDirs.txt, creating empty files when they are absent. Until Init
 * has run the lists are null, so the handler's exception is swallowed and nothing is reported.
 * Start and Stop fan out to every registered watcher in parallel, and cancelling the start token
 * calls Stop.
 */
using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using Serilog.Core;
using System.Threading;
using static bridaRex.AntiRansomware.Agent.Monitoring.Providers.FileSystem.FileSystemMonitorConfig;


namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.FileSystem;
public class FileSystemMonitor : MonitorBase
{
    private static readonly List<string> DefaultFilter = new List<string>
    {
    "bat", "bin", "cmd", "com", "cpl", "exe", "gadget", "inf1",
    "ins", "inx", "isu", "job", "jse", "lnk", "msc", "msi",
    "msp", "mst", "paf", "pif", "ps1", "reg", "rgs", "scr",
    "sct", "shb", "shs", "u3p", "vb", "vbe", "vbs", "vbscript",
    "ws", "wsf", "wsh"
    };
    private IEnumerable<string> ExclusionFiles;
    private IEnumerable<string> ExclusionDirs;
    /// <summary>
    /// Keyed by path: a second AddWatcher call for the same path is ignored, so each path has at
    /// most one watcher.
    /// </summary>
    private readonly Dictionary<string, FileSystemWatcher> watchers = new();

    public FileSystemMonitor()
    {
    }

    public void AddWatcher(string path)
    {
        if (!watchers.ContainsKey(path)) // to avoid lock possibilities
        {
            var watcher = new FileSystemWatcher(path);
            watcher.FileCreated += OnFileChanged;
            watcher.FileChanged += OnFileChanged;
            watchers.Add(path, watcher);
        }
    }

    public FileSystemMonitor Init(FileSystemMonitorConfig config)
    {
        // Relative file names resolve against the process working directory.
        ExclusionFiles = ReadExclusionList("ExclusionFiles.txt");
        ExclusionDirs = ReadExclusionList("ExclusionDirs.txt");

        
        return this;
    }

    private IEnumerable<DriveInfo> getDrivesList()
    {
        return DriveInfo.GetDrives();
    }

    /// <summary>
    /// Returns the non-blank lines of the named file, or an empty sequence after creating the file
    /// when it does not exist. On Windows, CR and LF each act as a separator: "a.txt\r\n\r\nb.txt"
    /// splits into "a.txt", three empty strings and "b.txt", and the filter keeps only the two
    /// names.
    /// </summary>
    private IEnumerable<string> ReadExclusionList(string exclusionfilename)
    {
        // Create an empty list
        IEnumerable<string> exclusionlist = Enumerable.Empty<string>();

        // Using the FileInfo 
        FileInfo exclusionFile = new FileInfo(exclusionfilename);

        //Validate existence 
        if (!exclusionFile.Exists)
        {
            // Dispose closes the stream returned by Create, so the new empty file is not left
            // open.
            exclusionFile.Create().Dispose();
        }
        else
        {
            // Read the file
            string fileData = File.ReadAllText(exclusionFile.FullName);

            // Split each line and create a list of files excluded.
            exclusionlist = fileData.Split(Environment.NewLine.ToCharArray()).Where(x => !string.IsNullOrWhiteSpace(x));
        }
        return exclusionlist;
    }



    /// <summary>
    /// Checks run in order: directory, temporary attribute, exact case-sensitive name match against
    /// ExclusionFiles, then a substring match of the directory path against any ExclusionDirs
    /// entry. For example, an entry "Temp" excludes C:\Data\Temp\a.exe. Paths that no longer exist
    /// skip both attribute checks and can still be reported.
    /// </summary>
    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        // Catch possible exceptions so no monitoring stop
        try
        {
            FileInfo file = new FileInfo(e.FullPath);

            // Check if file still exist, if not it might be a temporary file
            if (file.Exists && File.GetAttributes(e.FullPath).HasFlag(FileAttributes.Directory))
                return;
            if (file.Exists && File.GetAttributes(e.FullPath).HasFlag(FileAttributes.Temporary))
                return;

            // Ignore Exclusion Files
            if (ExclusionFiles.Contains(file.Name))
                return;

            // Ignore Exclusion Directories
            if (ExclusionDirs.Any(x => file.DirectoryName.Contains(x)))
                return;

            // Add finding
            OnEventDetected(new SuspectedFile() { FileFullName = e.FullPath, EventType = e.ChangeType.ToString(), EventDatetime = DateTime.UtcNow});
        }
        catch (Exception)
        {
        }

    }


    private static bool IsFileInUse(FileInfo file)
    {
        try
        {
            using (var fs = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
            {
                fs.Close();
            }
        }
        catch (IOException ex) when ((ex.HResult & 0xFFFF) == 32) // ERROR_SHARING_VIOLATION
        {
            return true;
        }
        return false;
    }


    public override void Start(CancellationToken cancellationToken)
    {
        cancellationToken.Register(Stop);
        // Each watcher receives the same token; ForAll runs the starts on worker threads and
        // returns once all have finished.
        watchers.Values.AsParallel().ForAll(watcher => watcher.Start(cancellationToken));
    }

    public override void Stop()
        => watchers.Values.AsParallel().ForAll(watcher => watcher.Stop());
}

/// <summary>
/// Holds a nullable filter string; the nested struct pairs a drive with a filter.
/// </summary>
public class FileSystemMonitorConfig
{
    public struct FileSystemWatchPaths
    {
        public FileSystemWatchPaths(string drive, string filter)
        {
            Drive = drive;
            Filter = filter;
        }

        public string Drive;
        public string Filter;
    }
    public string? Filter { get; set; }
}
