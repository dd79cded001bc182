/*
 * Record of an optional unsigned atom match count and two nanosecond timings, defaulting null.
 */
namespace bridaRex.AntiRansomware.Agent.Detection.Verification;

public record VerificationProfile(uint? AtomMatches = null, ulong? MatchTimeNanos = null, ulong? ExecTimeNanos = null);
