/*
 * Two contracts with the same Verify signature, one for a broker and one for a single verifier,
 * each mapping a suspect to a result.
 */
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;
using Serilog;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification;

public interface IVerificationBroker
{
   VerificationResult Verify(ISuspect item); 
}

public interface IVerifier
{
   VerificationResult Verify(ISuspect item); 
}
