/*
 * Returns the user's answer through IsConfirmed once the dialog closes.
 */
namespace bridaRex.Antiransomware.AgentClient
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Asks the user to confirm an unshield; only Yes sets IsConfirmed.
    /// </summary>
    public class UnshieldConfirmationWindow : Form
    {
        private Label lbl_Message;
        private Button btn_Yes;
        private Button btn_No;

        /// <summary>
        /// Stays false when the user presses No or Escape or closes the window; Enter triggers Yes,
        /// as it is the accept button.
        /// </summary>
        public bool IsConfirmed { get; private set; }

        public UnshieldConfirmationWindow(string message)
        {
            InitializeComponent();
            lbl_Message.Text = message;
        }

        private void InitializeComponent()
        {
            lbl_Message = new Label();
            btn_Yes = new Button();
            btn_No = new Button();
            SuspendLayout();
            // 
            // lbl_Message
            // 
            lbl_Message.Location = new Point(12, 12);
            lbl_Message.Name = "lbl_Message";
            lbl_Message.Size = new Size(336, 60);
            // 
            // btn_Yes
            // 
            btn_Yes.Location = new Point(192, 80);
            btn_Yes.Name = "btn_Yes";
            btn_Yes.Size = new Size(75, 25);
            btn_Yes.Text = "Yes";
            btn_Yes.Click += btn_Yes_Click;
            // 
            // btn_No
            // 
            btn_No.Location = new Point(273, 80);
            btn_No.Name = "btn_No";
            btn_No.Size = new Size(75, 25);
            btn_No.Text = "No";
            btn_No.Click += btn_No_Click;
            // 
            // UnshieldConfirmationWindow
            // 
            AcceptButton = btn_Yes;
            CancelButton = btn_No;
            ClientSize = new Size(360, 117);
            Controls.Add(btn_No);
            Controls.Add(btn_Yes);
            Controls.Add(lbl_Message);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UnshieldConfirmationWindow";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "bridaRex Anti-Ransomware";
            TopMost = true;
            ResumeLayout(false);
        }

        private void btn_Yes_Click(object sender, EventArgs e)
        {
            // Set before Close so the caller sees it after the dialog returns.
            IsConfirmed = true;
            Close();
        }

        private void btn_No_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
