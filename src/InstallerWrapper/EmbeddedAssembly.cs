/*
 * Loads an assembly stored as an embedded resource of the running assembly and caches it by full
 * name so Get can return it later. Load first tries Assembly.Load on the raw bytes; if that
 * throws, it writes the bytes to the temp folder, reusing an existing copy whose SHA-1 hash
 * matches, and loads from that file. Errors go to the installer log instead of propagating, so a
 * failed Load leaves Get returning null for that name.
 */
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace Telritor.InstallerWrapper
{
    public class EmbeddedAssembly
    {

        /// <summary>
        /// Shared by Load and Get, created on the first Load and keyed by Assembly.FullName.
        /// </summary>
        static Dictionary<string, Assembly> dic = null;
        public static void Load(string embeddedResource, string fileName)
        {
            try
            {
                if (dic == null)
                {
                    dic = new Dictionary<string, Assembly>();
                }

                byte[] ba = null;
                Assembly asm = null;
                Assembly curAsm = Assembly.GetExecutingAssembly();

                using (var stm = curAsm.GetManifestResourceStream(embeddedResource))
                {
                    if (stm == null)
                    {
                        // Caught by the outer handler below, so a missing resource is only logged.
                        throw new Exception(embeddedResource + " is not found in Embedded Resources.");
                    }

                    ba = new byte[(int)stm.Length];
                    stm.Read(ba, 0, (int)stm.Length);

                    try
                    {
                        asm = Assembly.Load(ba);
                        // Loading the same assembly twice makes Add throw; the inner catch logs it
                        // and execution continues into the temp-file path.
                        dic.Add(asm.FullName, asm);
                        return;
                    }
                    catch (Exception ex)
                    {
                        Helpers.InstallerLog.WriteToLogFile("Load(string embeddedResource, string fileName) : Exception - " + ex, "");
                    }
                }

                bool fileOk = false;
                {
                    string tempFile = "";
                    using (var sha1 = new SHA1CryptoServiceProvider())
                    {
                        // Hex digest with the dashes removed, so bytes 0A-1B become "0A1B",
                        // comparable with the hash of an existing temp copy.
                        string origFileHash = BitConverter.ToString(sha1.ComputeHash(ba)).Replace("-", string.Empty);

                        tempFile = Path.GetTempPath() + fileName;


                        if (File.Exists(tempFile))
                        {
                            byte[] content = File.ReadAllBytes(tempFile);

                            string tempFileHash = BitConverter.ToString(sha1.ComputeHash(content)).Replace("-", string.Empty);

                            if (origFileHash == tempFileHash)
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

                    // A missing or differing copy is overwritten so LoadFile reads bytes identical
                    // to the resource.
                    if (!fileOk)
                    {
                        File.WriteAllBytes(tempFile, ba);

                    }

                    asm = Assembly.LoadFile(tempFile);

                    dic.Add(asm.FullName, asm);
                }
            }
            catch (Exception ex)
            {
                Helpers.InstallerLog.WriteToLogFile("Load(string embeddedResource, string fileName) : Exception - " + ex, "");
            }
        }

        public static Assembly Get(string assemblyFullName)
        {
            // Null comes back both before any Load and for names not cached; the lookup needs the
            // exact full name string.
            if (dic == null || dic.Count == 0)
            {
                return null;
            }

            if (dic.ContainsKey(assemblyFullName))
            {
                return dic[assemblyFullName];
            }
            return null;
        }
    }
}
