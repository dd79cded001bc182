/*
 * Runs system hardening checks from a WinForms screen. Both action buttons load every stored
 * protection rule into one shared ProtectionEngine on a background task and then run a survey or a
 * hardening pass. The engine reports progress through UpdateStatus, which moves onto the UI
 * thread, refreshes the status labels and progress bar, and adds one colored grid row per reported
 * result. A separate import handler parses a CSV file of rules and stores each row through
 * DbManager, for later runs to load.
 */
using bridaRex.Antiransomware.Protection;
using bridaRex.Antiransomware.Protection.Engine.Win;
using bridaRex.Antiransomware.Protection.Models;
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.AntiRansomware.Agent.Protection;

namespace bridaRex.Antiransomware.AgentClient
{
    public partial class Frm_ProtectionManager : Form
    {
        /// <summary>
        /// A default-constructed token that is never cancelled here, so a running survey or
        /// hardening pass is stopped only through the engine's Stop methods.
        /// </summary>
        private CancellationToken cancellationToken = new CancellationToken();
        /// <summary>
        /// One engine instance is shared by both buttons, so both check the same IsBusy flag.
        /// </summary>
        private ProtectionEngine protectionEngine = new ProtectionEngine();

        public Frm_ProtectionManager()
        {
            InitializeComponent();
            // Registers UpdateStatus as the engine's progress callback. This must follow
            // InitializeComponent, because the callback writes to controls created there.
            protectionEngine.Init(UpdateStatus);
        }

        /// <summary>
        /// Toggles: while the engine is busy the click stops the survey; otherwise it starts a new
        /// one.
        /// </summary>
        private void btn_StartSurvey_Click(object sender, EventArgs e)
        {
            if (protectionEngine.IsBusy)
            {
                //Stop
                protectionEngine.StopSystemWideSurvey();
            }
            else
            {
                // The grid is cleared here on the UI thread, before the background task starts
                // adding rows through UpdateStatus.
                dataGridView1.Rows.Clear();
                //Run Asynchronous
                Task.Run(() =>
                {
                    // Blocks the pool thread until every rule has been read, so the engine never
                    // starts with a partly loaded set.
                    var protectionRules = DbManager.ProtectionRules.GetAll().Result;
                    protectionEngine.InjectRules(protectionRules);
                    // An empty callback resets the labels, the progress bar and the button caption
                    // before the first real progress report arrives.
                    UpdateStatus(new ProtectionCallBackData());
                    protectionEngine.PerformSystemWideSurvey(cancellationToken);

                });

            }
        }


