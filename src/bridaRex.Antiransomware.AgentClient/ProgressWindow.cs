/*
 * Displays sync progress in a small tool window that Start shows and Stop hides, keeping it for
 * reuse; SetValue updates it on each report.
 */
namespace bridaRex.Antiransomware.AgentClient
{
    using System.IO;
    using System.Windows.Forms;
    using bridaRex.AntiRansomware.Agent.Protos;

    /// <summary>
    /// Shows the file being synced and its percent while a sync runs.
    /// </summary>
    public class ProgressWindow : Form
    {
        private Label lbl_File;
        private ProgressBar progressBar1;

        public ProgressWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbl_File = new Label();
            progressBar1 = new ProgressBar();
            SuspendLayout();
            // 
            // lbl_File
            // 
            lbl_File.Dock = DockStyle.Top;
            lbl_File.Name = "lbl_File";
            lbl_File.Padding = new Padding(10, 0, 10, 0);
            lbl_File.Size = new Size(320, 40);
            lbl_File.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // progressBar1
            // 
            progressBar1.Dock = DockStyle.Bottom;
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(320, 15);
            // 
            // ProgressWindow
            // 
            ClientSize = new Size(320, 60);
            Controls.Add(progressBar1);
            Controls.Add(lbl_File);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Name = "ProgressWindow";
            ShowInTaskbar = false;
            Text = "bridaRex Anti-Ransomware";
            ResumeLayout(false);
        }

        public void SetValue(SetProgressRequest progress)
        {
            // For example, path C:\data\report.docx at 42 shows "report.docx  %42".
            lbl_File.Text = $"{Path.GetFileName(progress.FilePath)}  %{progress.Progress}";
            // Throws if Progress is outside the bar's default 0 to 100 range.
            progressBar1.Value = progress.Progress;
        }

        public void Start()
        {
            Show();
        }

        public void Stop()
        {
            Hide();
        }
    }
}
