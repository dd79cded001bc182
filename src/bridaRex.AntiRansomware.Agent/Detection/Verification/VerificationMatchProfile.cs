/*
 * Record pairing a rule key with its matches; unlike the sibling records, both values are
 * required.
 */
using System.Collections.Generic;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification;

public record VerificationMatchProfile(string RuleKey, IEnumerable<VerificationMatch> Matches);
