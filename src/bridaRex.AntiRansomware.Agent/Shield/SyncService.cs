/*
 * Pushes shielded files to a server, asks it to unshield them and updates their metadata,
 * reporting each step through progress updates and user notifications. Each public method fetches
 * a registration token, calls the matching API method and maps the reply into a result or a log
 * entry. Progress goes through one shared request object that is overwritten on every update.
 * Messages collect in a shared static list that each public method's finally block sends and then
 * clears, however the call ends.
 */
using System;
using bridaRex.Antiransomware.Infrastructure.Communication;
using System.IO;
using System.Threading.Tasks;
using Serilog;
using bridaRex.AntiRansomware.Agent.Protos;
using bridaRex.AntiRansomware.Agent.Communication;
using bridaRex.AntiRansomware.Agent.Devices;
using System.Collections.Generic;
using bridaRex.AntiRansomware.Agent.Configuration.Shield;
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Extensions;
using bridaRex.AntiRansomware.Agent.Models;

namespace bridaRex.AntiRansomware.Agent.Shield
{
    public static class SyncService
    {
        /// <summary>
        /// One instance serves every progress update; SetProgress overwrites its path, percent and
        /// item type each time rather than building a new request.
        /// </summary>
        static ProgressRequest progressRequest = new ProgressRequest();
        /// <summary>
        /// Messages gathered during one public call; they are sent as one batch and cleared in that
        /// call's finally block.
        /// </summary>
        static List<NotificationRequest> notificationRequests = new List<NotificationRequest>();
        private static readonly ILogger _logger = Log.ForContext(typeof(SyncService));

        /// <summary>
        /// Copies the item's path and type plus the given percent into the shared request and hands
        /// it, with the state, to the notification service.
        /// </summary>
        private static void SetProgress(ShieldItemEntity shieldItemEntity, SyncStateType state, int percent)
        {
            progressRequest.FullPath = shieldItemEntity.FullPath;
            progressRequest.Percent = percent;
            progressRequest.ItemType = shieldItemEntity.ItemType;
            NotificationService.SetProgress(progressRequest, state);
        }

        private static void SendNotification(List<NotificationRequest> messages)
        {
            NotificationService.SendNotification(messages);
        }

        /// <summary>
        /// Reads the whole file into memory and posts its bytes with the item's file guid; on
        /// success returns the server's content id, file id and guid, and on any failure returns
        /// Success false with those left null.
        /// </summary>
        public static async Task<SyncResult> SyncFileAsync(ShieldItemEntity item)
        {
            try
            {
                // An empty path returns before any progress is set; the finally block still runs
                // and passes the still-empty list on.
                if (string.IsNullOrEmpty(item.FullPath))
                {
                    return new SyncResult
                    {
                        Success = false
                    };
                }

                SetProgress(item, SyncStateType.Syncing, 0);
                var fileInfo = new FileInfo(item.FullPath);
                var fileName = Path.GetFileName(item.FullPath);

                // Progress runs Syncing 0, Readed 0, Readed 100, then Syncing 0 again before the
                // upload, and ends at Synced or SendFailed 100.
                SetProgress(item, SyncStateType.Readed, 0);
                var fileBytes = await File.ReadAllBytesAsync(item.FullPath);
                SetProgress(item, SyncStateType.Readed, 100);

                SetProgress(item, SyncStateType.Syncing, 0);
                var token = RegistrationService.GetToken();
                _logger.AsEventLog().Information("ShieldedFile sending to server: {Path}", item.FullPath);

                var result = await ApiCommunicationService.SendFileBytesAsPostRequest(fileInfo, fileBytes, item.FileGuid, token);
                // A null reply counts as a failure, as does Success false.
                if (result?.Success ?? false)
                {
                    _logger.AsEventLog().Information("ShieldedFile sended to server: {Path}", item.FullPath);
                    SetProgress(item, SyncStateType.Synced, 100);
                }
                else
                {
                    _logger.AsEventLog().Warning("ShieldedFile not sent to server: {Path}", item.FullPath);
                    SetProgress(item, SyncStateType.SendFailed, 100);
                    // Only failures add a notification here; a successful upload reports itself
                    // through the Synced progress state alone.
                    notificationRequests.Add(new NotificationRequest
                    {
                        Message = result?.Message,
                        AlertType = AlertType.Failed
                    });
                }

                // The data fields stay null when the reply or its Data is null, for example on a
                // failed upload.
                return new SyncResult
                {
                    Success = result?.Success ?? false,
                    Cid = result?.Data?.Cid,
                    FileId = result?.Data?.Id,
                    FileGuid = result?.Data?.FileGuid
                };
            }
            catch (Exception ex)
            {
                // Exceptions from reading the file or from the request end in the same SendFailed
                // state as a rejected upload, with the exception message as the notification.
                SetProgress(item, SyncStateType.SendFailed, 100);
                notificationRequests.Add(new NotificationRequest
                {
                    Message = ex?.Message,
                    AlertType = AlertType.Failed
                });
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(SyncFileAsync));

                return new SyncResult
                {
                    Success = false
                };
            }
            finally
            {
                SendNotification(notificationRequests);
                notificationRequests.Clear();
            }
        }

