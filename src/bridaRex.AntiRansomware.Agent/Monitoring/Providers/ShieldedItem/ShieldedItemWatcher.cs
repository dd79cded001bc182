/*
 * Keeps the database of shielded files in step with file-system events and sends changes to the
 * sync service. Each file handler holds DbManager.SyncRoot and blocks on its async work, so the
 * handlers run one at a time. On create or change, the entity is looked up or built and then
 * saved, and it is synced while the raising watcher is paused and then restored. Renames and moves
 * rewrite the stored entity and sync its metadata. Deletes remove the row by path.
 */
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Infrastructure.Helpers;
using bridaRex.AntiRansomware.Agent.Entities;

using bridaRex.AntiRansomware.Agent.Monitoring.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using bridaRex.AntiRansomware.Agent.Monitoring.Interfaces;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using bridaRex.AntiRansomware.Agent.Communication;
using bridaRex.AntiRansomware.Agent.Shield;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Helpers.Entity;
using Serilog;


namespace bridaRex.AntiRansomware.Agent.Monitoring.Providers.ShieldedItem
{
    public partial class ShieldedItemWatcher : FileSystemWatcher
    {
        /// <summary>
        /// Watches the path of one entity and starts by default, since started defaults to true.
        /// </summary>
        public ShieldedItemWatcher(ShieldItemEntity shieldItemEntity, TimeSpan? interval = null, bool started = true) : base(shieldItemEntity.FullPath, interval, started)
        {
            AttachEvents();
        }

        /// <summary>
        /// The first item's path becomes the base directory. An empty collection makes First throw
        /// InvalidOperationException.
        /// </summary>
        public ShieldedItemWatcher(IReadOnlyCollection<ShieldItemEntity> shieldItemEntities, TimeSpan? interval = null, bool started = true)
        {
            string baseDirectoryPath = shieldItemEntities.First().FullPath;
            var itemPaths = shieldItemEntities.Select(item => item.FullPath).ToList();

            InitializeWatcher(baseDirectoryPath, itemPaths, interval, started);
            AttachEvents();
        }

        /// <summary>
        /// The handlers are static, so the sender is the only link back to the watcher that raised
        /// the event.
        /// </summary>
        private void AttachEvents()
        {
            FileCreated += OnFileCreated;
            FileChanged += OnFileChanged;
            FileDeleted += OnFileDeleted;
            FileRenamed += OnFileRenamed;
            FileMoved += OnFileMoved;

            DirectoryCreated += OnDirectoryCreated;
            DirectoryRenamed += OnDirectoryRenamed;
            DirectoryMoved += OnDirectoryMoved;
            DirectoryDeleted += OnDirectoryDeleted;
        }

        private static void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            // C# does not allow await inside a lock, so the task is blocked on with GetResult.
            // This keeps the lock held until the database work has finished.
            lock (DbManager.SyncRoot) OnFileCreatedOrChangedAsync(sender, e).GetAwaiter().GetResult();
        }

