/*
 * Keeps a set of ShieldedItemWatcher instances keyed by path and re-raises their file and
 * directory events as its own. AddWatcher and AddWatcherGroup create, subscribe and store a
 * watcher for a new key, or only add file paths to the watcher already stored under that key.
 * Start and Stop run on every stored watcher in parallel and set a started flag that later
 * watchers receive when they are built.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Monitoring.Types;
using System.Collections.Concurrent;
using MovedEventArgs = bridaRex.AntiRansomware.Agent.Monitoring.Types.MovedEventArgs;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.ShieldedItem;

public class ShieldMonitorService(ShieldMonitorServiceConfiguration configs) : MonitorBase
{
    private readonly ShieldMonitorServiceConfiguration configuration = configs;
    /// <summary>
    /// Passed to each new watcher's constructor, so a watcher added after Start is built with true.
    /// </summary>
    private bool _started { get; set; } = false;

    public event EventHandler<FileSystemEventArgs>? FileCreated;
    public event EventHandler<FileSystemEventArgs>? FileChanged;
    public event EventHandler<FileSystemEventArgs>? FileDeleted;
    public event EventHandler<RenamedEventArgs>? FileRenamed;
    public event EventHandler<MovedEventArgs>? FileMoved;

    public event EventHandler<FileSystemEventArgs>? DirectoryCreated;
    public event EventHandler<RenamedEventArgs>? DirectoryRenamed;
    public event EventHandler<MovedEventArgs>? DirectoryMoved;
    public event EventHandler<FileSystemEventArgs>? DirectoryDeleted;

    /// <summary>
    /// Watchers are only added here and never removed.
    /// </summary>
    private readonly Dictionary<string, ShieldedItemWatcher> watchers = new();

    public void AddWatcher(ShieldItemEntity item)
    {
        // A path that does not exist is ignored, so no watcher or file entry is made for it.
        if (!Path.Exists(item.FullPath))
        {
            return;
        }
        // Files are keyed by DirectoryPath, so files in the same folder share one watcher, and other
        // items by full path.
        var key = item.ItemType == Enums.ShieldedItemType.File ? item.DirectoryPath : item.FullPath;
        if (!watchers.ContainsKey(key))
        {
            var watcher = new ShieldedItemWatcher(item, GetInterval(enShieldPriority.Low), _started);
            AttachEvents(watcher);
            watchers.TryAdd(key, watcher);
        }
        else
        {
            // The watcher keeps the interval and started state it was created with.
            watchers[key].AddFile(item.FullPath);

        }
    }
    internal void AddWatcherGroup(string directoryPath, List<ShieldItemEntity> shieldItemEntities)
    {
        
        // Only entities whose path exists are kept. Unlike AddWatcher, the key is the caller's
        // directoryPath and not one derived from each entity's type.
        var existingEntities = shieldItemEntities.Where(shieldItemEntity => Path.Exists(shieldItemEntity.FullPath)).ToList();
        if (!existingEntities.Any())
        {
            return;
        }
        if (!watchers.ContainsKey(directoryPath))
        {
            var watcher = new ShieldedItemWatcher(existingEntities, GetInterval(enShieldPriority.Low), _started);
            AttachEvents(watcher);
            watchers.TryAdd(directoryPath, watcher);
        }
        else
        {
            foreach (var entity in existingEntities)
            {
                watchers[directoryPath].AddFile(entity.FullPath);
            }

        }

    }

    /// <summary>
    /// Each handler passes on the watcher as sender. It reads this service's event at raise time,
    /// so handlers subscribed to the service later still get events.
    /// </summary>
    private void AttachEvents(ShieldedItemWatcher watcher)
    {
        watcher.FileCreated += (s, e) => { FileCreated?.Invoke(s, e); };
        watcher.FileChanged += (s, e) => { FileChanged?.Invoke(s, e); };
        watcher.FileDeleted += (s, e) => { FileDeleted?.Invoke(s, e); };
        watcher.FileRenamed += (s, e) => { FileRenamed?.Invoke(s, e); };
        watcher.FileMoved += (s, e) => { FileMoved?.Invoke(s, e); };



        watcher.DirectoryCreated += (s, e) => { DirectoryCreated?.Invoke(s, e); };
        watcher.DirectoryRenamed += (s, e) => { DirectoryRenamed?.Invoke(s, e); };
        watcher.DirectoryMoved += (s, e) => { DirectoryMoved?.Invoke(s, e); };
        watcher.DirectoryDeleted += (s, e) => { DirectoryDeleted?.Invoke(s, e); };
    }

    private TimeSpan GetInterval(enShieldPriority priority)
    {
        // Falls back to 60 seconds when the configuration, its list or a Low entry is absent.
        // Every watcher uses the Low interval.
        return TimeSpan.FromSeconds(configuration?.Intervals?.FirstOrDefault(x => x.Priority == priority)?.IntevalSeconds ?? 60);
    }


    public override void Start(CancellationToken cancellationToken)
    {
        // Cancelling the token calls Stop, which stops every watcher stored at that moment.
        cancellationToken.Register(Stop);
        // ForAll starts the watchers concurrently and returns once every call has finished.
        watchers.Values.AsParallel().ForAll(watcher => watcher.Start(cancellationToken));
        _started = true;
    }

    public override void Stop()
    {
        watchers.Values.AsParallel().ForAll(watcher => watcher.Stop());
        _started = false;
    }
}
