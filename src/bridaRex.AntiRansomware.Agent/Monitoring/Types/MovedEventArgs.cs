/*
 * Describes a move as a rename whose old full path comes from the caller, not from joining the new
 * directory with the old name.
 */
using System.IO;
using System.Security.Permissions;

namespace bridaRex.AntiRansomware.Agent.Monitoring.Types;

public class MovedEventArgs : RenamedEventArgs
{
    public string OldFullPath { get; }

    public MovedEventArgs(WatcherChangeTypes changeType, string directory, string name, string oldFullPath, string oldName) :
        base(
            changeType,
            directory,
            name,
            oldName)
    {
        OldFullPath = oldFullPath;
    }
}
