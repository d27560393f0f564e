using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using Telritor.Helpers;

namespace Telritor.InstallerWrapper
{
    public partial class frmError : Form
    {
        /// <summary>
        /// When false, closing the form ends the whole process through frmError_FormClosed; when
        /// true, the close returns control to whoever showed the form.
        /// </summary>
        private bool mIsClosedByApplication = false;

        /// <summary>
        /// frmError form contructor,Get instance of frmError form.
        /// </summary>
        public frmError(bool isSupportedOperatingSystem = true)
        {
            InitializeComponent();
            this.SizeChanged += new System.EventHandler(this.frmError_SizeChanged);
            this.Load += new EventHandler(frmError_Load);
            if (isSupportedOperatingSystem)
            {
                // Started once the window exists, so the worker's Invoke calls have a handle to
                // reach the form through.
                this.Load += (sender, e) => StartBackgroundWorkerJob();
            }

            if (!isSupportedOperatingSystem)
            {
                downloadPictureBox.Visible = false;
                installPictureBox.Visible = false;
                errorPictureBox.Visible = false;
                restartRequiredPictureBox.Visible = false;
                errorScreenForNotSupportVersion.Visible = true;
                lnkDownload.Visible = false;
                // Switching from Marquee to Blocks stops the animation on the notice screen.
                progressBar1.Style = ProgressBarStyle.Blocks;
                Point btnCloseLocation = btnClose.Location;
                // Centres the lone Close button at x = 310 and lifts it 5 pixels, for example from
                // y 381 to 376.
                btnClose.Location = new Point(310, btnCloseLocation.Y - 5);
                btnClose.Visible = true;
                lblCurrentStatusMessage.Visible = false;
                progressBar1.Visible = false;
            }

            this.FormClosed += new FormClosedEventHandler(frmError_FormClosed);

            // Removing the handler before adding it keeps this form subscribed at most once to the
            // static event.
            InstallerWrapperHelper.DownloadingCompleted -= DownloadingCompletedAction;
            InstallerWrapperHelper.DownloadingCompleted += DownloadingCompletedAction;
            
        }

        /// <summary>
        /// Frm the error_ form closed.
        /// if form is cloesed by using alt + F4 keys, then form should be quit means, 
        /// applicagtion should be closed(using envirnment.exit).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.FormClosedEventArgs"/> instance containing the event data.</param>
        private void frmError_FormClosed(object sender, FormClosedEventArgs e)
        {
            InstallerWrapperHelper.DownloadingCompleted -= DownloadingCompletedAction;
            // Only closes not flagged by the application end the process, so the title-bar close
            // button and Alt+F4 also quit.
            if (!mIsClosedByApplication)
            {
                // Environment.Exit ends the process with exit code 0, even if other threads are
                // still running.
                Environment.Exit(0); // application should be quit.
            }
        }


        private void frmError_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// frmError form size can't be changed by maximize button means,
        /// we need to revert back to normal screen size.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void frmError_SizeChanged(object sender, System.EventArgs e)
        {
            // The maximize box is hidden, but a maximize can still arrive some other way, so it is
            // reverted to normal.
            if (this.WindowState == FormWindowState.Maximized)
                this.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// lnkDownload(download link text) display in frmError form,
        ///  for open a link(Eg:.Net download link to install.Net framework).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.LinkLabelLinkClickedEventArgs"/> instance containing the event data.</param>
        private void lnkDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the manual download page through the shell, which normally means the default
            // browser.
            Process.Start("http://www.microsoft.com/en-in/download/details.aspx?id=30653");
        }

        /// <summary>
        /// btnCloseClick form closed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // The flag is false, so FormClosed exits the application.
            mIsClosedByApplication = false;
            this.Invoke((System.Action)(() =>
            {
                this.Close();
            }));
        }

        private void btnRetry_Click(object sender, EventArgs e)
        {
            // The flag is true so the form closes without exiting, leaving the retry to the code
            // that showed it.
            mIsClosedByApplication = true;
            this.Invoke((System.Action)(() =>
            {
                this.Close();
            }));

        }

