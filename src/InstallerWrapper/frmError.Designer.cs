namespace Telritor.InstallerWrapper
{
    partial class frmError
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmError));
            this.downloadPictureBox = new System.Windows.Forms.PictureBox();
            this.lnkDownload = new System.Windows.Forms.LinkLabel();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.btnClose = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblCurrentStatusMessage = new System.Windows.Forms.Label();
            this.btnRetry = new System.Windows.Forms.Button();
            this.installPictureBox = new System.Windows.Forms.PictureBox();
            this.errorPictureBox = new System.Windows.Forms.PictureBox();
            this.errorScreenForNotSupportVersion = new System.Windows.Forms.PictureBox();
            this.btnRestart = new System.Windows.Forms.Button();
            this.restartRequiredPictureBox = new System.Windows.Forms.PictureBox();
            this.btnRestartLater = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.downloadPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.installPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorScreenForNotSupportVersion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.restartRequiredPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // downloadPictureBox
            // 
            this.downloadPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("downloadPictureBox.Image")));
            this.downloadPictureBox.Location = new System.Drawing.Point(0, 0);
            this.downloadPictureBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.downloadPictureBox.Name = "downloadPictureBox";
            this.downloadPictureBox.Size = new System.Drawing.Size(689, 365);
            this.downloadPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.downloadPictureBox.TabIndex = 0;
            this.downloadPictureBox.TabStop = false;
            // 
            // lnkDownload
            // 
            this.lnkDownload.ActiveLinkColor = System.Drawing.Color.FromArgb(0, 103, 175);
            this.lnkDownload.DisabledLinkColor = System.Drawing.Color.FromArgb(0, 103, 175);
            this.lnkDownload.ForeColor = System.Drawing.Color.FromArgb(0, 103, 175);
            this.lnkDownload.LinkColor = System.Drawing.Color.FromArgb(0, 103, 175);
            this.lnkDownload.Location = new System.Drawing.Point(45, 62);
            this.lnkDownload.Name = "lnkDownload";
            this.lnkDownload.Size = new System.Drawing.Size(596, 22);
            this.lnkDownload.TabIndex = 6;
            this.lnkDownload.TabStop = true;
            this.lnkDownload.Text = ".NET Framework 4.5";
            this.lnkDownload.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lnkDownload.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkDownload_LinkClicked);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(356, 381);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 7;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Visible = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.FromArgb(204, 204, 204);
            this.progressBar1.ForeColor = System.Drawing.Color.Blue;
            this.progressBar1.Location = new System.Drawing.Point(0, 365);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(689, 10);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 8;
            // 
            // lblCurrentStatusMessage
            // 
            this.lblCurrentStatusMessage.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCurrentStatusMessage.ForeColor = System.Drawing.Color.FromArgb(101, 103, 105);
            this.lblCurrentStatusMessage.Location = new System.Drawing.Point(250, 384);
            this.lblCurrentStatusMessage.Name = "lblCurrentStatusMessage";
            this.lblCurrentStatusMessage.Size = new System.Drawing.Size(190, 18);
            this.lblCurrentStatusMessage.TabIndex = 9;
            this.lblCurrentStatusMessage.Text = "Downloading...";
            this.lblCurrentStatusMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnRetry
            // 
            this.btnRetry.Location = new System.Drawing.Point(257, 381);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.Size = new System.Drawing.Size(75, 23);
            this.btnRetry.TabIndex = 12;
            this.btnRetry.Text = "Retry";
            this.btnRetry.UseVisualStyleBackColor = true;
            this.btnRetry.Visible = false;
            this.btnRetry.Click += new System.EventHandler(this.btnRetry_Click);
            // 
            // installPictureBox
            // 
            this.installPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("installPictureBox.Image")));
            this.installPictureBox.Location = new System.Drawing.Point(0, 0);
            this.installPictureBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.installPictureBox.Name = "installPictureBox";
            this.installPictureBox.Size = new System.Drawing.Size(689, 365);
            this.installPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.installPictureBox.TabIndex = 10;
            this.installPictureBox.TabStop = false;
            this.installPictureBox.Visible = false;
            // 
            // errorPictureBox
            // 
            this.errorPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("errorPictureBox.Image")));
            this.errorPictureBox.Location = new System.Drawing.Point(0, 0);
            this.errorPictureBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.errorPictureBox.Name = "errorPictureBox";
            this.errorPictureBox.Size = new System.Drawing.Size(689, 365);
            this.errorPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.errorPictureBox.TabIndex = 11;
            this.errorPictureBox.TabStop = false;
            this.errorPictureBox.Visible = false;
            // 
            // errorScreenForNotSupportVersion
            // 
            this.errorScreenForNotSupportVersion.Image = ((System.Drawing.Image)(resources.GetObject("errorScreenForNotSupportVersion.Image")));
            this.errorScreenForNotSupportVersion.Location = new System.Drawing.Point(0, 0);
            this.errorScreenForNotSupportVersion.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.errorScreenForNotSupportVersion.Name = "errorScreenForNotSupportVersion";
            this.errorScreenForNotSupportVersion.Size = new System.Drawing.Size(689, 365);
            this.errorScreenForNotSupportVersion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.errorScreenForNotSupportVersion.TabIndex = 11;
            this.errorScreenForNotSupportVersion.TabStop = false;
            this.errorScreenForNotSupportVersion.Visible = false;
            // 
            // btnRestart
            // 
            this.btnRestart.Location = new System.Drawing.Point(230, 381);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(120, 23);
            this.btnRestart.TabIndex = 13;
            this.btnRestart.Text = "Restart now";
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Visible = false;
            this.btnRestart.Click += new System.EventHandler(this.btnRestart_Click);
            // 
            // restartRequiredPictureBox
            // 
            this.restartRequiredPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("restartRequiredPictureBox.Image")));
            this.restartRequiredPictureBox.Location = new System.Drawing.Point(0, 0);
            this.restartRequiredPictureBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.restartRequiredPictureBox.Name = "restartRequiredPictureBox";
            this.restartRequiredPictureBox.Size = new System.Drawing.Size(689, 365);
            this.restartRequiredPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.restartRequiredPictureBox.TabIndex = 14;
            this.restartRequiredPictureBox.TabStop = false;
            this.restartRequiredPictureBox.Visible = false;
            // 
            // btnRestartLater
            // 
            this.btnRestartLater.Location = new System.Drawing.Point(356, 382);
            this.btnRestartLater.Name = "btnRestartLater";
            this.btnRestartLater.Size = new System.Drawing.Size(120, 23);
            this.btnRestartLater.TabIndex = 15;
            this.btnRestartLater.Text = "Restart later";
            this.btnRestartLater.UseVisualStyleBackColor = true;
            this.btnRestartLater.Visible = false;
            this.btnRestartLater.Click += new System.EventHandler(this.btnRestartLater_Click);
            // 
            // frmError
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.ClientSize = new System.Drawing.Size(689, 412);
            this.Controls.Add(this.btnRestartLater);
            this.Controls.Add(this.restartRequiredPictureBox);
            this.Controls.Add(this.btnRestart);
            this.Controls.Add(this.errorScreenForNotSupportVersion);
            this.Controls.Add(this.lnkDownload);
            this.Controls.Add(this.errorPictureBox);
            this.Controls.Add(this.installPictureBox);
            this.Controls.Add(this.lblCurrentStatusMessage);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnRetry);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.downloadPictureBox);
            this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmError";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Installer";
            ((System.ComponentModel.ISupportInitialize)(this.downloadPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.installPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorScreenForNotSupportVersion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.restartRequiredPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.PictureBox downloadPictureBox;
        public System.Windows.Forms.LinkLabel lnkDownload;
        public System.ComponentModel.BackgroundWorker backgroundWorker1;
        public System.Windows.Forms.Button btnClose;
        public System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.Label lblCurrentStatusMessage;
        public System.Windows.Forms.Button btnRetry;
        public System.Windows.Forms.PictureBox installPictureBox;
        public System.Windows.Forms.PictureBox errorPictureBox;
        public System.Windows.Forms.PictureBox errorScreenForNotSupportVersion;
        public System.Windows.Forms.Button btnRestart;
        public System.Windows.Forms.PictureBox restartRequiredPictureBox;
        public System.Windows.Forms.Button btnRestartLater;
    }
}
