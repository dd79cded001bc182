using bridaRex.AntiRansomware.Agent.Detection.Monitoring;
using System.IO;

namespace bridaRex.AntiRansomware.Agent.Detection.Suspicion;

/// <summary>
/// Suspected File
/// </summary>
public class SuspectedFile : SuspectBase, ISuspectedFile
{
    /// <summary>
    /// Specifies whether it is thought to be a potentially dangerous file to run automatically without explicit user approval.
    /// </summary>
    public bool? _isExecutable;

    /// <inheritdoc />
    public string FileFullName { get; set; }

    /// <inheritdoc />
    public string FileName { get; set; }

    /// <inheritdoc />
    public FileInfo? FileInfo => !string.IsNullOrEmpty(FileFullName) ? new FileInfo(FileFullName) : null;


    /// <inheritdoc />
    public bool IsExecutable
    {
        // The result is computed once and cached. Changing FileFullName afterwards does not
        // recompute it, and the setter overrides it. An empty path looks up the extension "".
        get
        {
            if (!_isExecutable.HasValue)
            {
                _isExecutable = DefaultFileExtensions.ExecutableFileExtensions.Contains(FileInfo?.Extension ?? "");
            }
            return _isExecutable.Value;
        }
        set => _isExecutable = value;
    }
}
