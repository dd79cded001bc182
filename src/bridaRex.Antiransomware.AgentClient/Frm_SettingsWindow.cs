/*
 * Edits a proxy configuration in place and checks it on demand, building a fresh ProxyManager for
 * each click.
 */
namespace bridaRex.Antiransomware.AgentClient
{
    using System;
    using System.Windows.Forms;
    using bridaRex.AntiRansomware.Agent.Communication.Helper;
    using bridaRex.AntiRansomware.Agent.Configuration.Network;
    using bridaRex.AntiRansomware.Agent.Devices;

    /// <summary>
    /// Proxy settings in a property grid, with a button that tests them against the API address
    /// from the registry.
    /// </summary>
    public class Frm_SettingsWindow : Form
    {
        private PropertyGrid pg_Proxy;
        private Button btn_TestConnection;
        private Label lbl_Result;

        public Frm_SettingsWindow()
        {
            InitializeComponent();
            // The grid writes edits straight into this object, so a test always uses the values
            // currently shown.
            pg_Proxy.SelectedObject = new ProxyManagerConfiguration();
        }

        private void InitializeComponent()
        {
            pg_Proxy = new PropertyGrid();
            btn_TestConnection = new Button();
            lbl_Result = new Label();
            SuspendLayout();
            // 
            // pg_Proxy
            // 
            pg_Proxy.Location = new Point(12, 12);
            pg_Proxy.Name = "pg_Proxy";
            pg_Proxy.Size = new Size(376, 260);
            // 
            // btn_TestConnection
            // 
            btn_TestConnection.Location = new Point(12, 280);
            btn_TestConnection.Name = "btn_TestConnection";
            btn_TestConnection.Size = new Size(120, 25);
            btn_TestConnection.Text = "Test connection";
            btn_TestConnection.Click += btn_TestConnection_Click;
            // 
            // lbl_Result
            // 
            lbl_Result.Location = new Point(12, 310);
            lbl_Result.Name = "lbl_Result";
            lbl_Result.Size = new Size(376, 45);
            // 
            // Frm_SettingsWindow
            // 
            ClientSize = new Size(400, 365);
            Controls.Add(lbl_Result);
            Controls.Add(btn_TestConnection);
            Controls.Add(pg_Proxy);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Frm_SettingsWindow";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Settings";
            ResumeLayout(false);
        }

        private void btn_TestConnection_Click(object sender, EventArgs e)
        {
            var proxyManager = new ProxyManager();
            // The cast holds because the constructor set a ProxyManagerConfiguration as the
            // selected object.
            proxyManager.Init((ProxyManagerConfiguration)pg_Proxy.SelectedObject);
            // The label shows only the returned message, whether or not the check succeeded.
            var (success, message) = proxyManager.CheckConnection(RegistrationService.GetApiUri());
            lbl_Result.Text = message;
        }
    }
}
