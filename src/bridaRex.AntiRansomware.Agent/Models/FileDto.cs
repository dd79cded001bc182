/*
 * Transfer object carrying a file's identifiers, name, path, extension, description, device,
 * folder and transaction data, page count and integer status.
 */
namespace bridaRex.AntiRansomware.Agent.Models;

public class FileDto
{
    public string Cid { get; set; }
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public string DeviceCode { get; set; }
    public string FileDescription { get; set; }
    public long CustomerFileId { get; set; }
    public long FolderId { get; set; }
    /// <summary>
    /// Unlike FolderId, DirectoryId is nullable, so it can be absent.
    /// </summary>
    public Int64? DirectoryId { get; set; }

    public string FileExtension { get; set; }
    public string TransactionId { get; set; }
    public long PageCount { get; set; }
    public int Status { get; set; }
    public long DeviceId { get; set; }
}
