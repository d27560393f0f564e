/*
 * Runs a self-hosted Nancy HTTPS server on localhost for the installer, trying each port in
 * InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER in order and keeping the first one that starts.
 * StartNancy hands startup to a background task and returns at once, so success or failure shows
 * up only in InstallerLog. NancyStop stops and releases the host and clears the started flag,
 * which lets a later StartNancy build a fresh host. Dispose releases the host without calling Stop
 * first.
 */
#region Using directives
using Nancy.Hosting.Self;
using System;
using System.Threading;
using System.Threading.Tasks;
using Telritor.Helpers;


#endregion

namespace Telritor.Installer
{
    public class NancyHelper : IDisposable
    {
        #region Private Variables

        private NancyHost mNancyHost;
        /// <summary>
        /// Set before each port attempt and reset in that attempt's catch, so a later NancyStart
        /// returns early once any attempt has succeeded.
        /// </summary>
        private bool mIsNancyStarted = false;
        private bool IsDisposed = false;

        #endregion

        #region Public Functions

        public NancyHelper()
        {
            mNancyHost = null;
            mIsNancyStarted = false;
        }

        public void StartNancy()
        {
            // The task is neither awaited nor kept, so the caller cannot learn when or whether a
            // port was bound.
            Task lStartNancyTask = new Task(StartNancyTaskHandler);
            lStartNancyTask.Start();
        }

        public void NancyStop()
        {
            try
            {
                InstallerLog.WriteToLogFile("Stopping Nancy server", "");
                if (mNancyHost != null)
                {
                    mNancyHost.Stop();
                    InstallerLog.WriteToLogFile("Stopping Nancy server1", "");

                    mNancyHost.Dispose();
                    InstallerLog.WriteToLogFile("Disposing Nancy server", "");
                    // Clearing both fields is what allows NancyStart to create and start a new
                    // host afterwards.
                    mNancyHost = null;
                    mIsNancyStarted = false;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("NancyStop : Exception : " + ex, "");
            }
        }

        #endregion

        #region Private Functions/Methods

        private void StartNancyTaskHandler()
        {
            try
            {
                // A thread's Name can be set only once and pool threads are reused, so the check
                // and the empty catch keep a second assignment from escaping.
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    Thread.CurrentThread.Name = "StartNancyTaskHandler";
                }
            }
            catch { }

            NancyStart();
        }

        private void NancyStart()
        {
            try
            {
                if (mIsNancyStarted)
                {
                    InstallerLog.WriteToLogFile("Nancy Server already started.", "");
                    return;
                }

                InstallerLog.WriteToLogFile("Starting Nancy Server - NancyStart - InstallerHelper", "");
                string lPortNumber = string.Empty;
                // If the first port throws, for example because it is in use, the catch clears the
                // state and the loop tries the next port; if every port fails, mIsNancyStarted
                // ends false.
                for (int i = 0; i < InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER.Length; i++)
                {
                    try
                    {
                        lPortNumber = InstallerConstants.NANCYPORTS_FOR_WIN_INSTALLER[i];
                        mIsNancyStarted = true;
                        string url = "https://localhost:" + lPortNumber + "/";

                        HostConfiguration hostConfigs = new HostConfiguration()
                        {
                            RewriteLocalhost = false,
                            UrlReservations = new UrlReservations()
                            {
                                CreateAutomatically = true,
                            },
                        };
                        // When a host object already exists, nothing new is started, yet the
                        // iteration still logs success and leaves the loop.
                        if (mNancyHost == null)
                        {
                            mNancyHost = new NancyHost(hostConfigs, new Uri(url));
                            mNancyHost.Start();
                        }

                        InstallerLog.WriteToLogFile("Started Nancy Server - On Port : " + lPortNumber + " :: " + (DateTime.Now), "");

                        break;
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("Not able to start Nancy Server - On Port : " + lPortNumber + " Exception : " + ex, "");
                        mIsNancyStarted = false;
                        mNancyHost = null;
                    }
                }

            }
            catch { }
        }

        #endregion

        #region Dispose Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool Disposing)
        {
            if (!IsDisposed)
            {
                // On the finalizer path Disposing is false, so the managed host is left alone
                // because it may already have been finalized.
                if (Disposing)
                {
                    InstallerLog.WriteToLogFile("Disposing In - NancyHelper", "");

                    if (mNancyHost != null)
                    {
                        mNancyHost.Dispose();
                    }

                    InstallerLog.WriteToLogFile("Disposing Out - NancyHelper", "");
                }
            }
            IsDisposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~NancyHelper()
        {
            InstallerLog.WriteToLogFile("~NancyHelper In", "");
            Dispose(false);
            InstallerLog.WriteToLogFile("~NancyHelper Out", "");
        }

        #endregion
    }
}
