/*
 * Prepares an Oracle instance for the CalveLor database and then loads its schema by writing
 * SQL*Plus scripts and running them as child processes. DoWork is the single entry point. It
 * resolves the data-file folder, points MSDTC at the Oracle client libraries, and opens sqlnet.ora
 * to NTS. It then fixes NULL listener ports and writes and runs a different sequence of scripts
 * for each DBInstallerData configuration mode. Afterwards it closes sqlnet.ora again, removes
 * Oracle shortcuts and re-registers COM components. Fields filled at the start of DoWork, chiefly
 * DB_CREATE_FILE_DEST, CalveLorSQLDirectory and the account names and passwords, are read by every
 * script writer and runner, so those helpers depend on DoWork having set them first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace Obrefen.CalveLor.DBInstaller
{
      /// <summary>
      /// Connect actually to the database instance
      /// </summary>
      public sealed class DatabaseConfigure
      {
            #region Property Declarations

            /// <summary>
            /// Log file
            /// </summary>
            private DBInstallerLog   LOG;

            /// <summary>
            /// Utilities for common tasks
            /// </summary>
            private DBInstallerUtils UTIL;

            /// <summary>
            /// Where we saved text files to pass to Oracle processes
            /// </summary>
            private string           CalveLorSQLDirectory;

            /// <summary>
            /// Where Oracle is installed
            /// </summary>
            private string           OracleInstallDirectory;

            /// <summary>
            /// Oracle SYS account information
            /// </summary>
            private string           OracleSystemAccountPassword;
            /// <summary>
            /// DoWork copies these from DATA before any script is written. OracleSysAccountName and
            /// OracleSysAccountPassword are always the first two SQL*Plus arguments, so every
            /// generated script sees them as &amp;1 and &amp;2. The password comes from
            /// DATA.OracleAdminAccountPassword, the same source as OracleSystemAccountPassword.
            /// </summary>
            private string           OracleSysAccountName;
            private string           OracleSysAccountPassword;
            /// <summary>
            /// Passed as the eighth argument of CreateDatabase runs and used as &amp;8 to name the
            /// profile that gives the application user unlimited password life.
            /// </summary>
            private string           OracleUserProfileName;
            /// <summary>
            /// DoWork first loads these from DATA and then hands them by ref to
            /// UTIL.GetDocUserAccountInformation, which may replace them. Whatever they hold
            /// afterwards becomes &amp;3 and &amp;4 in CreateDatabase runs and the login for the
            /// wfpatch.sql run.
            /// </summary>
            private string           DocUserAccountName;
            private string           DocUserAccountPassword;
            /// <summary>
            /// Loaded only through UTIL.GetXdlAdminAccountInformation in DoWork. The password is
            /// later passed on the command line of SetupPDFWF.vbs in RegisterAndInstallAll.
            /// </summary>
            private string           XDLAdminAccountName;
            private string           XDLAdminAccountPassword;
            /// <summary>
            /// When this holds a non-empty value by the time RegisterAndInstallAll runs, it
            /// replaces the XDL admin password obtained in DoWork.
            /// </summary>
            internal string XdlAdminPassword { get; set; }

            #endregion

            /// <summary>
            /// Singleton containing all the data for the installation
            /// </summary>
            private DBInstallerData DATA = DBInstallerData.Instance;

            /// <summary>
            /// Create and work with Oracle data subdirectories
            /// </summary>
            private string DB_CREATE_FILE_DEST = "";

            // ================================
            //  SETTINGS FOR REGULAR TABLESPACE
            // --------------------------------
            private string AppIndexTblspc = "XWFINDX";
            /// <summary>
            /// The tablespace name above reaches SQL*Plus as a command-line argument: &amp;6 in
            /// CreateDatabase scripts and &amp;5 in DropAll scripts. The size strings and data-file
            /// name below are spliced literally into the CREATE TABLESPACE text, with the file
            /// placed under DB_CREATE_FILE_DEST.
            /// </summary>
            private string AppIndexInitialSize = "20544K";
            private string AppIndexMaxDataFileSize = "2097216K";
            private string AppIndexDatafile = "xwfindx01.dbf";

            // ================================
            //  SETTINGS FOR REGULAR TABLESPACE
            // --------------------------------
            private string AppDataTblspc = "XWFDATA";
            /// <summary>
            /// AppDataTblspc is argument &amp;5 in CreateDatabase scripts and &amp;4 in DropAll
            /// scripts. It is also the application user's default tablespace and quota target.
            /// These size strings are written into the statement as they stand.
            /// </summary>
            private string AppDataMaxDataFileSize = "2097216K";
            private string AppDataInitialSize = "204864K";
            private string AppDataDatafile = "xwfdata01.dbf";

            // ================================
            //  SETTINGS FOR LOB TABLESPACE
            // --------------------------------
            private string LOBTblspc = "XWFLOB1";
            /// <summary>
            /// LOBTblspc is argument &amp;7 in CreateDatabase scripts and &amp;6 in DropAll
            /// scripts. The first data file is created at LOBInitialSize and files two to four are
            /// added at expandedLOBInitialSize. All four autoextend to LOBMaxDataFileSize.
            /// </summary>
            private string LOBMaxDataFileSize = "4194368K";
            private string LOBInitialSize = "460864K";
            private string expandedLOBInitialSize = "1088K";
            private string LOBDatafile1 = "xwflob101.dbf";
            private string LOBDatafile2 = "xwflob102.dbf";
            private string LOBDatafile3 = "xwflob103.dbf";
            private string LOBDatafile4 = "xwflob104.dbf";

            // ================================
            //  Registry and system values
            // --------------------------------
            #region Constants
            /// <summary>
            /// Oracle database service name
            /// </summary>
            private string OracleServiceServiceName = "OracleService" + DBInstallerData.Instance.OracleSid;

            /// <summary>
            /// Oracle TNS listener service name
            /// </summary>
            private string OracleTNSListenerServiceName = "Oracle" + DBInstallerData.Instance.OracleHomeName + "TNSListener";

            /// <summary>
            /// Flag whether we are upgrading from a Oracle XE install
            /// </summary>
            private bool IsOracleXE = DBInstallerData.Instance.OracleHomeName.ToLower( CultureInfo.InvariantCulture ).Equals( "xe" );

            /// <summary>
            /// Oracle network configuration files and the default listener port.
            /// </summary>
            private string OracleNetAdminFolder = @"NETWORK\ADMIN";
            /// <summary>
            /// The two file names are combined with OracleInstallDirectory plus
            /// OracleNetAdminFolder and checked by CheckOracleLnsrPort. OraclelsnrPortStr is
            /// matched exactly and case-sensitively, so a line written as "PORT=NULL", without the
            /// single spaces, is not recognised.
            /// </summary>
            private string OracleTnsnamesCfgFile = @"tnsnames.ora";
            private string OracleListenerCfgFile = @"listener.ora";
            private string OraclelsnrPortStr = @"PORT = ";
            private string OracleDfltLsnrPortNum = @"1521";
            #endregion

            #region Construction

            /// <summary>
            /// Class constructor is called once by the GUI.
            /// </summary>
            /// <param name="log"></param>
            /// <param name="utilities"></param>
            public DatabaseConfigure(
                  DBInstallerLog log,
                  DBInstallerUtils utilities )
            {
                  // The field initializers above read DBInstallerData.Instance while this object
                  // is built, so OracleSid and a non-null OracleHomeName must already be set in
                  // DATA. The constructor only stores its collaborators. Paths and account values
                  // stay unset until DoWork fills them, and RegisterAndInstallAll reads an XDL
                  // password that only DoWork loads.
                  LOG = log;
                  UTIL = utilities;
            }

      #endregion

      /// <summary>
      /// Method called after GUI confirms user settings
      /// </summary>
      public int DoWork()
      {
	      // DoWork never reassigns result, so it returns 0 whenever it returns normally. Every
	      // failure it does not swallow reaches the caller as a rethrown exception instead.
	      LOG.TraceEnterEx( MethodInfo.GetCurrentMethod() );
	      int result = 0;

            LOG.WriteLine( "Is oracle xe installed = {0}", IsOracleXE );

            string oracleBase;
            // UTIL supplies both the Oracle home, which serves as the SQL*Plus and rdbms\admin
            // base, and ORACLE_BASE through an out parameter together with a status code.
            OracleInstallDirectory = UTIL.LocateOraHomeDirectory();
            int  findBaseStatus    = UTIL.FindOracleBase( out oracleBase );
            // Example: with an oracleBase of C:\oracle, OracleOraData "oradata" and GlobalDBName
            // "orcl", DB_CREATE_FILE_DEST becomes C:\oracle\oradata\orcl. Every data file, pfile
            // and the db_create_file_dest parameter is placed there.
            if( findBaseStatus == StatusCode.Success ) {
                  //Place Oracle subdirectory where Oracle expects, below ORACLE_BASE
                  string tmpPath   = Path.Combine( oracleBase, DATA.OracleOraData );
                  DB_CREATE_FILE_DEST = Path.Combine( tmpPath, DATA.GlobalDBName );
            }
            else if( !string.IsNullOrEmpty( DATA.OracleInstallDrv ) ) {
                  // Fallback when ORACLE_BASE cannot be found: the base is rebuilt from the
                  // install drive and DatabaseInstallDir. If that drive is also empty,
                  // DB_CREATE_FILE_DEST stays "" and oracleBase keeps whatever FindOracleBase put
                  // in it.
                  oracleBase = Path.Combine( DATA.OracleInstallDrv, DATA.DatabaseInstallDir );
                  string tmpPath = Path.Combine( oracleBase, DATA.OracleOraData );
                  DB_CREATE_FILE_DEST = Path.Combine( tmpPath, DATA.GlobalDBName );
            }

            try {
                  // With an empty DB_CREATE_FILE_DEST, Directory.CreateDirectory throws
                  // ArgumentException, which is only logged here. Set11gInitOraParameters later
                  // checks for the empty value separately.
                  if( !Directory.Exists( DB_CREATE_FILE_DEST ) ) {
                        Directory.CreateDirectory( DB_CREATE_FILE_DEST );
                  }
            } catch( Exception exc ) {
                  LOG.WriteLine( "INFO: Exception creating oracle data directory: {0}", exc.ToString() );
            }

            LOG.WriteLine( "OracleInstallDirectory: {0}", OracleInstallDirectory );
            LOG.WriteLine( "OracleBase: {0}", oracleBase );
            LOG.WriteLine( "DB_CREATE_FILE_DEST: {0}", DB_CREATE_FILE_DEST );

            // The SYS and SYSTEM passwords both come from the single admin password in DATA, and
            // this same value ends up as &2 in every script.
            OracleSystemAccountPassword = DATA.OracleAdminAccountPassword;
            OracleSysAccountName        = DATA.OracleSysAccountName;
            OracleSysAccountPassword    = DATA.OracleAdminAccountPassword;

            OracleUserProfileName       = DATA.OracleUserProfileName;
            DocUserAccountName          = DATA.OracleUserAccountName;
            DocUserAccountPassword      = DATA.OracleUserAccountPassword;

		//
            // Microsoft Distributed Transaction Coordinator
            //
            ConfigureMSDTCDatabase();

            // ========================================================
            // Allow sysdba logins through NTS while the scripts run.
            // --------------------------------------------------------
            string oracleNetworkAdminDir = Path.Combine( OracleInstallDirectory, OracleNetAdminFolder );

            // Opening sqlnet.ora to NTS must happen before any SQL*Plus run below. The matching
            // reset near the end of DoWork is not inside a finally, so an exception thrown by any
            // step in between leaves the NTS setting in place.
            SetSqlNetParameters( oracleNetworkAdminDir + @"\sqlnet.ora", true );

            // For some reason, indexes aren't being built if
            // a listener.ora or tnsnames.ora does not contain "PORT = NULL" and has no
            // port number spec'd.  (If it had spec'ed a port number we wouldn't be overriding
            // the value because the function would return false.)
            bool tnsnamesPortChanged = CheckOracleLnsrPort( oracleNetworkAdminDir, OracleTnsnamesCfgFile );
            // The tnsnames result is taken first because the listener call is the left operand of
            // the ||. Written inline, a true result from the listener check would skip the
            // tnsnames check and leave that file unrepaired. This way both files are always
            // examined.
            if( CheckOracleLnsrPort( oracleNetworkAdminDir, OracleListenerCfgFile ) || tnsnamesPortChanged ) {
                  // The TNS listener service is switched to the DATA automatic-start setting only
                  // when at least one file actually had a NULL port replaced.
                  UTIL.ChangeServiceStartup( OracleTNSListenerServiceName,
                                             DATA.ServiceStartAutomatic );
            }
            // The services are started after the MSDTC, sqlnet.ora and port edits, so the instance
            // reads the changed files.
            UTIL.StartOracleServices();

		// Every generated Inst*.sql file and the schema scripts (wfinstall.sql, wfrecreate.sql,
		// wfrerun.sql, wfpatch.sql) are expected under InstallDirectory\Orant. It is also the
		// SQL*Plus working directory. A failure to create it is only logged, and the first script
		// write would then throw.
		CalveLorSQLDirectory = DATA.InstallDirectory + "\\Orant";
            try {
                  if( ! Directory.Exists(CalveLorSQLDirectory ) ) {
                        Directory.CreateDirectory( CalveLorSQLDirectory );
                  }
            } catch( Exception exc ) {
                  LOG.WriteLine( "INFO: Exception creating directory: {0}", exc.ToString() );
            }

            //
            // Store account information immediately.
            //
            LOG.WriteLine("*** Getting account information ***");
            // In Recreate and Rerun the entered account values are written to the registry first,
            // so the read-back just below returns them rather than older stored values.
            if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Recreate ||
                DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Rerun ) {
                  UTIL.PutAccountRegistryInformation( "InstallDocUser",
                        DocUserAccountName, DATA.OracleUserAccountPassword );
                  UTIL.PutAccountRegistryInformation( "InstallOracleSysUser",
                        OracleSysAccountName, DATA.OracleAdminAccountPassword );
                  UTIL.PutAccountRegistryInformation( "InstallOracleSystemUser",
                        DATA.OracleSystemAccountName, DATA.OracleAdminAccountPassword );
                  UTIL.PutDBNameRegistryInformation();
            }

            // These ref calls can overwrite the DATA values assigned a few lines above. From here
            // on the scripts use whatever UTIL returns.
            UTIL.GetDocUserAccountInformation( ref DocUserAccountName, ref DocUserAccountPassword );
            UTIL.GetXdlAdminAccountInformation( ref XDLAdminAccountName, ref XDLAdminAccountPassword );

            //
            // Create SQL scripts
            //
            if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.NewInstall ) {
                  // NewInstall writes all four scripts before running any of them. Each run reads
                  // its file from CalveLorSQLDirectory by the same name.
                  CreateSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  CreateSQLScript( "InstNewDropAll.sql", "NewDropAll" );
                  CreateSQLScript( "InstNewCreateDatabase.sql", "NewCreateDatabase" );
                  CreateSQLScript( "InstNewSysViews.sql", "NewSysViews" );

                  // WFDBServer is stopped before the scripts begin, and the DropAll script then
                  // aborts and restarts the instance.
                  UTIL.StopService( "WFDBServer", false );

                  // The order matters. The CreatePfile run dumps the SPFILE to DgpInitOrcl.ora,
                  // Set11gInitOraParameters appends settings to that file, and the CreateDatabase
                  // script later starts the instance from it and builds a new SPFILE out of it.
                  RunSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  Set11gInitOraParameters();
                  RunSQLScript( "InstNewDropAll.sql", "NewDropAll" );
                  RunSQLScript( "InstNewCreateDatabase.sql", "NewCreateDatabase" );
                  RunSQLScript( "InstNewSysViews.sql", "NewSysViews" );

            }
            else if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.CreateScript ) {
                  // CreateScript only writes files, including the UpdatePass script. Nothing is
                  // stopped or run, and because this mode is neither NewInstall nor Upgrade, the
                  // DropAll script it writes contains the user and tablespace drops.
                  CreateSQLScript( "InstNewDropAll.sql", "NewDropAll" );
                  CreateSQLScript( "InstNewCreateDatabase.sql", "NewCreateDatabase" );
                  CreateSQLScript( "InstNewSysViews.sql", "NewSysViews" );
                  CreateSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  CreateSQLScript( "InstRecreateUpdatePass.sql", "RecreatePasswd" );
            }
            else if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.RunScript ) {
                  // RunScript writes nothing. It runs the Inst*New*.sql files already in
                  // CalveLorSQLDirectory, which the CreateScript branch produces under the same
                  // names, so those files must exist beforehand.
                  UTIL.StopService( "WFDBServer", false );

                  RunSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  Set11gInitOraParameters();
                  RunSQLScript( "InstNewDropAll.sql", "NewDropAll" );
                  RunSQLScript( "InstNewCreateDatabase.sql", "NewCreateDatabase" );
                  RunSQLScript( "InstNewSysViews.sql", "NewSysViews" );
            }
            else if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Recreate ) {
                  // Recreate follows the NewInstall sequence with the Recreate-named files. Their
                  // DropAll script drops the application user and all three tablespaces, and their
                  // CreateDatabase script loads wfrecreate.sql.
                  CreateSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  CreateSQLScript( "InstRecreateDropAll.sql", "RecreateDropAll" );
                  CreateSQLScript( "InstRecreateCreateDatabase.sql", "RecreateCreateDatabase" );
                  CreateSQLScript( "InstRecreateSysViews.sql", "RecreateSysViews" );

                  UTIL.StopService( "WFDBServer", false );

                  RunSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  Set11gInitOraParameters();
                  RunSQLScript( "InstRecreateDropAll.sql", "RecreateDropAll" );
                  RunSQLScript( "InstRecreateCreateDatabase.sql", "RecreateCreateDatabase" );
                  RunSQLScript( "InstRecreateSysViews.sql", "RecreateSysViews" );
            }
            else if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Rerun ) {
                  // Rerun creates only the CreateDatabase and SysViews scripts and runs only the
                  // first of them. Its CreateDatabase script skips the pfile and tablespace setup
                  // and just connects as the application user to run wfrerun.sql.
                  CreateSQLScript( "InstRerunCreateDatabase.sql", "RerunCreateDatabase" );
                  CreateSQLScript( "InstRerunSysViews.sql", "RerunSysViews" );


                  // A separate log object gives the patch run its own log path. That file is
                  // merged into the main log after SQL*Plus exits.
                  DBInstallerLog patchLog = new DBInstallerLog( "WfPatch", LOG.NamePrefix );

                  UTIL.StopService( "WFDBServer", false );

                  // No CreatePfile run precedes this call in Rerun, so it appends to whatever
                  // DgpInitOrcl.ora is already in DB_CREATE_FILE_DEST. If that file is absent, the
                  // attribute call inside throws and the exception is rethrown out of DoWork.
                  Set11gInitOraParameters();
                  RunSQLScript( "InstRerunCreateDatabase.sql", "RerunCreateDatabase" );

                  LOG.WriteLine( "Previous version: {0}", DATA.PreviousVersion );

                  // The patch runs only when the previous version string contains "8.0n" anywhere
                  // in it, as a plain ordinal substring test.
                  if( DATA.PreviousVersion.IndexOf( "8.0n" ) >= 0 ) {
                        string patchScript = CalveLorSQLDirectory + @"\wfpatch.sql";

                        Process process = null;
                        try {
                              process = new Process();
                              // Unlike RunSQLScript, this connects directly as the application
                              // user via user/password. The patch log path is passed as the one
                              // argument after the script.
                              process.StartInfo.FileName = OracleInstallDirectory + @"\bin\SqlPlus.exe";
                              process.StartInfo.Arguments = DocUserAccountName + "/" + DocUserAccountPassword;
                              process.StartInfo.Arguments
                                    += " @\"" + UTIL.GetSpaceFreeSqlScriptPath( patchScript ) + "\"";
                              process.StartInfo.Arguments
                                    += " \"" + patchLog.LogFileShortPath + "\"";
                              process.StartInfo.CreateNoWindow = true;
                              process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                              // The password is handed to WriteLineSecure together with the
                              // command line, which contains it in plain text.
                              LOG.WriteLineSecure( DocUserAccountPassword, "Starting: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                              process.Start();

                              // The exit code is read and logged only; a non-zero value does not
                              // stop DoWork.
                              UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
                              int scriptReturnValue = process.ExitCode;
                              LOG.WriteLine("Script returned: " + scriptReturnValue.ToString(CultureInfo.InvariantCulture));
                              // MergeFile runs only after a successful wait. If an exception is
                              // thrown, the rethrow skips the merge and the finally block just
                              // closes the process handle.
                              LOG.MergeFile( "WfPatch", patchLog.LogFileShortPath, true );
                        } catch( Exception e ) {
                              LOG.WriteLine( "Exception: " + e );
                              throw;
                        } finally {
                              if( null != process ) {
                                    process.Close();
                              }
                        }
                  }
            }

            // After the scripts have run, switch the authentication
            // setting in sqlnet.ora back so clients can't use NTS.
            SetSqlNetParameters( oracleNetworkAdminDir + @"\sqlnet.ora", false );

            // ======================================================
            // Express edtition has a setting that controls whether the oracle
            // services start automatically.
            // ------------------------------------------------------
            if( IsOracleXE ) {
                  // Only for the XE home: ORA_XE_AUTOSTART under HKLM\SOFTWARE\ORACLE\KEY_XE is
                  // set to the string "FALSE" after the configuration is done.
                  UTIL.RegistrySetValue( DBInstallerUtils.HKey.LocalMachine,
                                         @"SOFTWARE\ORACLE\KEY_XE",
                                         "ORA_XE_AUTOSTART",
                                         "FALSE" );
            }

            // Shortcut removal runs in every mode and swallows its own failures.
            DeleteOracleShortcuts();

            // COM registration is skipped when DATA.NoComReg is set and in the two split script
            // modes, CreateScript and RunScript. It runs for NewInstall, Recreate, Rerun and any
            // other mode.
            if( !DATA.NoComReg && DATA.DatabaseConfigurationMode != DBInstallerData.DatabaseConfigMode.CreateScript && DATA.DatabaseConfigurationMode != DBInstallerData.DatabaseConfigMode.RunScript) {
                  // ------------------------------------------------------
                  // Register any Com objects that got clobbered by the
                  // oracle install and install the authentication
                  // handle for debug.
                  // -------------------------------------------------------
                  RegisterAndInstallAll();
            }
	    LOG.TraceExitEx( MethodInfo.GetCurrentMethod() );
	    return result;
      }

		/// <summary>
		/// The Oracle installer always sets the port number to NULL. We want to explicitly
		/// set the port number to the default 1521, which fixes a problem that the Recreate
		/// indexes will not be created if no port number is specified. This routine finds
		/// the line containing <c>PORT = NULL</c> and replaces NULL with 1521;
		/// </summary>
		/// <returns><c>true</c> if the value was found to be NULL and set to 1521</returns>
		public bool CheckOracleLnsrPort( string OracleNetworkAdminDir, string cfgfile )
		{
			// Both network files go through this method. It reports whether a NULL port was found,
			// and it catches everything, so a missing file just yields false.
			LOG.TraceEnter( MethodInfo.GetCurrentMethod() );
			bool portChanged = false;
			try
			{
				// cfgfile is combined with the NETWORK\ADMIN folder, so for example listener.ora
				// resolves to <Oracle home>\NETWORK\ADMIN\listener.ora.
				string cfgpath = Path.Combine( OracleNetworkAdminDir, cfgfile );

				LOG.WriteLine( "Checking port in file {0}", cfgfile );

				//
				//	Read textfile line by line checking if the info can be replaced.
				//
				string[] cfglines = File.ReadAllLines( cfgpath );

				//
				// Rebuild config file.
				//
				StringBuilder newConfigText = new StringBuilder();
				// The file is rebuilt line by line with CRLF endings whether or not anything
				// changes. It is written back only when portChanged becomes true.
				int portIndex;
				// Only the first "PORT = " on each line is examined, so a line holding two address
				// entries has only its first port repaired.
				foreach( string line in cfglines )
				{
					// A line is skipped as a comment only when "#" is its very first character. An
					// indented comment is still searched for a port.
					if( line.StartsWith( "#" ) ) {
						newConfigText.Append( line + "\r\n" );
						continue;
					}
					// The assignment inside the condition keeps the match position so the four
					// characters after the marker can be read.
					if( (portIndex = line.IndexOf( OraclelsnrPortStr )) >= 0 ) {
						// Exactly four characters are taken after the marker. For "(PORT = NULL))"
						// that gives "NULL". For "(PORT = 1522)" it gives "1522", which is copied
						// unchanged.
						string portValue = line.Substring( portIndex + OraclelsnrPortStr.Length, 4 );
						LOG.WriteLine( "Found port set to {0}", portValue );
						// The comparison is case-insensitive, so "null" and "Null" are replaced as
						// well.
						if( portValue.ToLower(CultureInfo.InvariantCulture).Equals("null")) {
							// Worked example: in "(ADDRESS = (PROTOCOL = TCP)(HOST = h)(PORT =
							// NULL))", portValueStart points at the N of NULL. The first ")" after
							// it ends the removal, so "NULL" is cut out and "1521" inserted,
							// giving "(PORT = 1521))".
							int portValueStart = line.IndexOf( OraclelsnrPortStr ) + OraclelsnrPortStr.Length;
							// Everything from the value up to the next ")" is removed, not just
							// four characters. This also covers spaces before the parenthesis.
							string fixedLine = line.Remove( portValueStart, line.IndexOf( ")", portValueStart ) - portValueStart );
							// The literal 1521 string from OracleDfltLsnrPortNum is inserted where
							// the removed value began.
							fixedLine = fixedLine.Insert( portValueStart, OracleDfltLsnrPortNum );
							newConfigText.Append( fixedLine + "\r\n" );
							portChanged = true;
							continue;
						}
					}
					// Lines without a port marker, and port lines with a real value, are copied
					// unchanged.
					newConfigText.Append( line + "\r\n" );
				}

				//
				// Update the TNS listener port
				//
				if( portChanged ) {
					//
					// Back up the config file and write the new one.
					//
					LOG.WriteLine( "Trying to change port from null to {0}", OracleDfltLsnrPortNum );
					try {
						// The backup sits beside the original and is named
						// <base>_MMddyyyyHHmmtt.bak from the current local time. A second run
						// within the same minute collides with an existing backup, File.Copy
						// throws, and the new text is then not written.
						string backupPath = Path.Combine( Path.GetDirectoryName( cfgpath ),
                                                              Path.GetFileNameWithoutExtension( cfgpath ) + DateTime.Now.ToString("_MMddyyyyHHmmtt") + ".bak" );
						// The copy comes first, so if backing up fails, the original stays
						// untouched.
						File.Copy( cfgpath, backupPath );
						// portChanged stays true even when the copy or the write fails, because
						// this inner catch only logs. The return value therefore reports that a
						// NULL port was found, not that the file was rewritten.
						File.WriteAllText( cfgpath, newConfigText.ToString() );
						LOG.WriteLine( "Changed port number." );
					}
					catch( Exception excp ) {
						LOG.WriteLine( "Error: Could not change null port in oracle file {0}: {1}, {2}",
							         cfgfile, excp.GetType().ToString(), excp.Message );
					}
				}
				//
				// Ok, we're done here.
				//
			}
			catch( Exception exc ) {
				// A missing file or a line too short for the four-character read lands here. It is
				// logged only, and whatever portChanged holds at that point is returned.
				LOG.WriteLine( "Exception caught trying to check port {0}: {1}",
					           exc.GetType().ToString(), exc.Message );
			}
			LOG.TraceExit( MethodInfo.GetCurrentMethod() );
			// DoWork uses true from either file to switch the listener service to automatic start.
			return portChanged;
		}





		/// <summary>
            /// Create and run the script to create install the database objects.
            /// </summary>
            private void ConfigureNewInstall()
            {
                  // Performs the same create-stop-run sequence as the NewInstall branch in DoWork,
                  // in the same order. Set11gInitOraParameters has to sit between the pfile run
                  // and the DropAll run for the same reason.
                  CreateSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  CreateSQLScript( "InstNewDropAll.sql", "NewDropAll" );
                  CreateSQLScript( "InstNewCreateDatabase.sql", "NewCreateDatabase" );
                  CreateSQLScript( "InstNewSysViews.sql", "NewSysViews" );

                  UTIL.StopService( "WFDBServer", false );

                  RunSQLScript( "InstCreatePfile.sql", "CreatePfile" );
                  Set11gInitOraParameters();
                  RunSQLScript( "InstNewDropAll.sql", "NewDropAll" );
                  RunSQLScript( "InstNewCreateDatabase.sql", "NewCreateDatabase" );
                  RunSQLScript( "InstNewSysViews.sql", "NewSysViews" );
            }
            #region Database Configuration Methods

            /// <summary>
            /// Alter sqlnet.ora and change the authentication parameters so that we can log in as sys. These are essentially
            /// the settings after we're done. Call it once with doEnable true to enable sysdba logins for installs.
            /// Call it a second time to change it back so clients can't use NTS.
            /// </summary>
            /// <param name="sqlNetFile"></param>
            /// <param name="doEnable"></param>
            private void SetSqlNetParameters( string sqlNetFile, bool doEnable )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );
                  LOG.WriteLine( "*** Alter sqlnet.ora security line to change sysdba privileges ***" );
                  // The new content is written to a sibling file, "sqlnet.oraTemp", and swapped in
                  // only after the whole file has been copied. A failed read therefore never
                  // truncates the live sqlnet.ora.
                  string sqlNetFileTemp = sqlNetFile + "Temp";

                  LOG.WriteLine( sqlNetFile );

                  try {
                        // A missing sqlnet.ora makes this StreamReader throw, and the rethrow
                        // below aborts DoWork before any script runs.
                        using( StreamReader streamReader = new StreamReader( sqlNetFile ) ) {
                              using( StreamWriter sw = new StreamWriter( sqlNetFileTemp ) ) {
                                    string origLine;
                                    while( (origLine = streamReader.ReadLine()) != null ) {
                                          // Any line containing the setting name, case-sensitively
                                          // and even when commented out, is replaced entirely. A
                                          // file without such a line is rewritten unchanged; no
                                          // line is added.
                                          if( origLine.IndexOf( "SQLNET.AUTHENTICATION_SERVICES" ) >= 0 ) {
                                                LOG.WriteLine( "Old line: " + origLine );

                                                // true writes (NTS) for the script runs, and false
                                                // writes (NONE) once DoWork has finished with them.
                                                if( doEnable ) {
                                                            origLine = "SQLNET.AUTHENTICATION_SERVICES= (NTS)  # CalveLor Installer modified";
                                                }
                                                else {
                                                      origLine = "SQLNET.AUTHENTICATION_SERVICES= (NONE)  # CalveLor Installer modified";
                                                }
                                                LOG.WriteLine( "New line: " + origLine );
                                          }
                                          // All other lines pass through unchanged, in their
                                          // original order.
                                          sw.WriteLine( origLine );
                                    }
                                    sw.Close();
                              }

                              streamReader.Close();
                        }
                  } catch( Exception e ) {
                        LOG.WriteLine( "Exception writing sqlnet parameters: " + e.ToString() );
                        LOG.WriteLine( "Fatal Error: throwing exception " + e.Message );
                        throw;
                  }

                  LOG.WriteLine( "Delete the original sqlNet.ora file and rename the new one" );
                  try {
                        // In case the file is read-only
                        File.SetAttributes( sqlNetFile, File.GetAttributes( sqlNetFile )
                              & ~FileAttributes.ReadOnly );
                        // The read-only bit is cleared first, because File.Delete throws on a
                        // read-only file. The delete must precede File.Move, which fails if the
                        // target already exists.
                        File.Delete( sqlNetFile );
                        // If the move fails after the delete, sqlnet.ora is missing and only the
                        // Temp file holds its content. The exception is rethrown to the caller.
                        File.Move( sqlNetFileTemp, sqlNetFile );
                  } catch( Exception e ) {
                        LOG.WriteLine( "Exception: " + e );
                        throw;
                  }
                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            #endregion

            #region Create SQL scripts to execute later

            /// <summary>
            /// Create a batch file that we can easily execute and monitor as a new session.
            /// This makes it much easier to determine if the script completed fully or got
            /// interrupted because of a connection drop.
            /// The features we can prepare scripts for are:
            /// CreatePfile, DropAll, CreateDatabase
            /// </summary>
            /// <param name="sqlScriptFileName"></param>
            /// <param name="logFeatureName"></param>
            private void CreateSQLScript( string sqlScriptFileName, string logFeatureName )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

                  // The log file is created here, when the script is written, and its short path
                  // is baked into the SPOOL line. Running the script later writes to this log, not
                  // to a new one.
                  DBInstallerLog scriptLog = new DBInstallerLog( logFeatureName, LOG.NamePrefix );

                  // Scripts are named for their feature and dropped into CalveLorSQLDirectory.
                  // RunSQLScript rebuilds exactly this path from the same file name.
                  string sqlScriptPath = CalveLorSQLDirectory + "\\" + sqlScriptFileName;

                  LOG.WriteLine( "SQL Script file: " + sqlScriptPath );
                  LOG.WriteLine( "SQL Script log file: " + scriptLog.LogFilePath );

                  try {
                        using( StreamWriter sqlScript = new StreamWriter( sqlScriptPath ) ) {
                              // SPOOL sends all SQL*Plus output to the feature log. The PROMPT
                              // line that follows echoes the command itself into that log.
                              sqlScript.WriteLine( "SPOOL " + scriptLog.LogFileShortPath + ";" );
                              // The escaped quotes make PROMPT print the SPOOL command text rather
                              // than run it.
                              sqlScript.WriteLine( "PROMPT \"SPOOL " + scriptLog.LogFileShortPath + ";\"" );
                              sqlScript.WriteLine( "SET LINE 130;" );    // Line size that fits the log file screen
                              sqlScript.WriteLine( "SET PAGESIZE 9999;" );    // no page header info every 24 lines

                              // The header is flushed before the body writers append their own
                              // lines to the same StreamWriter.
                              sqlScript.Flush();
                              // Dispatch is by substring of the file name, tested in this order.
                              // "InstRecreateUpdatePass.sql" matches none of the first four and
                              // lands on UpdatePass. A name matching none gets only the header and
                              // the EXIT lines.
                              if( sqlScriptFileName.IndexOf( "CreatePfile" ) >= 0 ) {
                                    AddPfileScriptCommands( sqlScript );
                              }
                              else if( sqlScriptFileName.IndexOf( "DropAll" ) >= 0 ) {
                                    AddDropAllScriptCommands( sqlScript );
                              }
                              else if( sqlScriptFileName.IndexOf( "CreateDatabase" ) >= 0 ) {
                                    AddCreateDatabaseScriptCommands( sqlScript );
                              }
                              else if( sqlScriptFileName.IndexOf( "SysViews" ) >= 0 ) {
                                    AddSysViewsScriptCommands( sqlScript );
                              }
                              else if( sqlScriptFileName.IndexOf( "UpdatePass" ) >= 0 ) {
                                    AddUpdatePasswordsCommands( sqlScript );
                              }

                              // The script always ends with EXIT SQL.SQLCODE COMMIT. SQL*Plus then
                              // commits pending work and exits with an SQL error code, which
                              // RunSQLScript reads as the process exit code.
                              sqlScript.WriteLine( "PROMPT \"EXIT SQL.SQLCODE COMMIT;\"" );
                              sqlScript.WriteLine( "EXIT SQL.SQLCODE COMMIT;" );
                              sqlScript.Close();
                        }
                  } catch( Exception e ) {
                        LOG.WriteLine( "ERROR: Exception writing sql script file: {0}", e.ToString() );
                        throw;
                  }
                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            /// <summary>
            /// Force upgrade Oracle DB users passwords as required
            /// for Oracle 11gr2 and above.
            /// </summary>
            /// <param name="sqlScript">StreamWriter.</param>
            private void AddUpdatePasswordsCommands( System.IO.StreamWriter sqlScript )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

                  // Connect
                  sqlScript.WriteLine( "PROMPT \"Connect to database ..." );
                  sqlScript.WriteLine( "SET ECHO OFF;" );
                  // &1 and &2 are the first two SQL*Plus arguments. RunSQLScript builds four
                  // arguments for UpdatePass scripts, so &3 is the admin password and &4 the
                  // application user password.
                  sqlScript.WriteLine( "CONNECT &1/&2 As SysDba;" );
                  sqlScript.WriteLine( "SET ECHO ON;" );
                  sqlScript.WriteLine( "PROMPT" );

                  // SYS
                  sqlScript.WriteLine( "SELECT * FROM sys.v_$version;" );
                  sqlScript.WriteLine( "SELECT '   With the '||parameter||' option' from sys.v_$option where  value = 'TRUE';" );
                  sqlScript.WriteLine( "SELECT '   The '||parameter||' option is not installed' from sys.v_$option where  value <> 'TRUE';" );
                  sqlScript.WriteLine( "SET ECHO OFF;" );

                  // With VERIFY OFF, SQL*Plus does not echo each line before and after
                  // substitution, so the password values are not written to the spooled log.
                  sqlScript.WriteLine( "SET VERIFY OFF;" );

                  // Automatically created users
                  sqlScript.WriteLine( "ALTER USER DBSNMP IDENTIFIED BY &3;" );
                  // Each listed Oracle-created account is given the admin password &3. Every
                  // account named must exist in the instance, and a missing one makes its line
                  // fail.
                  sqlScript.WriteLine( "ALTER USER ORDPLUGINS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER OUTLN IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER MDSYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER CTXSYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER ORDSYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER WMSYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER XDB IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER DIP IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER DMSYS IDENTIFIED BY &3;" );
                  // DOCUSER first receives &3 here; a later line sets it to &4, which is the
                  // password it keeps at the end of the script.
                  sqlScript.WriteLine( "ALTER USER DOCUSER IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER EXFSYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER MDDATA IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER MGMT_VIEW IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER OLAPSYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER SCOTT IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER SI_INFORMTN_SCHEMA IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER SYS IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER SYSMAN IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER SYSTEM IDENTIFIED BY &3;" );
                  sqlScript.WriteLine( "ALTER USER TSMSYS IDENTIFIED BY &3;" );

                  // --- Automatically upgrade CalveLor accounts ---
                  sqlScript.WriteLine( "ALTER USER DOCUSER IDENTIFIED BY &4;" );

                  sqlScript.WriteLine( "SET ECHO ON;" );
                  sqlScript.WriteLine( "PROMPT" );

                  sqlScript.Flush();

                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }
            /// <summary>
            /// Run the SQL script created earlier. This should take minutes, and can be monitored
            /// by tailing or talining the SQLScriptDirectory.  We can also test the Oracle
            /// prompt for completion.
            /// </summary>
            /// <param name="sqlScriptFileName"></param>
            /// <param name="logFeatureName"></param>
            private void RunSQLScript( string sqlScriptFileName, string logFeatureName )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );
                  // The path must match the one CreateSQLScript wrote for the same file name,
                  // since the file is only read back, never created, here.
                  string sqlScriptPath = CalveLorSQLDirectory + "\\" + sqlScriptFileName;

                  string arguments;

                  Process process = null;
                  try {
                        // These values are handed to WriteLineSecure below along with a command
                        // line that contains them.
                        string[] secretInfo =
                              {OracleSysAccountName, OracleSysAccountPassword, DocUserAccountName,
                               DocUserAccountPassword, AppDataTblspc, AppIndexTblspc,
                               DATA.OracleUserAccountPassword};

                        // Argument sets are chosen by file-name substring in this order. Their
                        // positions define the &n numbers inside the scripts, so reordering the
                        // values here renumbers every substitution in the matching writer.
                        if( sqlScriptFileName.IndexOf( "CreateDatabase" ) >= 0 ) {
                              arguments = string.Format( "{0} {1} {2} {3} {4} {5} {6} {7}",
                                    OracleSysAccountName, OracleSysAccountPassword, DocUserAccountName, DocUserAccountPassword,
                                    AppDataTblspc, AppIndexTblspc, LOBTblspc, OracleUserProfileName );
                        }
                        else if( sqlScriptFileName.IndexOf( "DropAll" ) >= 0 ) {
                              // DropAll gets six arguments without the application password: &3
                              // user, &4 data, &5 index and &6 LOB tablespace, matching
                              // AddDropAllScriptCommands.
                              arguments = string.Format( "{0} {1} {2} {3} {4} {5}",
                                    OracleSysAccountName, OracleSysAccountPassword, DocUserAccountName,
                                    AppDataTblspc, AppIndexTblspc, LOBTblspc );
                        }
                        else if( sqlScriptFileName.IndexOf( "UpdatePass" ) >= 0 ) {
                              // UpdatePass gets four arguments: &3 is the admin password and &4
                              // the application user password.
                              arguments = string.Format( "{0} {1} {2} {3}",
                                         OracleSysAccountName, OracleSysAccountPassword, DATA.OracleAdminAccountPassword, 
                                         DATA.OracleUserAccountPassword );
                        }
                        else {
                              // CreatePfile and SysViews scripts use only &1 and &2 to connect as
                              // SYSDBA.
                              arguments = string.Format( "{0} {1}", OracleSysAccountName, OracleSysAccountPassword );
                        }

                        process = new Process();
                        process.StartInfo.FileName = OracleInstallDirectory + @"\bin\SqlPlus.exe";
                        // /nolog starts SQL*Plus without a connection; the script's first CONNECT
                        // line logs in. The values are joined with single spaces, so none of them
                        // may contain a space, or it would split into two positional arguments.
                        process.StartInfo.Arguments = "/nolog @\"" + UTIL.GetSpaceFreeSqlScriptPath( sqlScriptPath ) + "\" " + arguments;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        // UseShellExecute is false, so the process runs SqlPlus.exe directly from
                        // the Oracle home's bin folder with CalveLorSQLDirectory as its working
                        // directory.
                        process.StartInfo.UseShellExecute = false;
                        // With this working directory, relative paths inside the generated and
                        // schema scripts resolve against CalveLorSQLDirectory.
                        process.StartInfo.WorkingDirectory = CalveLorSQLDirectory;

                        // The false argument and the array of account and tablespace values go to
                        // WriteLineSecure with the full command line.
                        LOG.WriteLineSecure( secretInfo, false, "Starting: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                        process.Start();

                        // The wait must end before ExitCode is read, because ExitCode throws while
                        // the process is still running.
                        UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
                        // The script's exit code, from EXIT SQL.SQLCODE, is only logged. DoWork
                        // moves on to the next script whatever it returns.
                        int   scriptReturnValue = process.ExitCode;
                        LOG.WriteLine( "Script returned: " + scriptReturnValue.ToString(CultureInfo.InvariantCulture) );
                  } catch( Exception e ) {
                        LOG.WriteLine( "Exception: " + e );
                        throw;
                  } finally {
                        if( null != process ) {
                              process.Close();
                        }
                  }
                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            /// <summary>
            /// Add the CREATE PFILE commands to the SQL script
            /// </summary>
            /// <param name="sqlScript"></param>
            private void AddPfileScriptCommands( StreamWriter sqlScript )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

                  // Connect
                  string installPathCopy = OracleInstallDirectory;
                  try {
                        installPathCopy = installPathCopy.Replace( "\\", "/" );
                  } catch( Exception e ) {
                        LOG.WriteLine( "Exception switching slash on Oracle Install Directory: {0}", e.ToString() );
                        throw;
                  }

                  sqlScript.WriteLine( "PROMPT \"Connect to database ...\"" );
                  sqlScript.WriteLine( "SET ECHO OFF;" );
                  // The pfile script needs only &1 and &2 and connects as SYSDBA before dumping
                  // the parameter files.
                  sqlScript.WriteLine( "CONNECT &1/&2 As SysDba;" );
                  sqlScript.WriteLine( "SET ECHO ON;" );
                  sqlScript.WriteLine( "PROMPT" );

                  // Backup the Original Parameter file
                  sqlScript.WriteLine( "PROMPT" );
                  // The first dump keeps an untouched copy of the current SPFILE as
                  // DgpInitOrcl_original.ora in DB_CREATE_FILE_DEST.
                  sqlScript.WriteLine( "CREATE PFILE='" + DB_CREATE_FILE_DEST + @"\DgpInitOrcl_original.ora' FROM SPFILE;" );
                  sqlScript.WriteLine( "PROMPT" );

                  // Create a parameter file (normally a fresh install)
                  sqlScript.WriteLine( "PROMPT" );
                  // This second copy, DgpInitOrcl.ora, is the file Set11gInitOraParameters appends
                  // to and the CreateDatabase script starts from. Its name must stay in step with
                  // both.
                  sqlScript.WriteLine( "CREATE PFILE='" + DB_CREATE_FILE_DEST + @"\DgpInitOrcl.ora' FROM SPFILE;" );

                  sqlScript.Flush();

                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            /// <summary>
            /// Add the Drop All commands to the SQL script
            /// </summary>
            /// <param name="sqlScript"></param>
            private void AddDropAllScriptCommands( StreamWriter sqlScript )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

                  // Connect
                  sqlScript.WriteLine( "PROMPT \"Connect to database ...\"" );
                  sqlScript.WriteLine( "SET ECHO OFF;" );
                  // DropAll connects with &1/&2; the argument set RunSQLScript builds for it adds
                  // &3 user, &4 data, &5 index and &6 LOB tablespace.
                  sqlScript.WriteLine( "CONNECT &1/&2 As SysDba;" );
                  sqlScript.WriteLine( "SET ECHO ON;" );
                  sqlScript.WriteLine( "PROMPT" );

                  // Restart the instance to release any locks
                  sqlScript.WriteLine( "SHUTDOWN ABORT;" );
                  // The SHUTDOWN ABORT and STARTUP pair is written in every mode, so even the
                  // NewInstall DropAll script, which has no drop lines, restarts the instance.
                  sqlScript.WriteLine( "STARTUP;" );

                  // We set these only if we are working with existing database
                  if( DATA.DatabaseConfigurationMode != DBInstallerData.DatabaseConfigMode.NewInstall &&
                      DATA.DatabaseConfigurationMode != DBInstallerData.DatabaseConfigMode.Upgrade ) {
                        // The drop section depends on the mode when the file is written, not when
                        // it runs. A script created in CreateScript mode includes the drops and
                        // also keeps them when RunScript later executes it.
                        sqlScript.WriteLine( "SET VERIFY OFF;" );

                        // Lock and drop calvelor user
                        sqlScript.WriteLine( "ALTER USER &3 ACCOUNT LOCK;" );
                        // The user is locked before DROP USER ... CASCADE, which removes the
                        // application schema and all its objects.
                        sqlScript.WriteLine( "DROP USER &3 CASCADE;" );

                        // Drop calvelor tablespaces
                        sqlScript.WriteLine( "ALTER TABLESPACE &4 OFFLINE NORMAL;" );
                        // Each tablespace is taken offline and its data files taken offline before
                        // it is dropped with its contents and data files. The same three steps
                        // repeat for &5 and &6.
                        sqlScript.WriteLine( "ALTER TABLESPACE &4 DATAFILE OFFLINE;" );
                        // INCLUDING CONTENTS AND DATAFILES also deletes the operating-system
                        // files, so CREATE TABLESPACE later starts from fresh files at the same
                        // paths.
                        sqlScript.WriteLine( "DROP TABLESPACE &4 INCLUDING CONTENTS AND DATAFILES CASCADE CONSTRAINTS;" );

                        // The index tablespace (&5) goes through the same offline-and-drop steps
                        // as the data tablespace.
                        sqlScript.WriteLine( "ALTER TABLESPACE &5 OFFLINE NORMAL;" );
                        sqlScript.WriteLine( "ALTER TABLESPACE &5 DATAFILE OFFLINE;" );
                        sqlScript.WriteLine( "DROP TABLESPACE &5 INCLUDING CONTENTS AND DATAFILES CASCADE CONSTRAINTS;" );

                        sqlScript.WriteLine( "ALTER TABLESPACE &6 OFFLINE NORMAL;" );
                        sqlScript.WriteLine( "ALTER TABLESPACE &6 DATAFILE OFFLINE;" );
                        sqlScript.WriteLine( "DROP TABLESPACE &6 INCLUDING CONTENTS AND DATAFILES CASCADE CONSTRAINTS;" );
                  }

                  sqlScript.Flush();

                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            /// <summary>
            /// Add the Create Database commands to the SQL script
            /// </summary>
            /// <param name="sqlScript"></param>
            private void AddCreateDatabaseScriptCommands( StreamWriter sqlScript )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );
                  string schemaScriptPath;

                  // In Rerun the whole instance and tablespace setup is skipped, and the script
                  // only logs in as the application user and runs wfrerun.sql.
                  if( DATA.DatabaseConfigurationMode != DBInstallerData.DatabaseConfigMode.Rerun ) {
                        sqlScript.WriteLine( "PROMPT \"Connect to database ..." );
                        sqlScript.WriteLine( "SET ECHO OFF;" );
                        // Connecting as SYSDBA is required for the SHUTDOWN, STARTUP and CREATE
                        // SPFILE statements that follow.
                        sqlScript.WriteLine( "CONNECT &1/&2 As SysDba;" );
                        sqlScript.WriteLine( "SET ECHO ON;" );
                        sqlScript.WriteLine( "PROMPT" );

                        // First see if the right version and options exist
                        sqlScript.WriteLine( "SELECT * FROM sys.v_$version;" );
                        sqlScript.WriteLine( "SELECT '   With the '||parameter||' option' from sys.v_$option where  value = 'TRUE';" );
                        sqlScript.WriteLine( "SELECT '   The '||parameter||' option is not installed' from sys.v_$option where  value <> 'TRUE';" );

                        // Now switch to production configuration
                        //		Do a final shutdown with pfile to switch the instance to spfile
                        sqlScript.WriteLine( "SHUTDOWN ABORT;" );
                        // The instance is restarted from DgpInitOrcl.ora, the pfile that
                        // Set11gInitOraParameters has just extended, so the appended parameters
                        // take effect here.
                        sqlScript.WriteLine( "STARTUP PFILE='" + DB_CREATE_FILE_DEST + @"\DgpInitOrcl.ora';" );

                        // The new SPFILE is built from that same pfile. The restart below then
                        // reads it, making the appended settings persistent.
                        sqlScript.WriteLine( "CREATE SPFILE FROM PFILE='" + DB_CREATE_FILE_DEST + @"\DgpInitOrcl.ora';" );

                        // After SHUTDOWN IMMEDIATE, a plain STARTUP uses the default parameter
                        // file, which is now the newly created SPFILE.
                        sqlScript.WriteLine( "SHUTDOWN IMMEDIATE;" );
                        sqlScript.WriteLine( "STARTUP;" );
                        // DgpInitOrclNew.ora records the active parameters and can be compared
                        // with DgpInitOrcl_original.ora in DB_CREATE_FILE_DEST.
                        sqlScript.WriteLine( "CREATE PFILE='" + DB_CREATE_FILE_DEST + @"\DgpInitOrclNew.ora' FROM SPFILE;" );

                        sqlScript.WriteLine( "SHOW PARAMETERS;" );

                        sqlScript.WriteLine( "SET ECHO OFF;" );

			  // These grants to public run in every non-Rerun mode, before the tablespace block.
			  sqlScript.WriteLine("GRANT SELECT ON dba_pending_transactions TO public;");
			  sqlScript.WriteLine("GRANT EXECUTE ON ctxsys.ctx_ddl TO public;");

                        // Create table spaces and accounts.
                        if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.NewInstall ||
                            DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Recreate ||
                            DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Upgrade ||
                            DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.CreateScript ) {
                              // The tablespace and account block is limited to four modes. In
                              // DoWork this covers every mode that writes a CreateDatabase script
                              // except Rerun.
                              sqlScript.WriteLine( "SET ECHO OFF;" );
                              sqlScript.WriteLine( "SET VERIFY OFF;" );

                              sqlScript.WriteLine( "PROMPT Creating tablespace for regular data ..." );
                              // Each tablespace is dropped before it is created. On a fresh
                              // instance the DROP just reports an error, and SQL*Plus by default
                              // carries on with the next statement.
                              sqlScript.WriteLine( "DROP TABLESPACE &5 INCLUDING CONTENTS AND DATAFILES CASCADE CONSTRAINTS;" );
                              // Example: with C:\oracle\oradata\orcl as DB_CREATE_FILE_DEST, the
                              // data tablespace is created in C:\oracle\oradata\orcl\xwfdata01.dbf
                              // with the initial and maximum sizes from the fields, written
                              // verbatim.
                              sqlScript.WriteLine( "CREATE TABLESPACE &5 DATAFILE '" + DB_CREATE_FILE_DEST + @"\" + AppDataDatafile + "' SIZE " + AppDataInitialSize + " REUSE AUTOEXTEND ON MAXSIZE " + AppDataMaxDataFileSize + " extent management local ;" );

                              // Create the account for local regular users of the DocDB, just gives them access to their data
                              sqlScript.WriteLine( "PROMPT Dropping application user ..." );
                              // The application user is dropped with its objects before it is
                              // recreated, so the schema script always starts on an empty schema.
                              sqlScript.WriteLine( "DROP user &3 cascade;" );

                              sqlScript.WriteLine( "PROMPT Create application user ..." );
                              // &3 and &4 are the application user name and password. &5, the data
                              // tablespace, is both its default tablespace and its unlimited quota
                              // target.
                              sqlScript.WriteLine( "CREATE USER &3 IDENTIFIED BY &4 DEFAULT TABLESPACE &5 QUOTA unlimited ON &5;" );

                              // Oracle 11 passwords don't expire after a certain period of time unless you change the default profile.  For now, we'll just make the profile without expiration
                              sqlScript.WriteLine( "CREATE PROFILE &8 LIMIT PASSWORD_LIFE_TIME UNLIMITED;" );
                              // The profile is created from &8 (OracleUserProfileName) and
                              // assigned right away, so the account's password does not expire.
                              sqlScript.WriteLine( "ALTER USER &3 PROFILE &8;" );

                              sqlScript.WriteLine( "PROMPT GRANT RESOURCE, CREATE VIEW, CREATE SESSION TO application ueser ..." );
                              // These privileges let the application user create its own objects
                              // when wfinstall.sql or wfrecreate.sql runs under its login.
                              sqlScript.WriteLine( "GRANT RESOURCE, CREATE VIEW, CREATE SESSION TO &3 ;" );

                              sqlScript.WriteLine( "PROMPT GRANT CREATE SYNONYM TO application user ..." );
                              sqlScript.WriteLine( "GRANT CREATE SYNONYM TO &3 ;" );

                              sqlScript.WriteLine( "PROMPT GRANT CREATE TABLE TO application user ..." );
                              sqlScript.WriteLine( "GRANT CREATE TABLE TO &3 ;" );

                              sqlScript.WriteLine( "PROMPT Creating tablespace for indexes ..." );
                              // The index tablespace (&6) follows the same drop-then-create
                              // pattern, with its own datafile and sizes.
                              sqlScript.WriteLine( "DROP TABLESPACE &6 INCLUDING CONTENTS AND DATAFILES CASCADE CONSTRAINTS;" );
                              sqlScript.WriteLine( "CREATE TABLESPACE &6 DATAFILE '" + DB_CREATE_FILE_DEST + @"\" + AppIndexDatafile + "' SIZE " + AppIndexInitialSize + " REUSE AUTOEXTEND ON MAXSIZE " + AppIndexMaxDataFileSize + " extent management local ;" );

                              // Create tablespaces for LOBs
                              sqlScript.WriteLine( "PROMPT Creating tablespace for LOB segments ..." );
                              sqlScript.WriteLine( "DROP TABLESPACE &7 INCLUDING CONTENTS AND DATAFILES CASCADE CONSTRAINTS;" );
                              // The LOB tablespace starts with one datafile; the next three lines
                              // add files two to four at the smaller initial size, all
                              // autoextending to the same maximum.
                              sqlScript.WriteLine( "CREATE TABLESPACE &7 DATAFILE '" + DB_CREATE_FILE_DEST + @"\" + LOBDatafile1 + "' SIZE " + LOBInitialSize + " REUSE AUTOEXTEND ON MAXSIZE " + LOBMaxDataFileSize + " extent management local ;" );
                              // ADD DATAFILE only works once the CREATE TABLESPACE above has
                              // succeeded, so these lines must stay after it.
                              sqlScript.WriteLine( "ALTER TABLESPACE &7 ADD DATAFILE '" + DB_CREATE_FILE_DEST + @"\" + LOBDatafile2 + "' SIZE " + expandedLOBInitialSize + " REUSE AUTOEXTEND ON MAXSIZE " + LOBMaxDataFileSize + " ;" );
                              sqlScript.WriteLine( "ALTER TABLESPACE &7 ADD DATAFILE '" + DB_CREATE_FILE_DEST + @"\" + LOBDatafile3 + "' SIZE " + expandedLOBInitialSize + " REUSE AUTOEXTEND ON MAXSIZE " + LOBMaxDataFileSize + " ;" );
                              sqlScript.WriteLine( "ALTER TABLESPACE &7 ADD DATAFILE '" + DB_CREATE_FILE_DEST + @"\" + LOBDatafile4 + "' SIZE " + expandedLOBInitialSize + " REUSE AUTOEXTEND ON MAXSIZE " + LOBMaxDataFileSize + " ;" );

                              // Check to see if it all worked by dumping the ddl for the tablespaces
                              sqlScript.WriteLine( "PROMPT" );
                              sqlScript.WriteLine( "PROMPT" );
                              sqlScript.WriteLine( "PROMPT Checking results................." );
                              sqlScript.WriteLine( "PROMPT" );
                              sqlScript.WriteLine( "PROMPT" );
                              sqlScript.WriteLine( "col segment_name format a28" );
                              sqlScript.WriteLine( "col column_name format a20" );
                              sqlScript.WriteLine( "col table_name format a20" );
                              sqlScript.WriteLine( "col tablespace_name format a25" );
                              sqlScript.WriteLine( "" );
                              // The tablespace list and the DDL dumps below go into the spooled
                              // log so a reader can check what was created.
                              sqlScript.WriteLine( "select * from dba_tablespaces;" );
                              sqlScript.WriteLine( "" );
                              sqlScript.WriteLine( "set long 100000" );
                              sqlScript.WriteLine( "" );
                              // dbms_metadata.get_ddl needs upper-case names; the tablespace
                              // fields are already upper case. SET LONG above keeps the returned
                              // DDL from being cut short.
                              sqlScript.WriteLine( "select dbms_metadata.get_ddl('TABLESPACE','&5') from dual;" );
                              sqlScript.WriteLine( "select dbms_metadata.get_ddl('TABLESPACE','&6') from dual;" );
                              sqlScript.WriteLine( "select dbms_metadata.get_ddl('TABLESPACE','&7') from dual;" );
                              sqlScript.WriteLine( "" );
                        }

                        // Update the passwords that Oracle asserts as good so that they can expire later
                        sqlScript.WriteLine( "SET ECHO OFF;" );
                        // These password resets run in every non-Rerun mode and give the listed
                        // built-in accounts the admin password &2.
                        sqlScript.WriteLine( "SET VERIFY OFF;" );
                        sqlScript.WriteLine( "ALTER USER DBSNMP IDENTIFIED BY &2;" );
                        // Accounts guarded by !IsOracleXE are handled only for non-XE homes, and
                        // the same guards apply in the profile list below.
                        if( !IsOracleXE ) {
                              sqlScript.WriteLine( "ALTER USER ORDPLUGINS IDENTIFIED BY &2;" );
                        }
                        sqlScript.WriteLine( "ALTER USER OUTLN IDENTIFIED BY &2;" );
                        sqlScript.WriteLine( "ALTER USER MDSYS IDENTIFIED BY &2;" );
                        sqlScript.WriteLine( "ALTER USER CTXSYS IDENTIFIED BY &2;" );
                        if( !IsOracleXE ) {
                              sqlScript.WriteLine( "ALTER USER ORDSYS IDENTIFIED BY &2;" );
                              sqlScript.WriteLine( "ALTER USER WMSYS IDENTIFIED BY &2;" );
                        }
                        sqlScript.WriteLine( "ALTER USER XDB IDENTIFIED BY &2;" );

                        // Add a profile that locks accounts after repeated failed logins
                        sqlScript.WriteLine( "CREATE PROFILE XSECURITY LIMIT" );
                        // XSECURITY locks an account after ten failed logins. PASSWORD_LOCK_TIME
                        // is given in days. The CREATE PROFILE statement spans three lines and
                        // ends at the semicolon.
                        sqlScript.WriteLine( "FAILED_LOGIN_ATTEMPTS 10" );
                        // A second CreateDatabase run fails on CREATE PROFILE because the profile
                        // already exists; the ALTER USER lines below still assign it.
                        sqlScript.WriteLine( "PASSWORD_LOCK_TIME .04;" );
                        if( !IsOracleXE ) {
                              sqlScript.WriteLine( "ALTER USER scott PROFILE XSECURITY;" );
                        }
                        // SYS, SYSTEM and the listed built-in accounts are placed under XSECURITY,
                        // with the XE-only exclusions as above.
                        sqlScript.WriteLine( "ALTER USER SYS PROFILE XSECURITY;" );
                        sqlScript.WriteLine( "ALTER USER DBSNMP PROFILE XSECURITY;" );
                        if( !IsOracleXE ) {
                              sqlScript.WriteLine( "ALTER USER ORDPLUGINS PROFILE XSECURITY;" );
                        }
                        sqlScript.WriteLine( "ALTER USER OUTLN PROFILE XSECURITY;" );
                        sqlScript.WriteLine( "ALTER USER MDSYS PROFILE XSECURITY;" );
                        sqlScript.WriteLine( "ALTER USER CTXSYS PROFILE XSECURITY;" );
                        if( !IsOracleXE ) {
                              sqlScript.WriteLine( "ALTER USER ORDSYS PROFILE XSECURITY;" );
                              sqlScript.WriteLine( "ALTER USER WMSYS PROFILE XSECURITY;" );
                        }
                        sqlScript.WriteLine( "ALTER USER XDB PROFILE XSECURITY;" );
                        sqlScript.WriteLine( "ALTER USER SYSTEM PROFILE XSECURITY;" );
                        if( !IsOracleXE ) {
                              sqlScript.WriteLine( "ALTER USER MGMT_VIEW PROFILE XSECURITY;" );
                              sqlScript.WriteLine( "ALTER USER SYSMAN PROFILE XSECURITY;" );
                        }
                  }

                  sqlScript.WriteLine( "PROMPT" );
                  sqlScript.WriteLine( "PROMPT \"Login as application user..." );
                  sqlScript.WriteLine( "SET ECHO OFF;" );
                  // Every mode, Rerun included, ends by connecting as the application user with
                  // &3/&4. The schema script therefore runs in the application schema, not as SYS.
                  sqlScript.WriteLine( "CONNECT &3/&4 ;" );
                  sqlScript.WriteLine( "SET FEEDBACK ON;" );
                  sqlScript.WriteLine( "SET SERVEROUTPUT ON SIZE 1000000;" );
                  sqlScript.WriteLine( "PROMPT" );

                  // Pick the schema script for the configuration mode
                  schemaScriptPath = "";
                  // The schema script depends on the mode when the file is written. NewInstall,
                  // RunScript, CreateScript and Upgrade use wfinstall.sql. If no branch matches,
                  // the path stays "".
                  if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.NewInstall ||
                      DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.RunScript ||
                      DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.CreateScript ||
                      DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Upgrade ) {
                        schemaScriptPath = Path.Combine( CalveLorSQLDirectory, "wfinstall.sql" );

                        sqlScript.WriteLine( "PROMPT \"Running " + schemaScriptPath + "\"" );
                  }
                  else if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Recreate ) {
                        // Recreate loads wfrecreate.sql; the matching DropAll script has already
                        // emptied the user and tablespaces.
                        schemaScriptPath = Path.Combine( CalveLorSQLDirectory, "wfrecreate.sql" );

                        sqlScript.WriteLine( "PROMPT \"Running " + schemaScriptPath + "\"" );
                  }
                  else if( DATA.DatabaseConfigurationMode == DBInstallerData.DatabaseConfigMode.Rerun ) {
                        LOG.WriteLine("Normal recompile of schema objects...");
                        // Rerun loads wfrerun.sql against the existing schema, with no drops
                        // before it.
                        schemaScriptPath = Path.Combine( CalveLorSQLDirectory, "wfrerun.sql" );

                        sqlScript.WriteLine( "PROMPT \"Running " + schemaScriptPath + "\"" );
                  }

                  // The @ line runs the chosen script, passing the path returned by
                  // UTIL.GetSpaceFreeSqlScriptPath in quotes.
                  sqlScript.WriteLine( "@\"" + UTIL.GetSpaceFreeSqlScriptPath( schemaScriptPath ) + "\"" );
                  sqlScript.WriteLine( "PROMPT" );

                  sqlScript.Flush();
                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            /// <summary>
            /// Add the sys views commands to the SQL script
            /// We always reset the sys views in case the install had moved to a new client or server
            /// </summary>
            /// <param name="sqlScript"></param>
            private void AddSysViewsScriptCommands( StreamWriter sqlScript )
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );
                  // Connect
                  sqlScript.WriteLine( "PROMPT \"Connect to database..." );
                  sqlScript.WriteLine( "SET ECHO OFF;" );
                  // SysViews scripts connect as SYSDBA with &1/&2; the Oracle admin scripts below
                  // need that role.
                  sqlScript.WriteLine( "CONNECT &1/&2 As SysDba;" );
                  sqlScript.WriteLine( "PROMPT" );

                  LOG.WriteLine( "Oracle install dir {0}", OracleInstallDirectory );
                  // No .sql extension is written; SQL*Plus adds it when running a file through @,
                  // so XAView.sql and CatXPend.sql under rdbms\admin are what run.
                  string oracleAdminScriptPath = Path.Combine(OracleInstallDirectory, @"rdbms\admin\XAView");
                  LOG.WriteLine( "resulting XAView sqlScriptPath {0}", oracleAdminScriptPath );

                  sqlScript.WriteLine( "PROMPT \"Running " + oracleAdminScriptPath + "\"" );
                  // The sys view scripts run in every mode that creates a SysViews script,
                  // including on an existing database.
                  sqlScript.WriteLine( "@\"" + UTIL.GetSpaceFreeSqlScriptPath( oracleAdminScriptPath ) + "\"" );
                  sqlScript.WriteLine( "PROMPT" );

                  // The path variable is reused for the second admin script, which runs in the
                  // same SYSDBA session right after the first.
                  oracleAdminScriptPath = Path.Combine( OracleInstallDirectory, @"rdbms\admin\CatXPend" );
                  LOG.WriteLine( "resulting CatXPend sqlScriptPath {0}", oracleAdminScriptPath );
                  sqlScript.WriteLine( "PROMPT \"Running " + oracleAdminScriptPath + "\"" );
                  sqlScript.WriteLine( "@\"" + UTIL.GetSpaceFreeSqlScriptPath( oracleAdminScriptPath ) + "\"" );
                  sqlScript.WriteLine( "PROMPT" );

                  sqlScript.Flush();

                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

            /// <summary>
            /// Change the database startup parameter file to match the required values
            /// </summary>
            private void Set11gInitOraParameters()
            {
                  LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

                  try {
                        // The pfile must be the DgpInitOrcl.ora that the CreatePfile script wrote
                        // into DB_CREATE_FILE_DEST, since the CreateDatabase script starts the
                        // instance from this exact name.
                        string initOrclFile = Path.Combine(DB_CREATE_FILE_DEST, "DgpInitOrcl.ora");
                        // A missing file is only logged here; the GetAttributes call below then
                        // throws, and the catch rethrows it.
                        if(! File.Exists( initOrclFile ) ) {
                              LOG.WriteLine( "Error: File does not exist -> " + initOrclFile );
                        }

                        // The read-only bit is cleared so that AppendText can open the file for
                        // writing.
                        File.SetAttributes( initOrclFile, File.GetAttributes( initOrclFile )
                              & ~FileAttributes.ReadOnly );

                        LOG.WriteLine( "Setting parameters in " + initOrclFile );
                        // The lines are appended, not merged, so they follow whatever the SPFILE
                        // dump already contains. Each one carries a trailing marker comment.
                        using( StreamWriter sw = File.AppendText( initOrclFile ) ) {
                              sw.WriteLine( "*.audit_sys_operations=TRUE  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.db_cache_size=256M  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.java_pool_size=157286400  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.license_max_sessions=0  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.license_max_users=0  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.open_cursors=65535  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.optimizer_mode='CHOOSE'  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.processes=150  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.remote_login_passwordfile='EXCLUSIVE'  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.remote_os_authent=FALSE  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.remote_os_roles=FALSE  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.resource_limit=TRUE  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.shared_pool_size=157286400  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.sort_area_size=8388608  # Added by Obrefen Installer" );
                              // This value should be raised as more processes are run in parallel!
                              sw.WriteLine( "*.sga_max_size=730M  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.sga_target=730M  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.DB_KEEP_CACHE_SIZE=12M  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.DB_RECYCLE_CACHE_SIZE=12M  # Added by Obrefen Installer" );
                              sw.WriteLine( "*.DB_BLOCK_SIZE=8192  # Added by Obrefen Installer" );

                              // db_create_file_dest is written only when the path is known;
                              // otherwise the pfile keeps the value from the SPFILE dump.
                              if( !string.IsNullOrEmpty( DB_CREATE_FILE_DEST ) ) {
                                    sw.WriteLine( "*.db_create_file_dest='{0}'  # Added by Obrefen Installer", DB_CREATE_FILE_DEST );
                              }
                              else {
                                    LOG.WriteLine( "Error: Unable to determine DB_CREATE_FILE_DEST. Database control_files location will not be reset." );
                              }

                              sw.Close();
                        }
                  } catch( Exception e ) {
                        LOG.WriteLine( "ERROR: Exception writing pfile: {0}", e.ToString() );
                        throw;
                  }
                  LOG.TraceExit( MethodInfo.GetCurrentMethod() );
            }

		/// <summary>
		/// Configure the Microsoft Distributed Transaction Coordinator for Oracle
		/// </summary>
		private void ConfigureMSDTCDatabase()
		{
			LOG.TraceEnter( MethodInfo.GetCurrentMethod() );
			// Stop the Microsoft Distributed Transaction Coordinator Service.
			RegistryKey key = null;
			// MSDTC is stopped before its MTxOCI key is changed, and it is started again only
			// after the key has been closed.
			UTIL.StopService( "MSDTC", false );
			try {
				// CreateSubKey opens the key for writing and creates it if it is absent, so this
				// works on a machine where the key has never existed.
				key = Registry.LocalMachine.CreateSubKey( @"SOFTWARE\Microsoft\MSDTC\MTxOCI" );
				// XE homes get the version 10 library names and all other homes the version 11
				// names. The OCI library name is the same for both.
				if( IsOracleXE ) {
					key.SetValue( "OracleXaLib", "oraclient10.dll" );
					key.SetValue( "OracleSqlLib", "orasql10.dll" );
				} else {
					key.SetValue( "OracleXaLib", "oraclient11.dll" );
					key.SetValue( "OracleSqlLib", "orasql11.dll" );
				}
				// If any SetValue throws, the exception is rethrown after the key is closed,
				// StartService is never reached, and MSDTC stays stopped.
				key.SetValue( "OracleOciLib", "oci.dll" );
			} catch( Exception e ) {
				LOG.WriteLine( "Exception writing MSDTC registry values: " + e.ToString() );
				throw;
			} finally {
				if( null != key ) {
					key.Close();
				}
			}
			// StartService runs only when all three registry values were written.
			UTIL.StartService("MSDTC");
			LOG.TraceExit( MethodInfo.GetCurrentMethod() );
		}

	      /// <summary>
	      /// Delete the Oracle shortcuts that Oracle creates during installation.
	      /// </summary>
	      private void DeleteOracleShortcuts()
	      {
		      LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

		      // If we previously created this file, Oracle won't need to. (See RegisterAllComObjects.bat)
		      try {
			      // The key is opened for writing, so lacking write access throws. That exception
			      // is swallowed just like a missing value.
			      using( RegistryKey regObrefenSubKey = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Obrefen", true ) ) {
				      if( regObrefenSubKey != null ) {
                              //
                              // Check if this key has been added, if so we don't need to
                              // delete the links, we know someone already did.
                              //
					      int shortcutsAlreadyDeleted = (int) regObrefenSubKey.GetValue( "item99" );
					      // Only a stored integer of exactly 1 ends the method early; an absent
					      // value, or one that is not an integer, falls through to the deletion.
					      if( shortcutsAlreadyDeleted == 1 ) {
						      return;
					      }
				      }
			      }
		      } catch {
			      // A missing value means the shortcuts still have to be removed.
		      }

		      //
		      // Get the directory containing the shortcuts.
		      //
		      string programFileShortcutsPath
			            = UTIL.RegistryGetValue( DBInstallerUtils.HKey.LocalMachine,
			                                     @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders",
				            "Common Programs", string.Empty ) as string;
		      // UTIL returns string.Empty when the value is missing. An empty path then makes the
		      // DirectoryInfo below throw, which the outer catch absorbs.
		      LOG.WriteLine( "   Program folder: " + programFileShortcutsPath );

		      //
		      // Delete all Oracle shortcuts under the common program files.
		      //
		      try {
			      // Only the immediate subfolders of the common Programs folder are listed; deeper
			      // folders are reached only through the recursive delete of a matching parent.
			      DirectoryInfo[] directories = new DirectoryInfo( programFileShortcutsPath ).GetDirectories();
			      foreach( DirectoryInfo directory in directories ) {
				      // The match is a case-insensitive substring on the folder name, so any
				      // folder with "oracle" anywhere in its name is removed.
				      if( directory.Name.ToLower( CultureInfo.InvariantCulture ).Contains( "oracle" ) ) {
					      try {
						      // The recursive delete removes the folder and everything below it. A
						      // failure is logged per folder, and the loop moves on to the next
						      // one.
						      Directory.Delete( directory.FullName, true );
						      LOG.WriteLine( "   Deleted shortcut: " + directory.FullName );
					      } catch( Exception e ) {
						      LOG.WriteLine( "   INFO: Unable to delete shortcut: " + directory.FullName );
						      LOG.WriteLine( "   " + e.Message );
					      }
				      }
			      }
		      } catch {
			      // Failures outside the per-folder delete, such as a missing or empty Programs
			      // path, are logged and ignored, and the XE desktop step still runs.
			      LOG.WriteLine( "   Ignored exception. So what if shortcut remains." );
		      }

		      //
		      // Express edition also puts Oracle shortcuts on the common desktop.
		      //
		      if( IsOracleXE ) {
			      // The XE desktop cleanup uses the same registry lookup with "Common Desktop"; an
			      // empty result skips it.
			      string commonDesktopPath
				            = UTIL.RegistryGetValue( DBInstallerUtils.HKey.LocalMachine,
				                                     @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders",
					            "Common Desktop", string.Empty ) as string;
			      // Unlike the Programs step, GetFiles here has no outer try, so an unreadable
			      // desktop folder throws out of DeleteOracleShortcuts and DoWork.
			      if( !string.IsNullOrEmpty( commonDesktopPath ) ) {
				      FileInfo[] files = new DirectoryInfo( commonDesktopPath ).GetFiles();
				      foreach( FileInfo file in files ) {
					      // The test uses the full path, not just the file name, so it also
					      // matches when "oracle" appears in the desktop folder path.
					      if( file.FullName.ToLower( CultureInfo.InvariantCulture ).Contains( "oracle" ) ) {
						      try {
							      File.Delete( file.FullName );
							      LOG.WriteLine( "   Deleted shortcut: " + file.FullName );
						      } catch( Exception e ) {
							      LOG.WriteLine( "   INFO: Unable to delete shortcut: " + file.FullName );
							      LOG.WriteLine( "   " + e.Message );
						      }
					      }
				      }
			      }
		      }

	              LOG.TraceExit( MethodInfo.GetCurrentMethod() );
	      }

#endregion

        #region Register and Install COM objects and drivers used only on the DocDB

        /// <summary>
        /// Set up the registry, install Drivers and Com objects.
        /// </summary>
        public void RegisterAndInstallAll()
        {
            LOG.TraceEnter( MethodInfo.GetCurrentMethod() );

            // The start and end times use the invariant "F" pattern, so the log reads the same
            // whatever the machine's culture.
            LOG.WriteLine( string.Format( "Start RegisterAndInstallAll: {0}\n", DateTime.Now.ToString( "F", CultureInfo.InvariantCulture ) ) );

            // ----------------------------------------------------------
            // Register all the clobbered COM for Oracle in the 10G client
            // -----------------------------------------------------------
            Process process = null;
            try {
                // Six child processes run strictly in sequence: register COM, remove Auth, run
                // RemoveServer.vbs, register COM again with logging, run SetupPDFWF.vbs and
                // install Auth. Any exception is logged and rethrown, which skips every later
                // step.
                process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                // CMD.EXE /C runs the batch file and exits. The path is quoted so that an
                // InstallDirectory containing spaces still works.
                process.StartInfo.Arguments = "/C \"" + DATA.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                process.StartInfo.WorkingDirectory = DATA.InstallDirectory;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine( "Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                process.Start();
                // Exit codes are not read for any of these steps; only an exception from starting
                // or waiting stops the sequence.
                UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
            } catch( Exception e ) {
                LOG.WriteLine( "Exception running process: " + e.ToString() );
                throw;
            } finally {
                if( null != process ) {
                    process.Close();
                }
            }

            // ----------------------------------------------------------
            // Remove Auth header (assures we can reinstall later)
            // Typically this is throwing an expected exception.
            // -----------------------------------------------------------
            try {
                // The same process variable is reused for each step; the finally block of the step
                // before has already closed the previous handle.
                process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                // "-remove" runs before the RemoveServer.vbs and COM re-registration steps and is
                // paired with the "-install" run at the end.
                process.StartInfo.Arguments = "/C \"" + DATA.InstallDirectory + "\\Auth.exe\" -remove";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = DATA.InstallDirectory;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine( "Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                process.Start();
                UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
            } catch( Exception e ) {
                LOG.WriteLine( "Exception running process: " + e.ToString() );
                throw;
            } finally {
                if( null != process ) {
                    process.Close();
                }
            }

            // ----------------------------------------------------------
            // Unregister all COM objects that were stuck in the Database machine
            // But this destroys links for CalveLor Print Management and CalveLor Print Server
            // -----------------------------------------------------------
            try {
                process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                // The outer pair of quotes wraps the whole CScript command. By cmd.exe's /C rules
                // that outer pair is stripped, leaving the quoted script and folder paths intact.
                string cmdLine = "/C \"CScript.exe ";
                cmdLine += "\"" + DATA.InstallDirectory + "\\RemoveServer.vbs\" ";
                // The install folder is passed to RemoveServer.vbs as its one argument, followed
                // by the closing outer quote.
                cmdLine += "\"" + DATA.InstallDirectory + "\"\"";
                process.StartInfo.Arguments = cmdLine;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine( "Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                process.Start();
                UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
            } catch( Exception e ) {
                LOG.WriteLine( "Exception running process: " + e.ToString() );
                throw;
            } finally {
                if( null != process ) {
                    process.Close();
                }
            }


            // ----------------------------------------------------------
            // Reinstall any COM registry values that got clobbered.
            // -----------------------------------------------------------
            DBInstallerLog comRegLog = new DBInstallerLog( "ComRegDC", LOG.NamePrefix );
            try {
                process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                process.StartInfo.Arguments = "/C \"" + DATA.InstallDirectory + "\\RegisterAllComObjects.bat\"";
                // The ">>" redirection is read by CMD.EXE, so the batch output is appended to the
                // ComRegDC log rather than returned to this process.
                process.StartInfo.Arguments += " >> " + comRegLog.LogFileShortPath;
                process.StartInfo.WorkingDirectory = DATA.InstallDirectory;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine( "Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                process.Start();
                UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
            } catch( Exception e ) {
                LOG.WriteLine( "Exception running process: " + e.ToString() );
                throw;
            } finally {
                if( null != process ) {
                    process.Close();
                }
                // The merge is in the finally block, so the ComRegDC log is merged even when
                // starting or waiting on the process throws.
                LOG.MergeFile( "ComRegDC", comRegLog.LogFileShortPath, true );
            }

            // ----------------------------------------------------------
            // Change section 'key', type = 'Notification', name='attribute' during upgrades.
            // -----------------------------------------------------------
            try {
                  // The property overrides the password loaded in DoWork only when it is
                  // non-empty.
                  if( !string.IsNullOrEmpty( XdlAdminPassword ) ) {
                        XDLAdminAccountPassword = XdlAdminPassword;
                  }

                  LOG.WriteLine( "Running SetupPDFWF.vbs..." );
                  process = new Process();
                  process.StartInfo.FileName = "CMD.EXE";
                  process.StartInfo.Arguments = "/C CScript.exe ";
                  process.StartInfo.Arguments += "\"" + Path.Combine(DATA.InstallDirectory, "SetupPDFWF.vbs") + "\" ";
                  process.StartInfo.Arguments += "\"" + DATA.InstallDirectory + "\" ";
                  // The password travels as the last quoted argument on the CMD command line.
                  process.StartInfo.Arguments += "\"" + XDLAdminAccountPassword + "\"";
                  process.StartInfo.UseShellExecute = false;
                  process.StartInfo.CreateNoWindow = true;
                  process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                  // WriteLineSecure is given the password along with the command line that
                  // contains it.
                  LOG.WriteLineSecure( XDLAdminAccountPassword, "Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                  process.Start();
                  UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
            } catch( Exception e ) {
                  LOG.WriteLine( "Exception running process: " + e.ToString() );
                  throw;
            } finally {
                  if( null != process ) {
                        process.Close();
                  }
            }

            // ----------------------------------------------------------
            // Install it again.
            // -----------------------------------------------------------
            try {
                process = new Process();
                process.StartInfo.FileName = "CMD.EXE";
                // Auth.exe is installed again as the last step, after the COM registration and
                // SetupPDFWF.vbs have finished.
                process.StartInfo.Arguments = "/C \"" + DATA.InstallDirectory + "\\Auth.exe\" -install";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = DATA.InstallDirectory;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                LOG.WriteLine( "Running: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments );
                process.Start();
                UTIL.WaitForProcessExitShowElapsedTime( process, 60 );
            } catch( Exception e ) {
                LOG.WriteLine( "Exception running process: " + e.ToString() );
                throw;
            } finally {
                if( null != process ) {
                    process.Close();
                }
            }
            // This end line is reached only when all six steps have finished without an exception.
            LOG.WriteLine( string.Format( "\nEnd RegisterAndInstallAll: {0}\n", DateTime.Now.ToString( "F", CultureInfo.InvariantCulture ) ) );

            LOG.TraceExit( MethodInfo.GetCurrentMethod() );
        }

            #endregion

      }
}
