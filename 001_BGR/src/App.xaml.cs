/*
 * Runs the startup, language setup and shutdown of a WPF application whose image work lives in the
 * native BGRApp singleton. The BeforeStartup handler reads the command line, passes a command code
 * and file name to BGRApp, and only then initializes its GUI settings. The AfterStartup handler
 * attaches the global log manager and either runs language setup at once or first shows a splash
 * whose fade-in triggers it. A timer then closes the splash, and the Exit handler stops any
 * pending splash or timer, detaches the log manager and calls DeInit.
 */
using Common;
using Common.Logging.Interfaces;
using LangID2.Interop;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Windows.Forms.Timer;



namespace BGR
{
    public partial class App : AshApplication
    {
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        private SplashDialog m_splash = null;
        private Timer m_SplashTimer = null;
        /// <summary>
        /// Stays null until BeforeStartup runs, then holds "" unless the first argument is a plain
        /// file path.
        /// </summary>
        private string m_sOpenFile = null;

        public App()
            : base(default(AshApplication.Features))
        {
            BeforeStartup += App_BeforeStartup;
            AfterStartup += App_AfterStartup;

            this.Exit += App_Exit;
        }

        void App_Exit(object sender, ExitEventArgs e)
        {
            if (m_SplashTimer != null)
            {
                m_SplashTimer.Stop();
            }

            if (m_splash != null)
            {
                m_splash.Close();
            }


            //
            // Remove Proxy log manager
            //
            BGR.Interop.classes.BGRApp.Instance.RemoveProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());


            // DeInitialization
            BGR.Interop.classes.BGRApp.Instance.DeInit();
        }

        /// <summary>
        /// Blocks by pumping DoEvents until the fade-in callback clears the flag, so AfterStartup
        /// does not return before language setup has run.
        /// </summary>
        private void showSplash()
        {
            m_splash = new SplashDialog(false, false);
            m_splash.Width = 400;
            m_splash.Height = 225;

            bool bInProgress = true;

            m_splash.OnFadeInComplete += delegate (SplashDialog sender)
            {
                bInProgress = false;

                doOnStartup();
            };


            m_splash.ShowSplash();

            while (bInProgress)
            {
                DoEvents();
            }
        }

        public string GetOpenFileCommand()
        {
            return m_sOpenFile;
        }

        /// <summary>
        /// Arguments map to a command code: none gives 0, "-i" gives 1, "-u" gives 2, anything else
        /// gives 3. Comparison ignores case because each first argument is lowercased first.
        /// </summary>
        private bool App_BeforeStartup(object sender, StartupEventArgs e)
        {
            //      It may happen for low end GPUs that the vcomp140.dll is damaged. 
            //      This leads to a crash inside the dll with exit code -1073741819.  
            //      We check the DLL first and don't run the program if it seems to be damaged.
            if (!Common.Util.canDllBeLinked("vcomp140.dll"))
            {
                System.Windows.Forms.MessageBox.Show(
                    "A Windows component caused an error. Please concact our support team.",
                    "Error");
                // Returning false here also skips the BGRApp.BeforeStartup and Init_GUI calls
                // below.
                return false;
            }

            string fn = "";
            int cmd = 0;
            Peru.Debug.WriteLine("Commandline Params:");
            foreach (var o in e.Args)
            {
                Peru.Debug.WriteLine(o);
            }
            m_sOpenFile = "";
            if (e.Args.Count() > 0)
            {
                if (e.Args[0].ToLower().Equals("-i"))
                {
                    // join args to full filename
                    cmd = 1;
                    // Joins the arguments after "-i" with single spaces, so "-i", "My",
                    // "Photo.png" gives "My Photo.png" once the trailing space is cut.
                    for (int i = 1; i < e.Args.Count(); i++)
                    {
                        fn += e.Args[i] + " ";
                    }

                    if (fn.Length > 0)
                    {
                        // Only the final trailing space is removed, so an argument that ends in a
                        // space keeps it.
                        fn = fn.Substring(0, fn.Length - 1);
                    }
                    else
                    {
                        // With "-i" and no further arguments, the name becomes "Open with " plus
                        // the application name instead of a path.
                        fn = "Open with " + BGRemover.Codeman.ApplicationName;
                    }
                }
                else if (e.Args[0].ToLower().Equals("-u"))
                {
                    cmd = 2;
                }
                else
                {
                    cmd = 3;
                    fn = e.Args[0];

                    // Only a bare first argument is exposed through GetOpenFileCommand, and any
                    // later arguments are ignored.
                    m_sOpenFile = fn;
                }

            }
            // A nonzero result is logged and stops startup before the GUI settings are sent to
            // BGRApp.
            var ret = BGR.Interop.classes.BGRApp.Instance.BeforeStartup(cmd, fn);
            if (ret != 0)
            {
                log.Warning("BeforeStartup error: " + ret);
                return false;
            }

            BGR.Interop.classes.BGRApp.Instance.Init_GUI(
                BGRemover.Codeman.ApplicationName,
                BGRemover.Codeman.ProductNumber,
                BGRemover.Codeman.UpdateVersionShort,
                BGRemover.Codeman.WindowsRegistryKey,
                Ash_Lang2.AshLangManager.CurrentLanguage.FullID);


            return true;
        }