        private static void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            lock (DbManager.SyncRoot) OnFileCreatedOrChangedAsync(sender, e).GetAwaiter().GetResult();
        }

        private static async Task OnFileCreatedOrChangedAsync(object sender, FileSystemEventArgs e)
        {
            try
            {
                // If the sender is not an IWatcher this is null. The later calls use ?. so the
                // item is still saved and synced, but no watcher is paused.
                IWatcher watcher = sender as IWatcher;
                var shieldedItem = await ProcessShieldedItemAsync(e.FullPath);

                // Start post processing including syncronization processes
                await SyncAndUpdateItemAsync(watcher, shieldedItem);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so nothing escapes through GetResult into
                // the code that raised the event.
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(OnFileCreatedOrChangedAsync));
            }
        }

        private static void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // A MovedEventArgs is accepted where RenamedEventArgs is expected, so moves and
            // renames share the same old-path lookup.
            lock (DbManager.SyncRoot) OnRenameOrMove(sender, e, e.OldFullPath).GetAwaiter().GetResult();
        }

        private static void OnFileMoved(object sender, MovedEventArgs e)
        {
            lock (DbManager.SyncRoot) OnRenameOrMove(sender, e, e.OldFullPath).GetAwaiter().GetResult();
        }

        private static void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            // Only the delete runs under the lock. The log write happens after it is released.
            lock (DbManager.SyncRoot) DbManager.DeleteByPath(e.FullPath).GetAwaiter().GetResult();
            _logger.Information("File deleted: {Path}", e.FullPath);
        }

        private static void OnDirectoryCreated(object sender, FileSystemEventArgs e)
        {

        }

        private static void OnDirectoryRenamed(object sender, RenamedEventArgs e)
        {

        }

        private static void OnDirectoryMoved(object sender, MovedEventArgs e) 
        { 

        }

        private static void OnDirectoryDeleted(object sender, FileSystemEventArgs e) 
        { 

        }

        private static async Task OnRenameOrMove(object sender, RenamedEventArgs e, string oldFullPath)
        {
            IWatcher watcher = sender as IWatcher;

            try
            {
                var shieldedItem = DbManager.GetItemByPath(oldFullPath).GetAwaiter().GetResult();
                
                if (shieldedItem is not null)
                {
                    shieldedItem.RenameAndUpdateVersion(e);
                    _logger.Information("OnRenameOrMove Update Database: {Path}", e.FullPath);
                        
                    await UpdateFileMetaDataAsync(shieldedItem);
                }
                else
                {
                    // A missing row means the old path was not tracked, and nothing is created for
                    // the new path.
                    _logger.Debug("OnRenameOrMove File not found: {Path}", e.OldFullPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "An error occurred in {MethodName}", nameof(OnRenameOrMove));
                // Unlike the create and change path, errors here are rethrown wrapped. They
                // surface from GetResult in OnFileRenamed or OnFileMoved.
                throw new Exception("OnFileRenamed: Exception", ex);
            }
        }

        /// <summary>
        /// Returns the tracked entity with its version and date bumped. Otherwise it returns a new
        /// entity linked to the parent directory's entity, which stays unsaved until SaveChanges.
        /// </summary>
        private static async Task<ShieldItemEntity> ProcessShieldedItemAsync(string fullPath)
        {
            var shieldedItem = await DbManager.GetItemByPath(fullPath);

            if (shieldedItem is null)
            {
                var parentItemEntity = await DbManager.GetShieldItemByDirectoryPath(FileHelper.GetDirectoryPath(fullPath));
                
                shieldedItem = ShieldItemManager.FromPath(fullPath, parentItemEntity);
                // Items first seen through an event, not already in the database, are flagged
                // ExplicitlyTracked = false.
                shieldedItem.ExplicitlyTracked = false;
                
                // Marked Added, so SaveChanges inserts the new row.
                DbManager.Context.Entry(shieldedItem).State = EntityState.Added;
            }
            else
            {
                shieldedItem.UpdateVersionAndDate();
            }

            return shieldedItem;
        }

        private static async Task SyncAndUpdateItemAsync(IWatcher watcher, ShieldItemEntity shieldedItem)
        {
            // The running state is captured before Stop, so the finally block returns the watcher
            // to how it was, even if saving or syncing throws. A watcher that was already stopped
            // stays stopped.
            watcher?.SaveState();

            try
            {
                await DbManager.SaveChanges();

                watcher?.Stop();
                _logger.Debug($"Watcher Stop: {shieldedItem.FullPath}");

                // The sync runs only after the first save, so the row already exists.
                var response = await SyncService.SyncFileAsync(shieldedItem);
                if (response.Success)
                {
                    // Only a non-empty, non-zero GUID is stored. A malformed string makes
                    // Guid.Parse throw; the finally block still restores the watcher, and
                    // OnFileCreatedOrChangedAsync logs the error.
                    if (!string.IsNullOrEmpty(response.FileGuid) && Guid.Parse(response.FileGuid) != Guid.Empty)
                    {
                        shieldedItem.FileGuid = response.FileGuid;
                        await DbManager.SaveChanges();
                    }
                }
                else
                {
                    // Inform that something went wrong during the syncronisation process
                    await NotificationService.InformFailedToSyncAsync(shieldedItem);
                }
            }
            finally
            {
                watcher?.RestoreState();
                _logger.Debug($"Watcher Restored State : {shieldedItem.FullPath}");
            }
        }

        /// <summary>
        /// Saves the renamed entity, then sends its metadata. Failures here are logged and
        /// swallowed, so the rethrow in OnRenameOrMove only covers errors raised before this call.
        /// </summary>
        private static async Task UpdateFileMetaDataAsync(ShieldItemEntity shieldedItem)
        {
            try
            {
                await DbManager.SaveChanges();
                await SyncService.UpdateFileMetaDataAsync(shieldedItem);
            }
            catch (Exception ex)
            {
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(UpdateFileMetaDataAsync));
            }
        }
        /// <summary>
        /// One logger shared by all the static handlers, tagged with this class as its context.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<ShieldedItemWatcher>();

    }
}
