/*
 * Watches shielded files and the event log, and logs a suspicious find to the event log. Init must
 * run first: it sets up the verifiers, builds both monitors and subscribes the handlers. Start
 * then loads the stored shield items, registers a watcher group for each tracked path and starts
 * both monitors. Each file create or change event becomes a SuspectedFile that is checked
 * synchronously by VerificationService.Verify. A SuspectedLog raised by the event-log monitor is
 * logged directly.
 */
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using bridaRex.AntiRansomware.Agent.Detection.Verification;
using bridaRex.AntiRansomware.Agent.Monitoring.Providers.EventLog;
using bridaRex.AntiRansomware.Agent.Monitoring.Providers.ShieldedItem;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Detection
{
    public abstract class DetectionService
    {
        private static readonly ILogger _logger = Log.ForContext<DetectionService>();
        /// <summary>
        /// Static monitor fields shared by every member; they stay null until Init assigns them, so
        /// Start, Stop and AddMonitor rely on Init having run.
        /// </summary>
        private static ShieldMonitorService? _shieldMonitorService = null;
        private static EventLogMonitor? _eventLogMonitor = null;

        /// <summary>
        /// Verifiers are set up before the monitors whose events call Verify are created.
        /// </summary>
        public static void Init(DetectionServiceConfiguration configs)
        {
            VerificationService.Init(configs.VerificationService);
            _eventLogMonitor = new(configs.EventLogMonitor);
            _eventLogMonitor.EventDetected += EventLogMonitorOnEventDetected;
            _shieldMonitorService = new(configs.ShieldMonitorService);
            _shieldMonitorService.FileCreated += FileCreated;
            _shieldMonitorService.FileChanged += FileChanged;
        }

        public static void Start(CancellationToken stoppingToken)
        {

            // When the host cancels the token, both monitors are stopped; a token that is already
            // cancelled runs Stop at once on this thread.
            stoppingToken.Register(Stop);

            // Blocks synchronously on the database read, under the lock that shield calls hold on
            // the shared context; Start does not return until every item has been loaded.
            List<ShieldItemEntity> allItems;
            lock (DbManager.SyncRoot)
                allItems = DbManager.GetAllItems(ShieldedItemType.Directory, ShieldedItemType.File).GetAwaiter().GetResult();

            //Group By required for Monitoring Files in one Directory, while directories are tracked individually
            var watcherGroups = allItems.Where(itemEntity => itemEntity.ExplicitlyTracked).GroupBy(item => item.ItemType == ShieldedItemType.File ? item.DirectoryPath : item.FullPath);

            foreach (var group in watcherGroups)
            {
                AddMonitorMultiple(group);
            }

            // Both monitors start only after every watcher group has been added.
            _shieldMonitorService.Start(stoppingToken);
            _eventLogMonitor.Start(stoppingToken);
        }

        public static void Stop()
        {
            _shieldMonitorService.Stop();
            _eventLogMonitor.Stop();
        }

        private static void AddMonitorMultiple(IGrouping<string, ShieldItemEntity> group)
        {
            // The group is copied into a list so the monitor gets a materialized set rather than a
            // deferred query.
            _shieldMonitorService.AddWatcherGroup(group.Key, group.ToList());
        }

        /// <summary>
        /// Adds a watcher for a single item; unlike the groups built in Start, this can be called
        /// for items that arrive later.
        /// </summary>
        public static void AddMonitor(ShieldItemEntity item)
        {
            _shieldMonitorService.AddWatcher(item);
        }

        private static void FileCreated(object sender, FileSystemEventArgs e)
        {
            // Blocks the monitor's event thread until verification and logging finish, so events
            // are handled one at a time per raising thread.
            FileCreatedOrChangedAsync(sender, e).GetAwaiter().GetResult();
        }

        private static void FileChanged(object sender, FileSystemEventArgs e)
        {
            // Shares the created-file path, so create and change events are treated the same.
            FileCreatedOrChangedAsync(sender, e).GetAwaiter().GetResult();
        }

        private static async Task FileCreatedOrChangedAsync(object sender, FileSystemEventArgs e)
        {
            try
            {
                SuspectedFile suspectedFile = new SuspectedFile
                {
                    FileFullName = e.FullPath,
                    EventType = e.ChangeType.ToString(),
                    EventDatetime = DateTime.UtcNow,
                    MonitorName = sender?.GetType().ToString() ?? string.Empty
                };
            
                var verificationResult = VerificationService.Verify(suspectedFile);
                // Verify yields a status above NotVerified only when a verifier matched.
                if (verificationResult.Status > enVerificationStatus.NotVerified)
                {
                    _logger.AsEventLog().Error("Suspicious file found ! File: {Path}", e.FullPath);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure on one file does not reach the
                // monitor that raised the event.
                await LogErrorAsync(ex, "Error processing file: " + e.FullPath);
            }

        }

        // A common logging method to handle exceptions
        private static async Task LogErrorAsync(Exception ex, string message)
        {
            // Combine the original exception with the message
            var customException = new Exception(message, ex);

            // Log the combined exception and message
            _logger.AsEventLog().Error(customException, "An error occurred in {MethodName}", nameof(LogErrorAsync));

            // Return completed Task
            await Task.CompletedTask;
        }

        private static void EventLogMonitorOnEventDetected(ISuspect suspect)
        {
            // Suspects of any other type are ignored.
            if (suspect is not SuspectedLog log) return;
            _logger.AsEventLog().Error("Sigma Rule Engine detected anomalies: {Doubt}", log.Doubt);
        }

    }
}