        private void btnRestart_Click(object sender, EventArgs e)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo = new ProcessStartInfo()
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = true,
                    WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System),
                    FileName = "shutdown",
                    Arguments = "/r /t 0"
                };
                // A failure to start shutdown is only logged, and the form stays open.
                proc.Start();
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception btnRestart_Click : " + ex, "");
            }

        }

        private void btnRestartLater_Click(object sender, EventArgs e)
        {
            // Restarting later exits the application in the same way as Close.
            mIsClosedByApplication = false;
            this.Invoke((System.Action)(() =>
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Download and install .Net
        /// </summary>
        void StartBackgroundWorkerJob()
        {
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// update the form after the .Net download is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadingCompletedAction(object sender, EventArgs e)
        {
            try
            {
                // This is raised from the download code's thread. If Invoke throws, for example
                // because the form is already disposed, the status update is skipped.
                this.Invoke(new System.Action(() =>
                {
                    downloadPictureBox.Visible = false;
                    installPictureBox.Visible = true;
                    errorPictureBox.Visible = false;
                    restartRequiredPictureBox.Visible = false;
                    lblCurrentStatusMessage.Text = "Installing...";
                }));
            }
            catch
            { }
        }

        /// <summary>
        /// Backgroud worker thread helps to 
        /// download and install .Net in back ground
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                bool isSuccessButRestartRequired = false;
                bool isSuccess = InstallerWrapperHelper.DownloadAndInstallFramework(ref isSuccessButRestartRequired);
                if (!isSuccess || isSuccessButRestartRequired)
                {
                    // A pending restart counts as an error here too, so the caller sees the flag
                    // even though the install succeeded.
                    InstallerWrapperHelper.IsErrorInDownloadingAndInstallingDotnet = true;
                    System.Action updateInProgressViewOnError = new System.Action(() =>
                    {
                        downloadPictureBox.Visible = false;
                        // Switching to Blocks stops the marquee animation once the work has
                        // finished.
                        progressBar1.Style = ProgressBarStyle.Blocks;
                        lblCurrentStatusMessage.Visible = false;
                        if (isSuccessButRestartRequired)
                        {
                            installPictureBox.Visible = false;
                            errorPictureBox.Visible = false;
                            restartRequiredPictureBox.Visible = true;
                            btnRetry.Visible = false;
                            btnRestart.Visible = true;
                            btnRestartLater.Visible = true;
                        }
                        else
                        {
                            btnClose.Visible = true;
                            btnRetry.Visible = true;
                            btnRestart.Visible = false;
                            btnRestartLater.Visible = false;
                            installPictureBox.Visible = false;
                            errorPictureBox.Visible = true;
                            restartRequiredPictureBox.Visible = false;
                            // Reparenting onto the picture box lets the transparent background
                            // show the error image. The link keeps its position (45, 62)
                            // because the picture box sits at (0, 0).
                            lnkDownload.Parent = errorPictureBox;
                            lnkDownload.BackColor = Color.Transparent;
                            lnkDownload.Visible = true;
                            errorPictureBox.Select();
                        }
                    });
                    // DoWork runs on a worker thread, so control changes must be marshalled to the
                    // UI thread.
                    this.Invoke(updateInProgressViewOnError);
                }
                else
                {
                    // Set before Close so FormClosed does not exit the process after a successful
                    // install.
                    mIsClosedByApplication = true;
                    InstallerWrapperHelper.IsErrorInDownloadingAndInstallingDotnet = false;
                    System.Action updateInProgressViewOnSuccess = new System.Action(() =>
                    {
                        this.Close();
                    });
                    this.Invoke(updateInProgressViewOnSuccess);
                }
            }
            catch (Exception ex)
            {
                // If the helper throws, neither view update runs and the form stays on its
                // progress view.
                InstallerLog.WriteToLogFile("Exception backgroundWorker1_DoWork : " + ex, "");
            }
        }
    }
}
