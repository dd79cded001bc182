/*
 * Holds the outcome of checking one protection rule, and groups such outcomes into failed, passed
 * and ignored lists for a whole survey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bridaRex.AntiRansomware.Agent.Protection;

namespace bridaRex.Antiransomware.Protection
{
    public class SurveyResult
    {
        public int Status { get; set; }

        public Exception Exception { get; set; }

        public bool Passed { get; set; } = false;

        public string Value { get; set; }

        public ProtectionRule Rule { get; set; }
    }

    public class GlobalSurveyResult
    {
        /// <summary>
        /// True when no entry in FailedSurveyResults has Passed set to false, so an empty list
        /// passes, and so does a list whose entries all have Passed true.
        /// </summary>
        public bool Passed => !FailedSurveyResults.Any(x => !x.Passed);
        public List<SurveyResult> FailedSurveyResults { get; set; } = new();

        public List<SurveyResult> PassedSurveyResults { get; set; } = new();

        public List<SurveyResult> IgnoredRules { get; set; } = new();
    }
}
