/*
 * Keeps a static, ordered list of verifiers, which Init fills with a single Yara verifier. Verify
 * asks each verifier in turn and returns the first result whose status is above NotVerified. If
 * none matches, or Init has not run and the list is empty, it returns a NotVerified result for the
 * item.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using bridaRex.AntiRansomware.Agent.Detection.Verification.verifiers.yara;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification
{
    public class VerificationService
    {
        private static IEnumerable<IVerifier> verifiers = Enumerable.Empty<IVerifier>();

        public static void Init(VerificationConfigurations configs)
        {
            verifiers = new List<IVerifier>
            {
                new YaraVerifier().Init(configs.YaraVerifier)
            };
        }

        public static VerificationResult Verify(ISuspect item)
        {
            VerificationResult verificationResult = new VerificationResult(enVerificationStatus.NotVerified, item);
            foreach (var verifier in verifiers)
            {
                VerificationResult verifierResult = verifier.Verify(item);
                // The input item is set as the result's suspect whatever the verifier put there.
                verifierResult.Suspect = item;
                if (verifierResult.Status > enVerificationStatus.NotVerified) return verifierResult;
            }
            return verificationResult;
        }

    }
}
