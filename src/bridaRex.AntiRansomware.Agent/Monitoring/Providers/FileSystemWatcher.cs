/*
 * Wraps System.IO.FileSystemWatcher to watch either a whole directory tree or a chosen set of
 * files in one folder, and republishes its notifications as separate file and directory events.
 * Delete notifications are held for a short window in a buffer keyed by bare file name rather than
 * reported at once. If a create with the same name arrives in that window, the pair is reported as
 * a move or a change instead of a delete plus a create. Otherwise a one-shot timer reports the
 * delete. One lock guards the buffer, because the watcher's callbacks and the timer callbacks can
 * run on different threads.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Infrastructure.Helpers;
using bridaRex.AntiRansomware.Agent.Monitoring.Types;
using Serilog;
using FSW = System.IO.FileSystemWatcher;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers
{
    public class FileSystemWatcher : WatcherBase
    {
        private static readonly ILogger _logger = Log.ForContext<FileSystemWatcher>();

        /// <summary>
        /// Stays null after the protected constructor until a subclass calls InitializeWatcher;
        /// every other member dereferences it.
        /// </summary>
        protected FSW _watcher = null;

        /// <summary>
        /// Keyed by GetSignature (file name only), so deletes from different folders that share a
        /// name land in the same list and can each pair with one later create.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<ChangedFileVariant>>
            _deletedItemBuffer = new ConcurrentDictionary<string, List<ChangedFileVariant>>();

        private readonly object _lockObject = new object();
        private readonly System.TimeSpan ChangeDetectionWindow = System.TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// How long a delete waits in the buffer for a matching create before its timer reports it
        /// as a plain delete.
        /// </summary>
        private readonly System.TimeSpan RecreateWindow = System.TimeSpan.FromMilliseconds(500);
        private System.TimeSpan _interval;
        private System.DateTime _lastInteraction = System.DateTime.UtcNow;
        private System.DateTime? _savedLastWriteTime = null;

        // events to be passed into components
        public event System.EventHandler<FileSystemEventArgs> FileCreated;
        public event System.EventHandler<FileSystemEventArgs> FileChanged;
        public event System.EventHandler<FileSystemEventArgs> FileDeleted;
        public event System.EventHandler<System.IO.RenamedEventArgs> FileRenamed;
        public event System.EventHandler<MovedEventArgs> FileMoved;
        public event System.EventHandler<FileSystemEventArgs> DirectoryCreated;
        public event System.EventHandler<System.IO.RenamedEventArgs> DirectoryRenamed;
        public event System.EventHandler<MovedEventArgs> DirectoryMoved;
        public event System.EventHandler<FileSystemEventArgs> DirectoryDeleted;

        /// <summary>
        /// For subclasses, which must call InitializeWatcher before anything else touches _watcher.
        /// </summary>
        protected FileSystemWatcher()
        {
        }

        /// <summary>
        /// Passes the path as its own single-entry file list, so a file path ends up watched by its
        /// own name and a directory path ignores the list.
        /// </summary>
        public FileSystemWatcher(string path, System.TimeSpan? interval = default, bool started = true)
        {
            InitializeWatcher(path, new List<string>() {path}, interval, started);
        }

        public FileSystemWatcher(string path, List<string> files, System.TimeSpan? interval = default,
            bool started = true)
        {
            InitializeWatcher(path, files, interval, started);
        }


        /// <summary>
        /// When interval is null, _interval falls back to one second.
        /// </summary>
        protected void InitializeWatcher(string path, List<string> files, System.TimeSpan? interval = default,
            bool started = true)
        {
            _interval = interval ?? System.TimeSpan.FromSeconds(1);
            _lastInteraction = System.DateTime.UtcNow;

            var isDirectory = FileHelper.IsDirectory(path);


            // A file target cannot be watched directly, so the watcher is placed on the containing
            // folder, and name filters narrow it to the requested files.
            _watcher = new FSW()
            {
                Path = isDirectory ? path : FileHelper.GetDirectoryPath(path),
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
            };

            // A directory watch is recursive, while a file watch adds one name filter per existing
            // file and stays non-recursive; OnFileRenamed relies on this flag to tell the two
            // modes apart.
            if (isDirectory)
                _watcher.IncludeSubdirectories = true;
            else
                AddMultipleFiles(files);

            // add event handlers
            _watcher.Created += OnCreated;
            _watcher.Changed += OnChanged;
            _watcher.Deleted += OnDeleted;
            _watcher.Renamed += OnRenamed;
            _watcher.Error += OnError;

            // Set only after all handlers are attached, so no notification arrives before a
            // handler is in place.
            _watcher.EnableRaisingEvents = started;
        }

        protected override void SetState(bool enabled) => _watcher.EnableRaisingEvents = enabled;
        public override bool IsRunning() => _watcher.EnableRaisingEvents;

        /// <summary>
        /// Runs under _lockObject so that pairing with buffered deletes cannot interleave with
        /// OnDeleted or a firing delete timer.
        /// </summary>
        private void OnCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (_lockObject)
            {
                var isDirectory = FileHelper.IsDirectory(e.FullPath);

                // TryRemove takes the whole list for this name, so any buffered entries beyond the
                // two matched below are no longer in the buffer when their timers fire.
                if (!_deletedItemBuffer.TryRemove(GetSignature(e), out List<ChangedFileVariant> bufferedDeletes))
                {
                    if (isDirectory)
                        OnDirectoryCreated(e);
                    else
                        OnFileCreated(e);

                    return;
                }

                var fileName = Path.GetFileName(e.FullPath);

                // A buffered delete with the same full path means the item was deleted and
                // recreated in place; one with the same name but another path is taken as the
                // source of a move.
                var movedOnFile =
                    bufferedDeletes.FirstOrDefault(x => x.FullPath == e.FullPath && x.Filename == fileName);
                var deletedFile =
                    bufferedDeletes.FirstOrDefault(x => x.FullPath != e.FullPath && x.Filename == fileName);

                // Disposing the timer stops the pending delete report, because the delete is now
                // reported as part of a move.
                deletedFile?.Timer.Dispose();

                string fileLocation;
                if (movedOnFile != null)
                {
                    movedOnFile.Timer.Dispose();
                    var directoryPath = FileHelper.GetDirectoryPath(e.FullPath);
                    var eventArgs = new FileSystemEventArgs(WatcherChangeTypes.Deleted, directoryPath, fileName);
                    // Monitor locks are re-entrant, so calling OnDeletedCallback here while
                    // holding _lockObject does not deadlock; its buffer lookup finds nothing
                    // because the list was already removed.
                    OnDeletedCallback(eventArgs);
                }

                // The other-path delete wins. For example, deleting dir1\x.txt and then creating
                // dir2\x.txt within 500 ms gives fileLocation dir1\x.txt and raises a move.
                fileLocation = deletedFile?.FullPath ?? movedOnFile?.FullPath;

                // If only the same-path delete was buffered, the create is reported as a change
                // that follows the Deleted raised above.
                if (fileLocation == e.FullPath)
                    OnChanged(sender, e);
                else
                {
                    var directoryPath = FileHelper.GetDirectoryPath(e.FullPath);
                    var filename = Path.GetFileName(fileName);

                    // Old and new names are the same here, because the pairing key is the file
                    // name.
                    var eventArgs =
                        new MovedEventArgs(WatcherChangeTypes.Created | WatcherChangeTypes.Deleted, directoryPath,
                            filename, fileLocation, filename);

                    if (isDirectory)
                        OnDirectoryMoved(sender, eventArgs);
                    else
                        OnFileMoved(sender, eventArgs);
                }
            }
        }

        /// <summary>
        /// Directory changes are routed to OnDirectoryChanged, which raises nothing.
        /// </summary>
        private void OnChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            var isDirectory = FileHelper.IsDirectory(e.FullPath);

            if (isDirectory)
                OnDirectoryChanged(e);
            else
                OnFileChanged(e);
        }

        private void OnRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            var isDirectory = FileHelper.IsDirectory(e.FullPath);

            if (isDirectory)
                OnDirectoyRenamed(e);
            else
                OnFileRenamed(e);
        }

        private void OnDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            lock (_lockObject)
            {
                var fileName = Path.GetFileName(e.FullPath);
                var signature = GetSignature(e);

                // One-shot timer: it fires once after RecreateWindow and is never repeated, and it
                // carries the original args as its state.
                var timer = new Timer(OnDeletedCallback, e, RecreateWindow,
                    Timeout.InfiniteTimeSpan);
                
                // The lookup, append and store are done under the lock, so the list is not shared
                // with a concurrent OnCreated or timer callback.
                var items = _deletedItemBuffer.GetValueOrDefault(signature) ?? new List<ChangedFileVariant>();
                items.Add(new ChangedFileVariant(timer, e.FullPath, fileName));
                _deletedItemBuffer[signature] = items;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a timer expires, and is also called directly from
        /// OnCreated.
        /// </summary>
        private void OnDeletedCallback(object state)
        {
            var eventArgs = (FileSystemEventArgs) state;

            var signature = GetSignature(eventArgs);

            lock (_lockObject)
            {
                // Only this delete leaves the buffer; other same-named deletes keep waiting for a create.
                if (_deletedItemBuffer.TryGetValue(signature, out var items) &&
                    items.RemoveAll(x => x.FullPath == eventArgs.FullPath) > 0 && items.Count == 0)
                    _deletedItemBuffer.Remove(signature, out _);
                // Raised even when the buffer held no matching entry, for example when OnCreated
                // already removed the list.
                OnFileDeleted(eventArgs);
            }
        }

        /// <summary>
        /// Only logs the error; the watcher is left in whatever state it reached after the error.
        /// </summary>
        private static void OnError(object sender, System.IO.ErrorEventArgs e)
        {
            var exception = e.GetException();

            _logger
                .AsEventEntry()
                .Error(exception, "An error occurred in {MethodName}",
                    nameof(OnError));
        }

        // fire our own custom events after doing some work
        private void OnFileCreated(System.IO.FileSystemEventArgs e)
        {
            _logger.Debug("File Created: {Path}", e.FullPath);
            FileCreated?.Invoke(this, e);
        }

        /// <summary>
        /// Compares against a single saved timestamp for all watched files, so a repeat Changed
        /// notification with an unchanged write time is dropped.
        /// </summary>
        private void OnFileChanged(System.IO.FileSystemEventArgs e)
        {
            var fileInfo = new System.IO.FileInfo(e.FullPath);
            var lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;

            if (lastWriteTimeUtc != _savedLastWriteTime)
            {
                _logger.Debug("File Changed: {Path}", e.FullPath);
                _savedLastWriteTime = lastWriteTimeUtc;
                FileChanged?.Invoke(this, e);
            }
        }

        private void OnFileRenamed(System.IO.RenamedEventArgs e)
        {
            _logger.Debug("File Renamed! From {OldPath} to {Path}", e.OldFullPath, e.FullPath);
            // Only a file watcher filters by name; a directory watcher sees every file below it.
            if (!_watcher.IncludeSubdirectories)
                UpdateFilter(e);
            FileRenamed?.Invoke(this, e);
        }

        private void OnFileMoved(object sender, MovedEventArgs e)
        {
            _logger.Debug("File Moved! From {OldPath} to {Path}", e.OldFullPath, e.FullPath);

            FileMoved?.Invoke(this, e);
        }

        private void OnFileDeleted(System.IO.FileSystemEventArgs e)
        {
            _logger.Debug("File Deleted: {Path}", e.FullPath);
            FileDeleted?.Invoke(this, e);
        }

        private void OnDirectoryCreated(System.IO.FileSystemEventArgs e)
        {
            _logger.Debug("Directory Created: {Path}", e.FullPath);
            DirectoryCreated?.Invoke(this, e);
        }

        private static void OnDirectoryChanged(System.IO.FileSystemEventArgs e)
        {
        }

        private void OnDirectoyRenamed(System.IO.RenamedEventArgs e)
        {
            _logger.Debug("Directory Renamed! From {OldPath} to {Path}", e.OldFullPath, e.FullPath);

            DirectoryRenamed?.Invoke(this, e);
        }

        private void OnDirectoryMoved(object sender, MovedEventArgs e)
        {
            _logger.Debug("Directory Moved! From {OldPath} to {Path}", e.OldFullPath, e.FullPath);

            DirectoryMoved?.Invoke(this, e);
        }

        private void OnDirectoryDeleted(System.IO.FileSystemEventArgs e)
        {
            _logger.Debug("File Deleted: {Path}", e.FullPath);
            DirectoryDeleted?.Invoke(this, e);
        }


        public void AddMultipleFiles(List<string> files)
        {
            files.ForEach(AddFile);
        }

        /// <summary>
        /// A path whose file does not exist adds no filter, and a name that is already present is
        /// not added a second time.
        /// </summary>
        public void AddFile(string path)
        {
            var fileInfo = new System.IO.FileInfo(path);
            if (fileInfo.Exists)
                if (!_watcher.Filters.Contains(fileInfo.Name))
                    _watcher.Filters.Add(fileInfo.Name);
        }

        /// <summary>
        /// The old name is dropped only if the old file is gone, and the new name is added only if
        /// the new file exists, through AddFile.
        /// </summary>
        public void UpdateFilter(System.IO.RenamedEventArgs e)
        {
            if (e.OldName != null)
            {
                var fileInfo = new System.IO.FileInfo(e.OldFullPath);
                if (!fileInfo.Exists)
                    DeleteFilter(e.OldName);
            }

            AddFile(e.FullPath);
        }

        /// <summary>
        /// Returns false when no filter with that exact name was present.
        /// </summary>
        public bool DeleteFilter(string name)
        {
            return _watcher.Filters.Remove(name);
        }

        /// <summary>
        /// Uses only the file name and drops the folder, so items with the same name in different
        /// folders share a key; that is what lets a move across folders be paired.
        /// </summary>
        private static string GetSignature(System.IO.FileSystemEventArgs e)
        {
            var fileInfo = new System.IO.FileInfo(e.FullPath);

            return fileInfo.Name ?? "";
        }
    }
}
