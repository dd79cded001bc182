/*
 * Returns a shielded file's Cid, name, GUID and numeric Id.
 */
namespace bridaRex.AntiRansomware.Agent.Models;

public class ShieldResponse
{
    public string Cid { get; set; }
    public string FileName { get; set; }
    public string FileGuid { get; set; }
    public long Id { get; set; }
}
