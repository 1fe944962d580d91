namespace DiagnosticGui
{
    partial class DiagGui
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

        private void InitializeComponent()
        {
            this.AutoRepairGroupBox = new System.Windows.Forms.GroupBox();
            this.ExempleLabel = new System.Windows.Forms.Label();
            this.ActionRepairDescription = new System.Windows.Forms.Label();
            this.ValidateFormButton = new System.Windows.Forms.Button();
            this.passwordBox = new System.Windows.Forms.TextBox();
            this.FirstTextBox = new System.Windows.Forms.TextBox();
            this.UserNameBox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.ProxyUserNameLabel = new System.Windows.Forms.Label();
            this.FirstLabel = new System.Windows.Forms.Label();
            this.StartDiagnosticButton = new System.Windows.Forms.Button();
            this.SendDiagnosticButton = new System.Windows.Forms.Button();
            this.IntroductionLabel = new System.Windows.Forms.Label();
            this.DiagResultTestContainer = new System.Windows.Forms.ListView();
            this.DiagnosticStepColumn = new System.Windows.Forms.ColumnHeader();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.RestartServiceButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.AutoRepairGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // AutoRepairGroupBox
            // 
            this.AutoRepairGroupBox.Controls.Add(this.ExempleLabel);
            this.AutoRepairGroupBox.Controls.Add(this.ActionRepairDescription);
            this.AutoRepairGroupBox.Controls.Add(this.ValidateFormButton);
            this.AutoRepairGroupBox.Controls.Add(this.passwordBox);
            this.AutoRepairGroupBox.Controls.Add(this.FirstTextBox);
            this.AutoRepairGroupBox.Controls.Add(this.UserNameBox);
            this.AutoRepairGroupBox.Controls.Add(this.PasswordLabel);
            this.AutoRepairGroupBox.Controls.Add(this.ProxyUserNameLabel);
            this.AutoRepairGroupBox.Controls.Add(this.FirstLabel);
            this.AutoRepairGroupBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.AutoRepairGroupBox.Location = new System.Drawing.Point(515, 46);
            this.AutoRepairGroupBox.Name = "AutoRepairGroupBox";
            this.AutoRepairGroupBox.Size = new System.Drawing.Size(250, 285);
            this.AutoRepairGroupBox.TabIndex = 0;
            this.AutoRepairGroupBox.TabStop = false;
            this.AutoRepairGroupBox.Text = "Auto Resolution Panel";
            this.AutoRepairGroupBox.Enter += new System.EventHandler(this.AutoRepairGroupBox_Enter);
            // 
            // ExempleLabel
            // 
            this.ExempleLabel.AutoSize = true;
            this.ExempleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ExempleLabel.Location = new System.Drawing.Point(18, 145);
            this.ExempleLabel.Name = "ExempleLabel";
            this.ExempleLabel.Size = new System.Drawing.Size(35, 13);
            this.ExempleLabel.TabIndex = 7;
            this.ExempleLabel.Text = "label2";
            // 
            // ActionRepairDescription
            // 
            this.ActionRepairDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ActionRepairDescription.Location = new System.Drawing.Point(18, 32);
            this.ActionRepairDescription.Name = "ActionRepairDescription";
            this.ActionRepairDescription.Size = new System.Drawing.Size(215, 77);
            this.ActionRepairDescription.TabIndex = 6;
            this.ActionRepairDescription.Text = "label4";
            // 
            // ValidateFormButton
            // 
            this.ValidateFormButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ValidateFormButton.Location = new System.Drawing.Point(52, 251);
            this.ValidateFormButton.Name = "ValidateFormButton";
            this.ValidateFormButton.Size = new System.Drawing.Size(143, 28);
            this.ValidateFormButton.TabIndex = 3;
            this.ValidateFormButton.Text = "Validate";
            this.ValidateFormButton.UseVisualStyleBackColor = true;
            this.ValidateFormButton.Click += new System.EventHandler(this.ValidateFormButton_Click);
            // 
            // passwordBox
            // 
            this.passwordBox.Location = new System.Drawing.Point(18, 229);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.Size = new System.Drawing.Size(215, 20);
            this.passwordBox.TabIndex = 5;
            // 
            // FirstTextBox
            // 
            this.FirstTextBox.Location = new System.Drawing.Point(18, 125);
            this.FirstTextBox.Name = "FirstTextBox";
            this.FirstTextBox.Size = new System.Drawing.Size(215, 20);
            this.FirstTextBox.TabIndex = 4;
            // 
            // UserNameBox
            // 
            this.UserNameBox.Location = new System.Drawing.Point(18, 177);
            this.UserNameBox.Name = "UserNameBox";
            this.UserNameBox.Size = new System.Drawing.Size(215, 20);
            this.UserNameBox.TabIndex = 3;
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Location = new System.Drawing.Point(15, 213);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(96, 13);
            this.PasswordLabel.TabIndex = 2;
            this.PasswordLabel.Text = "Proxy Password";
            // 
            // ProxyUserNameLabel
            // 
            this.ProxyUserNameLabel.AutoSize = true;
            this.ProxyUserNameLabel.Location = new System.Drawing.Point(15, 161);
            this.ProxyUserNameLabel.Name = "ProxyUserNameLabel";
            this.ProxyUserNameLabel.Size = new System.Drawing.Size(104, 13);
            this.ProxyUserNameLabel.TabIndex = 1;
            this.ProxyUserNameLabel.Text = "Proxy User Name";
            // 
            // FirstLabel
            // 
            this.FirstLabel.AutoSize = true;
            this.FirstLabel.Location = new System.Drawing.Point(15, 109);
            this.FirstLabel.Name = "FirstLabel";
            this.FirstLabel.Size = new System.Drawing.Size(54, 13);
            this.FirstLabel.TabIndex = 0;
            this.FirstLabel.Text = "ProxyUrl";
            // 
            // StartDiagnosticButton
            // 
            this.StartDiagnosticButton.Location = new System.Drawing.Point(15, 339);
            this.StartDiagnosticButton.Name = "StartDiagnosticButton";
            this.StartDiagnosticButton.Size = new System.Drawing.Size(142, 28);
            this.StartDiagnosticButton.TabIndex = 1;
            this.StartDiagnosticButton.Text = "Start Agent Diagnostic";
            this.StartDiagnosticButton.UseVisualStyleBackColor = true;
            this.StartDiagnosticButton.Click += new System.EventHandler(this.StartDiagnosticButton_Click);
            // 
            // SendDiagnosticButton
            // 
            this.SendDiagnosticButton.Location = new System.Drawing.Point(163, 339);
            this.SendDiagnosticButton.Name = "SendDiagnosticButton";
            this.SendDiagnosticButton.Size = new System.Drawing.Size(159, 28);
            this.SendDiagnosticButton.TabIndex = 2;
            this.SendDiagnosticButton.Text = "Extract Diagnostic File";
            this.SendDiagnosticButton.UseVisualStyleBackColor = true;
            this.SendDiagnosticButton.Click += new System.EventHandler(this.SendDiagnosticButton_Click);
            // 
            // IntroductionLabel
            // 
            this.IntroductionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.IntroductionLabel.Location = new System.Drawing.Point(12, 9);
            this.IntroductionLabel.Name = "IntroductionLabel";
            this.IntroductionLabel.Size = new System.Drawing.Size(753, 34);
            this.IntroductionLabel.TabIndex = 4;
            this.IntroductionLabel.Text = "This tool is designed to help solving problems with the device agent. Please extract the diagnostic result and send it to the appropriate support address if the problem persists ";
            // 
            // DiagResultTestContainer
            // 
            this.DiagResultTestContainer.Alignment = System.Windows.Forms.ListViewAlignment.Left;
            this.DiagResultTestContainer.AutoArrange = false;
            this.DiagResultTestContainer.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DiagnosticStepColumn});
            this.DiagResultTestContainer.Location = new System.Drawing.Point(15, 46);
            this.DiagResultTestContainer.MultiSelect = false;
            this.DiagResultTestContainer.Name = "DiagResultTestContainer";
            this.DiagResultTestContainer.ShowGroups = false;
            this.DiagResultTestContainer.Size = new System.Drawing.Size(494, 285);
            this.DiagResultTestContainer.TabIndex = 5;
            this.DiagResultTestContainer.UseCompatibleStateImageBehavior = false;
            // 
            // DiagnosticStepColumn
            // 
            this.DiagnosticStepColumn.Text = "Diagnostic Step";
            this.DiagnosticStepColumn.Width = 1000;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // RestartServiceButton
            // 
            this.RestartServiceButton.Location = new System.Drawing.Point(328, 339);
            this.RestartServiceButton.Name = "RestartServiceButton";
            this.RestartServiceButton.Size = new System.Drawing.Size(181, 28);
            this.RestartServiceButton.TabIndex = 6;
            this.RestartServiceButton.Text = "Restart Agent Service";
            this.RestartServiceButton.UseVisualStyleBackColor = true;
            this.RestartServiceButton.Click += new System.EventHandler(this.RestartServiceButton_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(623, 344);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(125, 23);
            this.progressBar.TabIndex = 9;
            // 
            // DiagGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(782, 379);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.RestartServiceButton);
            this.Controls.Add(this.DiagResultTestContainer);
            this.Controls.Add(this.IntroductionLabel);
            this.Controls.Add(this.SendDiagnosticButton);
            this.Controls.Add(this.StartDiagnosticButton);
            this.Controls.Add(this.AutoRepairGroupBox);
            this.Name = "DiagGui";
            this.Text = "Agent Diagnostic Tool";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DiagGui_FormClosed);
            this.AutoRepairGroupBox.ResumeLayout(false);
            this.AutoRepairGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox AutoRepairGroupBox;
        private System.Windows.Forms.Button ValidateFormButton;
        private System.Windows.Forms.TextBox passwordBox;
        private System.Windows.Forms.TextBox FirstTextBox;
        private System.Windows.Forms.TextBox UserNameBox;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.Label ProxyUserNameLabel;
        private System.Windows.Forms.Label FirstLabel;
        private System.Windows.Forms.Button StartDiagnosticButton;
        private System.Windows.Forms.Button SendDiagnosticButton;
        private System.Windows.Forms.Label ActionRepairDescription;
        private System.Windows.Forms.Label IntroductionLabel;
        private System.Windows.Forms.ListView DiagResultTestContainer;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.ColumnHeader DiagnosticStepColumn;
        private System.Windows.Forms.Label ExempleLabel;
        private System.Windows.Forms.Button RestartServiceButton;
        private System.Windows.Forms.ProgressBar progressBar;
    }
}
