/*
 * Shielded item kinds and file change types. The change values are distinct single bits, so they
 * can be OR-combined.
 */
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

namespace bridaRex.AntiRansomware.Agent.Enums;
#nullable enable
public enum ShieldedItemType
{
    File,
    Directory,
    DirectoryOwnedFile
}

public enum WatcherChangeTypes
{
    Created = 1,
    Deleted = 2,
    Changed = 4,
    Renamed = 8,
    Moved = 16
}
#nullable disable
