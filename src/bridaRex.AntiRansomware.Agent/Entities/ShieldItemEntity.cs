/*
 * Maps one row of the Shields table for a shielded file or directory, with its path parts,
 * identifiers and timestamps. New instances default to a File item, a UTC creation time and
 * version 1. The two methods push the update time and version forward when the item changes or is
 * renamed.
 */
using bridaRex.AntiRansomware.Agent.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace bridaRex.AntiRansomware.Agent.Entities;

[Table("Shields")]
public class ShieldItemEntity
{
    public int Id { get; set; }

    public string FullPath { get; set; }

    public string DirectoryPath { get; set; }

    public string FileName { get; set; }

    public int? DirectoryId { get; set; }

    public string Cid { get; set; }

    public string EndPointId { get; set; }

    public DateTime UpdateDate { get; set; }

    public ShieldedItemType ItemType { get; set; } = ShieldedItemType.File;

    public DateTime CreateDate { get; set; } = DateTime.UtcNow;

    public int ItemVersion { get; set; } = 1;

    public bool ExplicitlyTracked { get; set; }

    public string FileGuid { get; set; }

    /// <summary>
    /// Stamps UpdateDate with the current UTC time and bumps ItemVersion, so a new item at version
    /// 1 becomes 2 after its first change.
    /// </summary>
    public void UpdateVersionAndDate()
    {
        UpdateDate = DateTime.UtcNow;
        ItemVersion++;
    }

    /// <summary>
    /// Takes the name from e.Name but the directory from e.FullPath, and Path.GetDirectoryName
    /// gives null for a root path.
    /// </summary>
    public void RenameAndUpdateVersion(RenamedEventArgs e)
    {
        FileName = Path.GetFileName(e.Name);
        FullPath = e.FullPath;
        DirectoryPath = Path.GetDirectoryName(e.FullPath);
        UpdateVersionAndDate();
    }
}
