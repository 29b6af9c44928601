namespace ZenviNia.Forms
{
    partial class requestLicense
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(requestLicense));
            this.LicenseTextBox = new System.Windows.Forms.TextBox();
            this.copyButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.activateButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.downloadButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LicenseTextBox
            // 
            this.LicenseTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LicenseTextBox.Location = new System.Drawing.Point(13, 94);
            this.LicenseTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.LicenseTextBox.Multiline = true;
            this.LicenseTextBox.Name = "txtBox";
            this.LicenseTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.LicenseTextBox.Size = new System.Drawing.Size(1052, 489);
            this.LicenseTextBox.TabIndex = 1;
            // 
            // copyButton
            // 
            this.copyButton.Location = new System.Drawing.Point(4, 15);
            this.copyButton.Margin = new System.Windows.Forms.Padding(4);
            this.copyButton.Name = "copyButton";
            this.copyButton.Size = new System.Drawing.Size(356, 33);
            this.copyButton.TabIndex = 2;
            this.copyButton.Text = "2. Click here to copy information to the clipboard";
            this.copyButton.UseVisualStyleBackColor = true;
            this.copyButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(601, 15);
            this.okButton.Margin = new System.Windows.Forms.Padding(4);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(228, 33);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "3. Request License";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.copyButton_Click);
            // 
            // activateButton
            // 
            this.activateButton.Location = new System.Drawing.Point(837, 15);
            this.activateButton.Margin = new System.Windows.Forms.Padding(4);
            this.activateButton.Name = "activateButton";
            this.activateButton.Size = new System.Drawing.Size(197, 33);
            this.activateButton.TabIndex = 5;
            this.activateButton.Text = "6. Activate";
            this.activateButton.UseVisualStyleBackColor = true;
            this.activateButton.Click += new System.EventHandler(this.activateButton_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 63);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(798, 17);
            this.label1.TabIndex = 7;
            this.label1.Text = "1.   Select the email below and paste into an email using the \'Paste\' command (Ctr" +
    "l-V)";
            // 
            // downloadButton
            // 
            this.downloadButton.Location = new System.Drawing.Point(368, 15);
            this.downloadButton.Margin = new System.Windows.Forms.Padding(4);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(225, 33);
            this.downloadButton.TabIndex = 8;
            this.downloadButton.Text = "5. Attach downloaded license";
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new System.EventHandler(this.visitWebsiteButton_Click);
            // 
            // requestLicense
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1078, 597);
            this.Controls.Add(this.downloadButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.activateButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.copyButton);
            this.Controls.Add(this.LicenseTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "requestLicense";
            this.Text = "gg productivity utility activation";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        internal System.Windows.Forms.TextBox LicenseTextBox;
        private System.Windows.Forms.Button copyButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button activateButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button downloadButton;
    }
    #endregion
}
