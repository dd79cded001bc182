/*
 * Holds a status code, any caught exception and an integer success value for one execution; the
 * other two classes declare no members.
 */
using System;
using bridaRex.Antiransomware.Protection;

namespace bridaRex.Antiransomware.Protection
{
    public class ExecutionResult
    {
        public int Status { get; set; }
        public Exception Exception { get; set; }
        public int Success { get; set; }
    }

    public class GlobalExecutionResult
    {
    }

    public class ImportResult
    {
    }
}