        /// <summary>
        /// Handles progress reports from the engine and also direct calls from the button tasks, so
        /// it may run on any thread.
        /// </summary>
        void UpdateStatus(ProtectionCallBackData callBackData)
        {
            try
            {
                int vulernabiltyCount = 0;
                // Invoke is synchronous, so the reporting thread waits until the UI update
                // finishes before the engine continues.
                if (InvokeRequired) //To Know wether it's in different thread or not
                {
                    Invoke(new Action<ProtectionCallBackData>(UpdateStatus), new Object[] { (callBackData) });
                    return;
                }

                // Only the survey button's caption is switched here. The hardening button keeps
                // its designer text.
                btn_StartSurvey.Text = protectionEngine.IsBusy ? "Stop Survey" : "Start Survey";
                // The null-conditional reads let a null callBackData clear the labels. The
                // progress bar lines below dereference it directly, though, so a null there throws
                // and the catch ends this update.
                lblMainStatus.Text = (callBackData?.MainMessage);
                lbl_SubMessage.Text = (callBackData?.SubMessage);
                lblCount.Text = $"/{callBackData?.Count}";
                lblindex.Text = callBackData?.Index.ToString();
                // Maximum is set before Value so that the clamp below is checked against the new
                // range. For example, Index 12 with Count 10 gives Value 10, while Index 4 with
                // Count 10 gives 4.
                progressBar1.Maximum = callBackData.Count;
                progressBar1.Value = callBackData.Index >= callBackData.Count ? callBackData.Count : callBackData.Index;

                // A row is added only for a report that carries a result whose status is not
                // Empty. Reports that carry only progress change just the labels and the bar.
                if (callBackData.SurvayResult != null)
                {
                    vulernabiltyCount++;
                    if (callBackData.SurvayResult.Status != (int)enProtectionRuleSurvayStatus.Empty)
                    {
                        // The six values fill the first six columns in designer order, from
                        // Severity through Status. The Update checkbox column is left at its
                        // default.
                        var RowIndex = dataGridView1.Rows.Add(callBackData.Rule?.Severity,
                                                            callBackData.Rule?.Category,
                                                            callBackData.Rule?.Name,
                                                            callBackData.SurvayResult.Value,
                                                            callBackData.Rule?.RecommendedValue,
                                                            callBackData.SurvayResult?.Status);


                        if (!callBackData.SurvayResult.Passed)
                        {
                            // The color follows the severity of the rule attached to the result,
                            // not callBackData.Rule. A null or unlisted severity leaves the row
                            // with its default color.
                            switch (callBackData.SurvayResult.Rule?.Severity)
                            {
                                case enProtectionRuleSeverity.Low:
                                    dataGridView1.Rows[RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(255, 230, 230); // Pale Red
                                    break;
                                case enProtectionRuleSeverity.Medium:
                                    dataGridView1.Rows[RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(255, 200, 200); // Medium Red
                                    break;
                                case enProtectionRuleSeverity.High:
                                    // This evaluates to (255, 170, 170), the darkest of the three
                                    // reds.
                                    dataGridView1.Rows[RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(255, 255 - 85, 255 - 85); // Stronger Red
                                    break;

                            }
                        }
                        else
                        {
                            dataGridView1.Rows[RowIndex].DefaultCellStyle.BackColor = Color.FromArgb(230, 255, 230); // Light Green
                        }


                    }

                }
            }
            catch { }

        }

        private void btn_ImportRules_Click(object sender, EventArgs e)
        {
            var csvMapping = new CsvMapping() //Mapped Based On the Relevant Columns 
            {
                Identifier = new CsvMapping.Mapping<String>("Id", 0, x => (x)),
                Category = new CsvMapping.Mapping<enProtectionRuleCategory?>("Category", 1, value =>
                {
                    // Category text is trimmed and then matched exactly and case-sensitively. Any
                    // other text maps to null.
                    switch (value.Trim())
                    {
                        case "Features": return enProtectionRuleCategory.Features;
                        case "Account Policies": return enProtectionRuleCategory.AccountPolicies;
                        case "User Rights Assignment": return enProtectionRuleCategory.UserRightsAssignment;
                        case "Security Options": return enProtectionRuleCategory.SecurityOptions;
                        case "Windows Firewall": return enProtectionRuleCategory.WindowsFirewall;
                        case "Advanced Audit Policy Configuration": return enProtectionRuleCategory.AdvancedAuditPolicyConfiguration;
                        case "Administrative Templates: Control Panel": return enProtectionRuleCategory.AdministrativeTemplatesControlPanel;
                        case "Administrative Templates: Network": return enProtectionRuleCategory.AdministrativeTemplatesNetwork;
                        case "Administrative Templates: PowerShellCore": return enProtectionRuleCategory.AdministrativeTemplatesPowerShellCore;
                        case "Administrative Templates: Printers": return enProtectionRuleCategory.AdministrativeTemplatesPrinters;
                        case "Administrative Templates: Start Menu and Taskbar": return enProtectionRuleCategory.AdministrativeTemplatesStartMenuandTaskbar;
                        case "Administrative Templates: System": return enProtectionRuleCategory.AdministrativeTemplatesSystem;
                        case "Administrative Templates: Windows Components": return enProtectionRuleCategory.AdministrativeTemplatesWindowsComponents;
                        case "Microsoft Defender Antivirus": return enProtectionRuleCategory.MicrosoftDefenderAntivirus;
                        case "Microsoft Defender Exploit Guard": return enProtectionRuleCategory.MicrosoftDefenderExploitGuard;
                        case "PowerShell": return enProtectionRuleCategory.PowerShell;
                        case "MS Security Guide": return enProtectionRuleCategory.MSSecurityGuide;
                        case "MSS(Legacy)": return enProtectionRuleCategory.MSSLegacy;
                        case "Scheduled Task": return enProtectionRuleCategory.ScheduledTask;
                        case "System Services": return enProtectionRuleCategory.SystemServices;
                        default: return (enProtectionRuleCategory?)null;
                    }

                }),
                Name = new CsvMapping.Mapping<String>("Name ", 2, x => (x)),
                Method = new CsvMapping.Mapping<enProtectionRuleMethod?>("Method ", 3, value =>
                {
                    // Enum.TryParse is case-sensitive here and gets the raw cell. When parsing
                    // fails, the null result later becomes the enum's default value through
                    // GetValueOrDefault.
                    if (!Enum.TryParse(value, out enProtectionRuleMethod result))
                    {
                        return (enProtectionRuleMethod?)null;
                    }
                    return result;
                }),
                MethodArgument = new CsvMapping.Mapping<String>("MethodArgument ", 4, x => (x)),
                RegistryPath = new CsvMapping.Mapping<String>("RegistryPath ", 5, x => (x)),
                RegistryItem = new CsvMapping.Mapping<String>("RegistryItem ", 6, x => (x)),
                ClassName = new CsvMapping.Mapping<String>("ClassName ", 7, x => (x)),
                Namespace = new CsvMapping.Mapping<String>("Namespace ", 8, x => (x)),
                Property = new CsvMapping.Mapping<String>("Property ", 9, x => (x)),
                DefaultValue = new CsvMapping.Mapping<String>("DefaultValue ", 10, x => (x)),
                RecommendedValue = new CsvMapping.Mapping<String>("RecommendedValue ", 11, x => (x)),
                Operator = new CsvMapping.Mapping<enProtectionRuleOperator?>("Operator ", 12, value =>
                {
                    // Operator cells are matched exactly, without trimming, so a padded value such
                    // as " =" maps to null.
                    switch (value)
                    {
                        case "contains": return enProtectionRuleOperator.Contains;
                        case "=": return enProtectionRuleOperator.Equals;
                        case ">=": return enProtectionRuleOperator.GreaterOrEqual;
                        case "<=": return enProtectionRuleOperator.SmallerOrEqual;
                        default: return (enProtectionRuleOperator?)null;
                    }

                }),
                Severity = new CsvMapping.Mapping<enProtectionRuleSeverity?>("Severity ", 13, value =>
                {
                    // Severity is the last column. Trimming here also removes the trailing
                    // carriage return that splitting on '\n' leaves on lines ending in CRLF.
                    switch (value.Trim().ToLower())
                    {
                        case "low": return enProtectionRuleSeverity.Low;
                        case "high": return enProtectionRuleSeverity.High;
                        case "medium": return enProtectionRuleSeverity.Medium;
                        default: return (enProtectionRuleSeverity?)null;
                    }

                })

            };
            // The using block disposes the dialog after the import, whether or not a file was
            // chosen.
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Select Rules ShieldedFile";
                if (DialogResult.OK == openFileDialog.ShowDialog(this))
                {
                    // The whole file is read at once. Splitting only on '\n' keeps any '\r' on the
                    // end of the final field.
                    var fileContents = File.ReadAllText(openFileDialog.FileName);
                    var rowItems = fileContents?.Split('\n');

                    if (rowItems != null && rowItems.Length > 0)
                    {
                        // Index 0 is the header row. Blank lines, such as the empty piece after a
                        // final newline, are skipped.
                        for (int i = 1; i < rowItems.Length; i++)
                        {
                            if (string.IsNullOrWhiteSpace(rowItems[i]))
                                continue;
                            // Splits only on commas followed by an even number of quotes up to the
                            // end of the line, which means commas outside quoted fields. For
                            // example, a,"b,c",d yields a, "b,c" and d, and the quotes stay in the
                            // value.
                            var colItems = Regex.Split(rowItems[i], ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");

                            // Each row must have at least 14 fields, indices 0 to 13. A shorter
                            // row throws on the index lookup, and rows stored before it stay
                            // stored.
                            var protectionRule = new bridaRex.AntiRansomware.Agent.Protection.ProtectionRule()
                            {
                                Identifier = csvMapping.Identifier.Parse(colItems[csvMapping.Identifier.MappedColumnIndex]),
                                Category = csvMapping.Category.Parse(colItems[csvMapping.Category.MappedColumnIndex]),
                                Name = csvMapping.Name.Parse(colItems[csvMapping.Name.MappedColumnIndex]),
                                Method = csvMapping.Method.Parse(colItems[csvMapping.Method.MappedColumnIndex]).GetValueOrDefault(),
                                MethodArgument = csvMapping.MethodArgument.Parse(colItems[csvMapping.MethodArgument.MappedColumnIndex]),
                                RegistryPath = csvMapping.RegistryPath.Parse(colItems[csvMapping.RegistryPath.MappedColumnIndex]),
                                RegistryItem = csvMapping.RegistryItem.Parse(colItems[csvMapping.RegistryItem.MappedColumnIndex]),
                                ClassName = csvMapping.ClassName.Parse(colItems[csvMapping.ClassName.MappedColumnIndex]),
                                Namespace = csvMapping.Namespace.Parse(colItems[csvMapping.Namespace.MappedColumnIndex]),
                                Property = csvMapping.Property.Parse(colItems[csvMapping.Property.MappedColumnIndex]),
                                DefaultValue = csvMapping.DefaultValue.Parse(colItems[csvMapping.DefaultValue.MappedColumnIndex]),
                                RecommendedValue = csvMapping.RecommendedValue.Parse(colItems[csvMapping.RecommendedValue.MappedColumnIndex]),
                                Operator = csvMapping.Operator.Parse(colItems[csvMapping.Operator.MappedColumnIndex]),
                                Severity = csvMapping.Severity.Parse(colItems[csvMapping.Severity.MappedColumnIndex]),
                            };

                            // Each rule is saved synchronously on the UI thread, one row at a
                            // time, so the form stays blocked until the whole file is stored.
                            DbManager.ProtectionRules.Add(protectionRule).GetAwaiter().GetResult();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wired to the Load event in the designer. It does nothing, so rules are read from storage
        /// only when a survey or hardening run starts.
        /// </summary>
        private void Frm_ProtectionManager_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Mirrors the survey button. Because the two share one engine and one IsBusy check,
        /// clicking here while any run is busy calls StopHardening instead of starting a pass.
        /// </summary>
        private void BtnStartHardening_Click(object sender, EventArgs e)
        {
            if (protectionEngine.IsBusy)
            {
                //Stop
                protectionEngine.StopHardening();
            }
            else
            {
                dataGridView1.Rows.Clear();
                //Run Asynchronous
                Task.Run(() =>
                {
                    var protectionRules = DbManager.ProtectionRules.GetAll().Result;
                    protectionEngine.InjectRules(protectionRules);
                    // As with the survey, an empty callback resets the progress display before the
                    // engine begins reporting.
                    UpdateStatus(new ProtectionCallBackData());
                    protectionEngine.PerformHardening(cancellationToken);

                });
            }
        }
    }

}
