/*
 * Reports progress as an integer percent for the shielded file or directory at FullPath.
 */
using bridaRex.AntiRansomware.Agent.Enums;

namespace bridaRex.AntiRansomware.Agent.Models;

public class ProgressRequest
{
    public ShieldedItemType ItemType { get; set; }
    public string FullPath { get; set; }
    public int Percent { get; set; }
}
