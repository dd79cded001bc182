/*
 * Verification outcomes. The numeric values order Clean below Suspicious below Infected, with
 * FileNotFound negative.
 */
namespace bridaRex.AntiRansomware.Agent.Detection.Verification;
public enum enVerificationStatus
    {
        FileNotFound = -1,
        YaraContinue = 0,
        NotVerified = 1,
        Clean = 10,
        Suspicious = 20,
        Infected = 30,
    }
