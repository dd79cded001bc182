namespace bridaRex.AntiRansomware.Agent.Monitoring.Types;

/// <summary>
/// A buffered delete: the timer that reports it, and where the item was.
/// </summary>
public record ChangedFileVariant(Timer Timer, string FullPath, string Filename);
