/*
 * Immutable record of an optional base, offset and byte data, each defaulting to null.
 */
namespace bridaRex.AntiRansomware.Agent.Detection.Verification;

public record VerificationMatch(long? Base = null, long? Offset = null, byte[]? Data = null);
