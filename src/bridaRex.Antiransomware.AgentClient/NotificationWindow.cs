/*
 * Shows one alert in a borderless window kept off the taskbar: SetValue fills title, text and
 * colour, then Start shows it and arms a five-second timer that closes it.
 */
namespace bridaRex.Antiransomware.AgentClient
{
    using System;
    using System.Windows.Forms;
    using bridaRex.AntiRansomware.Agent.Protos;

    /// <summary>
    /// Small borderless window for one notification; it closes itself a few seconds after Start.
    /// </summary>
    public class NotificationWindow : Form
    {
        private Label lbl_Title;
        private Label lbl_Message;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and may close the form
        /// directly.
        /// </summary>
        private Timer tm_Close;

        public NotificationWindow()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbl_Title = new Label();
            lbl_Message = new Label();
            tm_Close = new Timer();
            SuspendLayout();
            // 
            // lbl_Title
            // 
            lbl_Title.Dock = DockStyle.Top;
            lbl_Title.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point);
            lbl_Title.Name = "lbl_Title";
            lbl_Title.Padding = new Padding(10, 0, 10, 0);
            lbl_Title.Size = new Size(300, 25);
            lbl_Title.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lbl_Message
            // 
            lbl_Message.Dock = DockStyle.Fill;
            lbl_Message.Name = "lbl_Message";
            lbl_Message.Padding = new Padding(10, 0, 10, 0);
            // 
            // tm_Close
            // 
            tm_Close.Interval = 5000;
            tm_Close.Tick += tm_Close_Tick;
            // 
            // NotificationWindow
            // 
            ClientSize = new Size(300, 80);
            Controls.Add(lbl_Message);
            Controls.Add(lbl_Title);
            FormBorderStyle = FormBorderStyle.None;
            Name = "NotificationWindow";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ResumeLayout(false);
        }

        public void SetValue(NotificationItem notificationItem)
        {
            lbl_Title.Text = notificationItem.AlertType.ToString();
            lbl_Message.Text = notificationItem.Message;
            // Success, Warning and Error get pale green, yellow and red backgrounds; any other
            // alert type falls back to white.
            switch (notificationItem.AlertType)
            {
                case AlertType.Success:
                    BackColor = Color.FromArgb(230, 255, 230);
                    break;
                case AlertType.Warning:
                    BackColor = Color.FromArgb(255, 245, 200);
                    break;
                case AlertType.Error:
                    BackColor = Color.FromArgb(255, 220, 220);
                    break;
                default:
                    BackColor = Color.White;
                    break;
            }
        }

        public void Start()
        {
            Show();
            tm_Close.Start();
        }

        private void tm_Close_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again while the form closes.
            tm_Close.Stop();
            Close();
        }
    }
}
