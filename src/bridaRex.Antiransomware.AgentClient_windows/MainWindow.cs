/*
 * Runs as a tray-resident window for the agent client. The constructor and the Shown handler keep
 * the form hidden, so the tray icon's context menu is the usual way in: it restores the window,
 * opens the modal protection or settings dialogs, or exits after a Yes/No prompt. SetProgress,
 * SendNotification and UnshieldConfirmation can be called from other threads, and each one first
 * moves itself onto the UI thread before touching any window. Progress updates all go to the one
 * ProgressWindow held by the form, and the unshield request blocks its caller until the user
 * answers a modal dialog.
 */
namespace bridaRex.Antiransomware.AgentClient_windows
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using bridaRex.AntiRansomware.Agent.Protos;
    using bridaRex.Antiransomware.AgentClient;
    using bridaRex.Antiransomware.AgentClient.Properties;

    /// <summary>
    /// A borderless, non-maximizable form whose layout comes entirely from InitializeComponent; the
    /// panels are docked to the top in the order panel1, panel2, panel3, panel5, and the thumbnail
    /// and the two buttons sit at fixed positions below them.
    /// </summary>
    public class MainWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created with the components container and made visible during initialization, so the
        /// icon and its menu are available even while the form itself is hidden.
        /// </summary>
        private NotifyIcon ti_TrayIcon;
        private ContextMenuStrip mn_notifyMenue;
        private ToolStripTextBox mnTitle;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem nm_ShowWindow;
        private ToolStripMenuItem nm_ShowSettings;
        private ToolStripMenuItem mn_showProgress;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem showProtectionWindowToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private RadioButton rbOnline;
        private Label lblStatus;
        private Panel panel1;
        private Panel panel2;
        private Panel panel7;
        private Panel panel3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Panel panel4;
        private ProgressBar progressBar1;
        private Panel panel5;
        private Label label7;
        private Label label8;
        private Label label9;
        private Panel panel6;
        private ProgressBar progressBar2;
        private Panel nameThumbnail;
        private Label label1;
        private Button btn_Close;
        private Panel panel8;
        private Label label2;
        private Panel panel9;
        private Label label10;
        private Label label3;
        private Label label11;
        private Button button1;
        private Button btn_Settings;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem mn_Exit;
        /// <summary>
        /// Created once with the form and reused for every sync update.
        /// </summary>
        ProgressWindow progressWindow = new ProgressWindow();
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The tray icon and its menu were created inside components, so disposing it removes
            // the icon from the tray.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            ti_TrayIcon = new System.Windows.Forms.NotifyIcon(components);
            mn_notifyMenue = new System.Windows.Forms.ContextMenuStrip(components);
            mnTitle = new System.Windows.Forms.ToolStripTextBox();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            nm_ShowWindow = new System.Windows.Forms.ToolStripMenuItem();
            mn_showProgress = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            showProtectionWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            nm_ShowSettings = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            mn_Exit = new System.Windows.Forms.ToolStripMenuItem();
            rbOnline = new System.Windows.Forms.RadioButton();
            lblStatus = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            panel8 = new System.Windows.Forms.Panel();
            btn_Close = new System.Windows.Forms.Button();
            panel2 = new System.Windows.Forms.Panel();
            panel7 = new System.Windows.Forms.Panel();
            panel9 = new System.Windows.Forms.Panel();
            label10 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            label11 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            panel3 = new System.Windows.Forms.Panel();
            label4 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            panel4 = new System.Windows.Forms.Panel();
            progressBar1 = new System.Windows.Forms.ProgressBar();
            panel5 = new System.Windows.Forms.Panel();
            label7 = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            panel6 = new System.Windows.Forms.Panel();
            progressBar2 = new System.Windows.Forms.ProgressBar();
            nameThumbnail = new System.Windows.Forms.Panel();
            label1 = new System.Windows.Forms.Label();
            button1 = new System.Windows.Forms.Button();
            btn_Settings = new System.Windows.Forms.Button();
            mn_notifyMenue.SuspendLayout();
            panel1.SuspendLayout();
            panel8.SuspendLayout();
            panel2.SuspendLayout();
            panel7.SuspendLayout();
            panel9.SuspendLayout();
            panel3.SuspendLayout();
            panel4.SuspendLayout();
            panel5.SuspendLayout();
            panel6.SuspendLayout();
            nameThumbnail.SuspendLayout();
            SuspendLayout();
            // 
            // ti_TrayIcon
            // 
            ti_TrayIcon.ContextMenuStrip = mn_notifyMenue;
            ti_TrayIcon.Icon = (Icon)resources.GetObject("ti_TrayIcon.Icon");
            ti_TrayIcon.Text = "bridaRex Anti-Ransomware";
            ti_TrayIcon.Visible = true;
            // 
            // mn_notifyMenue
            // 
            mn_notifyMenue.ImageScalingSize = new Size(20, 20);
            mn_notifyMenue.Items.AddRange(new ToolStripItem[] { mnTitle, toolStripSeparator1, nm_ShowWindow, mn_showProgress, toolStripMenuItem2, showProtectionWindowToolStripMenuItem, toolStripMenuItem1, nm_ShowSettings, toolStripMenuItem3, mn_Exit });
            mn_notifyMenue.Name = "mn_notifyMenue";
            mn_notifyMenue.Size = new Size(311, 156);
            // 
            // mnTitle
            // 
            mnTitle.BorderStyle = System.Windows.Forms.BorderStyle.None;
            mnTitle.Font = new Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
            mnTitle.Name = "mnTitle";
            mnTitle.ReadOnly = true;
            mnTitle.Size = new Size(250, 16);
            mnTitle.Text = "bridaRex Anti-Ransomware 1.0";
            mnTitle.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(307, 6);
            // 
            // nm_ShowWindow
            // 
            nm_ShowWindow.Name = "nm_ShowWindow";
            nm_ShowWindow.Size = new Size(310, 22);
            nm_ShowWindow.Text = "Show main window";
            nm_ShowWindow.Click += nm_ShowWindow_Click;
            // 
            // mn_showProgress
            // 
            mn_showProgress.Name = "mn_showProgress";
            mn_showProgress.Size = new Size(310, 22);
            mn_showProgress.Text = "Show progress window";
            mn_showProgress.Visible = false;
            mn_showProgress.Click += mn_showProgress_Click;
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new Size(307, 6);
            // 
            // showProtectionWindowToolStripMenuItem
            // 
            showProtectionWindowToolStripMenuItem.Name = "showProtectionWindowToolStripMenuItem";
            showProtectionWindowToolStripMenuItem.Size = new Size(310, 22);
            showProtectionWindowToolStripMenuItem.Text = "Show protectionEngine window";
            showProtectionWindowToolStripMenuItem.Click += showProtectionWindowToolStripMenuItem_Click;
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(307, 6);
            // 
            // nm_ShowSettings
            // 
            nm_ShowSettings.Name = "nm_ShowSettings";
            nm_ShowSettings.Size = new Size(310, 22);
            nm_ShowSettings.Text = "Settings";
            nm_ShowSettings.Click += btn_Settings_Click;
            // 
            // toolStripMenuItem3
            // 
            toolStripMenuItem3.Name = "toolStripMenuItem3";
            toolStripMenuItem3.Size = new Size(307, 6);
            // 
            // mn_Exit
            // 
            mn_Exit.Name = "mn_Exit";
            mn_Exit.Size = new Size(310, 22);
            mn_Exit.Text = "Exit";
            mn_Exit.Click += mn_Exit_Click;
            // 
            // rbOnline
            // 
            rbOnline.AutoSize = true;
            rbOnline.Checked = true;
            rbOnline.Dock = System.Windows.Forms.DockStyle.Left;
            rbOnline.FlatAppearance.BorderColor = Color.Green;
            rbOnline.FlatAppearance.BorderSize = 2;
            rbOnline.FlatAppearance.CheckedBackColor = Color.Green;
            rbOnline.FlatAppearance.MouseDownBackColor = Color.Green;
            rbOnline.FlatAppearance.MouseOverBackColor = Color.Green;
            rbOnline.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            rbOnline.ForeColor = Color.FromArgb(0, 192, 0);
            rbOnline.Location = new Point(15, 0);
            rbOnline.Margin = new System.Windows.Forms.Padding(0);
            rbOnline.Name = "rbOnline";
            rbOnline.Size = new Size(13, 30);
            rbOnline.TabIndex = 1;
            rbOnline.TabStop = true;
            rbOnline.UseVisualStyleBackColor = true;
            // 
            // lblStatus
            // 
            lblStatus.Dock = System.Windows.Forms.DockStyle.Left;
            lblStatus.Location = new Point(28, 0);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(132, 30);
            lblStatus.TabIndex = 2;
            lblStatus.Text = "bridaRex ARW is Online";
            lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            panel1.Controls.Add(panel8);
            panel1.Controls.Add(lblStatus);
            panel1.Controls.Add(rbOnline);
            panel1.Dock = System.Windows.Forms.DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Padding = new System.Windows.Forms.Padding(15, 0, 15, 0);
            panel1.Size = new Size(290, 30);
            panel1.TabIndex = 3;
            panel1.Paint += panel1_Paint;
            // 
            // panel8
            // 
            panel8.Controls.Add(btn_Close);
            panel8.Dock = System.Windows.Forms.DockStyle.Right;
            panel8.Location = new Point(260, 0);
            panel8.Name = "panel8";
            panel8.Padding = new System.Windows.Forms.Padding(0, 7, 0, 8);
            panel8.Size = new Size(15, 30);
            panel8.TabIndex = 4;
            // 
            // btn_Close
            // 
            btn_Close.Dock = System.Windows.Forms.DockStyle.Fill;
            btn_Close.FlatAppearance.BorderSize = 0;
            btn_Close.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btn_Close.Image = Resources.Close;
            btn_Close.Location = new Point(0, 7);
            btn_Close.Name = "btn_Close";
            btn_Close.Size = new Size(15, 15);
            btn_Close.TabIndex = 3;
            btn_Close.UseVisualStyleBackColor = true;
            btn_Close.Click += btn_Close_Click;
            // 
            // panel2
            // 
            panel2.Controls.Add(panel7);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new Point(0, 30);
            panel2.Name = "panel2";
            panel2.Padding = new System.Windows.Forms.Padding(15, 0, 15, 0);
            panel2.Size = new Size(290, 60);
            panel2.TabIndex = 4;
            // 
            // panel7
            // 
            panel7.BackColor = Color.Black;
            panel7.Controls.Add(panel9);
            panel7.Controls.Add(label11);
            panel7.Controls.Add(label2);
            panel7.Dock = System.Windows.Forms.DockStyle.Fill;
            panel7.Location = new Point(15, 0);
            panel7.Margin = new System.Windows.Forms.Padding(3, 3, 6, 3);
            panel7.Name = "panel7";
            panel7.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            panel7.Size = new Size(260, 60);
            panel7.TabIndex = 0;
            // 
            // panel9
            // 
            panel9.Controls.Add(label10);
            panel9.Controls.Add(label3);
            panel9.Dock = System.Windows.Forms.DockStyle.Fill;
            panel9.Location = new Point(48, 0);
            panel9.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            panel9.Name = "panel9";
            panel9.Size = new Size(158, 60);
            panel9.TabIndex = 1;
            // 
            // label10
            // 
            label10.Dock = System.Windows.Forms.DockStyle.Fill;
            label10.ForeColor = Color.White;
            label10.Location = new Point(0, 22);
            label10.Name = "label10";
            label10.Size = new Size(158, 38);
            label10.TabIndex = 1;
            label10.Text = "Everything Looks Normal";
            // 
            // label3
            // 
            label3.Dock = System.Windows.Forms.DockStyle.Top;
            label3.ForeColor = Color.DarkGray;
            label3.Location = new Point(0, 0);
            label3.Name = "label3";
            label3.Size = new Size(158, 22);
            label3.TabIndex = 0;
            label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label11
            // 
            label11.Dock = System.Windows.Forms.DockStyle.Right;
            label11.Image = Resources.Details_Button;
            label11.Location = new Point(206, 0);
            label11.Name = "label11";
            label11.Size = new Size(44, 60);
            label11.TabIndex = 2;
            // 
            // label2
            // 
            label2.Dock = System.Windows.Forms.DockStyle.Left;
            label2.Image = Resources.system_regular_56_warning_1;
            label2.Location = new Point(10, 0);
            label2.Name = "label2";
            label2.Size = new Size(38, 60);
            label2.TabIndex = 0;
            // 
            // panel3
            // 
            panel3.Controls.Add(label4);
            panel3.Controls.Add(label5);
            panel3.Controls.Add(label6);
            panel3.Controls.Add(panel4);
            panel3.Dock = System.Windows.Forms.DockStyle.Top;
            panel3.Location = new Point(0, 90);
            panel3.Name = "panel3";
            panel3.Padding = new System.Windows.Forms.Padding(10, 15, 10, 0);
            panel3.Size = new Size(290, 40);
            panel3.TabIndex = 5;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Dock = System.Windows.Forms.DockStyle.Right;
            label4.Font = new Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
            label4.Location = new Point(200, 15);
            label4.Name = "label4";
            label4.Size = new Size(44, 15);
            label4.TabIndex = 7;
            label4.Text = "0.5 GB";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Dock = System.Windows.Forms.DockStyle.Left;
            label5.Font = new Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
            label5.Location = new Point(10, 15);
            label5.Name = "label5";
            label5.Size = new Size(82, 15);
            label5.TabIndex = 5;
            label5.Text = "Storage Limit";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Dock = System.Windows.Forms.DockStyle.Right;
            label6.Location = new Point(244, 15);
            label6.Name = "label6";
            label6.Size = new Size(36, 15);
            label6.TabIndex = 6;
            label6.Text = "/2 GB";
            // 
            // panel4
            // 
            panel4.Controls.Add(progressBar1);
            panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel4.Location = new Point(10, 35);
            panel4.Name = "panel4";
            panel4.Size = new Size(270, 5);
            panel4.TabIndex = 6;
            // 
            // progressBar1
            // 
            progressBar1.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBar1.Location = new Point(0, 0);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(270, 5);
            progressBar1.TabIndex = 9;
            // 
            // panel5
            // 
            panel5.Controls.Add(label7);
            panel5.Controls.Add(label8);
            panel5.Controls.Add(label9);
            panel5.Controls.Add(panel6);
            panel5.Dock = System.Windows.Forms.DockStyle.Top;
            panel5.Location = new Point(0, 130);
            panel5.Name = "panel5";
            panel5.Padding = new System.Windows.Forms.Padding(10, 15, 10, 0);
            panel5.Size = new Size(290, 40);
            panel5.TabIndex = 6;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Dock = System.Windows.Forms.DockStyle.Right;
            label7.Font = new Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
            label7.Location = new Point(200, 15);
            label7.Name = "label7";
            label7.Size = new Size(44, 15);
            label7.TabIndex = 7;
            label7.Text = "0.5 GB";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Dock = System.Windows.Forms.DockStyle.Left;
            label8.Font = new Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
            label8.Location = new Point(10, 15);
            label8.Name = "label8";
            label8.Size = new Size(108, 15);
            label8.TabIndex = 5;
            label8.Text = "Shielded File Limit";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Dock = System.Windows.Forms.DockStyle.Right;
            label9.Location = new Point(244, 15);
            label9.Name = "label9";
            label9.Size = new Size(36, 15);
            label9.TabIndex = 6;
            label9.Text = "/2 GB";
            // 
            // panel6
            // 
            panel6.Controls.Add(progressBar2);
            panel6.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel6.Location = new Point(10, 35);
            panel6.Name = "panel6";
            panel6.Size = new Size(270, 5);
            panel6.TabIndex = 6;
            // 
            // progressBar2
            // 
            progressBar2.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBar2.Location = new Point(0, 0);
            progressBar2.Name = "progressBar2";
            progressBar2.Size = new Size(270, 5);
            progressBar2.TabIndex = 9;
            // 
            // nameThumbnail
            // 
            nameThumbnail.BackColor = Color.White;
            nameThumbnail.Controls.Add(label1);
            nameThumbnail.Location = new Point(10, 180);
            nameThumbnail.Margin = new System.Windows.Forms.Padding(0);
            nameThumbnail.Name = "nameThumbnail";
            nameThumbnail.Size = new Size(25, 25);
            nameThumbnail.TabIndex = 7;
            nameThumbnail.Paint += nameThumbnail_Paint;
            // 
            // label1
            // 
            label1.Dock = System.Windows.Forms.DockStyle.Fill;
            label1.Font = new Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, GraphicsUnit.Point);
            label1.Location = new Point(0, 0);
            label1.Margin = new System.Windows.Forms.Padding(0);
            label1.Name = "label1";
            label1.Size = new Size(25, 25);
            label1.TabIndex = 0;
            label1.Text = "FK";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button1
            // 
            button1.FlatAppearance.BorderSize = 0;
            button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button1.Image = Resources.powerbutton;
            button1.Location = new Point(247, 181);
            button1.Name = "button1";
            button1.Size = new Size(28, 23);
            button1.TabIndex = 8;
            button1.UseVisualStyleBackColor = true;
            // 
            // btn_Settings
            // 
            btn_Settings.FlatAppearance.BorderSize = 0;
            btn_Settings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btn_Settings.Image = Resources.gear;
            btn_Settings.Location = new Point(216, 182);
            btn_Settings.Name = "btn_Settings";
            btn_Settings.Size = new Size(28, 23);
            btn_Settings.TabIndex = 9;
            btn_Settings.UseVisualStyleBackColor = true;
            btn_Settings.Click += btn_Settings_Click;
            // 
            // MainWindow
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new Size(350, 293);
            Controls.Add(btn_Settings);
            Controls.Add(button1);
            Controls.Add(nameThumbnail);
            Controls.Add(panel5);
            Controls.Add(panel3);
            Controls.Add(panel2);
            Controls.Add(panel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "MainWindow";
            Text = "bridaRex Anti-Ransomware";
            Load += MainWindow_Load;
            Shown += MainWindow_Shown;
            mn_notifyMenue.ResumeLayout(false);
            mn_notifyMenue.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel8.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel7.ResumeLayout(false);
            panel9.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            panel4.ResumeLayout(false);
            panel5.ResumeLayout(false);
            panel5.PerformLayout();
            panel6.ResumeLayout(false);
            nameThumbnail.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion
        /// <summary>
        /// The window starts minimized and hidden, so only the tray icon shows until "Show main
        /// window" is chosen.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // InitializeComponent has to run first because it creates every control and the tray
            // icon that these settings and the handlers below depend on.
            WindowState = FormWindowState.Minimized;
            Visible = false;
        }

        private void mn_showProgress_Click(object sender, EventArgs e)
        {
        }

        private void nm_ShowWindow_Click(object sender, EventArgs e)
        {
            // Both the constructor and btn_Close leave the form minimized, so the state must be
            // reset to Normal; calling Show alone would bring back a minimized window.
            WindowState = FormWindowState.Normal;
            Show();
        }
        /// <summary>
        /// Closing only hides the window and cancels the close, so the form, tray icon and progress
        /// window stay alive. Exiting goes through the tray menu's Exit item.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();

            e.Cancel = true;
        }

        internal void SetProgress(string filePath, SyncStateType state, int percent)
        {
        }   

        private void showProtectionWindowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so it is disposed as soon as the user closes it.
            using (Frm_ProtectionManager frm_ProtectionManager = new Frm_ProtectionManager())
            {
                // Unlike the settings dialog, this one is opened without an owner, so it does not
                // depend on the main window being visible.
                frm_ProtectionManager.ShowDialog();
            }
        }

        /// <summary>
        /// Each corner arc uses a 50x50 rectangle on a 25x25 panel, so for this size the right and
        /// bottom rectangles start at 25 - 50 = -25. The region is rebuilt on every paint.
        /// </summary>
        private void nameThumbnail_Paint(object sender, PaintEventArgs e)
        {
            using (System.Drawing.Drawing2D.GraphicsPath objGP = new System.Drawing.Drawing2D.GraphicsPath())
            {
                // The arcs are added clockwise from the top-left corner: 180 to 270 degrees, then
                // 270, 0 and 90. CloseAllFigures joins the end of the last arc back to the start
                // of the first. For the first rectangle the arc centre is (25, 25) with radius 25,
                // and it runs from (0, 25) to (25, 0).
                objGP.AddArc(new System.Drawing.Rectangle(0, 0, 50, 50), 180, 90);
                objGP.AddArc(new System.Drawing.Rectangle(nameThumbnail.Width - 50, 0, 50, 50), 270, 90);
                objGP.AddArc(new System.Drawing.Rectangle(nameThumbnail.Width - 50, nameThumbnail.Height - 50, 50, 50), 0, 90);
                objGP.AddArc(new System.Drawing.Rectangle(0, nameThumbnail.Height - 50, 50, 50), 90, 90);
                objGP.CloseAllFigures();
                // Assigning Region limits both drawing and mouse hits to the path, so the label
                // inside is clipped to the same shape.
                nameThumbnail.Region = new System.Drawing.Region(objGP);
            }
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {

        }

        private void MainWindow_Shown(object sender, EventArgs e)
        {
            // Places the window 50 px in from the right and bottom of the primary screen. For a
            // 1920x1080 screen and this 350x293 borderless form: Left = 1920 - 350 - 50 = 1520,
            // Top = 1080 - 293 - 50 = 737.
            Left = Screen.PrimaryScreen.Bounds.Width - Width - 50;
            // Screen.Bounds covers the whole primary screen, taskbar included, so the 50 px margin
            // is measured from the screen edge and not from the working area.
            Top = Screen.PrimaryScreen.Bounds.Height - Height - 50;
            // Application.Run shows the form; hiding it here leaves only the tray icon.
            Hide();
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Minimizes instead of closing, so the form is never torn down from here.
        /// </summary>
        private void btn_Close_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Hash check, download, upload and restore start the progress window. Schema fetch,
        /// completion and failure stop it. Any other state is ignored.
        /// </summary>
        internal void SetProgress(SetProgressRequest progress)
        {
            // BeginInvoke queues the call on the UI thread and returns immediately, so the caller
            // never waits for the progress window. The request object is read later, when the
            // queued call runs.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetProgress(progress)));
                return;
            }

            // The values are always applied before Start or Stop, so the window shows the latest
            // file and state. For example, SyncUploading runs SetValue and then Start, while
            // SyncCompleted runs SetValue and then Stop on the same window.
            switch (progress.SyncState)
            {
                case SyncStateType.SyncHashCheck:
                case SyncStateType.SyncDownloading:
                case SyncStateType.SyncUploading:
                case SyncStateType.SyncRestoring:
                    this.progressWindow.SetValue(progress);
                    this.progressWindow.Start();
                    break;
                case SyncStateType.SyncGettingFileSchema:
                case SyncStateType.SyncCompleted:
                case SyncStateType.SyncFailed:
                    this.progressWindow.SetValue(progress);
                    this.progressWindow.Stop();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This is the only path shown that ends the application, and it runs only after the user
        /// answers Yes.
        /// </summary>
        private void mn_Exit_Click(object sender, EventArgs e)
        {
            // ExitThread ends this thread's message loop. Answering No, or dismissing the box
            // without Yes, leaves the tray icon and the form running.
            if (DialogResult.Yes == MessageBox.Show("Are you sure you want to exit?", "bridaRex Anti-Ransomware", MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                System.Windows.Forms.Application.ExitThread();
        }

        private void btn_Settings_Click(object sender, EventArgs e)
        {
            // Shared by the gear button and the tray Settings item. Passing this as owner keeps
            // the dialog tied to the main form even when that form is hidden.
            using (Frm_SettingsWindow sw = new Frm_SettingsWindow())
            {
                sw.ShowDialog(this);
            }
        }

        internal void SendNotification(SetNotificationRequest notificationRequest)
        {
            if (InvokeRequired)
            {
                // Like SetProgress, this queues the call without waiting, so the caller gets no
                // result or exception from NotificationManager.
                BeginInvoke(new Action(() => SendNotification(notificationRequest)));
                return;
            }

            NotificationManager.SendNotification(notificationRequest);
        }

        /// <summary>
        /// Success stays false unless the user confirms, so closing the dialog any other way
        /// declines the removal. The call blocks until the modal window closes.
        /// </summary>
        internal ShieldResponse UnshieldConfirmation(ShieldRequest request)
        {
            // Invoke is synchronous, unlike the BeginInvoke used above, because the caller needs
            // the ShieldResponse back. The calling thread therefore waits until the user closes
            // the dialog on the UI thread.
            if (InvokeRequired)
                return (ShieldResponse)Invoke(new Func<ShieldResponse>(() => UnshieldConfirmation(request)));

            ShieldResponse response = new ShieldResponse();
            // Only the last path segment is shown, taken from Path.GetFileName. For example, a
            // Path of C:\docs\a.txt puts "a.txt" at the start of the message, and a null Path
            // gives null, so the message begins with the fixed text.
            string message = Path.GetFileName(request.Path) + " isimli dosyanız sunucumuzdan kaldırılacaktır.Onaylıyor musunuz?";
            using (UnshieldConfirmationWindow unshieldConfirmationWindow = new UnshieldConfirmationWindow(message))
            {
                // ShowDialog has no owner here, so the confirmation window is not parented to this
                // form, which is usually hidden.
                unshieldConfirmationWindow.ShowDialog();
                if (unshieldConfirmationWindow.IsConfirmed)
                    response.Success = true;
            }
               
            return response;

        }
    }
}
