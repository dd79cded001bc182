using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification;

/// <summary>
/// VerificationResult
/// </summary>
public class VerificationResult
{
    /// <summary>
    /// VerificationResult object
    /// </summary>
    public VerificationResult()
    {
    }

    /// <summary>
    /// VerificationResult
    /// </summary>
    /// <param name="status"></param>
    /// <param name="suspect"></param>
    /// <param name="doubts"></param>
    public VerificationResult(enVerificationStatus status, ISuspect suspect, IEnumerable<VerificationDoubt>? doubts = null)
    {
        // Doubts may be null when the verifier gives no reasons; callers must check before
        // enumerating.
        Status = status;
        Suspect = suspect;
        Doubts = doubts;
    }

    /// <summary>
    /// Status of verification
    /// </summary>
    public enVerificationStatus Status { get; set; }

    /// <summary>
    /// Event, Process or file
    /// </summary>
    public ISuspect Suspect { get; set; }

    /// <summary>
    /// Doubts
    /// </summary>
    public IEnumerable<VerificationDoubt>? Doubts { get; set; }
}
