/*
 * Shields or unshields a path: it syncs files to the backend through SyncService, records each
 * item in the DbManager store and reports progress through NotificationService. Shield and
 * Unshield hold DbManager.SyncRoot for their whole run and block on every async call, so a tree is
 * handled one file at a time on the calling thread. Directories are walked depth-first: a
 * directory's own files first, then each subdirectory, with the parent entity passed down. The
 * public entry points log any exception and swallow it.
 */
using System.IO;
using bridaRex.AntiRansomware.Agent.Communication;
using bridaRex.AntiRansomware.Agent.Configuration.Shield;
using bridaRex.AntiRansomware.Agent.Detection;
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Helpers.Entity;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Infrastructure.Helpers;
using bridaRex.AntiRansomware.Agent.Infrastructure.TaskQueue;
using bridaRex.AntiRansomware.Agent.Models;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Shield;



public class ShieldService
{
    private static readonly ILogger _logger = Log.ForContext<ShieldService>();
    /// <summary>
    /// Instance state set up by Init; the static Shield and Unshield methods cannot reach it.
    /// </summary>
    readonly ConcurrentTaskQueue queue = new ConcurrentTaskQueue();
    public void Init(ShieldServiceConfiguration configs)
    {
        queue.Init(configs.Queue);
    }

    /// <summary>
    /// Open up the shield for specified path
    /// </summary>
    /// <param name="path"></param>
    public static void Shield(string path)
    {
        // The lock covers the whole run, network sync included, so any other code locking SyncRoot
        // waits until the full tree is done. The try sits inside the lock, so a caught exception
        // still releases it normally.
        lock (DbManager.SyncRoot)
        try
        {
            var isDirectory = FileHelper.IsDirectory(path);
            if (isDirectory)
            {
                // ShieldDirectories reports Syncing and Synced for the same path with its own
                // request, so the root directory gets each state twice.
                var progressRequest = new ProgressRequest{ItemType = ShieldedItemType.Directory, Percent = 0, FullPath = path};
                NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Syncing);

                _logger.Information("Directory Syncing");
                var directory = ShieldDirectories(path);
                progressRequest.Percent = 100;
                NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Synced);
                _logger.Information("Directory Synced");
                // Only the root directory entity is handed to monitoring, not the files below it.
                DetectionService.AddMonitor(directory);
            }
            else
            {
                var fileInfo = new FileInfo(path);
                // A missing file returns without any progress notice or log entry.
                if (!fileInfo.Exists)
                    return;

                var shieldedFile = ShieldItemManager.FromFileSystemInfo(fileInfo);

                // Reusing the stored FileGuid sends this upload to the backend as a new version of
                // the known file.
                var dbShieldedFile = DbManager.Shields.GetByPath(shieldedFile.FullPath).GetAwaiter().GetResult();
                if (dbShieldedFile != null)
                    shieldedFile.FileGuid = dbShieldedFile.FileGuid;

                var result = SyncService.SyncFileAsync(shieldedFile).GetAwaiter().GetResult();
                if (result.Success)
                {
                    shieldedFile.Cid = result.Cid;
                    // Guid.Parse throws on a non-GUID string, which ends in the catch below before
                    // anything is saved. An all-zero GUID keeps the FileGuid already set.
                    if (result.FileGuid != null && Guid.Parse(result.FileGuid) != Guid.Empty)
                        shieldedFile.FileGuid = result.FileGuid;

                    // The file is stored and monitored only when the sync succeeded; a failed sync
                    // is not logged here.
                    DbManager.AddOrUpdateShieldAsync(shieldedFile).GetAwaiter().GetResult();

                    DetectionService.AddMonitor(shieldedFile);
                }
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "An error occurred in {MethodName}", nameof(Shield));
        }
    }

    /// <summary>
    /// Recurses once per directory level. A non-directory path throws, and so does any failing call
    /// for a nested file; that ends the rest of the tree, while items already saved stay in the
    /// store.
    /// </summary>
    private static ShieldItemEntity ShieldDirectories(string path, ShieldItemEntity parentDirectory = null)
    {
        var isDirectory = FileHelper.IsDirectory(path);
        if (!isDirectory)
            throw new ArgumentOutOfRangeException();

        var progressRequest = new ProgressRequest{ItemType = ShieldedItemType.Directory, Percent = 0, FullPath = path};
        NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Syncing);

        var directoryInfo = new DirectoryInfo(path);
        var shieldedDirectory = ShieldItemManager.FromFileSystemInfo(directoryInfo, parentDirectory);
        // Saved before its files so that they, and the subdirectories, can name it as parent.
        DbManager.AddOrUpdateShieldAsync(shieldedDirectory).GetAwaiter().GetResult();

        // GetFiles lists only this level; deeper files come from the recursive calls below.
        var files = directoryInfo.GetFiles();
        foreach (var file in files)
        {
            var shieldedFile = ShieldItemManager.FromFileSystemInfo(file, shieldedDirectory);

            var dbShieldedFile = DbManager.Shields.GetByPath(shieldedFile.FullPath).GetAwaiter().GetResult();
            if (dbShieldedFile != null)
                shieldedFile.FileGuid = dbShieldedFile.FileGuid;

            var result = SyncService.SyncFileAsync(shieldedFile).GetAwaiter().GetResult();
            if (result.Success)
            {
                shieldedFile.Cid = result.Cid;
                if (result.FileGuid != null && Guid.Parse(result.FileGuid) != Guid.Empty)
                    shieldedFile.FileGuid = result.FileGuid;

                DbManager.AddOrUpdateShieldAsync(shieldedFile).GetAwaiter().GetResult();
            }
        }

        var subDirectories = directoryInfo.GetDirectories();
        foreach (var subDirectory in subDirectories)
        {
            ShieldDirectories(subDirectory.FullName, shieldedDirectory);
        }

        NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Synced);

        return shieldedDirectory;
    }

    /// <summary>
    /// Close the shield for specified path
    /// </summary>
    /// <param name="path"></param>
    public static void Unshield(string path)
    {
        // Same lock as Shield, so a shield and an unshield of overlapping paths never interleave.
        lock (DbManager.SyncRoot)
        try
        {
            var isDirectory = FileHelper.IsDirectory(path);
            if (isDirectory)
            {
                var progressRequest = new ProgressRequest{ItemType = ShieldedItemType.Directory, Percent = 0, FullPath = path};
                NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Deshielding);
                var directory = UnshieldDirectories(path);
                progressRequest.Percent = 100;
                NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Deshielded);
            }
            else
            {
                var fileInfo = new FileInfo(path);
                if (!fileInfo.Exists)
                    return;

                var shieldedFile = ShieldItemManager.FromFileSystemInfo(fileInfo);
                var progressRequest = new ProgressRequest{ItemType = ShieldedItemType.File, Percent = 0, FullPath = shieldedFile.FullPath};
                NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Deshielding);

                var dbShieldedFile = DbManager.Shields.GetByPath(shieldedFile.FullPath).GetAwaiter().GetResult();
                // A file with no stored row is reported as SendFailed and nothing is sent to the
                // backend.
                if (dbShieldedFile == null)
                {
                    NotificationService.SetProgress(progressRequest, Protos.SyncStateType.SendFailed);
                    return;
                }

                var result = SyncService.UnshieldFileAsync(dbShieldedFile).GetAwaiter().GetResult();
                // On failure the row stays and Deshielding remains the last state reported for the
                // file.
                if (result.Success)
                {
                    DbManager.DeleteByPath(dbShieldedFile.FullPath).GetAwaiter().GetResult();
                    NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Deshielded);
                }
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "An error occurred in {MethodName}", nameof(Unshield));
        }
    }

    /// <summary>
    /// The directory entity is built only to serve as parent for its files and subdirectories; it
    /// is not saved here.
    /// </summary>
    private static ShieldItemEntity UnshieldDirectories(string path, ShieldItemEntity parentDirectory = null)
    {
        var isDirectory = FileHelper.IsDirectory(path);
        if (!isDirectory)
            throw new ArgumentOutOfRangeException();

        var progressRequest = new ProgressRequest{ItemType = ShieldedItemType.Directory, Percent = 0, FullPath = path};
        NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Deshielding);

        var directoryInfo = new DirectoryInfo(path);
        var shieldedDirectory = ShieldItemManager.FromFileSystemInfo(directoryInfo, parentDirectory);

        var files = directoryInfo.GetFiles();
        foreach (var file in files)
        {
            var shieldedFile = ShieldItemManager.FromFileSystemInfo(file, shieldedDirectory);
            
            var fileProgressRequest = new ProgressRequest{ItemType = ShieldedItemType.File, Percent = 0, FullPath = shieldedFile.FullPath};
            NotificationService.SetProgress(fileProgressRequest, Protos.SyncStateType.Deshielding);
            var dbShieldedFile = DbManager.Shields.GetByPath(shieldedFile.FullPath).GetAwaiter().GetResult();
            if (dbShieldedFile == null)
            {
                NotificationService.SetProgress(fileProgressRequest, Protos.SyncStateType.SendFailed);
                // A file without a stored row is skipped and its siblings carry on.
                continue;
            }
            
            var result = SyncService.UnshieldFileAsync(dbShieldedFile).GetAwaiter().GetResult();
            if (result.Success)
            {
                DbManager.DeleteByPath(dbShieldedFile.FullPath).GetAwaiter().GetResult();
                NotificationService.SetProgress(fileProgressRequest, Protos.SyncStateType.Deshielded);
            }
        }

        var subDirectories = directoryInfo.GetDirectories();
        foreach (var subDirectory in subDirectories)
        {
            UnshieldDirectories(subDirectory.FullName, shieldedDirectory);
        }

        // The directory row is deleted after all its children have been handled, deepest
        // directories first, whether or not each file's unshield succeeded.
        DbManager.DeleteByPath(path).GetAwaiter().GetResult();
        NotificationService.SetProgress(progressRequest, Protos.SyncStateType.Deshielded);

        return shieldedDirectory;
    }

}
