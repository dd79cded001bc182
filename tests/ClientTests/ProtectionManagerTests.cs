/*
 * Tests rule import, survey and hardening in the client's protection manager, and also the
 * protection engine alone. The Csv rules are imported through the form's Import button and its
 * file dialog, as a user would. They are stored in the agent database under "T8-" identifiers, and
 * they read registry values under Key, which each test sets first so the outcomes are known. Run
 * clicks a button, waits for the closing survey, and returns the grid's rows. The colour constants
 * are the row shading expected for each failed severity and for a passed rule. The last two tests
 * build a ProtectionEngine directly and give it rules or call its handler.
 */
using bridaRex.AntiRansomware.Agent.Infrastructure.Data;
using bridaRex.Antiransomware.AgentClient;
using bridaRex.Antiransomware.Protection;
using bridaRex.Antiransomware.Protection.Engine.Win;
using System.Drawing;
using Microsoft.Win32;
using static ClientTests.ClientFixture;

namespace ClientTests
{
    [Collection("client")]
    public class ProtectionManagerTests
    {
        /// <summary>
        /// This is the same key the rules name as "HKLM:\SOFTWARE\ClientTests". The fixture points
        /// the registry at a temporary path, so the writes land there.
        /// </summary>
        private const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ClientTests";

        // Header and 14 columns as the form maps them: three registry rules (the third with a bad
        // operator, the second with an unknown category) and one access check, the last line with no
        // newline after it.
        private const string Csv =
            "Id,Category,Name ,Method ,MethodArgument ,RegistryPath ,RegistryItem ,ClassName ,Namespace ,Property ,DefaultValue ,RecommendedValue ,Operator ,Severity \n" +
            "T8-1,Security Options,T8 equal,Registry,,HKLM:\\SOFTWARE\\ClientTests,EqualItem,,,,0,1,=,High\n" +
            "T8-2,No Such Category,T8 greater,Registry,,HKLM:\\SOFTWARE\\ClientTests,GreaterItem,,,,2,5,>=,Medium\n" +
            "T8-3,Account Policies,T8 bad operator,Registry,,HKLM:\\SOFTWARE\\ClientTests,BadOperatorItem,,,,0,1, =,Low\n" +
            "T8-4,User Rights Assignment,T8 access check,AccessCheck,SeBackupPrivilege,,,,,,,Administrators,contains,High";

        /// <summary>
        /// A failed row is shaded darker the higher its severity, and a passed row is green.
        /// </summary>
        private static readonly Color High = Color.FromArgb(255, 170, 170);
        private static readonly Color Medium = Color.FromArgb(255, 200, 200);
        private static readonly Color Low = Color.FromArgb(255, 230, 230);
        private static readonly Color Passed = Color.FromArgb(230, 255, 230);

        private readonly ClientFixture fx;

        public ProtectionManagerTests(ClientFixture fixture)
        {
            fx = fixture;
        }

        [Fact]
        public void Import_SavesEachCsvRowToProtectionRules_AsTheParsersMapIt()
        {
            var manager = OpenManagerAndImport();
            // The manager is closed before the database is read, so it does not stay open for
            // later tests.
            fx.Ui(() => manager.Close());

            var rules = StoredRules().ToDictionary(r => r.Identifier);
            Assert.Equal(enProtectionRuleCategory.SecurityOptions, rules["T8-1"].Category);
            Assert.Equal(enProtectionRuleOperator.Equals, rules["T8-1"].Operator);
            Assert.Equal(enProtectionRuleSeverity.High, rules["T8-1"].Severity);
            // "No Such Category" matches no category, so it is stored as null rather than
            // rejected.
            Assert.Null(rules["T8-2"].Category);
            Assert.Equal(enProtectionRuleOperator.GreaterOrEqual, rules["T8-2"].Operator);
            // The operator " =" has a leading space and is not parsed, so it becomes null while
            // the row is still saved.
            Assert.Null(rules["T8-3"].Operator);
            Assert.Equal(enProtectionRuleMethod.AccessCheck, rules["T8-4"].Method);
            Assert.Equal(enProtectionRuleOperator.Contains, rules["T8-4"].Operator);
        }

