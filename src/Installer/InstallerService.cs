/*
 * Supplies the installer's server endpoints and the download lookup. Three static readers open the
 * application's key under HKLM\SOFTWARE in the registry view that matches OS bitness and read one
 * value each. GetWhereAsPerMode and GetInstallerUrlsAsPerMode map the "Mode" string to an
 * endpoint, and IsDeveloper reads a per-package flag. WHEREIS_SERVER is computed once from the
 * mode; DownloadAppAPICall posts to it through JsonWebRequestRpcRepository, and
 * GetUpdateUrlAsPerWhereIs rewrites a URL's scheme to match it. Each registry reader logs its
 * exceptions and returns a default instead of throwing.
 */
using System;
using System.Windows;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Telritor.Data;
using Telritor.Solution;
using Telritor.Helpers;
using Telritor.DialogService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace Telritor.Installer
{
    public class InstallerService
    {
        /// <summary>
        /// Static field initializer, evaluated once per process, so a change to Mode in the
        /// registry takes effect only on the next start.
        /// </summary>
        public static string WHEREIS_SERVER = GetWhereAsPerMode();

        /// <summary>
        /// Result shape of the download_app call; JsonProperty maps the server's snake_case names,
        /// for example is_uninstallation_required to IsManualUninstallationRequired.
        /// </summary>
        public class DownloadAppResponse
        {
            [JsonProperty("url")]
            public string Url { get; set; }
            [JsonProperty("version")]
            public string PackageVersion { get; set; }
            [JsonProperty("hash")]
            public string Hash { get; set; }
            /// <summary>
            /// Held as an int, so the size the server sends must fit in Int32 to deserialize.
            /// </summary>
            [JsonProperty("size")]
            public int Size { get; set; }
            [JsonProperty("is_critical_update")]
            public bool IsCriticalUpdate { get; set; }
            [JsonProperty("is_uninstallation_required")]
            public bool IsManualUninstallationRequired { get; set; }
        }

        public DownloadAppResponse DownloadAppAPICall(string package_code)
        {
            // Starts as an empty object, so if RpcCall throws, the caller gets this instance with
            // null, zero and false properties rather than null.
            DownloadAppResponse response = new DownloadAppResponse();
            try
            {
                // The developer flag is read per package code and sent as 0 or 1.
                int isDeveloper = IsDeveloper(package_code);
                var parameters = new
                {
                    is_developer = isDeveloper,
                    package_code = package_code,
                };
                // Params is an anonymous object that Newtonsoft serializes with exactly these
                // member names, is_developer and package_code.
                JsonRpcRequest structure = new JsonRpcRequest { ApiMethod = "download_app", Params = parameters, Url = WHEREIS_SERVER };
                JsonWebRequestRpcRepository<DownloadAppResponse> repository = new JsonWebRequestRpcRepository<DownloadAppResponse>();
                JsonRpcResponse<DownloadAppResponse> rpc_response = repository.RpcCall(structure);
                // Response is assigned before Error is checked, so on a server error the caller
                // still gets whatever result came back, possibly null; the error is only logged.
                response = rpc_response.Response;

                if (rpc_response.Error != null)
                {
                    InstallerLog.WriteToLogFile("DownloadAppAPICall(string package_code) : " + rpc_response.Error, "");

                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("DownloadAppAPICall() : " + ex, "");
            }

            return response;
        }


        public static string GetInstallerUrlsAsPerMode(bool isChrome)
        {
            // Default returned when Mode is absent, empty or unrecognised, or when the registry
            // read throws; it is the 64-bit, isChrome Production value, used regardless of OS
            // bitness or the flag.
            string url = "https://vendor.example/installer/chromewin64";

            RegistryKey regHive = null;
            RegistryKey mode = null;
            try
            {
                // Choosing the view by OS bitness makes a 32-bit process on 64-bit Windows read
                // the 64-bit view rather than the redirected one.
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                // OpenSubKey returns null when the key is missing; GetValue then throws
                // NullReferenceException, which the catch logs before the default URL is returned.
                mode = regHive.OpenSubKey(@"SOFTWARE\Telritor");
                object objMode = mode.GetValue("Mode");

                if (objMode == null)
                {
                    return url;
                }

                var modeValue = objMode.ToString();
                if (string.IsNullOrEmpty(modeValue))
                {
                    return url;
                }

                // Mode comparisons ignore case, so "dev", "DEV" and "Dev" take the same branch;
                // Local and Dev share one set of endpoints.
                if (string.Equals(modeValue, "Local", StringComparison.OrdinalIgnoreCase) || string.Equals(modeValue, "Dev", StringComparison.OrdinalIgnoreCase))
                {
                    // Each mode picks one of four endpoints from two choices, isChrome and OS
                    // bitness; for example, Mode "QA2Production" with isChrome false on a 32-bit
                    // OS gives the qa2 firefoxwin32 path.
                    if (isChrome)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "http://dev1.vendor-dev.example/installer/chromewin64";
                        }
                        else
                        {
                            url = "http://dev1.vendor-dev.example/installer/chromewin32";
                        }
                    }
                    else
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "http://dev1.vendor-dev.example/installer/firefoxwin64";
                        }
                        else
                        {
                            url = "http://dev1.vendor-dev.example/installer/firefoxwin32";
                        }
                    }
                }
                else if (string.Equals(modeValue, "QAProduction", StringComparison.OrdinalIgnoreCase) || string.Equals(modeValue, "QA1Production", StringComparison.OrdinalIgnoreCase))
                {
                    // QAProduction and QA1Production are aliases that resolve to the same qa1
                    // endpoints.
                    if (isChrome)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "https://qa1.vendor.example/installer/chromewin64";
                        }
                        else
                        {
                            url = "https://qa1.vendor.example/installer/chromewin32";
                        }
                    }
                    else
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "https://qa1.vendor.example/installer/firefoxwin64";
                        }
                        else
                        {
                            url = "https://qa1.vendor.example/installer/firefoxwin32";
                        }
                    }
                }
                else if (string.Equals(modeValue, "QA2Production", StringComparison.OrdinalIgnoreCase))
                {
                    if (isChrome)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "https://qa2.vendor.example/installer/chromewin64";
                        }
                        else
                        {
                            url = "https://qa2.vendor.example/installer/chromewin32";
                        }
                    }
                    else
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "https://qa2.vendor.example/installer/firefoxwin64";
                        }
                        else
                        {
                            url = "https://qa2.vendor.example/installer/firefoxwin32";
                        }
                    }
                }
                else if (string.Equals(modeValue, "Production", StringComparison.OrdinalIgnoreCase))
                {
                    if (isChrome)
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "https://vendor.example/installer/chromewin64";
                        }
                        else
                        {
                            url = "https://vendor.example/installer/chromewin32";
                        }
                    }
                    else
                    {
                        if (Environment.Is64BitOperatingSystem)
                        {
                            url = "https://vendor.example/installer/firefoxwin64";
                        }
                        else
                        {
                            url = "https://vendor.example/installer/firefoxwin32";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetMode() : " + ex, "");
            }
            finally
            {
                // Both keys are disposed here on every path, including the early returns inside
                // the try.
                if (regHive != null)
                    regHive.Dispose();
                if (mode != null)
                    mode.Dispose();
            }

            return url;
        }
        /// <summary>
        /// Same registry lookup as the installer URLs but gives one endpoint per mode: all three QA
        /// modes share one endpoint, and an unrecognised Mode keeps the default.
        /// </summary>
        public static string GetWhereAsPerMode()
        {
            // The default equals the Production endpoint, so a missing or empty Mode behaves like
            // Production.
            string url = "https://wi.vendor.example/index.php";

            RegistryKey regHive = null;
            RegistryKey mode = null;
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                mode = regHive.OpenSubKey(@"SOFTWARE\Telritor");
                object objMode = mode.GetValue("Mode");

                if (objMode == null)
                {
                    return url;
                }

                var modeValue = objMode.ToString();
                if (string.IsNullOrEmpty(modeValue))
                {
                    return url;
                }

                if (string.Equals(modeValue, "Local", StringComparison.OrdinalIgnoreCase) || string.Equals(modeValue, "Dev", StringComparison.OrdinalIgnoreCase))
                {
                    url = "http://devwhereis.vendor-dev.example/index.php";
                }
                else if (string.Equals(modeValue, "QAProduction", StringComparison.OrdinalIgnoreCase) || string.Equals(modeValue, "QA1Production", StringComparison.OrdinalIgnoreCase) || string.Equals(modeValue, "QA2Production", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://qa-wi.vendor.example/index.php";
                }
                else if (string.Equals(modeValue, "Production", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://wi.vendor.example/index.php";
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("GetWhereAsPerMode() : " + ex, "");
            }
            finally
            {
                if (regHive != null)
                    regHive.Dispose();
                if (mode != null)
                    mode.Dispose();
            }

            return url;
        }

        /// <summary>
        /// Returns 1 only when this package's registry value converts to the integer 1; unknown
        /// codes, a missing key or value, and non-numeric text all give 0.
        /// </summary>
        public static int IsDeveloper(string package_code)
        {
            RegistryKey regHive = null;
            RegistryKey dev = null;
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                else
                {
                    regHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                dev = regHive.OpenSubKey(@"SOFTWARE\Telritor");
                object objIsDev = null;

                // Each of the three known package codes has its own value name; any other code
                // leaves objIsDev null.
                if (package_code == InstallerHelper.WB_INSTALL_CODE)
                {
                    objIsDev = dev.GetValue("IsDeveloperInstaller");
                }
                else if (package_code == InstallerHelper.WB_PACKAGE_CODE)
                {
                    objIsDev = dev.GetValue("IsDeveloperMsi");
                }
                else if (package_code == InstallerHelper.WB_SETTING_CODE)
                {
                    objIsDev = dev.GetValue("IsDeveloperSettings");
                }

                // Convert.ToInt32 throws FormatException for text such as "yes", and the catch
                // turns that into a 0 result.
                if (objIsDev != null && Convert.ToInt32(objIsDev.ToString()) == 1)
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                InstallerLog.WriteToLogFile("IsDeveloper() : " + ex, "");
            }
            finally
            {
                if (regHive != null)
                    regHive.Dispose();
                if (dev != null)
                    dev.Dispose();
            }

            return 0;
        }
        internal static string GetUpdateUrlAsPerWhereIs(string strUrl)
        {
            string strAPP = strUrl;
            InstallerLog.WriteToLogFile("InstallerService.WHEREIS_SERVER : " + InstallerService.WHEREIS_SERVER, "");
            if (WHEREIS_SERVER.StartsWith("https:"))
            {
                // Checks "https" without the colon, so a URL already starting with https is left
                // alone.
                if (!strUrl.StartsWith("https"))
                {
                    if (strUrl.StartsWith("http"))
                    {
                        // Only the scheme changes; "http" elsewhere in the URL stays.
                        strAPP = "https" + strUrl.Substring("http".Length);
                    }
                    else
                    {
                        strAPP = @"https://" + strUrl;
                    }
                }
            }
            else if (WHEREIS_SERVER.StartsWith("http:"))
            {
                // The colon matters here because "https:" also starts with "http", and without it
                // an https URL would be left unconverted.
                if (!strUrl.StartsWith("http:"))
                {
                    if (strUrl.StartsWith("https:"))
                    {
                        strAPP = "http" + strUrl.Substring("https".Length);
                    }
                    else
                    {
                        strAPP = @"http://" + strUrl;
                    }
                }
            }

            return strAPP;
        }
    }
}
