/*
 * Holds the application's fixed settings in one lazily created instance shared by the whole
 * process: file names and extensions, folder paths built from the application name, web links, and
 * server connection fields that callers set. Most path properties are rebuilt on every read by
 * joining a special folder, the application name and a file name, so they are not cached. The only
 * stored state is the server fields and the database directory override. The server database path
 * follows that override, and the client paths never do.
 */
using System;
using System.IO;

namespace SystemInfo 
{
    public class SystemInfo
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so the private constructor runs at
        /// most once even if several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<SystemInfo> lazy = new Lazy<SystemInfo>(() => new SystemInfo());

        /// <summary>
        /// Null or empty means no override is set, and DatabaseDirName then reports
        /// ApplicationDirName.
        /// </summary>
        private string _databaseDirName;

        public static SystemInfo Instance { get { return lazy.Value; } }

        /// <summary>
        /// Private, so Instance is the only way to get an object; ServerName and ServerIpAddress
        /// stay null until a caller sets them.
        /// </summary>
        private SystemInfo()
        {
            ServerPort = "9069";
        }

        public string ClientRepositoryLocation
        {
            // Uses the user's Personal folder, so each user gets a separate repository, unlike the
            // machine-wide CommonApplicationData paths below.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ApplicationName, "Repository"); }
        }

        public string ApplicationDirName
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName); }
        }



        public string DatabaseDirName
        {
            // Setting null or "" restores the default instead of storing an empty path; after
            // setting "", the getter returns the CommonApplicationData folder joined with the
            // application name.
            get { return string.IsNullOrEmpty(_databaseDirName) ? ApplicationDirName : _databaseDirName; }
            set { _databaseDirName = value; }
        }

        public string ServerName { get; set; }

        public string ServerIpAddress { get; set; }

        public string ServerPort { get; set; }

        public string ServerDatabasePath
        {
            // Reads DatabaseDirName on each call, so it picks up any later change to the override.
            get { return Path.Combine(DatabaseDirName, ServerDatabaseFileName); }
        }

        public string ClientDatabasePath
        {
            // Always under CommonApplicationData, whatever DatabaseDirName holds, and inside the
            // same folder that ClientDatabaseFolder returns.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName, ClientDatabaseFileName); }
        }

        public string ClientDatabaseFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName); }
        }

        public string ClientReportFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationName, "Reports"); }
        }

        public string ProjectFilePath
        {
            get { return Path.Combine(ApplicationDirName, ProjectFileName); }
        }

        public string ApplicationName
        {
            get { return "DorriNor"; }
        }

        public string ReaderAppFolderName
        {
            get { return "DorriNor_Reader"; }
        }

        public string AutoUpdateExeName
        {
            get { return "DorriNorAutoUpdate.exe"; }
        }

        public string ReaderAppName
        {
            get { return "DorriNorReader.exe"; }
        }

        public string EncryptedFileExension
        {
            get { return ".gv_lock"; }
        }

        public string EncryptedFileFilter
        {
            // Uses the "description|pattern" form that .NET file dialog Filter properties expect.
            get { return "DorriNor Encrypted files (.gv_lock) | *.gv_lock"; }
        }

        public string RotatedFileExension
        {
            get { return ".gv_rotate"; }
        }

        public string ServerDatabaseFileName
        {
            // The server and client file names differ only in their suffix, so both databases can
            // sit in the same folder without clashing.
            get { return ApplicationName + "_Server.sqlite"; }
        }

        public string DorriNorFileControllerName
        {
            get { return "DorriNorFileController.exe"; }
        }

        public string ClientDatabaseFileName
        {
            get { return ApplicationName + "_Client.sqlite"; }
        }

        public string ProjectFileName
        {
            // Extension already includes the dot, e.g. "DorriNor" + ".project" gives
            // "DorriNor.project".
            get { return ApplicationName + ProjectFileExtension; }
        }

        public string ProjectFileExtension
        {
            get { return ".project"; }
        }

        public string DatabaseFileExtension
        {
            get { return ".sqlite"; }
        }

        public string KeyfileExtension
        {
            get { return ".gvkf"; }
        }

        public int MaxLoginAttempts
        {
            // A constant only; nothing in this class counts attempts.
            get { return 5; }
        }

        // Links
        public string BuyNowLink
        {
            get { return "https://www.dorrinor.com/store.html"; }
        }

        public string HaveIBeenPwnedLink
        {
            get { return "https://haveibeenpwned.com/Passwords"; }
        }

        public string HelpLinkBase
        {
            get { return "https://www.dorrinor.com/help/"; }
        }

        public string DorrinorReaderHelp
        {
            // Joined by plain concatenation rather than Path.Combine, so HelpLinkBase must keep
            // its trailing slash.
            get { return HelpLinkBase + "DorriNorReader.html"; }
        }

        public string TermsOfServiceLink
        {
            get { return "https://www.dorrinor.com/eula.html"; }
        }

        public string DownloadAppFromWebLink
        {
            get { return "https://www.dorrinor.com/download.html"; }
        }

        public string HomePageLink
        {
            get { return "https://www.dorrinor.com"; }
        }

        public string SupportEmail
        {
            get { return "support@dorrinor.com"; }
        }
    }
}
