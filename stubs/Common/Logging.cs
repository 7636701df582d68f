// Replacement of the maker's WPF library (Common), which can't be had: its logging. Each class gets a logger
// named after it that writes timestamped lines to the current log file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string sText);
        void Warning(string sText);
        void Error(string sText);
        void Exception(Exception ex);
    }
}

namespace Common.Logging.Classes
{
    using Common.Logging.Interfaces;

    public class LogfileManager
    {
        #region Members

        private static readonly LogfileManager g_Instance = new LogfileManager();

        private readonly object m_Lock = new object();

        // Lines logged before a log file is open; they are written when it opens.
        private readonly List<string> m_aPendingLines = new List<string>();

        private string m_sLogFile = null;

        #endregion Members

        #region API

        public static LogfileManager Instance
        {
            get { return g_Instance; }
        }

        /// <summary>
        /// A logger named after the class whose code calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            Type callerType = new StackFrame(1, false).GetMethod().DeclaringType;
            return new ClassLogger(callerType.FullName);
        }

        #endregion API

        #region Internal

        /// <summary>
        /// Makes sLogFile the current log file; the lines kept so far go there first.
        /// </summary>
        internal void Open(string sLogFile)
        {
            lock (m_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(sLogFile));
                File.AppendAllLines(sLogFile, m_aPendingLines);
                m_aPendingLines.Clear();
                m_sLogFile = sLogFile;
            }
        }

        internal void Write(string sLevel, string sName, string sText)
        {
            string sLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + sLevel + " " + sName + ": " + sText;
            lock (m_Lock)
            {
                if (m_sLogFile == null)
                {
                    m_aPendingLines.Add(sLine);
                }
                else
                {
                    File.AppendAllText(m_sLogFile, sLine + Environment.NewLine);
                }
            }
        }

        #endregion Internal
    }

    internal class ClassLogger : ILog
    {
        private readonly string m_sName;

        public ClassLogger(string sName)
        {
            m_sName = sName;
        }

        public void Info(string sText)
        {
            LogfileManager.Instance.Write("INFO", m_sName, sText);
        }

        public void Warning(string sText)
        {
            LogfileManager.Instance.Write("WARNING", m_sName, sText);
        }

        public void Error(string sText)
        {
            LogfileManager.Instance.Write("ERROR", m_sName, sText);
        }

        public void Exception(Exception ex)
        {
            LogfileManager.Instance.Write("ERROR", m_sName, ex.ToString());
        }
    }
}
