using Google.Protobuf.Reflection;

namespace bridaRex.AntiRansomware.Agent.Protos
{
    /// <summary>
    /// OriginalName keeps the protobuf enum names; numeric values are the wire values and must not
    /// change.
    /// </summary>
    public enum AlertType
    {
        [OriginalName("Info")] Info = 0,
        [OriginalName("Success")] Success = 1,
        [OriginalName("Warning")] Warning = 2,
        [OriginalName("Error")] Error = 3,
    }

    /// <summary>
    /// Sync progress of a file as sent over gRPC; numbers are wire values, so new states must take
    /// new numbers.
    /// </summary>
    public enum SyncStateType
    {
        [OriginalName("NotStarted")] NotStarted = 0,
        [OriginalName("Compressing")] Compressing = 1,
        [OriginalName("Syncing")] Syncing = 2,
        [OriginalName("Synced")] Synced = 3,
        [OriginalName("Error")] Error = 4,
        [OriginalName("Unshielding")] Unshielding = 5,
        [OriginalName("Unshield")] Unshield = 6,
    }
}
