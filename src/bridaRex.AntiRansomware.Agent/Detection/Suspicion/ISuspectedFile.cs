/*
 * File view of a suspect: full path, read-only name and FileInfo, and an executable flag.
 */
using System.IO;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion;

public interface ISuspectedFile
{
    string FileFullName { get; set; }
    string FileName { get; }
    bool IsExecutable { get; set; }
    FileInfo FileInfo { get; }
}
