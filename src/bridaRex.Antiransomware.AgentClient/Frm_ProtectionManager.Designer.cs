namespace bridaRex.Antiransomware.AgentClient
{
    partial class Frm_ProtectionManager
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.BtnStartHardening = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lbl_SubMessage = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.lblindex = new System.Windows.Forms.Label();
            this.lblCount = new System.Windows.Forms.Label();
            this.lblMainStatus = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btn_ImportRules = new System.Windows.Forms.Button();
            this.btn_StartSurvey = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Severity = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Category = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RuleName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CurrentValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RecommandedValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Update = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.BtnStartHardening);
            this.panel1.Controls.Add(this.panel4);
            this.panel1.Controls.Add(this.btn_ImportRules);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 386);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(949, 64);
            this.panel1.TabIndex = 0;
            // 
            // BtnStartHardening
            // 
            this.BtnStartHardening.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BtnStartHardening.BackColor = System.Drawing.Color.Black;
            this.BtnStartHardening.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnStartHardening.ForeColor = System.Drawing.Color.White;
            this.BtnStartHardening.Location = new System.Drawing.Point(791, 6);
            this.BtnStartHardening.Name = "BtnStartHardening";
            this.BtnStartHardening.Size = new System.Drawing.Size(146, 23);
            this.BtnStartHardening.TabIndex = 0;
            this.BtnStartHardening.Text = "Start Hardening";
            this.BtnStartHardening.UseVisualStyleBackColor = false;
            this.BtnStartHardening.Click += new System.EventHandler(this.BtnStartHardening_Click);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.lbl_SubMessage);
            this.panel4.Controls.Add(this.panel6);
            this.panel4.Controls.Add(this.lblMainStatus);
            this.panel4.Controls.Add(this.panel5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(544, 64);
            this.panel4.TabIndex = 2;
            // 
            // lbl_SubMessage
            // 
            this.lbl_SubMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbl_SubMessage.Location = new System.Drawing.Point(0, 20);
            this.lbl_SubMessage.Name = "lbl_SubMessage";
            this.lbl_SubMessage.Size = new System.Drawing.Size(401, 20);
            this.lbl_SubMessage.TabIndex = 1;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.lblindex);
            this.panel6.Controls.Add(this.lblCount);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel6.Location = new System.Drawing.Point(401, 20);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(143, 18);
            this.panel6.TabIndex = 0;
            // 
            // lblindex
            // 
            this.lblindex.AutoSize = true;
            this.lblindex.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblindex.Location = new System.Drawing.Point(143, 0);
            this.lblindex.Name = "lblindex";
            this.lblindex.Size = new System.Drawing.Size(0, 15);
            this.lblindex.TabIndex = 1;
            this.lblindex.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lblCount
            // 
            this.lblCount.AutoSize = true;
            this.lblCount.Dock = System.Windows.Forms.DockStyle.Right;
            this.lblCount.Location = new System.Drawing.Point(143, 0);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(0, 15);
            this.lblCount.TabIndex = 0;
            this.lblCount.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // lblMainStatus
            // 
            this.lblMainStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblMainStatus.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblMainStatus.Location = new System.Drawing.Point(0, 0);
            this.lblMainStatus.Name = "lblMainStatus";
            this.lblMainStatus.Size = new System.Drawing.Size(544, 20);
            this.lblMainStatus.TabIndex = 0;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.progressBar1);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 38);
            this.panel5.Name = "panel5";
            this.panel5.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            this.panel5.Size = new System.Drawing.Size(544, 26);
            this.panel5.TabIndex = 3;
            // 
            // progressBar1
            // 
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.progressBar1.Location = new System.Drawing.Point(10, 10);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(524, 5);
            this.progressBar1.TabIndex = 2;
            // 
            // btn_ImportRules
            // 
            this.btn_ImportRules.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_ImportRules.BackColor = System.Drawing.Color.Black;
            this.btn_ImportRules.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_ImportRules.ForeColor = System.Drawing.Color.White;
            this.btn_ImportRules.Location = new System.Drawing.Point(791, 35);
            this.btn_ImportRules.Name = "btn_ImportRules";
            this.btn_ImportRules.Size = new System.Drawing.Size(146, 23);
            this.btn_ImportRules.TabIndex = 1;
            this.btn_ImportRules.Text = "Import Policies";
            this.btn_ImportRules.UseVisualStyleBackColor = false;
            this.btn_ImportRules.Click += new System.EventHandler(this.btn_ImportRules_Click);
            // 
            // btn_StartSurvey
            // 
            this.btn_StartSurvey.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.btn_StartSurvey.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_StartSurvey.ForeColor = System.Drawing.Color.White;
            this.btn_StartSurvey.Location = new System.Drawing.Point(12, 12);
            this.btn_StartSurvey.Name = "btn_StartSurvey";
            this.btn_StartSurvey.Size = new System.Drawing.Size(146, 23);
            this.btn_StartSurvey.TabIndex = 0;
            this.btn_StartSurvey.Text = "Start Survay";
            this.btn_StartSurvey.UseVisualStyleBackColor = false;
            this.btn_StartSurvey.Click += new System.EventHandler(this.btn_StartSurvey_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.dataGridView1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 59);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(949, 327);
            this.panel2.TabIndex = 1;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Severity,
            this.Category,
            this.RuleName,
            this.CurrentValue,
            this.RecommandedValue,
            this.Status,
            this.Update});
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.Height = 25;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(949, 327);
            this.dataGridView1.TabIndex = 0;
            // 
            // Severity
            // 
            this.Severity.HeaderText = "Severity";
            this.Severity.Name = "Severity";
            this.Severity.Width = 55;
            // 
            // Category
            // 
            this.Category.HeaderText = "Category";
            this.Category.Name = "Category";
            // 
            // RuleName
            // 
            this.RuleName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.RuleName.HeaderText = "RuleName";
            this.RuleName.Name = "RuleName";
            // 
            // CurrentValue
            // 
            this.CurrentValue.HeaderText = "Current Value";
            this.CurrentValue.Name = "CurrentValue";
            // 
            // RecommandedValue
            // 
            this.RecommandedValue.HeaderText = "Recommanded Value";
            this.RecommandedValue.Name = "RecommandedValue";
            // 
            // Status
            // 
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.Width = 25;
            // 
            // Update
            // 
            this.Update.HeaderText = "Update";
            this.Update.Name = "Update";
            this.Update.Width = 25;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Controls.Add(this.btn_StartSurvey);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(949, 59);
            this.panel3.TabIndex = 1;
            // 
            // Frm_ProtectionManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(949, 450);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.panel3);
            this.Name = "Frm_ProtectionManager";
            this.Text = "pelveTo ARW System Hardenings";
            this.Load += new System.EventHandler(this.Frm_ProtectionManager_Load);
            this.panel1.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel5.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button BtnStartHardening;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btn_StartSurvey;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button btn_ImportRules;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Label lblMainStatus;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lbl_SubMessage;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Label lblindex;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn Severity;
        private System.Windows.Forms.DataGridViewTextBoxColumn Category;
        private System.Windows.Forms.DataGridViewTextBoxColumn RuleName;
        private System.Windows.Forms.DataGridViewTextBoxColumn CurrentValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn RecommandedValue;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Update;
    }
}