        [Fact]
        public void Survey_ShowsARowPerRuleWithItsCurrentValue_FailedShadedBySeverity()
        {
            // The values are set so every registry rule fails. EqualItem 0 is not equal to 1,
            // GreaterItem 3 is less than 5, and BadOperatorItem has no operator to pass with.
            SetRegistry("0", "3", "0");
            var manager = OpenManagerAndImport();

            var rows = Run(manager, "btn_StartSurvey");
            fx.Ui(() => manager.Close());

            Assert.Equal(("0", High), (rows["T8 equal"].Value, rows["T8 equal"].Color));
            Assert.Equal(("3", Medium), (rows["T8 greater"].Value, rows["T8 greater"].Color));
            Assert.Equal(("0", Low), (rows["T8 bad operator"].Value, rows["T8 bad operator"].Color));
            // The access check gets status 2 and High shading, the same status the direct Invoke
            // test gets when the check fails.
            Assert.Equal((2, High), (rows["T8 access check"].Status, rows["T8 access check"].Color));
        }

        [Fact]
        public void Hardening_WritesTheRecommendedValues_AndTheGridShowsThemPassing()
        {
            SetRegistry("0", "3", "0");
            var manager = OpenManagerAndImport();

            var rows = Run(manager, "BtnStartHardening");
            fx.Ui(() => manager.Close());

            // Hardening writes the recommended values as numbers, and it does so even for the rule
            // without an operator.
            Assert.Equal(new object[] { 1, 5, 1 }, new[] { "EqualItem", "GreaterItem", "BadOperatorItem" }.Select(n => Registry.GetValue(Key, n, null)));
            Assert.Equal(("1", Passed), (rows["T8 equal"].Value, rows["T8 equal"].Color));
            Assert.Equal(("5", Passed), (rows["T8 greater"].Value, rows["T8 greater"].Color));
            // Even with the recommended 1 written, the rule with no operator still shows the Low
            // failure shading.
            Assert.Equal(("1", Low), (rows["T8 bad operator"].Value, rows["T8 bad operator"].Color));
            Assert.Equal((2, High), (rows["T8 access check"].Status, rows["T8 access check"].Color));
        }

        [Fact]
        public void SystemWideSurvey_WithAFailedRule_IsNotPassed()
        {
            SetRegistry("0", "3", "0");
            var engine = new ProtectionEngine();
            // The no-op callback ignores whatever the engine reports.
            engine.Init(_ => { });
            engine.InjectRules(new List<bridaRex.AntiRansomware.Agent.Protection.ProtectionRule>
            {
                new bridaRex.AntiRansomware.Agent.Protection.ProtectionRule
                {
                    Identifier = "T8-1", Name = "T8 equal", Method = enProtectionRuleMethod.Registry, RegistryPath = @"HKLM:\SOFTWARE\ClientTests",
                    RegistryItem = "EqualItem", RecommendedValue = "1", Operator = enProtectionRuleOperator.Equals
                }
            });

            // EqualItem is 0 against a recommended 1, so the survey as a whole is not passed.
            Assert.False(engine.PerformSystemWideSurvey(CancellationToken.None).Passed);
        }

        [Fact]
        public void AccessCheckInvoke_GivesItsFailureAsAResult()
        {
            var engine = new ProtectionEngine();
            engine.Init(_ => { });
            // The private Handlers dictionary maps each method to its handler, so the access-check
            // handler can be called alone.
            var handler = Field<Dictionary<enProtectionRuleMethod, IProtectionHandler>>(engine, "Handlers")[enProtectionRuleMethod.AccessCheck];

            var result = handler.Invoke(new bridaRex.AntiRansomware.Agent.Protection.ProtectionRule
            {
                Name = "T8 access check", Method = enProtectionRuleMethod.AccessCheck, MethodArgument = "SeBackupPrivilege", RecommendedValue = "Administrators"
            });

            // advapi32 is not there under Mono, so the grant fails.
            Assert.Equal((2, -1), (result.Status, result.Success));
            Assert.IsType<DllNotFoundException>(result.Exception);
        }

