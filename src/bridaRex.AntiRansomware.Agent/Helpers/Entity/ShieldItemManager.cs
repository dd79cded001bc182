/*
 * Builds ShieldItemEntity records for files and directories, stamping each with the endpoint id
 * read from the registry at the time it is created.
 */
using bridaRex.AntiRansomware.Agent.Entities;
using bridaRex.AntiRansomware.Agent.Infrastructure.Helpers;
using System.IO;
using System;
using bridaRex.AntiRansomware.Agent.Devices;
using bridaRex.AntiRansomware.Agent.Enums;

namespace bridaRex.AntiRansomware.Agent.Helpers.Entity
{
    public static class ShieldItemManager
    {
        public static ShieldItemEntity FromPath(string path, ShieldItemEntity parentItemEntity = null)
        {
            var isDir = FileHelper.IsDirectory(path);
            // FileHelper.IsDirectory decides between DirectoryInfo and FileInfo, and both then go
            // through the same mapping.
            FileSystemInfo fileSystemInfo = isDir ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
            return FromFileSystemInfo(fileSystemInfo, parentItemEntity);
        }

        public static ShieldItemEntity FromFileSystemInfo(FileSystemInfo fileSystemInfo,
            ShieldItemEntity parentItemEntity = null)
        {

            // Without a parent the item is top-level: DirectoryId stays null and ExplicitlyTracked
            // is true. With a parent, DirectoryId holds the parent's Id and ExplicitlyTracked is
            // false. Every new entity starts at version 1 with a UTC creation time.
            return new ShieldItemEntity
            {
                FileName = fileSystemInfo.Name,
                FullPath = fileSystemInfo.FullName,
                ItemType = fileSystemInfo.Attributes.HasFlag(FileAttributes.Directory) ? ShieldedItemType.Directory : ShieldedItemType.File,
                DirectoryId = parentItemEntity?.Id,
                DirectoryPath = FileHelper.GetDirectoryPath(fileSystemInfo.FullName),
                ExplicitlyTracked = parentItemEntity == null,
                EndPointId = RegistrationService.GetEndpointId().ToString(),
                ItemVersion = 1,
                CreateDate = DateTime.UtcNow
            };
        }
    }
}
