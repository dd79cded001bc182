/*
 * Applies and checks rules about Windows user rights in the local security policy, calling the LSA
 * functions of advapi32 through P/Invoke. Invoke grants the right named by rule.MethodArgument to
 * each account listed in rule.RecommendedValue through AddUserRightToAccount. Survey reads the
 * current holders through ListAccountsWithUserRight and compares the comma-joined list with
 * RecommendedValue. Both helpers open their own policy handle and pass LSA counted UTF-16 strings
 * built in unmanaged memory. They release every handle, LSA block and string in a finally block.
 * Failures become exceptions, which Invoke and Survey catch, store in the result and report
 * through the base callback.
 */
using bridaRex.AntiRansomware.Agent.Protection;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Text;

namespace bridaRex.Antiransomware.Protection.Engine.Win.Handlers
{
    /// <summary>
    /// Registered for enProtectionRuleMethod.AccessCheck rules. It keeps no state between calls,
    /// since each helper opens and closes its own LSA policy handle.
    /// </summary>
    public class AccessCheckHandler : ProtectionTaskHandlerBase
    {


        // Define the constants
        private const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Access masks for LsaOpenPolicy, combined with |. The survey asks for view and lookup
        /// access, and the grant asks for lookup and account creation.
        /// </summary>
        private const uint POLICY_CREATE_ACCOUNT = 0x00000010;
        private const uint POLICY_LOOKUP_NAMES = 0x00000800;
        private const uint POLICY_VIEW_LOCAL_INFORMATION = 0x00000001;
        /// <summary>
        /// NTSTATUS that LsaEnumerateAccountsWithUserRight returns when no account holds the right.
        /// It is tested before the general nonzero check, so that case yields an empty list instead
        /// of an exception.
        /// </summary>
        private const uint STATUS_NO_MORE_ENTRIES = 0x8000001A;
        // Define the P/Invoke signatures

