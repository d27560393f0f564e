/*
 * Loads DLLs packed as manifest resources of the running assembly and keeps them in a static
 * dictionary keyed by full assembly name, which Get serves to the AssemblyResolve handler. Load
 * first tries to load straight from the resource bytes. If that throws, it writes the bytes to the
 * temp folder, reusing an existing file whose SHA-1 matches, and loads from that path. Lookups in
 * Get use the exact full name string that the loaded assembly reports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;
using Telritor.Helpers;

namespace Telritor.Installer
{
    public class EmbeddedAssembly
    {
        /// <summary>
        /// Created by the first Load call and null until then, which Get treats as empty.
        /// </summary>
        static Dictionary<string, Assembly> mAssemblyDictionary;

        public static void Load(string embeddedResource, string fileName)
        {
            try
            {
                if (mAssemblyDictionary == null)
                {
                    mAssemblyDictionary = new Dictionary<string, Assembly>();
                }

                byte[] buffer = null;
                Assembly assembly = null;

                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                using (Stream stream = currentAssembly.GetManifestResourceStream(embeddedResource))
                {
                    if (stream == null)
                    {
                        // Goes to the outer catch, which logs and shows the error dialog; no
                        // temp-file fallback is tried.
                        throw new Exception(embeddedResource + " is not found in Embedded Resources.");
                    }
                    // The stream length is cast to int and the whole resource is read into one
                    // buffer.
                    buffer = new byte[(int)stream.Length];
                    stream.Read(buffer, 0, (int)stream.Length);

                    try
                    {
                        assembly = Assembly.Load(buffer);
                        // Dictionary.Add throws on a duplicate full name; that lands in the catch
                        // below and falls through to the temp-file path, where the second Add
                        // throws again and reaches the outer catch.
                        mAssemblyDictionary.Add(assembly.FullName, assembly);

                        // A successful in-memory load returns here; the code below runs only after
                        // that load failed.
                        return;
                    }
                    catch (Exception ex)
                    {
                        InstallerLog.WriteToLogFile("Load(string embeddedResource, string fileName) : Exception - " + ex, "");
                    }
                }
                bool fileOk = false;

                string tempFile = "";
                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                {
                    // Hex SHA-1 of the resource bytes with dashes removed, so bytes shown as
                    // "0A-1B" become "0A1B"; the temp file's hash is built the same way for
                    // comparison.
                    string tempStriptAssemblyFile = BitConverter.ToString(sha1.ComputeHash(buffer)).Replace("-", string.Empty);

                    // The file name comes from the caller, so each embedded DLL has one fixed path
                    // in the temp folder that persists between runs.
                    tempFile = Path.GetTempPath() + fileName;
                    if (File.Exists(tempFile))
                    {
                        byte[] existingFile = File.ReadAllBytes(tempFile);
                        string hashExitingFile = BitConverter.ToString(sha1.ComputeHash(existingFile)).Replace("-", string.Empty);
                        if (tempStriptAssemblyFile == hashExitingFile)
                        {
                            fileOk = true;
                        }
                        else
                        {
                            fileOk = false;
                        }
                    }
                    else
                    {
                        fileOk = false;
                    }
                }

                // The temp file is written only when it is missing or its hash differs, so a
                // matching copy from an earlier run is reused.
                if (!fileOk)
                {
                    File.WriteAllBytes(tempFile, buffer);
                }

                // LoadFile needs an absolute path; GetTempPath returns one that ends in a
                // separator, so plain concatenation builds it.
                assembly = Assembly.LoadFile(tempFile);
                mAssemblyDictionary.Add(assembly.FullName, assembly);
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("Load(string embeddedResource, string fileName) : Exception - " + ex, "");
                if (!InstallerWindow.IsRunByScheduler)
                {
                    DialogService.WBDialogs.Show(null, "Error occurred while installing application.", "Installation error", DialogService.WBDialogType.OK, DialogService.WBDialogImageType.Error);
                }
            }
        }

        public static Assembly Get(string assemblyFullName)
        {


            // A null or empty dictionary means no Load has succeeded yet, so null is returned and
            // resolution fails as usual.
            if ((EmbeddedAssembly.mAssemblyDictionary == null) || (EmbeddedAssembly.mAssemblyDictionary.Count == 0))
            {
                return null;
            }
            if (EmbeddedAssembly.mAssemblyDictionary.ContainsKey(assemblyFullName))
            {
                return EmbeddedAssembly.mAssemblyDictionary[assemblyFullName];
            }
            return null;
        }
    }
}
