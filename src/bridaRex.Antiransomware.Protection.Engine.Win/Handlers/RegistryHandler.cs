using bridaRex.AntiRansomware.Agent.Protection;
using Microsoft.Win32;
using System;
using System.Linq;

namespace bridaRex.Antiransomware.Protection.Engine.Win.Handlers
{
    /// <summary>
    /// Applies rules by writing registry values. RegistryPath may use the "HKLM:" or "HKCU:"
    /// prefix.
    /// </summary>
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
            var ret = new ExecutionResult { Status = 0 };
            try
            {
                Registry.SetValue(EnsureKeyName(rule.RegistryPath), rule.RegistryItem, int.TryParse(rule.RecommendedValue, out var number) ? number : (object)rule.RecommendedValue);
                ret.Success =0;
                ret.Status = 1;

            }
            catch (Exception ex)
            {
                ret.Status = 2;
                ret.Success = -1;
                ret.Exception = ex;
                InvokeCallBack(rule, $"Failed Executing Rule {rule.Name}", 0, ex);
            }

            return ret;
        }

        /// <summary>
        /// Same as Invoke, but writes DefaultValue to restore the setting.
        /// </summary>
        public override ExecutionResult SetDefault(ProtectionRule rule)
        {
            var ret = new ExecutionResult { Status = 0 };
            try
            {
                Registry.SetValue(EnsureKeyName(rule.RegistryPath), rule.RegistryItem, int.TryParse(rule.DefaultValue, out var number) ? number : (object)rule.DefaultValue);
                ret.Success = 0;

                ret.Status = 1;

            }
            catch (Exception ex)
            {
                ret.Status = 2;
                ret.Success = -1;  
                ret.Exception = ex;
                InvokeCallBack(rule, $"Failed Executing Rule {rule.Name}", 0, ex);
            }

            return ret;
        }

        public override SurveyResult Survey(ProtectionRule rule)
        {
            var ret = new SurveyResult { Status = 0 };
            InvokeCallBack(rule, $"Starting Survay",0);
            try
            {
                // A missing key or value gives null, so Value stays null. Equal then passes only
                // if RecommendedValue is also null, and Contains fails.
                var chk = Registry.GetValue(EnsureKeyName(rule.RegistryPath), rule.RegistryItem, null);
                ret.Value = chk?.ToString();
                ret.Status = 1;

                ret.Passed = false;

                switch (rule.Operator)
                {
                    case enProtectionRuleOperator.Equals :
                        ret.Passed = ret.Value == rule?.RecommendedValue;
                        break;
                    case enProtectionRuleOperator.GreaterOrEqual:
                        // Both sides must parse as double. Otherwise Passed stays false. The
                        // comparison is against RecommendedValue and includes equality.
                        if(double.TryParse(ret.Value, out var v1))
                        {
                            if (double.TryParse(rule.RecommendedValue, out var v2))
                                ret.Passed = v1 >= v2;
                        }
                        break;
             
                    case enProtectionRuleOperator.SmallerOrEqual:
                        if (double.TryParse(ret.Value, out var v11))
                        {
                            if (double.TryParse(rule.RecommendedValue, out var v21))
                                ret.Passed = v11 <= v21;
                        }
                        break;
    
                    case enProtectionRuleOperator.Contains:
                        // A null RecommendedValue becomes "", which any non-null value contains.
                        ret.Passed = ret.Value?.Contains(rule?.RecommendedValue ?? "") ?? false;
                        break;
                }

                ret.Rule = rule;
                
               
            }
            catch (Exception ex)
            {
                ret.Status = 2;
                ret.Exception = ex;
                InvokeCallBack(rule, $"Failed Survay Rule {rule.Name}", 0, ex);
            }

            return ret;
        }


        /// <summary>
        /// Expands the short hive prefix into the full hive name that Registry.GetValue and
        /// Registry.SetValue require. For example, "HKLM:\Software" becomes
        /// "HKEY_LOCAL_MACHINE\Software".
        /// </summary>
        private string EnsureKeyName(string registryPath)
        {
            return registryPath.Replace("HKLM:", Registry.LocalMachine.Name)
                .Replace("HKCU:", Registry.CurrentUser.Name);

        }

        
       
    }
}
