namespace Telritor.Solution
{
    /// <summary>
    /// Developer defined strings
    /// </summary>
    public static class DeveloperInfo
    {
        /// <summary>
        /// Server Url for WhereIs Development
        /// </summary>
        public const string WhereIsServerUrlDev     = "http://devwhereis.devhost.example/index.php";


        /// <summary>
        /// Server Url for WhereIs QA
        /// </summary>
        public const string WhereIsServerUrlQa      = "https://qa-wi.vendor.example/index.php";

        /// <summary>
        /// Login Url for Development.
        /// </summary>
        public const string LoginUrlDev             = "http://devapp1.devhost.example/";
        
        /// <summary>
        /// Login Url for QA.
        /// </summary>
        public const string LoginUrlQA              = "https://qa1-login.vendor.example/";


        /// <summary>
        /// Chrome 64 bit installer for QA
        /// </summary>
        public const string Chrome64InstallerUrlQA  = "https://qa1.vendor.example/installer/chromewin64";

        
        /// <summary>
        /// Chrome 64 bit installer for QA2
        /// </summary>
        public const string Chrome64InstallerUrlQA2 = "https://qa2.vendor.example/installer/chromewin64";


        /// <summary>
        /// Chrome 64 bit installer for Dev 1
        /// </summary>
        public const string Chrome64InstallerUrlDev = "http://dev1.devhost.example/installer/chromewin64";




        /// <summary>
        /// Chrome 32 bit installer for QA
        /// </summary>
        public const string Chrome32InstallerUrlQA  = "https://qa1.vendor.example/installer/chromewin32";


        /// <summary>
        /// Chrome 32 bit installer for QA2
        /// </summary>
        public const string Chrome32InstallerUrlQA2 = "https://qa2.vendor.example/installer/chromewin32";

        
        /// <summary>
        /// Chrome 32 bit installer for Dev1
        /// </summary>
        public const string Chrome32InstallerUrlDev = "http://dev1.devhost.example/installer/chromewin32";




        /// <summary>
        /// Firefox 64 bit installer for QA
        /// </summary>
        public const string Firefox64InstallerUrlQA = "https://qa1.vendor.example/installer/firefoxwin64";

 
        /// <summary>
        /// Firefox 64 bit installer for QA2
        /// </summary>
        public const string Firefox64InstallerUrlQA2 = "https://qa2.vendor.example/installer/firefoxwin64";

        
        /// <summary>
        /// Firefox 64 bit installer for Dev1
        /// </summary>
        public const string Firefox64InstallerUrlDev = "http://dev1.devhost.example/installer/firefoxwin64";




        /// <summary>
        /// Firefox 32 bit installer for QA
        /// </summary>
        public const string Firefox32InstallerUrlQA = "https://qa1.vendor.example/installer/firefoxwin32";


        /// <summary>
        /// Firefox 32 bit installer for QA2
        /// </summary>
        public const string Firefox32InstallerUrlQA2 = "https://qa2.vendor.example/installer/firefoxwin32";


        /// <summary>
        /// Firefox 32 bit installer for Dev1
        /// </summary>
        public const string Firefox32InstallerUrlDev = "http://dev1.devhost.example/installer/firefoxwin32";




        /// <summary>
        /// DotNet Package required for QA
        /// </summary>
        public const string DotNetUrlQA             = "https://qa1.vendor.example/installer/dotnet/";


        /// <summary>
        /// DotNet Package required for QA1
        /// </summary>
        public const string DotNetUrlQA1            = "https://qa1.vendor.example/installer/dotnet/";


        /// <summary>
        /// DotNet Package required for QA2
        /// </summary>
        public const string DotNetUrlQA2            = "https://qa2.vendor.example/installer/dotnet/";


        /// <summary>
        /// DotNet Package required for Dev1
        /// </summary>
        public const string DotNetUrlDev            = "https://dev1.devhost.example/installer/dotnet/";
    }
}
