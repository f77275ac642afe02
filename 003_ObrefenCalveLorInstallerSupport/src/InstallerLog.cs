using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;

namespace Obrefen.CalveLor.Installer.Support
{
  /// <summary>
  /// Support methods and functions for the installer.
  /// </summary>
  [Serializable]
  public class InstallerLog
  {
    /// <summary>
    /// The timestamp format for the log file prefix, default: YYYY.MM.DD.HH.MM
    /// </summary>
    private const string PrefixFormat = "yyyy.MM.dd.HH.mm";

    /// <summary>
    /// Used to wrap a string containing spaces so that it is contained in quotes.
    /// </summary>
    private const string Quote = "\"";

    /// <summary>
    /// Symbol used to depict a line separator. 
    /// </summary>
    private const string SeparatorLineSymbol = "===================================================================================================";

    /// <summary>
    /// The log feature name
    /// </summary>
    private readonly string logFeatureName;

    /// <summary>
    /// Full path to the log file.
    /// </summary>
    private readonly string logFileFullName;

    /// <summary>
    /// Log file name.
    /// </summary>
    private readonly string logFileName;

    /// <summary>
    /// The log file lock, this lock is used to place a guard around
    /// read/write access to the log file.
    /// This is required to make the log class thread safe.
    /// </summary>
    private readonly object logFileLock = new object();

    /// <summary>
    /// Log file prefix name i.e. 2006.07.25.00.52.
    /// </summary>
    private readonly string namePrefix;

    /// <summary>
    /// Start time of the installer in local time.
    /// </summary>
    private readonly DateTime startTime = DateTime.Now;

    /// <summary>
    /// Flag to indicate that the class has been disposed.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// End time of the installer processing sequence in local time.
    /// </summary>
    private DateTime processingTimeEnd = DateTime.Now;

    /// <summary>
    /// Start time of the installer processing sequence in local time.
    /// </summary>
    private DateTime processingTimeStart = DateTime.Now;

    /// <summary>
    /// Full path to the warnings log file.
    /// </summary>
    private string warningsLogFileFullName = string.Empty;

    /// <summary>
    /// Collection of warning messages to be presented to the user at the end of the install.
    /// </summary>
    private Collection<string> warningsList;

    /// <summary>
    /// Initializes a new instance of the InstallerLog class.
    /// </summary>
    /// <param name="featureName">Text identified for the has to be logged in the log file name.</param>
    public InstallerLog(string featureName)
      : this(featureName, string.Empty)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the InstallerLog class.
    /// </summary>
    /// <param name="featureName">Text identified for the has to be logged in the log file name.</param>
    /// <param name="logNamePrefix">The log name prefix to use when constructiong the log file name.</param>
    public InstallerLog(string featureName, string logNamePrefix)
    {
      DateTime logStart = DateTime.Now;
      // Every log made by one run shares this prefix, so the main, warnings and registry logs sort
      // together. The default has minute resolution, for example 2006.07.25.00.52.
      this.namePrefix = string.IsNullOrEmpty(logNamePrefix) ? logStart.ToString(InstallerLog.PrefixFormat, CultureInfo.InvariantCulture) : logNamePrefix;
      string directoryPath = GlobalData.Instance.LogsDirectory;
      // The feature name always gets "Install." in front, so feature "Main" gives a file named
      // like 2006.07.25.00.52.Install.Main.log.
      this.logFeatureName = "Install." + featureName;
      
      // The logs directory must exist before the header is written below. CreateDirectory also
      // creates any missing parent folders.
      if (!Directory.Exists(directoryPath))
      {
        Directory.CreateDirectory(directoryPath);
      }

      BuildInfoAttribute buildInfo;

      // Get the version build number from the attributes.
      try
      {
        // GetCustomAttribute returns null when the attribute is absent, and that does not go to
        // the catch. Only an exception leads to the placeholder build info.
        buildInfo = (BuildInfoAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(BuildInfoAttribute));
      }
      catch
      {
        // Unknown build attribute.
        buildInfo = new BuildInfoAttribute("0.0.0.0 [unknown]", "000", "000");
      }
      
      // The name is chosen and the file created under the lock, so this instance writes no other
      // line before the header.
      lock (this.logFileLock)
      {
        StringBuilder message = new StringBuilder(string.Empty);
        message.AppendFormat("{0}.{1}.log", this.namePrefix, this.logFeatureName);
        this.logFileName = message.ToString();
        this.logFileFullName = Path.Combine(directoryPath, this.logFileName);

        // Add a time stamp to the log file This will make every log file name unique.
        if (File.Exists(this.logFileFullName))
        {
          // Change the prefix to a newer time stamp in the event that a log file name with the
          // same name existed already.  This will intermml distribute the names in time and give
          // subsequent messages/debugging something to work with.
          this.namePrefix = DateTime.Now.ToString(InstallerLog.PrefixFormat, CultureInfo.InvariantCulture);

          // The name is rebuilt from the newer prefix. NamePrefix and every later log made from it
          // (warnings, registry dump) then use that prefix too.
          message = new StringBuilder(string.Empty);
          message.AppendFormat("{0}.{1}.log", this.namePrefix, this.logFeatureName);
          this.logFileName = message.ToString();
          this.logFileFullName = Path.Combine(directoryPath, this.logFileName);
        }

        // Create the log file, or append to it when the name is still in use.
        using (StreamWriter logFileWriter = new StreamWriter(this.logFileFullName, true))
        {
          logFileWriter.WriteLine(InstallerLog.SeparatorLineSymbol);
          logFileWriter.WriteLine(" \tBegin log: " + this.logFileName);
          // The "F" pattern with the invariant culture gives a full date and long time in English,
          // whatever the machine's culture is.
          logFileWriter.WriteLine("\t{0}", logStart.ToString("F", CultureInfo.InvariantCulture));
          logFileWriter.WriteLine("\tCommand Line: " + Environment.CommandLine);
          logFileWriter.WriteLine("\tInstaller Version: " + buildInfo.Identifier);
          logFileWriter.WriteLine("\tRevision Info: {0} : {1}", buildInfo.CalveLorRevision, buildInfo.InstallerRevision);
          logFileWriter.WriteLine(InstallerLog.SeparatorLineSymbol);
          logFileWriter.WriteLine();
          logFileWriter.Close();
        }
      }
    }

