using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Obrefen.CalveLor.DBInstaller
{
    /// <summary>
    /// A text log in the installer's Logs folder, named &lt;prefix&gt;.&lt;feature&gt;.log. Logs made with
    /// the same prefix belong to one run. Writing never throws to the caller.
    /// </summary>
    public sealed class DBInstallerLog
    {
        #region Variable declarations
        /// <summary>
        /// The default prefix format, for example 2006.07.25.00.52.
        /// </summary>
        private const string PrefixFormat = "yyyy.MM.dd.HH.mm";

        private const string SeparatorLineSymbol = "===============================================================================";

        /// <summary>
        /// The Logs folder the installer uses, below Program Files.
        /// </summary>
        private static readonly string LogsDirectory = Path.GetFullPath(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Obrefen", "CalveLor", "Logs"));

        private readonly string namePrefix;
        private readonly string logFileName;
        private readonly string logFileFullName;
        private readonly object logFileLock = new object();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the log file, or appends to one of the same name, and writes its header. An empty prefix takes the current time.
        /// </summary>
        public DBInstallerLog(string featureName, string logNamePrefix)
        {
            DateTime logStart = DateTime.Now;
            this.namePrefix = string.IsNullOrEmpty(logNamePrefix) ? logStart.ToString(PrefixFormat, CultureInfo.InvariantCulture) : logNamePrefix;

            if (!Directory.Exists(LogsDirectory))
            {
                Directory.CreateDirectory(LogsDirectory);
            }

            this.logFileName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.log", this.namePrefix, featureName);
            this.logFileFullName = Path.Combine(LogsDirectory, this.logFileName);

            using (StreamWriter logFileWriter = new StreamWriter(this.logFileFullName, true))
            {
                logFileWriter.WriteLine(SeparatorLineSymbol);
                logFileWriter.WriteLine(" \tBegin log: " + this.logFileName);
                logFileWriter.WriteLine("\t{0}", logStart.ToString("F", CultureInfo.InvariantCulture));
                logFileWriter.WriteLine("\tCommand Line: " + Environment.CommandLine);
                logFileWriter.WriteLine(SeparatorLineSymbol);
                logFileWriter.WriteLine();
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The prefix shared by every log of this run, for example 2006.07.25.00.52.
        /// </summary>
        public string NamePrefix
        {
            get { return this.namePrefix; }
        }

        public string LogFilePath
        {
            get { return this.logFileFullName; }
        }

        /// <summary>
        /// The log path without spaces, because it is written unquoted into SPOOL commands and after
        /// "&gt;&gt;". A path with a space gets its 8.3 form; if that fails, the long path is returned.
        /// </summary>
        public string LogFileShortPath
        {
            get
            {
                string shortPath = this.logFileFullName;
                try
                {
                    if (shortPath.Contains(" "))
                    {
                        shortPath = DBInstallerFileIO.GetShortPathName(this.logFileFullName);
                    }
                }
                catch (Win32Exception ex)
                {
                    this.WriteLine("ERROR: Unable to get the log file short name: {0}", ex.Message);
                }
                return shortPath;
            }
        }
        #endregion

        #region public functions
        /// <summary>
        /// Writes a line. Without arguments the text is written as it is, so exception text with
        /// braces is kept. A format error drops the line.
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            lock (this.logFileLock)
            {
                try
                {
                    using (StreamWriter logFileWriter = new StreamWriter(this.logFileFullName, true))
                    {
                        if (args == null || args.Length == 0)
                        {
                            logFileWriter.WriteLine(format);
                        }
                        else
                        {
                            logFileWriter.WriteLine(format, args);
                        }
                    }
                }
                catch (Exception exception)
                {
                    exception.ToString();
                }
            }
        }

        /// <summary>
        /// Writes a line with every occurrence of clearText replaced by five stars.
        /// </summary>
        public void WriteLineSecure(string clearText, string format, params object[] args)
        {
            this.WriteLineSecure(new string[] { clearText }, false, format, args);
        }

        /// <summary>
        /// Writes a line with every occurrence of each non-empty clear text replaced by five stars,
        /// matched ignoring case when ignoreCase is set.
        /// </summary>
        public void WriteLineSecure(string[] clearTexts, bool ignoreCase, string format, params object[] args)
        {
            try
            {
                string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
                foreach (string clearText in clearTexts)
                {
                    if (!string.IsNullOrEmpty(clearText))
                    {
                        message = Regex.Replace(message, Regex.Escape(clearText), "*****", ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                    }
                }
                this.WriteLine(message);
            }
            catch (Exception exception)
            {
                this.WriteLine("Error stripping clear text: {0}", exception.Message);
            }
        }

        public void TraceEnter(MemberInfo memberInfo)
        {
            this.WriteLine(string.Empty);
            this.WriteLine(">>> Enter: {0}.{1}()", memberInfo.DeclaringType.Name, memberInfo.Name);
        }

        public void TraceExit(MemberInfo memberInfo)
        {
            this.WriteLine("<<< Exit: {0}.{1}()", memberInfo.DeclaringType.Name, memberInfo.Name);
            this.WriteLine(string.Empty);
        }

        /// <summary>
        /// TraceEnter with the time, for the longer steps.
        /// </summary>
        public void TraceEnterEx(MemberInfo memberInfo)
        {
            this.WriteLine(string.Empty);
            this.WriteLine(">>> Enter: {0}.{1}() {2}", memberInfo.DeclaringType.Name, memberInfo.Name,
                DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
        }

        public void TraceExitEx(MemberInfo memberInfo)
        {
            this.WriteLine("<<< Exit: {0}.{1}() {2}", memberInfo.DeclaringType.Name, memberInfo.Name,
                DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            this.WriteLine(string.Empty);
        }

        /// <summary>
        /// Appends a text file to this log, each line behind the label. The source is deleted only
        /// when it was read whole and deleteSourceOnSuccess is set.
        /// </summary>
        public bool MergeFile(string mergeLabel, string sourceFile, bool deleteSourceOnSuccess)
        {
            bool success = true;
            this.WriteLine("{0}|  Begin File: {1}", mergeLabel, sourceFile);

            try
            {
                using (StreamReader inputStream = new StreamReader(sourceFile))
                {
                    string line;
                    while ((line = inputStream.ReadLine()) != null)
                    {
                        this.WriteLine("{0}|  {1}", mergeLabel, line);
                    }
                }
            }
            catch (Exception exception)
            {
                success = false;
                this.WriteLine("{0}|  Error merging file: {1}", mergeLabel, sourceFile);
                this.WriteLine(exception.ToString());
            }

            this.WriteLine("{0}|  End File: {1}", mergeLabel, sourceFile);

            if (success && deleteSourceOnSuccess && File.Exists(sourceFile))
            {
                try
                {
                    File.Delete(sourceFile);
                }
                catch (Exception ex)
                {
                    this.WriteLine("{0}| IGNORE: {1}", mergeLabel, ex.Message);
                }
            }

            return success;
        }

        /// <summary>
        /// The log file path, so a log can be named in a message.
        /// </summary>
        public override string ToString()
        {
            return this.logFileFullName;
        }
        #endregion
    }
}