        private static void SetRegistry(string equal, string greater, string badOperator)
        {
            // SetValue with strings stores text values, while hardening later stores numbers, as
            // the test on 421 checks.
            Registry.SetValue(Key, "EqualItem", equal);
            Registry.SetValue(Key, "GreaterItem", greater);
            Registry.SetValue(Key, "BadOperatorItem", badOperator);
        }

        private static List<bridaRex.AntiRansomware.Agent.Protection.ProtectionRule> StoredRules()
        {
            // Only the "T8-" rules are read, so other rules in the database don't affect the
            // counts.
            using (var db = new AgentDbContext())
                return db.ProtectionRules.Where(r => r.Identifier.StartsWith("T8-")).ToList();
        }

        /// <summary>
        /// Opens the protection manager from the tray menu and imports the CSV through its Import
        /// button and the file dialog, as a user does; earlier test rows are removed first.
        /// </summary>
        private Frm_ProtectionManager OpenManagerAndImport()
        {
            using (var db = new AgentDbContext())
            {
                // Rows from earlier tests are removed first, so the count of four checked below
                // can only come from this import.
                db.ProtectionRules.RemoveRange(db.ProtectionRules.Where(r => r.Identifier.StartsWith("T8-")));
                db.SaveChanges();
            }
            var csv = Path.Combine(Path.GetTempPath(), "ClientTests-rules.csv");
            File.WriteAllText(csv, Csv);

            // The menu click is posted because the manager window may not return control until it
            // closes.
            fx.MainWindow.BeginInvoke(new Action(() => Field<ToolStripMenuItem>(fx.MainWindow, "showProtectionWindowToolStripMenuItem").PerformClick()));
            Frm_ProtectionManager manager = null;
            Assert.True(Until(() => (manager = fx.OpenForm<Frm_ProtectionManager>()) != null));

            // The Import click opens a modal file dialog, so it too is posted rather than invoked.
            manager.BeginInvoke(new Action(() => ((Button)manager.Controls.Find("btn_ImportRules", true)[0]).PerformClick()));
            Form dialog = null;
            // The dialog is found by its window title.
            Assert.True(Until(() => (dialog = fx.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Select Rules ShieldedFile"))) != null));
            fx.Ui(() =>
            {
                // The dialog form's private "owner" field is the FileDialog. Its file-name box and
                // open button are private fields declared on FileDialog itself.
                var fileDialog = Field<FileDialog>(dialog, "owner");
                Field(typeof(FileDialog), fileDialog, "fileNameComboBox").Text = csv;
                ((Button)Field(typeof(FileDialog), fileDialog, "openSaveButton")).PerformClick();
            });
            // Four rows are expected, one for each CSV line after the header.
            Assert.True(Until(() => StoredRules().Count == 4));
            return manager;
        }

        /// <summary>
        /// Clicks a button of the manager and waits for the survey that ends the run; returns the
        /// grid's rows by rule name.
        /// </summary>
        private Dictionary<string, (string Value, int Status, Color Color)> Run(Frm_ProtectionManager manager, string button)
        {
            var engine = Field<ProtectionEngine>(manager, "protectionEngine");
            var grid = Field<DataGridView>(manager, "dataGridView1");
            fx.Ui(() => ((Button)manager.Controls.Find(button, true)[0]).PerformClick());
            // The wait needs both an idle engine and the final status text, because a run ends
            // with a survey.
            Assert.True(Until(() => fx.Ui(() => !engine.IsBusy && Text(manager, "lblMainStatus") == "Searching Finished")));

            // Only rows whose names start with "T8 " are kept. ToDictionary throws if two rows
            // share a name.
            return fx.Ui(() => grid.Rows.Cast<DataGridViewRow>()
                .Where(r => ((string)r.Cells["RuleName"].Value).StartsWith("T8 "))
                .ToDictionary(r => (string)r.Cells["RuleName"].Value,
                    r => ((string)r.Cells["CurrentValue"].Value, (int)r.Cells["Status"].Value, r.DefaultCellStyle.BackColor)));
        }

        /// <summary>
        /// The field is looked up on the given declaring type because GetType() would return a
        /// derived dialog type, and private fields of a base class are not found through it.
        /// </summary>
        private static Control Field(Type type, object owner, string name)
            => (Control)type.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
    }
}
