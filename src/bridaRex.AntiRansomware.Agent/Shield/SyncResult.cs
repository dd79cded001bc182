/*
 * Reports whether a shield sync succeeded, with an optional Cid, file GUID, directory id and file
 * id.
 */
namespace bridaRex.AntiRansomware.Agent.Shield;

public class SyncResult
{
    public bool Success { get; set; }

    public string? Cid { get; set; }

    public string? FileGuid { get; set; }

    public int? DirectoryId { get; set; }

    public long? FileId { get; set; }
}
