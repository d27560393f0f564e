/*
 * Installs a desktop application on Windows. It reads the installed .NET Framework release from
 * the registry, and can download a framework package from a URL chosen by a registry mode value
 * and run it silently. It also copies an installer archive, embedded as a manifest resource, into
 * an InstallerTemp folder beside the program, unzips it, then launches the installer elevated and
 * waits for it. Temp files are cleared before extraction, and cleared again after a launch that
 * did not throw. When the framework install reports that a restart is needed, a boot-triggered
 * scheduled task is registered to relaunch this executable with a startup argument, and a separate
 * method removes that task.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Net;
using System.ComponentModel;
using Microsoft.Win32.TaskScheduler;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Telritor.Helpers;

namespace Telritor.InstallerWrapper
{
    /// <summary>
    /// Nearly every member is static. An instance is created only by DeleteTempFiles, so it can
    /// call the instance methods DeleteOrRenameFile and GetNewFileName inside a using block; this
    /// is why the type implements IDisposable over mHandle.
    /// </summary>
    public class InstallerWrapperHelper : IDisposable
    {
        /// <summary>
        /// Manifest resource name of the embedded archive; it is the only entry in
        /// mDllPathExtractList.
        /// </summary>
        public const string InstallerWrapperCompressedZip = "Telritor.InstallerWrapper.InstallerCompressed.zip";
        /// <summary>
        /// Name of the executable expected inside the archive; ExtractAndRun launches it from
        /// InstallerTemp after unzipping.
        /// </summary>
        public const string InstallerExecutableFileName = "DesktopApp-Installer.exe";

        /// <summary>
        /// Resource names to copy out of the assembly. They are paired by index with
        /// mDllFileNameExtractList, so both lists must keep the same length and order.
        /// </summary>
        static List<string> mDllPathExtractList = new List<string>()
        {
            InstallerWrapperCompressedZip,            
        };

        /// <summary>
        /// Disk file name for the resource at the same index in mDllPathExtractList. An entry equal
        /// to InstallerExecutableFileName is written under a GUID-based name instead.
        /// </summary>
        static List<string> mDllFileNameExtractList = new List<string>()
        {
            "InstallerCompressed.zip",
        };

        /// <summary>
        /// Status log in the user's temp folder; DeleteTempFiles deletes it, or renames it when
        /// deletion fails.
        /// </summary>
        static string mInstallationStatusFile = Path.Combine(Path.GetTempPath(), "InstallationStatusLog.txt");
        /// <summary>
        /// Computed once, during static initialization, from the registry mode value, so a later
        /// change to that value has no effect on a running process.
        /// </summary>
        static string DOWNLOAD_URL_FOR_DOTNET = InstallerWrapperHelper.GetDotNetUrl();

        /// <summary>
        /// Static and public, so one value is shared across the process; no member of this class
        /// reads or writes it.
        /// </summary>
        public static bool IsErrorInDownloadingAndInstallingDotnet = false;

        #region event handling        

        /// <summary>
        /// Raised by DownloadAndInstallFramework after the package is written to disk and before it
        /// runs. Both sender and arguments are null.
        /// </summary>
        public static event EventHandler DownloadingCompleted;
        #endregion


        /// <summary>
        /// Returns true only when the Release value under the NDP v4 Full key is at least 378389.
        /// For example, 461808 gives true and 378388 gives false. A missing key makes GetValue
        /// throw on the null registryKey, and that path, like every other exception, is logged and
        /// reported as false.
        /// </summary>
        public static bool GetFramworkValue()
        {
            RegistryKey registryKey = null;
            try
            {
                int desiredFrameworkValue = 378389;
                string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
                registryKey = Registry.LocalMachine.OpenSubKey(subkey);

                object currentFrameworkValue = registryKey.GetValue("Release");

                InstallerLog.WriteToLogFile("Local Framework : " + currentFrameworkValue, "");
                InstallerLog.WriteToLogFile("Server Framework : " + desiredFrameworkValue, "");
                // The unboxing cast only succeeds when Release is stored as an int (a DWORD). A
                // missing value or any other type throws, and the catch turns that into false.
                if ((int)currentFrameworkValue >= desiredFrameworkValue)
                {
                    InstallerLog.WriteToLogFile("GetFrameworkValue - required framework is available", "");
                    return true;
                }

                InstallerLog.WriteToLogFile("GetFrameworkValue - required framework is not available", "");
                return false;

            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetFrameworkValue : " + ex, "");
                return false;
            }
            finally
            {
                // The finally block closes the key on every path, including both early returns and
                // the exception path.
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }

        /// <summary>
        /// Finds an unused path by trying the plain name first, then " (1)", " (2)" and so on
        /// before the extension. For example, if C:\t\log.txt and C:\t\log (1).txt exist, it
        /// returns C:\t\log (2).txt.
        /// </summary>
        public string GetNewFileName(string destinationPath)
        {
            string filepath = Path.GetDirectoryName(destinationPath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(destinationPath);
            int counter = 1;
            string extension = Path.GetExtension(destinationPath);
            // A null extension becomes empty, so the concatenations below still yield the bare
            // name.
            if (string.IsNullOrEmpty(extension)) { extension = string.Empty; }
            string newFileName = filepath + extension;
            while (File.Exists(newFileName))
            {
                string tempFileName = string.Format("{0} ({1})", filepath, counter++);
                newFileName = tempFileName + extension;
            }
            return newFileName;
        }

        /// <summary>
        /// Matches, ignoring case, a substring against the default value of each subkey under
        /// StartMenuInternet. For example, "view" matches "My Viewer Browser". The WOW6432Node key
        /// is used when present, and the plain key only when it is absent; with neither, the result
        /// is false.
        /// </summary>
        public static bool IsBrowserInstalled(string requestedBrowserName)
        {
            RegistryKey browserKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");

            if (browserKeys == null)
                browserKeys = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
            if (browserKeys == null)
                return false;

            var browserNames = browserKeys.GetSubKeyNames();
            for (int i = 0; i < browserNames.Length; i++)
            {
                RegistryKey browserKey = browserKeys.OpenSubKey(browserNames[i]);
                // GetValue(null) reads the subkey's default value, which holds the browser's
                // display name.
                string browserName = (string)browserKey.GetValue(null);
                browserKey.Close();
                if (browserName != null && browserName.ToLower().Contains(requestedBrowserName.ToLower()))
                {
                    // The parent key is closed before the early return; each child key is closed
                    // right after its value is read.
                    browserKeys.Close();
                    return true;
                }
            }
            browserKeys.Close();
            return false;
        }

        /// <summary>
        /// Clears leftovers, copies each embedded resource into InstallerTemp, unzips the last file
        /// written into the same folder, then runs the installer from the archive and blocks until
        /// it exits. Any failure during extraction is logged and ends the method without launching
        /// anything.
        /// </summary>
        public static void ExtractAndRun(string argument)
        {
            string fileName = string.Empty;
            string filepath = string.Empty;

            // Removes a stale InstallerTemp and status file first, so files from an earlier run
            // are not reused.
            DeleteTempFiles();

            try
            {
                // The folder sits next to the assembly containing Program, so the process needs
                // write access to that directory.
                string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location), "InstallerTemp");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Each resource has its own try block, so a missing or failing resource is logged
                // without stopping the others.
                for (int i = 0; i < mDllPathExtractList.Count; i++)
                {
                    BinaryReader reader = null;
                    FileStream stream = null;
                    BinaryWriter writer = null;
                    Stream resFilestream = null;

                    try
                    {
                        Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

                        // Returns null when no resource with that name is embedded; the else
                        // branch logs that case.
                        resFilestream = thisExe.GetManifestResourceStream(mDllPathExtractList[i]);
                        if (resFilestream != null)
                        {
                            InstallerLog.WriteToLogFile("Assembly : " + thisExe.FullName + " resFilestream Length : " + resFilestream.Length, "");

                            // An executable resource gets a unique GUID-based name, which is also
                            // stored in fileName. After the loop, fileName is replaced by the
                            // installer path inside the unpacked archive.
                            if (mDllFileNameExtractList[i] == InstallerExecutableFileName)
                            {
                                filepath = fileName = directory + "WB" + Guid.NewGuid().ToString() + ".exe";
                            }
                            else
                            {
                                filepath = Path.Combine(directory, mDllFileNameExtractList[i]);
                            }

                            reader = new BinaryReader(resFilestream);
                            stream = new FileStream(filepath, FileMode.Create);
                            writer = new BinaryWriter(stream);
                            // The buffer is sized to the whole resource, so the entire resource is
                            // held in memory and written in one call.
                            byte[] buffer = new byte[resFilestream.Length];
                            resFilestream.Read(buffer, 0, buffer.Length);
                            writer.Write(buffer);
                        }
                        else
                        {
                            InstallerLog.WriteToLogFile("Assembly : " + thisExe.FullName + " resFilestream not found : " + mDllPathExtractList[i], "");
                        }
                    }
                    catch (Exception ex2)
                    {
                        InstallerLog.WriteToLogFile("Exception1 : " + ex2, "");
                    }
                    finally
                    {
                        // The finally block releases the reader, file stream, writer and resource
                        // stream whether or not the copy succeeded.
                        if (reader != null)
                            reader.Close();

                        if (stream != null)
                            stream.Dispose();

                        if (writer != null)
                            writer.Close();

                        if (resFilestream != null)
                            resFilestream.Dispose();
                    }
                }

                // filepath holds the path written by the last loop iteration, so the archive must
                // be the last entry in the lists. Passing an empty password means none is set on
                // the archive.
                ExtractZipFile(filepath, "", directory);
                // From here on, fileName points at the installer inside the unpacked archive.
                fileName = Path.Combine(directory, InstallerExecutableFileName);

            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception2 : " + ex +" filename : "+ fileName, "");
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    // When the archive lacked the installer, this returns before the final
                    // cleanup, so InstallerTemp stays until the next run's initial cleanup.
                    if (!File.Exists(fileName))
                    {
                        InstallerLog.WriteToLogFile("File does not exist : " + fileName, "");
                        return;
                    }

                    InstallerLog.WriteToLogFile("Creating process for filename : " + fileName, "");
                    InstallerLog.WriteToLogFile("Argument to Installer App : " + argument, "");
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = fileName;
                    // The runas verb asks for elevation, and it takes effect only when
                    // UseShellExecute is true. If the user declines the prompt, Process.Start
                    // throws; the catch logs it and returns before cleanup.
                    startInfo.Verb = "runas";
                    startInfo.Arguments = argument;
                    using (Process process = Process.Start(startInfo))
                    {
                        // Waiting here makes the final DeleteTempFiles run only after the
                        // installer has finished with the extracted files.
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in ExtractAndRun : " + ex + " filename : " + fileName, "");
                return;
            }

            DeleteTempFiles();
        }

        /// <summary>
        /// Maps the registry Mode string, ignoring case, to a download URL. The default URL is kept
        /// when the value is null, empty, "Local", unrecognised, or when reading it throws. For
        /// example, "dev" selects the Dev host. QAProduction and QA1Production map to the same
        /// host.
        /// </summary>
        public static string GetDotNetUrl()
        {
            string urlFor_DotNet = "https://telritor.example/installer/dotnet/";
            string serverType = string.Empty;

            try
            {
                // Chooses the 64-bit or 32-bit registry view according to the OS bitness, not the
                // process bitness.
                if (InstallerWrapperHelper.Is64BitOperatingSystem)
                {
                    serverType = RegistryWOW6432.GetRegKey64(RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Telritor", "Mode");
                }
                else
                {
                    serverType = RegistryWOW6432.GetRegKey32(RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Telritor", "Mode");
                }

                if (serverType != null)
                {
                    string modeValue = serverType.ToString();

                    if (!string.IsNullOrEmpty(modeValue) && !string.Equals(modeValue, "Local", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.Equals(modeValue, "Dev", StringComparison.OrdinalIgnoreCase))
                            urlFor_DotNet = "https://dev1.telritor.example/installer/dotnet/";

                        else if (string.Equals(modeValue, "QAProduction", StringComparison.OrdinalIgnoreCase))
                            urlFor_DotNet = "https://qa1.telritor.example/installer/dotnet/";

                        else if (string.Equals(modeValue, "QA1Production", StringComparison.OrdinalIgnoreCase))
                            urlFor_DotNet = "https://qa1.telritor.example/installer/dotnet/";

                        else if (string.Equals(modeValue, "QA2Production", StringComparison.OrdinalIgnoreCase))
                            urlFor_DotNet = "https://qa2.telritor.example/installer/dotnet/";

                        else if (string.Equals(modeValue, "Production", StringComparison.OrdinalIgnoreCase))
                            urlFor_DotNet = "https://telritor.example/installer/dotnet/";
                    }
                }

            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception in GetDotNetUrl : " + ex, "");
            }

            return urlFor_DotNet;
        }

        public static bool Is64BitProcess
        {
            // A pointer size of 8 bytes means the process itself is 64-bit.
            get { return IntPtr.Size == 8; }
        }

        /// <summary>
        /// A 64-bit process implies a 64-bit OS. A 32-bit process asks WOW64, and the result is
        /// false when that function is missing or the call fails.
        /// </summary>
        public static bool Is64BitOperatingSystem
        {
            get
            {
                if (Is64BitProcess)
                    return true;

                bool isWowProcess;

                // Detect whether the current process is a 32-bit process being emulated on
                // a 64-bit system.
                if (ModuleContainsFunction("kernel32.dll", "IsWow64Process") &&
                    NativeMethods.IsWow64Process(NativeMethods.GetCurrentProcess(), out isWowProcess))
                    return isWowProcess;
                else
                    return false;
            }
        }

        #region Private Methods

        /// <summary>
        /// Runs a program with no window and, by default, waits for it. Exit codes map as follows:
        /// 0 or 1638 return true with no restart; 3010 or 1641 return true and set the restart
        /// flag; any other code returns false. For example, exit code 3010 returns true and sets
        /// isSuccessButRestartRequired to true. An exception is logged and returns false without
        /// touching the flag.
        /// </summary>
        private static bool ProcessRunner2(string filename, string cmdArgument, ref bool isSuccessButRestartRequired, bool wait = true)
        {
            try
            {
                Process process = null;

                process = Process.Start(new ProcessStartInfo
                {
                    FileName = filename,
                    CreateNoWindow = true,
                    Arguments = cmdArgument
                });

                if (wait)
                {
                    process.WaitForExit();
                }
                InstallerLog.WriteToLogFile("process.ExitCode : " + process.ExitCode, "");

                if (process.ExitCode == 0 || process.ExitCode == 1638) // success or product already installed
                {
                    isSuccessButRestartRequired = false;
                }
                else if (process.ExitCode == 3010 || process.ExitCode == 1641) // restart required scenario
                {
                    isSuccessButRestartRequired = true;
                }
                else // the install failed
                {
                    isSuccessButRestartRequired = false;
                    return false;
                }

            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("\t\tProcessRunner2 in InstallerWrapperHelper : " + ex, "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the signature of the certificate validation delegate and accepts a server
        /// certificate only when there are no SSL policy errors.
        /// </summary>
        private static bool RemoteCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// A missing file is a no-op. If deletion throws, for example because the file is locked,
        /// the file is moved to a name from GetNewFileName so the original path becomes free. A
        /// failed rename is only logged.
        /// </summary>
        private void DeleteOrRenameFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DeleteOrRenameFile : Fail to delete file : " + ex + " FilePath : " + filePath, "");

                try
                {
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        File.Move(filePath, GetNewFileName(filePath));
                    }
                }
                catch (Exception ex2)
                {
                    InstallerLog.WriteToLogFile("DeleteOrRenameFile : Fail to rename file : " + ex2 + " FilePath : " + filePath, "");
                }
            }
        }

        /// <summary>
        /// A file counts as locked when opening it with exclusive read-write access throws
        /// IOException. Other exception types propagate to the caller.
        /// </summary>
        private bool IsFileLocked(string filename)
        {
            FileStream fileStream = null;
            try
            {
                FileInfo file = new FileInfo(filename);
                fileStream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException ex)
            {
                InstallerLog.WriteToLogFile("IsFileLocked : " + ex +" FilePath : "+ filename, "");
                return true;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            return false;
        }

        #endregion

        #region Private static methods
        /// <summary>
        /// Creates a short-lived instance to reach DeleteOrRenameFile. Folder deletion errors are
        /// swallowed silently, so the status file step still runs.
        /// </summary>
        private static void DeleteTempFiles()
        {
            try
            {
                using (InstallerWrapperHelper installerSetupForResourceCode = new InstallerWrapperHelper())
                {
                    try
                    {
                        string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location), "InstallerTemp");
                        if (Directory.Exists(directory))
                        {
                            // The recursive flag deletes the folder together with everything in
                            // it.
                            Directory.Delete(directory, true);
                        }
                    }
                    catch
                    {

                    }                   

                    installerSetupForResourceCode.DeleteOrRenameFile(mInstallationStatusFile);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DeleteTempFiles : " + ex, "");
            }
        }

        /// <summary>
        /// Writes every file entry into outFolder, keeping relative paths and creating subfolders;
        /// directory entries are skipped. Exceptions are not caught here, so they reach
        /// ExtractAndRun's outer catch.
        /// </summary>
        private static void ExtractZipFile(string archiveFilenameIn, string password, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = System.IO.File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password))
                {
                    zf.Password = password;
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    String entryFileName = zipEntry.Name;
                    byte[] buffer = new byte[4096];
                    Stream zipStream = zf.GetInputStream(zipEntry);
                    String fullZipToPath = Path.Combine(outFolder, entryFileName);
                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // Creates the parent folder that nested entries need before the file is
                    // written.
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // With IsStreamOwner set, Close also closes the FileStream opened above.
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }            
        }

        /// <summary>
        /// GetModuleHandle only finds modules already loaded into the process. The result is false
        /// when the module is not loaded or does not export the function, so IsWow64Process is
        /// never called where it is absent.
        /// </summary>
        static bool ModuleContainsFunction(string moduleName, string methodName)
        {
            IntPtr hModule = NativeMethods.GetModuleHandle(moduleName);
            if (hModule != IntPtr.Zero)
                return NativeMethods.GetProcAddress(hModule, methodName) != IntPtr.Zero;
            return false;
        }

        internal static void CreateStartupShortcutForInstaller(string installerPath)
        {
            try
            {
                // Puts the shortcut in the current user's Startup folder; failures are only
                // logged.
                ShortcutHelper.CreateShortCut("Telritor Installer", installerPath, Environment.GetFolderPath(Environment.SpecialFolder.Startup), false);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("CreateStartupShortcutForInstaller : " + ex, "");
            }
        }

        /// <summary>
        /// Downloads the package into memory, writes it to a file relative to the current working
        /// directory, raises DownloadingCompleted, and runs the package with /q /norestart. When a
        /// restart is required, it schedules a relaunch of this executable. The return value is
        /// ProcessRunner2's result, and any exception makes it false.
        /// </summary>
        internal static bool DownloadAndInstallFramework(ref bool isSuccessButRestartRequired)
        {
            bool retCode = false;
            try
            {
                InstallerLog.WriteToLogFile("Starting download for Dotnet framework", "");


                string filePath = @"DotNet.exe";
                using (WebClient wc = new WebClient())
                {
                    byte[] img = wc.DownloadData(DOWNLOAD_URL_FOR_DOTNET);
                    // Avoids overwriting an existing DotNet.exe by using "DotNet <ticks>.exe"
                    // instead.
                    if (File.Exists(filePath))
                        filePath = "DotNet " + DateTime.Now.Ticks + ".exe";
                    FileStream fls = File.Create(filePath);
                    fls.Write(img, 0, img.Length);
                    fls.Close();
                }
                InstallerLog.WriteToLogFile("Dotnet framework downloaded", "");

                if (DownloadingCompleted != null)
                {
                    DownloadingCompleted(null, null);
                }

                InstallerLog.WriteToLogFile("Starting installation for Dotnet framework : " + filePath + " norestart passive showrmui", "");
                retCode = InstallerWrapperHelper.ProcessRunner2(filePath, "/q /norestart", ref isSuccessButRestartRequired);
                InstallerLog.WriteToLogFile("Dotnet framework installation completed isSuccessButRestartRequired : " + isSuccessButRestartRequired, "");

                // After a reboot, the scheduled task runs this executable again so installation
                // can continue.
                if (isSuccessButRestartRequired)
                {
                    CreateTaskInSchedulerForStartup(Assembly.GetExecutingAssembly().Location);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception DownloadAndInstallFramework : " + ex, "");
                retCode = false;
            }

            return retCode;
        }

        /// <summary>
        /// Registers a task with a fixed name shared with RemoveTaskFromSchedulerForStartup, whose
        /// action starts installerPath with startupTaskArgument. Failures are only logged.
        /// </summary>
        internal static void CreateTaskInSchedulerForStartup(string installerPath)
        {
            try
            {
                InstallerWrapperHelper.SchedulerInfo info = new InstallerWrapperHelper.SchedulerInfo()
                {
                    Argument = InstallerWrapperHelper.startupTaskArgument,
                    Author = WindowsIdentity.GetCurrent().Name,
                    Description = startupTaskDescription,
                    Path = installerPath,
                    SchedulerTaskName = "TelritorInstallOnStartup"
                };

                using (TaskService ts = new TaskService())
                {
                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = info.Description;
                    td.RegistrationInfo.Author = info.Author;
                    // Runs at the highest privilege level under the logged-on user's interactive
                    // token.
                    td.Principal.RunLevel = TaskRunLevel.Highest;
                    td.Principal.LogonType = TaskLogonType.InteractiveToken;

                    // Create a trigger that fires at system boot
                    BootTrigger trigger = new BootTrigger();
                    // Starts two minutes after boot.
                    trigger.Delay = TimeSpan.FromMinutes(2);
                    // Repetition reruns the action every two minutes after the boot delay, and the
                    // IgnoreNew policy below skips a start while a run is still active.
                    trigger.Repetition.Interval = TimeSpan.FromMinutes(2); // Retry every 2 minutes.
                    td.Triggers.Add(trigger);

                    // Create an action that launches the installer whenever the trigger fires
                    td.Actions.Add(new ExecAction(info.Path, info.Argument, null));

                    // Create task settings
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.StopIfGoingOnBatteries = false;
                    td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                    // The 20-minute limit stops a run that has not finished by then.
                    td.Settings.ExecutionTimeLimit = TimeSpan.FromMinutes(20);

                    // Register the task in the root folder
                    ts.RootFolder.RegisterTaskDefinition(info.SchedulerTaskName, td,
                        TaskCreation.Create, null, null,
                        TaskLogonType.None, null);
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("CreateTaskInSchedulerForStartup : " + ex, "");
            }
        }

        /// <summary>
        /// Returns false when the task cannot be deleted. The second argument asks the library to
        /// throw when the task does not exist, which the FileNotFoundException branch logs and
        /// reports as false.
        /// </summary>
        internal static bool RemoveTaskFromSchedulerForStartup()
        {
            bool retVal = true;
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // Remove the startup task
                    ts.RootFolder.DeleteTask("TelritorInstallOnStartup", true);
                }
            }
            catch (FileNotFoundException ex1)
            {
                InstallerLog.WriteToLogFile("Exception RemoveTaskFromSchedulerForStartup1 : " + ex1, "");

                retVal = false;
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Exception RemoveTaskFromSchedulerForStartup2 : " + ex, "");

                retVal = false;
            }

            return retVal;
        }
        #endregion

        /// <summary>
        /// Holds the values that CreateTaskInSchedulerForStartup copies into the task definition.
        /// </summary>
        public class SchedulerInfo
        {
            public string Argument { get; set; }
            public string Path { get; set; }
            public string Author { get; set; }
            public string Description { get; set; }
            public string SchedulerTaskName { get; set; }
        }

        /// <summary>
        /// Text shown as the scheduled task's description.
        /// </summary>
        internal static string startupTaskDescription = "Installs Telritor Desktop App. If this task is disabled or stopped, Telritor Desktop App will not be installed.";
        /// <summary>
        /// Command-line argument passed to the executable when the startup task launches it.
        /// </summary>
        internal static string startupTaskArgument = "-spOnStartup";



        #region IDisposable Members

        /// <summary>
        /// Only managed state is released, and only when called from Dispose, not from a finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                mHandle.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Wraps IntPtr.Zero, which SafeFileHandle treats as invalid, so disposing it closes no
        /// operating-system handle.
        /// </summary>
        SafeHandle mHandle = new SafeFileHandle(IntPtr.Zero, true);

    }

}