        [StructLayout(LayoutKind.Sequential)]
        struct LSA_OBJECT_ATTRIBUTES
        {
            /// <summary>
            /// Only ever passed zero-filled to LsaOpenPolicy; no field, Length included, is set
            /// anywhere in this class.
            /// </summary>
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct LSA_UNICODE_STRING
        {
            /// <summary>
            /// Length and MaximumLength count bytes, not characters, and Length leaves out the
            /// terminating null. For "SeBackupPrivilege" (17 characters) the builders below set
            /// Length 34 and MaximumLength 36.
            /// </summary>
            public ushort Length;
            public ushort MaximumLength;
            /// <summary>
            /// Points at unmanaged UTF-16 text from Marshal.StringToHGlobalUni, which the code that
            /// builds the struct must free with Marshal.FreeHGlobal.
            /// </summary>
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct LSA_TRANSLATED_SID2
        {
            public int Use;
            /// <summary>
            /// Points into the block LSA returned, so it stays valid only until that block is
            /// passed to LsaFreeMemory.
            /// </summary>
            public IntPtr Sid;
            public int DomainIndex;
            public uint Flags;
        }

        /// <summary>
        /// The LSA calls return an NTSTATUS where 0 means success. Other values go through
        /// LsaNtStatusToWinError only to build exception messages.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaOpenPolicy(ref LSA_UNICODE_STRING systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, uint desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaEnumerateAccountsWithUserRight(IntPtr policyHandle, ref LSA_UNICODE_STRING userRight, out IntPtr buffer, out uint countReturned);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern void LsaFreeMemory(IntPtr buffer);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaNtStatusToWinError(uint status);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaClose(IntPtr policyHandle);


        /// <summary>
        /// The caller treats exactly 1 as success. A name or domain longer than the supplied
        /// buffer, or a SID with no name, makes it fail and set the last Win32 error.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int LookupAccountSid(string lpSystemName, IntPtr lpSid, System.Text.StringBuilder lpName, ref uint cchName, System.Text.StringBuilder lpReferencedDomainName, ref uint cchReferencedDomainName, out uint peUse);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaAddAccountRights(IntPtr policyHandle, IntPtr accountSid, LSA_UNICODE_STRING[] userRights, uint countOfRights);

        /// <summary>
        /// Both out blocks are allocated by LSA and must be released with LsaFreeMemory.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern uint LsaLookupNames2(IntPtr policyHandle, uint flags, uint count, LSA_UNICODE_STRING[] names, out IntPtr referencedDomains, out IntPtr sids);

        protected override string Name => "Accesschk";

        protected override enProtectionRuleMethod Method => enProtectionRuleMethod.AccessCheck;

        public AccessCheckHandler(Action<TaskStatusData> callBack) : base(callBack)
        {
        }

        /// <summary>
        /// Grants the right named in rule.MethodArgument to each account named in
        /// RecommendedValue (comma-separated). A failure sets Status 2 and Success -1 and is
        /// reported through the callback.
        /// </summary>
        public override ExecutionResult Invoke(ProtectionRule rule)
        {
            var result = new ExecutionResult { Status = 0 };
            try
            {
                // A null RecommendedValue throws here and lands in the catch. Accounts are handled
                // in order and the first failure ends the loop. Rights granted to earlier accounts
                // stay in place: with "A, B, C" failing on B, A is granted and C is never tried.
                foreach (var accountName in rule.RecommendedValue.Split(','))
                {
                    // Each name is trimmed, so "A, B" and "A,B" grant to the same accounts.
                    AddUserRightToAccount(accountName.Trim(), rule.MethodArgument);
                }
                result.Success = 0;
                result.Status = 1;
            }
            catch (Exception ex)
            {
                result.Status = 2;
                result.Success = -1;
                result.Exception = ex;
                InvokeCallBack(rule, $"Failed Executing Rule {rule.Name}", 0, ex);
            }

            return result;
        }

        public override ExecutionResult SetDefault(ProtectionRule rule)
        {
            return null;
        }

        public override SurveyResult Survey(ProtectionRule rule)
        {
            // Status starts as Empty and becomes 1 once the holders were read, or 2 on failure.
            var result = new SurveyResult { Status = (int)enProtectionRuleSurvayStatus.Empty };
            InvokeCallBack(rule, $"Starting Survay",0);
            try
            {
                // Throws instead of returning a partial list, so the catch below handles any LSA
                // or lookup error.
                var accounts = ListAccountsWithUserRight(rule.MethodArgument);
                // Holders are joined with "," and no spaces, in the order LSA returned them: A\x
                // and B\y give "A\x,B\y".
                result.Value = string.Join(",", accounts);
                result.Status = 1;
                result.Rule = rule;

                switch (rule.Operator)
                {
                    case enProtectionRuleOperator.Equals:
                        // A case-sensitive ordinal match, so order and spacing count. "A\x, B\y"
                        // or "B\y,A\x" would not pass against the value above.
                        result.Passed = result.Value == rule.RecommendedValue;
                        break;
                    case enProtectionRuleOperator.Contains:
                        // A null RecommendedValue becomes "", which every string contains, so the
                        // rule then passes. Other operators are not matched here, so Passed is not
                        // assigned.
                        result.Passed = result.Value.Contains(rule.RecommendedValue ?? "");
                        break;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Forced to false so a failed read never counts as passing.
                result.Status = 2;
                result.Exception = ex;
                result.Passed = false;
                result.Rule = rule;
                InvokeCallBack(rule, $"Failed Survay Rule {rule.Name}", 0, ex);
                return result;
            }
           
        
        }

        /// <summary>
        /// Returns "DOMAIN\name" for each account that holds userRight on the local machine, none
        /// when no account holds it. It throws on any other LSA failure and on the first SID that
        /// cannot be resolved, so no partial list is ever returned.
        /// </summary>
        static List<string> ListAccountsWithUserRight(string userRight)
        {
            List<string> accounts = new List<string>();
            IntPtr policyHandle = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            uint countReturned = 0;
            // Zero-filled attributes and an empty system name (Length 0, null Buffer) make
            // LsaOpenPolicy open the local machine's policy.
            LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
            LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
            // Built before the try and freed in the finally. A null userRight throws here, before
            // any unmanaged memory is held.
            LSA_UNICODE_STRING userRightString = new LSA_UNICODE_STRING
            {
                Buffer = Marshal.StringToHGlobalUni(userRight),
                Length = (ushort)(userRight.Length * 2),
                MaximumLength = (ushort)((userRight.Length + 1) * 2)
            };

            try
            {
                // Only viewing and name lookup are requested; nothing in the policy is changed
                // here.
                uint result = LsaOpenPolicy(ref systemName, ref objectAttributes, POLICY_VIEW_LOCAL_INFORMATION | POLICY_LOOKUP_NAMES, out policyHandle);
                if (result != 0)
                {
                    throw new Exception("LsaOpenPolicy failed with error code: " + LsaNtStatusToWinError(result));
                }

                // On success, buffer holds countReturned entries, each one a pointer to a SID, and
                // must be released with LsaFreeMemory.
                result = LsaEnumerateAccountsWithUserRight(policyHandle, ref userRightString, out buffer, out countReturned);
                // No account holds the right.
                if (result == STATUS_NO_MORE_ENTRIES)
                    return accounts;
                if (result != 0)
                {
                    throw new Exception("LsaEnumerateAccountsWithUserRight failed with error code: " + LsaNtStatusToWinError(result));
                }

                IntPtr[] sidPtrs = new IntPtr[countReturned];
                // Each entry is a single SID pointer, so the block copies straight into an IntPtr
                // array; 3 holders give 3 pointers.
                Marshal.Copy(buffer, sidPtrs, 0, (int)countReturned);

                for (int i = 0; i < countReturned; i++)
                {
                    // New 256-character buffers are made on each pass, because LookupAccountSid
                    // rewrites cchName and cchDomainName with the lengths it used.
                    StringBuilder name = new StringBuilder(256);
                    StringBuilder domainName = new StringBuilder(256);
                    uint cchName = (uint)name.Capacity;
                    uint cchDomainName = (uint)domainName.Capacity;
                    uint peUse;

                    // A null system name resolves the SID on the local machine.
                    int success = LookupAccountSid(null, sidPtrs[i], name, ref cchName, domainName, ref cchDomainName, out peUse);
                    if (success == 1)
                    {
                        // Formatted as DOMAIN\name, the form Survey compares against.
                        accounts.Add($"{domainName}\\{name}");
                    }
                    else
                    {
                        // The first SID that cannot be named ends the whole listing. The finally
                        // below still frees the buffer and closes the handle.
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
            }
            finally
            {
                // Freed only when LSA allocated it, since an early failure or the no-entries case
                // may leave it zero.
                if (buffer != IntPtr.Zero)
                {
                    LsaFreeMemory(buffer);
                }

                if (policyHandle != IntPtr.Zero)
                {
                    LsaClose(policyHandle);
                }

                Marshal.FreeHGlobal(userRightString.Buffer); // Free allocated memory for the user right string
            }

            return accounts;
        }

        /// <summary>
        /// Grants userRight to one account on the local machine. It opens the policy, translates
        /// accountName to a SID with LsaLookupNames2, then calls LsaAddAccountRights. Any nonzero
        /// NTSTATUS throws with the converted Win32 code, and the finally releases whatever was
        /// allocated up to that point.
        /// </summary>
        static void AddUserRightToAccount(string accountName, string userRight)
        {
            IntPtr policyHandle = IntPtr.Zero;
            IntPtr referencedDomains = IntPtr.Zero;
            IntPtr sids = IntPtr.Zero;
            LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
            LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
            LSA_UNICODE_STRING userRightString = new LSA_UNICODE_STRING
            {
                Buffer = Marshal.StringToHGlobalUni(userRight),
                Length = (ushort)(userRight.Length * 2),
                MaximumLength = (ushort)((userRight.Length + 1) * 2)
            };
            // Declared outside the try so the finally can free its string. It stays null if
            // LsaOpenPolicy fails, which is why the finally checks for null.
            LSA_UNICODE_STRING[] accountNameStringArray = null;

            try
            {
                // Adding a right to an account that holds none yet creates the account object.
                uint result = LsaOpenPolicy(ref systemName, ref objectAttributes, POLICY_LOOKUP_NAMES | POLICY_CREATE_ACCOUNT, out policyHandle);
                if (result != 0)
                {
                    throw new Exception("LsaOpenPolicy failed with error code: " + LsaNtStatusToWinError(result));
                }

                // A one-element array, matching the count of 1 passed to LsaLookupNames2.
                accountNameStringArray = new LSA_UNICODE_STRING[]
                {
                    new LSA_UNICODE_STRING
                    {
                        Buffer = Marshal.StringToHGlobalUni(accountName),
                        Length = (ushort)(accountName.Length * 2),
                        MaximumLength = (ushort)((accountName.Length + 1) * 2)
                    }
                };

                // Flags 0 requests the default lookup. Any nonzero status throws, so a name LSA
                // cannot fully map stops here.
                result = LsaLookupNames2(policyHandle, 0, 1, accountNameStringArray, out referencedDomains, out sids);
                if (result != 0)
                {
                    throw new Exception("LsaLookupNames2 failed with error code: " + LsaNtStatusToWinError(result));
                }

                // With count 1, the returned block holds one translated SID.
                IntPtr sid = Marshal.PtrToStructure<LSA_TRANSLATED_SID2>(sids).Sid;

                // The SID still points into the sids block, which the finally frees only after
                // this call.
                result = LsaAddAccountRights(policyHandle, sid, new LSA_UNICODE_STRING[] { userRightString }, 1);
                if (result != 0)
                {
                    throw new Exception("LsaAddAccountRights failed with error code: " + LsaNtStatusToWinError(result));
                }
            }
            finally
            {
                // The LSA-allocated blocks are freed with LsaFreeMemory, not Marshal.FreeHGlobal.
                // Each is freed only when the matching call got far enough to set it.
                if (sids != IntPtr.Zero)
                {
                    LsaFreeMemory(sids);
                }

                if (referencedDomains != IntPtr.Zero)
                {
                    LsaFreeMemory(referencedDomains);
                }

                if (policyHandle != IntPtr.Zero)
                {
                    LsaClose(policyHandle);
                }

                // The policy handle is closed first, while the string buffers are still valid.
                if (accountNameStringArray != null)
                {
                    // Only element 0 exists, so its buffer is the only one to free.
                    Marshal.FreeHGlobal(accountNameStringArray[0].Buffer);
                }
                Marshal.FreeHGlobal(userRightString.Buffer);
            }
        }
    }
}
