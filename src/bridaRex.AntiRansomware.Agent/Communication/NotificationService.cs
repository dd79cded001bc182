using System.Diagnostics;
using bridaRex.AntiRansomware.Agent.Communication.Helper;
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Enums;
using bridaRex.AntiRansomware.Agent.Models;
using bridaRex.AntiRansomware.Agent.Protos;

namespace bridaRex.AntiRansomware.Agent.Communication;

/// <summary>
/// Static notification service to inform the agent 
/// </summary>
public class NotificationService
{
    /// <summary>
    /// This name is used both as the desktop.ini key and as the name of the NTFS alternate stream.
    /// </summary>
    private const string  syncState= "State";
    
    /// <summary>
    /// Inform the gui service the agent progress.
    /// </summary>
    /// <param name="notification">In this parameter we pass the path to let service catch the notification. </param>
    public static void SetProgress(ProgressRequest notification, SyncStateType state)
    {
        // States that have no case here leave the marker unchanged, but they are still forwarded
        // at the end of the method.
        switch (state)
        {
            case SyncStateType.SyncStarted:
                if(notification.ItemType == ShieldedItemType.Directory)
                    SetDirectoryProgress(notification.FullPath, "Syncing");
                else
                    SetFileProgress(notification.FullPath, "Syncing");
                break;
            case SyncStateType.SyncProgress:
            // Intermediate progress and the last progress step both write the same "Sync" marker.
            case SyncStateType.SyncLastProgress:
                if(notification.ItemType == ShieldedItemType.Directory)
                    SetDirectoryProgress(notification.FullPath, "Sync");
                else
                    SetFileProgress(notification.FullPath, "Sync");
                break;
            case SyncStateType.SyncFinished:
                
                if(notification.ItemType == ShieldedItemType.Directory)
                    SetDirectoryProgress(notification.FullPath, "Protected");
                else
                    SetFileProgress(notification.FullPath, "Protected");
                
                break;
            case SyncStateType.SyncFailed:
                if(notification.ItemType == ShieldedItemType.Directory)
                    SetDirectoryProgress(notification.FullPath, "Error");
                else
                    SetFileProgress(notification.FullPath, "Error");
                break;
            case SyncStateType.Protected:
                if(notification.ItemType == ShieldedItemType.Directory)
                    SetDirectoryProgress(notification.FullPath, "Protected");
                else
                    SetFileProgress(notification.FullPath, "Protected");
                break;
        }

        
        // Progress is forwarded only after the local marker has been written. An exception thrown
        // while writing the marker stops it from being forwarded.
        InterComunicationService.SetProgress(notification, state);
    }
    
    /// <summary>
    /// Service to send notification alerts
    /// </summary>
    /// <param name="messages"></param>
    public static void SendNotification(List<NotificationRequest> messages)
    {
        AlertService.SendNotification(messages);
    }
    
    /// <summary>
    /// Set changes to Directory using "desktop.ini" to show file progress status
    /// </summary>
    /// <param name="fullPath"></param>
    private static void SetDirectoryProgress(string fullPath, string state)
    {
        DirectoryInfo dirInfo = new DirectoryInfo(fullPath);

        var desktopIniPath = new FileInfo(Path.Combine(dirInfo.FullName, "desktop.ini"));
        // The first call creates desktop.ini with the shell info; every call then writes the State key.
        if (desktopIniPath.Exists == false)
        {
            using (StreamWriter writer = new StreamWriter(desktopIniPath.FullName))
            {
                writer.WriteLine("[.ShellClassInfo]");
                writer.WriteLine("ConfirmFileOp={0}", true);
                writer.WriteLine("NoSharing={0}", true);
                writer.WriteLine("InfoTip={0}",  "Shielded Folder");
                writer.Close();
            }
            // The folder gets the System attribute, which Windows Explorer needs before it will
            // read the desktop.ini of that folder.
            dirInfo.Attributes |= FileAttributes.System;
        }

        IniEditor iniEditor = new IniEditor(desktopIniPath.FullName);
        iniEditor.Write(syncState, state, ".ShellClassInfo");
    }
    
    /// <summary>
    /// Set changes to File using NTFS HIDDEN file descriptions 
    /// </summary>
    /// <param name="fullPath"></param>
    /// <param name="state">"", "Syncing", "Protected", "Error"</param>
    private static void SetFileProgress(string fullPath, string state)
    {
        // Single quotes are doubled because the values are put inside single-quoted PowerShell
        // strings. For example, O'Neil becomes O''Neil.
        var escapedPath = fullPath?.Replace("'", "''");
        var escapedState = state?.Replace("'", "''");
        using Process process = Process.Start("powershell.exe",
            $"Set-content -path '{escapedPath}' -stream '{syncState}' -Value '{escapedState}' ");
        // The call blocks until PowerShell exits, which means one process is started for each file
        // update.
        process.WaitForExit();
    }


     internal static async Task InformFailedToSyncAsync(ShieldItemEntity shieldItemEntity)
     {
         await Task.CompletedTask;
     }
}