    /// <summary>
    /// Finalizes an instance of the InstallerLog class.
    /// </summary>
    ~InstallerLog()
    {
      // No footer is written while the controller is rebooting, so a run that resumes after a
      // reboot keeps one log without an end block.
      if (GlobalData.Instance.ControllerMode != GlobalData.ControlMode.Rebooting)
      {
        DateTime logEnd = DateTime.Now;
        // The three spans are measured from local DateTime ticks. Interview time runs from object
        // creation to ProcessTimeStart, and Process time runs from ProcessTimeStart to
        // ProcessTimeEnd. Both start out equal to creation time, so both are zero unless the
        // setters are used.
        TimeSpan totalTime = new TimeSpan(logEnd.Ticks - this.startTime.Ticks);
        TimeSpan interviewTime = new TimeSpan(this.processingTimeStart.Ticks - this.startTime.Ticks);
        TimeSpan processingTime = new TimeSpan(this.processingTimeEnd.Ticks - this.processingTimeStart.Ticks);

        lock (this.logFileLock)
        {
          // A finalizer must not throw, so any failure to write the footer is swallowed.
          try
          {
            using (StreamWriter logFileWriter = new StreamWriter(this.logFileFullName, true))
            {
              logFileWriter.WriteLine(InstallerLog.SeparatorLineSymbol);
              logFileWriter.WriteLine("\tEnd log: " + this.logFileFullName);
              logFileWriter.WriteLine("\tLog Start: {0}", this.startTime.ToString("s", CultureInfo.InvariantCulture));
              logFileWriter.WriteLine("\tLog End  : {0}", logEnd.ToString("s", CultureInfo.InvariantCulture));
              logFileWriter.WriteLine();
              // The Hours, Minutes and Seconds parts are printed without padding. For example, a
              // start at 10:00:00 with processing starting at 10:05:30 prints "Interview 0:5:30".
              logFileWriter.WriteLine("\tElapse Time {0}:{1}:{2}", totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
              logFileWriter.WriteLine();
              logFileWriter.WriteLine("\tInterview {0}:{1}:{2}", interviewTime.Hours, interviewTime.Minutes, interviewTime.Seconds);
              logFileWriter.WriteLine("\tProcess   {0}:{1}:{2}", processingTime.Hours, processingTime.Minutes, processingTime.Seconds);
              logFileWriter.WriteLine(InstallerLog.SeparatorLineSymbol);
              logFileWriter.WriteLine();
              logFileWriter.Close();
            }
          }
          catch (Exception e)
          {
            e.ToString();
          }
        }

        // This keeps the lock object reachable until the footer write above has finished.
        System.GC.KeepAlive(this.logFileLock);
      }
    }

    /// <summary>
    /// Gets the full log file path i.e. C:\Obrefen\Logs\2006.02.16.09.08.Install.XSS.log
    /// </summary>
    public string LogFilePath
    {
      get { return this.logFileFullName; }
    }

    /// <summary>
    /// Gets the full log file path using short names i.e. C:\Obrefen\Logs\2006.02.16.09.08.Install.XSS.log
    /// </summary>
    public string LogFileShortPath
    {
      get
      {
        // The 1024-character buffer bounds the short path. GetShortPathName returns 0 on failure,
        // and returns the needed size without filling the buffer when the buffer is too small.
        StringBuilder outString = new StringBuilder(1024);

        // Lets get a short path to the logs directory, but using windows 8.3 notation.  This is to
        // avoid issues with 3rd party products that do poor string handling and fail on long path names.
        uint pathLen = NativeMethods.GetShortPathName(this.logFileFullName, outString, outString.Capacity);
        if (pathLen == 0)
        {
          // There was some unknown error, we'll default however just in case.
          this.WriteLine("ERROR: Unable to get the log directory short name, using C:\\Obrefen\\Logs\\...");
          // The fallback path is built from the file name only, under a fixed folder, and not from
          // the real logs directory.
          outString = new StringBuilder(Path.Combine(@"c:\Obrefen\Logs", this.logFileName));
        }

        return outString.ToString();
      }
    }

    /// <summary>
    /// Gets the prefix name of the log file i.e. 2006.07.25.00.52 this is used to create a
    /// a common set of log file names i.e. 2006.07.25.00.52.Install.Main.log
    /// 2006.07.25.00.52.Install.Warnings.log
    /// </summary>
    public string NamePrefix
    {
      get { return this.namePrefix; }
    }

    /// <summary>
    /// Gets or sets the ending time of the processing sequence.
    /// </summary>
    public DateTime ProcessTimeEnd
    {
      get
      {
        return this.processingTimeEnd;
      }

      set
      {
        this.processingTimeEnd = value;
      }
    }

    /// <summary>
    /// Gets or sets the starting time of the processing sequence.
    /// </summary>
    public DateTime ProcessTimeStart
    {
      get
      {
        return this.processingTimeStart;
      }

      set
      {
        this.processingTimeStart = value;
      }
    }

    /// <summary>
    /// Gets the collection of warning messages to be presented to the user at the end of the install.
    /// </summary>
    public Collection<string> WarningsList
    {
      get { return this.warningsList; }
    }

    /// <summary>
    /// Gets the full path to the warnings log file.
    /// </summary>
    public string WarningsLogFilePath
    {
      get { return this.warningsLogFileFullName; }
    }

    /// <summary>
    /// Adds a message to the warning log, each string is saved in <see cref="WarningsList"/>
    /// which can be displayed to the user.
    /// </summary>
    /// <param name="message">A warning message.</param>
    public void AddWarning(string message)
    {
      // If we have never called this method before, lets make a new warnings log.
      if (string.IsNullOrEmpty(this.warningsLogFileFullName))
      {
        // The warnings file is created on first use and is then reused for the rest of the run. It
        // keeps this log's prefix, so its name is like <prefix>.Install.Warnings.log. Whichever of
        // the two warning methods runs first fixes the file name.
        this.warningsLogFileFullName = new InstallerLog("Warnings", this.namePrefix).LogFilePath;
      }

      if (this.warningsList == null)
      {
        this.warningsList = new Collection<string>();
      }

      this.warningsList.Add(message);
      // Every warning is also noted in the main log, together with the path of the warnings file.
      this.WriteLine("WARNING was put in the warnings log:");
      this.WriteLine("  " + message);
      this.WriteLine("  See \"{0}\" for more information about this warning.", this.warningsLogFileFullName);
      // WriteLine passes an empty args array, never null, so the message is used as a composite
      // format string. Any literal braces in the message must be doubled.
      this.WriteLineToLog(this.warningsLogFileFullName, string.Empty);
      this.SeparatorLine(this.warningsLogFileFullName);
      this.WriteLineToLog(this.warningsLogFileFullName, string.Empty);
      this.WriteLineToLog(this.warningsLogFileFullName, message);
      this.WriteLineToLog(this.warningsLogFileFullName, string.Empty);
    }

    /// <summary>
    /// Writes the message to a special warning log, use this method generate additional information
    /// beyond what has been added with the <see cref="AddWarning"/> method.
    /// </summary>
    /// <param name="format">Log message format.</param>
    /// <param name="args">Log message arguments.</param>
    public void AddWarningWriteLine(string format, params object[] args)
    {
      // WarningsLogFileFullName will always start with "" or the creator.
      if (string.IsNullOrEmpty(this.warningsLogFileFullName))
      {
        // logFeatureName already starts with "Install.", so feature X gives
        // <prefix>.Install.Install.X.Warnings.log. That name differs from the one AddWarning uses.
        this.warningsLogFileFullName = new InstallerLog(this.logFeatureName + ".Warnings", this.namePrefix).LogFilePath;
      }

      if (this.warningsList == null)
      {
        this.warningsList = new Collection<string>();
      }

      StringBuilder message = new StringBuilder();
      // Formatting is done here with the invariant culture, so numbers and dates in args do not
      // depend on the user's locale.
      message.AppendFormat(CultureInfo.InvariantCulture, format, args);
      // This text goes only to the warnings file. It is not added to WarningsList and is not
      // echoed to the main log.
      this.WriteLineToLog(this.warningsLogFileFullName, message.ToString());
    }

    /// <summary>
    /// Disposes the log.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "There is no need to call suppress finalize here, as it will never be called.")]
    public void Dispose()
    {
      // Dispose only sets the flag. SuppressFinalize then stops the finalizer, so a disposed log
      // never gets its End log footer.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Writes the all of windows registry into a log file.
    /// </summary>
    public void DumpRegistry()
    {
      DateTime timeStamp = DateTime.Now;
      // The registry log name includes HH.mm.ss, so several dumps in one run stay separate files
      // that share the run's prefix.
      InstallerLog regLog = new InstallerLog("RegDump." + timeStamp.ToString("HH.mm.ss", CultureInfo.InvariantCulture), this.NamePrefix);

      // The main log records only where the dump went, not the dump contents.
      this.SeparatorLine();
      this.WriteLine("Begin Dump: Registry");
      this.WriteLine("  File: {0}", regLog.LogFilePath);
      this.WriteLine("End Dump: Registry");
      this.SeparatorLine();
      this.WriteLine();

      // Each tree is exported and appended in this order. A missing key writes "Registry key not
      // found" and the next key is still tried.
      InstallerLog.RegistryTreeDump(regLog, InstallerUtils.HKey.LocalMachine, "Software\\Obrefen");
      InstallerLog.RegistryTreeDump(regLog, InstallerUtils.HKey.LocalMachine, "Software\\Oracle");
      InstallerLog.RegistryTreeDump(regLog, InstallerUtils.HKey.LocalMachine, "Software\\Microsoft\\MSDTC");
      InstallerLog.RegistryTreeDump(regLog, InstallerUtils.HKey.LocalMachine, "Software\\Microsoft\\Rpc\\Internet");
      InstallerLog.RegistryTreeDump(regLog, InstallerUtils.HKey.LocalMachine, "System\\CurrentControlSet\\Services\\TcpIp");
      InstallerLog.RegistryTreeDump(regLog, InstallerUtils.HKey.CurrentUser, "Software\\Obrefen");
    }

    /// <summary>
    /// Merges a text file into the log fomating each line as the file is appended.
    /// </summary>
    /// <param name="mergeLabel">A label to put at the beginning of each line merged into the log.</param>
    /// <param name="sourceFile">The full path to the source file.</param>
    /// <returns>True if the file was properly merged, otherwise false.</returns>
    public bool MergeFile(string mergeLabel, string sourceFile)
    {
      return this.MergeFile(mergeLabel, sourceFile, false);
    }

    /// <summary>
    /// Merges a text file into the log fomating each line as the file is appended.
    /// </summary>
    /// <param name="mergeLabel">A label to put at the beginning of each line merged into the log.</param>
    /// <param name="sourceFile">The full path to the source file.</param>
    /// <param name="deleteSourceOnSuccess">True to attempt to delete the source file upon success.</param>
    /// <returns>True if the file was properly merged, otherwise false.</returns>
    public bool MergeFile(string mergeLabel, string sourceFile, bool deleteSourceOnSuccess)
    {
      bool success = true;
      this.WriteLine();
      this.WriteLine("{0}|  ****************************************************************************************************", mergeLabel);
      this.WriteLine("{0}|  ****************************************************************************************************", mergeLabel);
      this.WriteLine("{0}|  Begin File: {1}", mergeLabel, sourceFile);
      this.WriteLine("{0}|", mergeLabel);

      try
      {
        using (StreamReader inputStream = new StreamReader(sourceFile))
        {
          // Peek returns -1 at end of stream, so an empty source file merges no lines and still
          // counts as a success.
          while (inputStream.Peek() >= 0)
          {
            // Each source line becomes part of a format string, so braces in the merged text can
            // make that WriteLine fail silently.
            this.WriteLine("{0}|  {1}", mergeLabel, inputStream.ReadLine());
          }

          inputStream.Close();
        }
      }
      catch (Exception exception)
      {
        success = false;
        this.WriteLine("{0}|", mergeLabel);
        this.WriteLine("{0}|  Error merging file: {1}", mergeLabel, sourceFile);
        this.WriteLine(exception.ToString());
      }

      this.WriteLine("{0}|", mergeLabel);
      this.WriteLine("{0}|  End File: {1}", mergeLabel, sourceFile);

      // The source file is deleted only when the whole read succeeded and the caller asked for it.
      // A failed delete does not change the returned value.
      if (success)
      {
        if (deleteSourceOnSuccess)
        {
          if (File.Exists(sourceFile))
          {
            try
            {
              this.WriteLine("{0}| INFO: Deleting source file.", mergeLabel);
              File.Delete(sourceFile);
            }
            catch (Exception ex)
            {
              this.WriteLine("{0}| IGNORE: {1}", mergeLabel, ex.Message);
              
              // This is more of an annoyance than anything else, we have to ignore this.
            }
          }
        }
      }

      this.WriteLine("{0}|  ****************************************************************************************************", mergeLabel);
      this.WriteLine("{0}|  ****************************************************************************************************", mergeLabel);
      this.WriteLine();
      return success;
    }

    /// <summary>
    /// Records information about the current culture.
    /// </summary>
    public void RecordCultureInfo()
    {
      // CurrentRegion is taken outside the try, so a failure here reaches the caller instead of
      // being logged.
      RegionInfo regionInfo = RegionInfo.CurrentRegion;
      this.SeparatorLine();
      this.WriteLine("BEGIN REGION INFORMATION:");

      try
      {
        this.WriteLine("  Name:                         {0}", regionInfo.Name);
        this.WriteLine("  DisplayName:                  {0}", regionInfo.DisplayName);
        this.WriteLine("  EnglishName:                  {0}", regionInfo.EnglishName);
        this.WriteLine("  IsMetric:                     {0}", regionInfo.IsMetric);
        this.WriteLine("  ThreeLetterISORegionName:     {0}", regionInfo.ThreeLetterISORegionName);
        this.WriteLine("  ThreeLetterWindowsRegionName: {0}", regionInfo.ThreeLetterWindowsRegionName);
        this.WriteLine("  TwoLetterISORegionName:       {0}", regionInfo.TwoLetterISORegionName);
        this.WriteLine("  CurrencySymbol:               {0}", regionInfo.CurrencySymbol);
        this.WriteLine("  ISOCurrencySymbol:            {0}", regionInfo.ISOCurrencySymbol);
      }
      catch (Exception exception)
      {
        this.WriteLine("Undefined valued in RegionInfo" + exception.Message);
      }

      this.WriteLine("END REGION INFORMATION");
      this.SeparatorLine();
      this.WriteLine();

      CultureInfo currentCulture = CultureInfo.CurrentCulture;
      this.SeparatorLine();
      this.WriteLine("BEGIN CULTURE INFORMATION:");

      try
      {
        this.WriteLine("  Name:                           {0}", currentCulture.Name);
        this.WriteLine("  NativeName:                     {0}", currentCulture.NativeName);
        this.WriteLine("  DisplayName:                    {0}", currentCulture.DisplayName);
        this.WriteLine("  EnglishName:                    {0}", currentCulture.EnglishName);
        this.WriteLine("  ThreeLetterISOLanguageName:     {0}", currentCulture.ThreeLetterISOLanguageName);
        this.WriteLine("  ThreeLetterWindowsLanguageName: {0}", currentCulture.ThreeLetterWindowsLanguageName);
        this.WriteLine("  TwoLetterISOLanguageName:       {0}", currentCulture.TwoLetterISOLanguageName);
        this.WriteLine("  IsReadOnly:                     {0}", currentCulture.IsReadOnly);
        this.WriteLine("  IsNeutralCulture:               {0}", currentCulture.IsNeutralCulture);
        this.WriteLine("  LCID:                           {0}", currentCulture.LCID);
        this.WriteLine("  CompareInfo:                    {0}", currentCulture.CompareInfo);
        this.WriteLine("  Parent:                         {0}", currentCulture.Parent);
        this.WriteLine("  TextInfo:                       {0}", currentCulture.TextInfo);
      }
      catch (Exception exception)
      {
        this.WriteLine("Undefined valued in CultureInfo" + exception.Message);
      }

      this.WriteLine("END CULTURE INFORMATION");
      this.SeparatorLine();
      this.WriteLine();

      CultureInfo currentUICulture = CultureInfo.CurrentUICulture;
      this.SeparatorLine();
      this.WriteLine("BEGIN UI CULTURE INFORMATION:");

      try
      {
        this.WriteLine("  Name:                           {0}", currentUICulture.Name);
        this.WriteLine("  NativeName:                     {0}", currentUICulture.NativeName);
        this.WriteLine("  DisplayName:                    {0}", currentUICulture.DisplayName);
        this.WriteLine("  EnglishName:                    {0}", currentUICulture.EnglishName);
        this.WriteLine("  ThreeLetterISOLanguageName:     {0}", currentUICulture.ThreeLetterISOLanguageName);
        this.WriteLine("  ThreeLetterWindowsLanguageName: {0}", currentUICulture.ThreeLetterWindowsLanguageName);
        this.WriteLine("  TwoLetterISOLanguageName:       {0}", currentUICulture.TwoLetterISOLanguageName);
        this.WriteLine("  IsReadOnly:                     {0}", currentUICulture.IsReadOnly);
        this.WriteLine("  IsNeutralCulture:               {0}", currentUICulture.IsNeutralCulture);
        this.WriteLine("  LCID:                           {0}", currentUICulture.LCID);
        this.WriteLine("  CompareInfo:                    {0}", currentUICulture.CompareInfo);
        this.WriteLine("  Parent:                         {0}", currentUICulture.Parent);
        this.WriteLine("  TextInfo:                       {0}", currentUICulture.TextInfo);
      }
      catch (Exception exception)
      {
        this.WriteLine("Undefined valued in UI CultureInfo" + exception.Message);
      }

      this.WriteLine("END UI CULTURE INFORMATION");
      this.SeparatorLine();
      this.WriteLine();
    }

    /// <summary>
    /// Records information about the logical drives on the PC.
    /// </summary>
    public void RecordDriveInfo()
    {
      DriveInfo[] drives = DriveInfo.GetDrives();

      this.SeparatorLine();
      this.WriteLine("LOGICAL DISK DRIVES:");
      
      foreach (DriveInfo info in drives)
      {
        // A drive that is not ready throws on the size properties. The message is logged and the
        // loop goes on to the next drive.
        try
        {
          switch (info.DriveType)
          {
            case DriveType.Fixed:
              // The values are converted from bytes to GiB, and "n2" keeps two decimals. For
              // example, 500107862016 bytes prints as 465.76.
              double available = info.AvailableFreeSpace / 1024.0 / 1024.0 / 1024.0;              
              double free = info.TotalFreeSpace / 1024.0 / 1024.0 / 1024.0;
              double total = info.TotalSize / 1024.0 / 1024.0 / 1024.0;
              // {1,8} right-aligns each size in 8 characters, so the columns line up for disks
              // under 100000 GB.
              this.WriteLine("  {0} Fixed Disk: Size {1,8} GB: Available {2,8} GB: Total Free Space {3,8} GB", info.RootDirectory.Root, total.ToString("n2", CultureInfo.InvariantCulture), available.ToString("n2", CultureInfo.InvariantCulture), free.ToString("n2", CultureInfo.InvariantCulture));
              break;
            
            case DriveType.CDRom:
              this.WriteLine("  {0} CDROM Drive.", info.RootDirectory.Root);
              break;
            
            case DriveType.NoRootDirectory:
              this.WriteLine("  {0} No root directory.", info.RootDirectory.Root);
              break;
            
            case DriveType.Ram:
              this.WriteLine("  {0} RAM Disk.", info.RootDirectory.Root);
              break;
            
            case DriveType.Network:
              this.WriteLine("  {0} Remote drive.", info.RootDirectory.Root);
              break;
            
            case DriveType.Removable:
              this.WriteLine("  {0} Removable Media.", info.RootDirectory.Root);
              break;
            
            default:
              this.WriteLine("  {0} Unknown drive type.", info.RootDirectory.Root);
              break;
          }
        }
        catch (Exception ex)
        {
          this.WriteLine(ex.Message);
        }
      }

      this.SeparatorLine();
      this.WriteLine();
    }

    /// <summary>
    /// Records the environment variables to the log.
    /// </summary>
    public void RecordEnvironmentVariables()
    {
      this.SeparatorLine();
      this.WriteLine("Begin Dump: Environment Variables");

      try
      {
        System.Collections.IDictionary eVar = Environment.GetEnvironmentVariables();
        // The arrays are sized from Count taken on the same snapshot that supplies Keys and
        // Values, so the CopyTo calls fit.
        int iCount = eVar.Count;
        System.Collections.ICollection keys = eVar.Keys;
        System.Collections.ICollection values = eVar.Values;
        string[] keyString = new string[iCount];
        string[] valueString = new string[iCount];

        // Have to use an array of strings here to use the static Sort method.
        keys.CopyTo(keyString, 0);
        values.CopyTo(valueString, 0);
        // Array.Sort with two arrays reorders the values together with the keys, so each name
        // stays paired with its own value.
        Array.Sort(keyString, valueString);

        for (int ii = 0; ii < iCount; ii++)
        {
          this.WriteLine("  {0} = {1}", keyString[ii], valueString[ii]);
        }
      }
      catch (Exception exception)
      {
        this.WriteLine("  INFO: Unable to get environent variables: {0}", exception.Message);
      }

      this.WriteLine("End Dump: Environment Variables");
      this.SeparatorLine();
      this.WriteLine();
    }
    
    /// <summary>
    /// Records the adapter information to the log.
    /// </summary>
    public void RecordNetworkInfo()
    {
      try
      {
        ManagementClass networkAdapter = new ManagementClass("Win32_NetworkAdapterConfiguration");
        ManagementObjectCollection networkAdapterCollection = networkAdapter.GetInstances();

        // Only IP-enabled adapters are numbered, so numbers start at 1 and have no gaps.
        int ii = 1;

        this.WriteLine(InstallerLog.SeparatorLineSymbol);
        this.WriteLine("NETWORK ADAPTERS:");
        foreach (ManagementObject networkAdapterInfo in networkAdapterCollection)
        {
          if ((bool)networkAdapterInfo["IPEnabled"])
          {
            this.WriteLine("  Adapter #{0} MAC Address {1}", ii++, networkAdapterInfo["MACAddress"].ToString());

            try
            {
              // A missing WMI value is null, and ToString on null throws. The catch turns that
              // into "Not Specified".
              this.WriteLine("    DNS HostName {0}", networkAdapterInfo["DNSHostName"].ToString());
            }
            catch
            {
              this.WriteLine("    DNS HostName Not Specified.");

              // We don't have a not-specified error, the only property checking method is the try/catch.
            }

            try
            {
              this.WriteLine("    DNS Domain   {0}", networkAdapterInfo["DNSDomain"].ToString());
            }
            catch
            {
              this.WriteLine("    DNS Domain Not Specified.");

              // We don't have a not-specified error, the only property checking method is the try/catch.
            }

            // If this value is null, the foreach throws, the outer catch logs the error and any
            // remaining adapters are skipped.
            string[] addresses = (string[])networkAdapterInfo["IPAddress"];
            foreach (string address in addresses)
            {
              this.WriteLine("    IP Address: " + address);
            }
          }
        }
      }
      catch (Exception exception)
      {
        this.WriteLine("Error logging network information.");
        this.WriteLine(exception.ToString());
      }

      // The closing separator is written even when the listing failed part way.
      this.WriteLine(InstallerLog.SeparatorLineSymbol);
      this.WriteLine();
    }
    
    /// <summary>
    /// Records the system information to the log.
    /// </summary>
    public void RecordSystemInfo()
    {
      // Both DNS lookups are outside any try, so a resolution failure propagates to the caller and
      // nothing in this method is logged.
      string strHostName = Dns.GetHostName();
      IPHostEntry ipEntry = Dns.GetHostEntry(strHostName);
      WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();

      if (currentIdentity != null)
      {
        WindowsPrincipal currentPrincipal = new WindowsPrincipal(currentIdentity);

        lock (this.logFileLock)
        {
          try
          {
            bool isWow64Process;

            // IsWow64Process reports true only for a 32-bit process on a 64-bit OS. A 64-bit
            // process gets false, which is why IntPtr.Size is checked first. For example, a size
            // of 4 with a true result gives "64".
            NativeMethods.IsWow64Process(Process.GetCurrentProcess().Handle, out isWow64Process);

            // Detect whether its a 32 bit or a 64 bit architecture
            string osBitString = (IntPtr.Size == 8 || (IntPtr.Size == 4 && isWow64Process == true)) ? "64" : "32";
            // This block writes through its own stream under the lock, so the lines from other
            // threads using this instance cannot interleave with it.
            using (StreamWriter outputStream = new StreamWriter(this.logFileFullName, true))
            {
              outputStream.WriteLine(InstallerLog.SeparatorLineSymbol);
              outputStream.WriteLine("SYSTEM INFORMATION:");
              outputStream.WriteLine("  OS Name:         " + GlobalData.Instance.OperatingSystemName);
              outputStream.WriteLine("  OS Edition:      " + GlobalData.Instance.OperatingSystemEdition);
              outputStream.WriteLine("  OS Bits:         " + osBitString);
              outputStream.WriteLine("  OS PlatformID:   " + Environment.OSVersion.Platform);
              outputStream.WriteLine("  OS Version:      " + Environment.OSVersion.Version);
              outputStream.WriteLine("  OS Service Pack: " + Environment.OSVersion.ServicePack);
              outputStream.WriteLine();
              outputStream.WriteLine("  Country: " + RegionInfo.CurrentRegion.EnglishName);
              outputStream.WriteLine("  UI Language: " + CultureInfo.CurrentUICulture.EnglishName);
              outputStream.WriteLine();
              outputStream.WriteLine("  Identity: " + currentIdentity.Name);
              outputStream.WriteLine("  Administrator: " + currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator));
              outputStream.WriteLine("  User Name: " + Environment.UserName);
              outputStream.WriteLine("  Domain Name: " + Environment.UserDomainName);
              outputStream.WriteLine("  Machine Name: " + Environment.MachineName);
              outputStream.WriteLine("  System Directory: " + Environment.SystemDirectory);
              outputStream.WriteLine("  Program Files: " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
              outputStream.WriteLine();
              outputStream.WriteLine("  IPHostEntry Name: " + ipEntry.HostName);
              for (int i = 0; i < ipEntry.Aliases.Length; i++)
              {
                outputStream.WriteLine("  IPHostEntry Alias[{0}]: {1}", i, ipEntry.Aliases[i]);
              }

              for (int j = 0; j < ipEntry.AddressList.Length; j++)
              {
                outputStream.WriteLine("  IPHostEntry Address[{0}]: {1}", j, ipEntry.AddressList[j]);
              }

              outputStream.WriteLine(InstallerLog.SeparatorLineSymbol);
              outputStream.WriteLine();
              outputStream.Close();
            }
          }
          catch (Exception exception)
          {
            exception.ToString();
          }
        }
      }

      Process process = null;
      string systemInformation = string.Empty;
      string standardError = string.Empty;
      try
      {
        try
        {
          // We use a process here, because there is no "systeminfo" wrapper in the Framework.
          process = new Process();
          process.StartInfo.UseShellExecute = false;
          process.StartInfo.FileName = "systeminfo.exe";
          process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          process.StartInfo.CreateNoWindow = true;
          process.StartInfo.RedirectStandardOutput = true;
          process.StartInfo.RedirectStandardError = true;
          process.Start();
          // Both redirected streams are read to the end before WaitForExit, standard error
          // alongside standard output, so neither pipe fills while the other is read.
          var standardErrorReader = process.StandardError.ReadToEndAsync();
          systemInformation = process.StandardOutput.ReadToEnd();
          standardError = standardErrorReader.Result;
          process.WaitForExit();
        }
        catch (Exception ex)
        {
          // A failure to start or read systeminfo is only noted. The block below still runs, with
          // empty strings.
          this.WriteLine("IGNORE: {0}", ex.Message);

          // On Japanese platforms if the installer is not setup properly for Double Byte then the
          // SysInfo program will return no data with a non-zero return code.
          // We will just ignore this usually.
        }
      }
      finally
      {
        if (process != null)
        {
          // Close releases the process handle and the redirected streams, whether or not Start
          // succeeded.
          process.Close();
        }
      }

      this.WriteLine(InstallerLog.SeparatorLineSymbol);
      this.WriteLine("SYSTEM DETAILS (systeminfo.exe):");
      // The output is written as a format string, so a brace in the systeminfo text makes this
      // line fail silently.
      this.WriteLine(systemInformation);
      this.WriteLine();
      this.WriteLine(standardError);
      this.WriteLine(InstallerLog.SeparatorLineSymbol);
      this.WriteLine();
    }

    /// <summary>
    /// Writes a line of seperator symbols to the current log file.
    /// </summary>
    public void SeparatorLine()
    {
      this.SeparatorLine(this.logFileFullName);
    }

    /// <summary>
    /// Used to leave useful tracing information in the log.
    /// </summary>
    /// <param name="memberInfo">Method Name.</param>
    public void TraceEnter(MemberInfo memberInfo)
    {
      // A null member, or one with no declaring type, writes a placeholder line instead of
      // throwing.
      if (memberInfo != null && memberInfo.DeclaringType != null)
      {
        this.WriteLine();
        this.WriteLine(">>> Enter: {0}.{1}()", memberInfo.DeclaringType.Name, memberInfo.Name);
      }
      else
      {
        this.WriteLine();
        this.WriteLine(">>> Enter: Method.Name.Not.Available, memberInfo was null.");
      }
    }

    /// <summary>
    /// Used to leave useful tracing information in the log.
    /// </summary>
    /// <param name="memberInfo">Method Name.</param>
    public void TraceExit(MemberInfo memberInfo)
    {
      this.TraceExit(memberInfo, null);
    }

    /// <summary>
    /// Used to leave useful tracing information in the log.
    /// </summary>
    /// <param name="memberInfo">Method Name.</param>
    /// <param name="exitMessage">True will log the message, false and null do not if null is passed in false is inferred.</param>
    public void TraceExit(MemberInfo memberInfo, string exitMessage)
    {
      // An empty exit message is treated the same as null: only the Exit line is written.
      if (!string.IsNullOrEmpty(exitMessage))
      {
        this.WriteLine("<<< {0}", exitMessage);
        this.WriteLine();
      }

      if (memberInfo != null && memberInfo.DeclaringType != null)
      {
        this.WriteLine("<<< Exit: {0}.{1}()", memberInfo.DeclaringType.Name, memberInfo.Name);
        this.WriteLine();
      }
      else
      {
        this.WriteLine("<<< Exit: Method.Name.Not.Available, memberInfo was null.");
        this.WriteLine();
      }
    }
    
    /// <summary>
    /// Writes a line without a timestamp.
    /// </summary>
    /// <param name="format">Log message format.</param>
    /// <param name="args">Log message arguments.</param>
    [Conditional("DEBUG")]
    public void WriteDebugLine(string format, params object[] args)
    {
      // Because of [Conditional("DEBUG")], calls to this method are removed from callers compiled
      // without DEBUG, including their argument expressions.
      this.WriteLineToLog(this.logFileFullName, format, args);
    }

    /// <summary>
    /// Writes a empty line.
    /// </summary>
    public void WriteLine()
    {
      // The empty string with an empty args array writes a blank line.
      this.WriteLine(string.Empty);
    }

    /// <summary>
    /// Writes a line without a timestamp.
    /// </summary>
    /// <param name="format">Log message format.</param>
    /// <param name="args">Log message arguments.</param>
    public void WriteLine(string format, params object[] args)
    {
      this.WriteLineToLog(this.logFileFullName, format, args);
    }

    /// <summary>
    /// Writes a line without a timestamp, but filters out clear text before
    /// writing the message to the log.
    /// </summary>
    /// <param name="clearText">The clear text to replaced.</param>
    /// <param name="format">Log message format.</param>
    /// <param name="args">Log message arguments.</param>
    public void WriteLineSecure(string clearText, string format, params object[] args)
    {
      try
      {
        // With no clear text there is nothing to mask, so the message itself is not logged at all.
        if (!string.IsNullOrEmpty(clearText))
        {
          StringBuilder message = new StringBuilder(string.Empty);
          message.AppendFormat(CultureInfo.InvariantCulture, format, args);
          // Every occurrence of the clear text is replaced with five stars, whatever its length,
          // so the log does not show the secret's length.
          message.Replace(clearText, "*****");
          this.WriteLine(message.ToString());
          // Only the encoded form of the secret is written, between > and <.
          this.WriteLine(">{0}<", GlobalData.Instance.EncodeValue(clearText));
        }
        else
        {
          this.WriteLine("Skipping secure write. Clear text was null or empty.");
        }
      }
      catch (Exception exception)
      {
        this.WriteLine("Error stripping clear text: {0}", exception.Message);
      }
    }

    /// <summary>
    /// Disposes the log object.
    /// </summary>
    /// <param name="disposing">True will dispose the object.</param>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose needs to be able to get to the protected method without it being virtual as per the FxCop notes.")]
    protected virtual void Dispose(bool disposing)
    {
      // The flag changes under the same lock that the writers use.
      lock (this.logFileLock)
      {
        if (!this.disposed)
        {
          if (disposing)
          {
            this.disposed = true;
          }
        }
      }
    }

    /// <summary>
    /// Dumps a registry tree to a log file.
    /// </summary>
    /// <param name="registryLog">The log to dump too.</param>
    /// <param name="hive">The HKEY to dump.</param>
    /// <param name="subKey">The subkey of the hive to dump.</param>
    private static void RegistryTreeDump(InstallerLog registryLog, InstallerUtils.HKey hive, string subKey)
    {
      // All dumps share this one temp file path, so the delete before each export keeps a stale
      // export from being mistaken for a new one.
      string logFilePath = GlobalData.Instance.FixedDirectory + @"\Logs\temp.log";
      try
      {
        StringBuilder tree = new StringBuilder();
        // The key path is quoted so that regedit gets names with spaces as one argument, for
        // example "HKEY_LOCAL_MACHINE\Software\Microsoft\MSDTC".
        tree.Append(InstallerLog.Quote);

        switch (hive)
        {
          case InstallerUtils.HKey.ClassesRoot:
            tree.Append(@"HKEY_CLASSES_ROOT\");
            break;

          case InstallerUtils.HKey.CurrentConfig:
            tree.Append(@"HKEY_CURRENT_CONFIG\");
            break;

          case InstallerUtils.HKey.CurrentUser:
            tree.Append(@"HKEY_CURRENT_USER\");
            break;

          case InstallerUtils.HKey.LocalMachine:
            tree.Append(@"HKEY_LOCAL_MACHINE\");
            break;

          case InstallerUtils.HKey.Users:
            tree.Append(@"HKEY_USERS\");
            break;
        }

        tree.Append(subKey);
        tree.Append(InstallerLog.Quote);

        registryLog.SeparatorLine();
        registryLog.WriteLine("BEGIN REGISTRY DUMP: {0}", tree);

        if (File.Exists(logFilePath))
        {
          File.Delete(logFilePath);
        }

        // regedit /E exports the key tree to the temp file. Waiting for it to exit makes sure the
        // file is complete before it is read.
        Process regEdit = Process.Start("regedit", @"/E " + InstallerLog.Quote + logFilePath + @"" + InstallerLog.Quote + @" " + tree);

        if (regEdit != null)
        {
          regEdit.WaitForExit();
        }

        // regedit leaves no file when the key is missing, so the absence of the file is read as
        // "not found".
        if (File.Exists(logFilePath))
        {
          StreamReader inputFile = new StreamReader(logFilePath);
          // This appends to the same registry log file through its short path. These lines are
          // copied raw, without format parsing.
          StreamWriter outputFile = new StreamWriter(registryLog.LogFileShortPath, true);
          string readLine;
          while ((readLine = inputFile.ReadLine()) != null)
          {
            outputFile.WriteLine(readLine);
          }

          inputFile.Close();
          outputFile.Close();

          // The temp export is removed after copying, so the next RegistryTreeDump call starts
          // clean.
          File.Delete(logFilePath);
        }
        else
        {
          registryLog.WriteLine("Registry key not found");
        }

        registryLog.WriteLine("END REGISTRY DUMP: {0}", tree);
        registryLog.SeparatorLine();
      }
      catch (Exception ex)
      {
        // Any failure ends this tree's dump with an INFO line, and the caller goes on to the next
        // tree.
        registryLog.WriteLine("INFO: {0}", ex.Message);
      }
    }

    /// <summary>
    /// Writes a line of seperator symbols to the specified log file.
    /// </summary>
    /// <param name="logFile">The full file path of the file you are writing to.</param>
    private void SeparatorLine(string logFile)
    {
      lock (this.logFileLock)
      {
        try
        {
          // The file is opened for append and closed for each separator, so a failed write loses
          // only that line.
          using (StreamWriter logFileWriter = new StreamWriter(logFile, true))
          {
            logFileWriter.WriteLine(InstallerLog.SeparatorLineSymbol);
            logFileWriter.Close();
          }
        }
        catch (Exception exception)
        {
          exception.ToString();
        }
      }
    }

    /// <summary>
    /// Writes a formated string to the specified log file without a timestamp.
    /// </summary>
    /// <param name="logFile">The full file path of the file you are writing to.</param>
    /// <param name="format">The writeLine format.</param>
    /// <param name="args">The writeLine arguments.</param>
    private void WriteLineToLog(string logFile, string format, params object[] args)
    {
      // The lock belongs to this instance only. Separate InstallerLog objects that write to the
      // same path do not exclude each other.
      lock (this.logFileLock)
      {
        StreamWriter logFileWriter = null;
        try
        {
          logFileWriter = new StreamWriter(logFile, true);
          // params gives an empty array, not null, when no arguments are passed, so the null
          // branch runs only when a caller passes null explicitly.
          if (args != null)
          {
            logFileWriter.WriteLine(format, args);
          }
          else
          {
            logFileWriter.WriteLine(format);
          }
        }
        catch (Exception exception)
        {
          // A failed open or format drops the line without any report, so logging never throws to
          // the caller.
          exception.ToString();
        }

        // The writer is closed outside the try, so a file that opened is still closed after a
        // format failure.
        if (logFileWriter != null)
        {
          logFileWriter.Close();
        }
      }
    }
  }
}
