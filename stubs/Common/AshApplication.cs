// Replacement of the maker's WPF library (Common), which can't be had: the application base class with its
// start-up events, the language folder and the log and crash files of the program.
using Common.Logging.Classes;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Common
{
    public class AshApplication : Application
    {
        #region Types

        /// <summary>
        /// Optional parts of the library a program can ask for; none are offered.
        /// </summary>
        public enum Features
        {
            None = 0
        }

        /// <summary>
        /// A false answer from a BeforeStartup handler ends the program.
        /// </summary>
        public delegate bool AshStartupHandler(object sender, StartupEventArgs e);

        #endregion Types

        #region Members

        private const string CrashMarker = "_crash_";

        private readonly string m_sAppName;
        // One time stamp per run, shared by the program's log and the module logs of this run.
        private readonly string m_sRunStamp;
        private string m_sLogFolderOverridePath = null;

        public event AshStartupHandler BeforeStartup;
        public event AshStartupHandler AfterStartup;

        #endregion Members

        /// <summary>
        /// No features are offered, so the choice has no effect.
        /// </summary>
        public AshApplication(Features features)
        {
            m_sAppName = Assembly.GetEntryAssembly().GetName().Name;
            m_sRunStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }

        #region Startup

        /// <summary>
        /// BeforeStartup first (false: shut down before any window opens), then AfterStartup, then WPF's own
        /// start-up, which opens the StartupUri window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (BeforeStartup != null && !BeforeStartup(this, e))
            {
                // WPF would still open the StartupUri window after OnStartup, so the process ends here.
                Environment.Exit(0);
            }

            if (AfterStartup != null)
            {
                AfterStartup(this, e);
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Processes the dispatcher's pending work down to background priority.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object oFrame)
            {
                ((DispatcherFrame)oFrame).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// The "lang" folder beside the program.
        /// </summary>
        public string LanguagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang"); }
        }

        #endregion Startup

        #region Logs

        /// <summary>
        /// Where the logs go once set; before that a "logs" folder in the user's local application data.
        /// </summary>
        public string LogFolderOverridePath
        {
            get { return m_sLogFolderOverridePath; }
            set { m_sLogFolderOverridePath = value; }
        }

        private string LogFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(m_sLogFolderOverridePath))
                {
                    return m_sLogFolderOverridePath;
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m_sAppName, "logs");
            }
        }

        /// <summary>
        /// Starts writing the program's log of this run in the log folder.
        /// </summary>
        public void InitializeLogManager()
        {
            LogfileManager.Instance.Open(Path.Combine(LogFolder, m_sAppName + "_" + m_sRunStamp + ".log"));
        }

        public string CreateLogFilenameForModule(string sModule)
        {
            return Path.Combine(LogFolder, m_sAppName + "_" + sModule + "_" + m_sRunStamp + ".log");
        }

        /// <summary>
        /// The start of the names of a library's crash files; the library appends the rest.
        /// </summary>
        public string CreateCrashlogFilenameForLibrary(string sLibrary)
        {
            return Path.Combine(LogFolder, m_sAppName + CrashMarker + sLibrary);
        }

        public bool HasCrashLogs()
        {
            return getLogFiles(CrashMarker + "*").Length > 0;
        }

        public void CleanupLastCrashes()
        {
            foreach (string sFile in getLogFiles(CrashMarker + "*"))
            {
                File.Delete(sFile);
            }
        }

        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return getLogFiles("_*");
        }

        /// <summary>
        /// The logs of this run (program and modules) and all crash files.
        /// </summary>
        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            return getLogFiles("_*" + m_sRunStamp + ".log").Concat(getLogFiles(CrashMarker + "*")).Distinct().ToArray();
        }

        private string[] getLogFiles(string sPatternAfterAppName)
        {
            if (!Directory.Exists(LogFolder))
            {
                return new string[0];
            }
            return Directory.GetFiles(LogFolder, m_sAppName + sPatternAfterAppName);
        }

        #endregion Logs
    }
}
