/*
 * Scans suspected files against YARA rules loaded from a configured folder. Init must be called
 * before Verify: it gathers every file under Rulespath that matches SearchPattern, including
 * subfolders, adds each one to the compiler, and compiles them into one rule set that every later
 * scan uses. Verify returns Suspicious with one doubt per matching rule, NotVerified when nothing
 * matched, and YaraContinue when the file has no path. Dispose releases the compiler and the YARA
 * context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using dnYara;
using bridaRex.AntiRansomware.Agent.Configuration.Detection;
using bridaRex.AntiRansomware.Agent.Detection.Suspicion;

namespace bridaRex.AntiRansomware.Agent.Detection.Verification.verifiers.yara;

public class YaraVerifier : IVerifier , IDisposable
{
    private readonly YaraContext _yaraContext = new YaraContext();
    private readonly Scanner _scanner  = new Scanner();
    private readonly Compiler _compiler = new Compiler();
    List<string>  _ruleFilenames = new List<string>();
    private CompiledRules _compiledRules;
    private YaraVerifierConfig _config;

    public YaraVerifier Init(YaraVerifierConfig config)
    {
        _config = config;
        
        // Directory.GetFiles throws if Rulespath does not exist.
        _ruleFilenames =Directory.GetFiles(config.Rulespath, config.SearchPattern, SearchOption.AllDirectories).ToList();

        foreach (var filename in _ruleFilenames)
        {
            _compiler.AddRuleFile(filename);
        }

        _compiledRules = _compiler.Compile();

        return this;
    }


    public VerificationResult Verify(ISuspect item)
    {
        // Only SuspectedFile is supported; any other suspect type, or null, throws.
        if(item is not SuspectedFile suspectedFile)
            throw new ArgumentOutOfRangeException(nameof(item));
        
        // A suspect with no file path is returned as YaraContinue without being scanned.
        if(string.IsNullOrEmpty(suspectedFile?.FileFullName))
            return new VerificationResult(enVerificationStatus.YaraContinue, item);

        var results = _scanner.ScanFile(suspectedFile?.FileFullName, _compiledRules);
        // Only rules that actually matched are reported. Any matching rule is enough to make the
        // result Suspicious.
        var suspicions =results.Where(r =>  r.Matches.Count > 0);
      
        
        // suspicions is a deferred query, so Any and the later Select each run the filter over
        // results again.
        if (suspicions.Any())
            return new VerificationResult(enVerificationStatus.Suspicious, suspectedFile, suspicions.Select(suspicion =>
             {
                 // The profiling fields stay null when a result carries no profiling info.
                 return new VerificationDoubt()
                 {
                     RuleIdentifier = suspicion.MatchingRule.Identifier,
                     Profile = new VerificationProfile
                     {
                         AtomMatches = suspicion.ProfilingInfo?.AtomMatches,
                         MatchTimeNanos = suspicion.ProfilingInfo?.MatchTimeNanos,
                         ExecTimeNanos =  suspicion.ProfilingInfo?.ExecTimeNanos
                     },
                     Matches = suspicion.Matches?.Select(matchProfile => new VerificationMatchProfile(matchProfile.Key,
                         matchProfile.Value.Select(match =>
                         {
                             // Each match keeps its base, offset and matched data, grouped under
                             // the key of its entry in the result's match dictionary.
                             return new VerificationMatch()
                             {
                                 Base = match.Base,
                                 Offset = match.Offset,
                                 Data =  match.Data,
                             };
                         }))),
                     FileName =  suspectedFile.FileName,
                     FileFullName =  suspectedFile.FileFullName,
                 };
             }));

        // This is reached only when no rule matched the file.
        return new VerificationResult(enVerificationStatus.NotVerified, item);
    }

 
   
    public void Dispose()
    {
        _compiler.Dispose();
        _yaraContext.Dispose();
    }
}
