/*
 * Immutable record tying a rule identifier, profile, match profiles and file names together; every
 * value defaults to null.
 */
using System.Collections.Generic;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification;

public record VerificationDoubt(string RuleIdentifier = null, VerificationProfile Profile = null, IEnumerable<VerificationMatchProfile> Matches = null, string FileName = null, string FileFullName = null);