        private bool App_AfterStartup(object sender, StartupEventArgs e)
        {
            //
            // Add Proxy log manager
            //
            BGR.Interop.classes.BGRApp.Instance.AddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());


            // A nonzero installation check skips the splash, so m_splash stays null and
            // doOnStartup starts no close timer.
            if (BGR.Interop.classes.BGRApp.Instance.CheckProgramInstallation() != 0)
            {
                doOnStartup();
            }
            else
            {
                showSplash();
            }
            return true;
        }

        private void doOnStartup()
        {
            // Language sources must be registered before the current language is chosen from them.
            initLangs();
            setCurrentLanguage();

            if (m_splash != null)
            {
                m_SplashTimer = new Timer();
                // The handler stops the timer first, so the splash is closed once, three seconds
                // after language setup.
                m_SplashTimer.Tick += new EventHandler(delegate (object s, EventArgs e)
                {
                    m_SplashTimer.Stop();
                    m_splash.HideSplash();
                    m_splash.Close();
                    m_splash = null;
                });
                m_SplashTimer.Interval = 3000;
                m_SplashTimer.Start();
            }
        }

        private void setCurrentLanguage()
        {
            // The system language, or "en-us" when it is empty, is only the default passed to
            // LoadString, so a stored REG_CURRENT_LANGUAGE value such as "de-de" wins over it.
            string sLanguageID = LanguageID.SystemLanguageID.FullID;
            if (sLanguageID.Length == 0)
                sLanguageID = "en-us";
            sLanguageID = BGR.Interop.classes.BGRApp.Instance.LoadString(BGR.classes.Globals.REG_CURRENT_LANGUAGE, sLanguageID);
            LanguageID newLang = new LanguageID(sLanguageID);

            log.Info("PoApp setting the current language to " + sLanguageID);
            Ash_Lang2.AshLangManager.CurrentLanguage = new LanguageID(sLanguageID);
            Ash_Inet.Ash_Inet2.ainet_SetProductLang(newLang.FullID);
        }

        // Crash logs 
        public void initLogs()
        {
            log.Info("initializing BGR crashhandler");
            // Both the module log and the crash log names are built for "imageprocessor" and
            // handed to BGRApp under the "BGR" tag.
            string sModuleLogfile = CreateLogFilenameForModule("imageprocessor");
            string sCrashfileSubname = CreateCrashlogFilenameForLibrary("imageprocessor");
            BGR.Interop.classes.BGRApp.Instance.Init_LogFiles("BGR",
                                                              sModuleLogfile,
                                                              sCrashfileSubname);
        }


        private void initLangs()
        {
            log.Info("initializing languages");

            // All five language sets are read from the same LanguagePath, each under its own name.
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "ashinet3");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "peru");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "portal");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "CommonCS");
            Ash_Lang2.AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "BGRemoverCS");
        }
    }
}
