/*
 * Applies, resets and checks rules that target one registry value, using the static
 * Microsoft.Win32.Registry helpers. Invoke writes RecommendedValue and SetDefault writes
 * DefaultValue to the value named by RegistryItem under RegistryPath. Survey reads that value back
 * as a string and tests it with the rule's operator. All three pass the path through EnsureKeyName
 * first, so rules may use the short HKLM: and HKCU: prefixes. Errors are caught, kept in the
 * result and reported through the base callback.
 */
using bridaRex.AntiRansomware.Agent.Protection;
using Microsoft.Win32;
using System;
using System.Linq;

namespace bridaRex.Antiransomware.Protection.Engine.Win.Handlers
{
    public class RegistryHandler : ProtectionTaskHandlerBase
    {    
       
        protected override string Name => "Registery Protection";

        protected override enProtectionRuleMethod Method => enProtectionRuleMethod.Registry;
    
         
        public RegistryHandler(Action<TaskStatusData> callBack) : base(callBack)
        {
        }

        /// <summary>
        /// Writes RecommendedValue, a whole number as a DWORD and anything else as a string. Success
        /// 0 with Status 1 means it was applied; Success -1 with Status 2 means it failed, and the
        /// exception is kept and reported.
        /// </summary>
        public override ExecutionResult Invoke(ProtectionRule rule)
        {
            var result = new ExecutionResult { Status = 0 };
            try
            {
                // Registry.SetValue creates the key when it is missing. "1" or "-1" parses as int
                // and is stored as a DWORD, while "1.5" or "4294967295" fail int.TryParse and are
                // stored as strings.
                Registry.SetValue(EnsureKeyName(rule.RegistryPath), rule.RegistryItem, int.TryParse(rule.RecommendedValue, out var number) ? number : (object)rule.RecommendedValue);
                result.Success =0;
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
            var result = new ExecutionResult { Status = 0 };
            try
            {
                // Same int-or-string conversion as Invoke, applied to DefaultValue.
                Registry.SetValue(EnsureKeyName(rule.RegistryPath), rule.RegistryItem, int.TryParse(rule.DefaultValue, out var number) ? number : (object)rule.DefaultValue);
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

        public override SurveyResult Survey(ProtectionRule rule)
        {
            var result = new SurveyResult { Status = (int)enProtectionRuleSurvayStatus.Empty };
            InvokeCallBack(rule, $"Starting Survay",0);
            try
            {
                // Returns null both when the value is missing and when the key is missing. Status
                // still becomes 1 in either case.
                var registryValue = Registry.GetValue(EnsureKeyName(rule.RegistryPath), rule.RegistryItem, null);
                // A DWORD comes back as an int, so 1 reads as "1" and matches a recommended "1".
                result.Value = registryValue?.ToString();
                result.Status = 1;

                // Reset so that an operator outside the switch leaves the rule not passed.
                result.Passed = false;

                switch (rule.Operator)
                {
                    case enProtectionRuleOperator.Equals :
                        // Ordinal string match. A missing value (null) passes only when
                        // RecommendedValue is null too.
                        result.Passed = result.Value == rule?.RecommendedValue;
                        break;
                    case enProtectionRuleOperator.GreaterOrEqual:
                        // Both sides must parse as double. Otherwise Passed stays false. The
                        // comparison is against RecommendedValue and includes equality.
                        if(double.TryParse(result.Value, out var currentForMinimum))
                        {
                            if (double.TryParse(rule.RecommendedValue, out var minimum))
                                result.Passed = currentForMinimum >= minimum;
                        }
                        break;
             
                    // Mirrors GreaterOrEqual: a value of "5" against a recommended "10" passes,
                    // and "12" fails.
                    case enProtectionRuleOperator.SmallerOrEqual:
                        if (double.TryParse(result.Value, out var currentForMaximum))
                        {
                            if (double.TryParse(rule.RecommendedValue, out var maximum))
                                result.Passed = currentForMaximum <= maximum;
                        }
                        break;
    
                    case enProtectionRuleOperator.Contains:
                        // A missing value fails. A null RecommendedValue becomes "", which any
                        // present value contains.
                        result.Passed = result.Value?.Contains(rule?.RecommendedValue ?? "") ?? false;
                        break;
                }

                result.Rule = rule;
                
               
            }
            catch (Exception ex)
            {
                result.Status = 2;
                result.Exception = ex;
                InvokeCallBack(rule, $"Failed Survay Rule {rule.Name}", 0, ex);
            }

            return result;
        }


        /// <summary>
        /// Turns "HKLM:\SOFTWARE\X" into "HKEY_LOCAL_MACHINE\SOFTWARE\X", the root form that
        /// Registry.SetValue and GetValue require. The match is case-sensitive and replaces the
        /// text anywhere in the path. Other roots pass through unchanged. A null path throws, which
        /// the callers catch.
        /// </summary>
        private string EnsureKeyName(string registryPath)
        {
            return registryPath.Replace("HKLM:", Registry.LocalMachine.Name)
                .Replace("HKCU:", Registry.CurrentUser.Name);

        }

        
       
    }
}