        /// <summary>
        /// Asks the server to unshield the file identified by its guid and returns only whether it
        /// succeeded; no file bytes are read or sent.
        /// </summary>
        public static async Task<SyncResult> UnshieldFileAsync(ShieldItemEntity item)
        {
            try
            {
                // The guid is required because it is the only identifier sent in the unshield
                // request.
                if (string.IsNullOrEmpty(item.FullPath) || string.IsNullOrEmpty(item.FileGuid))
                {
                    return new SyncResult
                    {
                        Success = false
                    };
                }

                SetProgress(item, SyncStateType.Deshielding, 0);
                var token = RegistrationService.GetToken();
                var result = await ApiCommunicationService.SendUnshieldFilePostRequest(item.FileGuid, token);

                _logger.AsEventLog().Information("UnShieldedFile sending to server: {Path}", item.FullPath);

                // Success moves progress from Deshielding 0 to Deshielded 100; a null reply or
                // Success false gives SendFailed 100 and a failure notification.
                if (result?.Success ?? false)
                {
                    _logger.AsEventLog().Information("UnShieldedFile sended to server: {Path}", item.FullPath);
                    SetProgress(item, SyncStateType.Deshielded, 100);
                }
                else
                {
                    _logger.AsEventLog().Warning("UnShieldedFile not sent to server: {Path}", item.FullPath);
                    SetProgress(item, SyncStateType.SendFailed, 100);
                    notificationRequests.Add(new NotificationRequest
                    {
                        Message = result?.Message,
                        AlertType = AlertType.Failed
                    });
                }

                return new SyncResult
                {
                    Success = result?.Success ?? false,
                };
            }
            catch (Exception ex)
            {
                // Exceptions from the token lookup or the request get the same SendFailed state
                // and a notification carrying the exception message.
                SetProgress(item, SyncStateType.SendFailed, 100);
                notificationRequests.Add(new NotificationRequest
                {
                    Message = ex?.Message,
                    AlertType = AlertType.Failed
                });
                _logger.AsEventLog().Error(ex , "An error occurred in {MethodName}", nameof(UnshieldFileAsync));

                return new SyncResult
                {
                    Success = false
                };
            }
            finally
            {
                SendNotification(notificationRequests);
                notificationRequests.Clear();
            }
        }

        /// <summary>
        /// Sends the item's metadata to the server and, unlike the other methods, notifies on
        /// success too, naming the item's current file name; it reports no progress and returns
        /// nothing.
        /// </summary>
        public static async Task UpdateFileMetaDataAsync(ShieldItemEntity item)
        {
            try
            {
                _logger.AsEventLog().Information("Shielded file updating: {Path}", item.FullPath);
                var result = await ApiCommunicationService.UpdateFileMetaDataAsPostRequestAsync(item, RegistrationService.GetToken());
                // A null reply throws on this access and is then reported through the catch block
                // with the exception message.
                if (result.Success)
                {
                    _logger.AsEventLog().Information("Shielded file updated: {Path}", item.FullPath);
                    notificationRequests.Add(new NotificationRequest
                    {
                        Message = $"File updated. New file name: {item.FileName}",
                        AlertType = AlertType.Success
                    });
                }
                else
                {
                    _logger.AsEventLog().Warning("Shielded file not updated: {Path}", item.FullPath);
                    notificationRequests.Add(new NotificationRequest
                    {
                        Message = result.Message,
                        AlertType = AlertType.Failed
                    });
                }
            }
            catch (Exception ex)
            {
                notificationRequests.Add(new NotificationRequest
                {
                    Message = ex.Message,
                    AlertType = AlertType.Failed
                });
                _logger.AsEventLog().Error(ex, "An error occurred in {MethodName}", nameof(UpdateFileMetaDataAsync));
            }
            finally
            {
                // Every branch above adds one message, so a single call normally sends one
                // notification and then clears the list.
                SendNotification(notificationRequests);
                notificationRequests.Clear();
            }
        }
    }
}
