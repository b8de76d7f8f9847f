/*
 * Launcher for a log file named by the first argument. It reads the file into a DataSet and opens
 * it in the Visual Studio version recorded in the log, or the first newer one found, or else in
 * Standalone.exe beside this module. A sole --info or -i shows the info window instead. A second
 * argument of --debug or -d sends errors to the console and prints the started PID. The exit code
 * is a value of Errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using ElsaVel.UI;

namespace ElsaVel
{
    internal class MainApplication
    {
        private const int SuccessfulExecution = 0;

        /// <summary>
        /// Exit codes: None 0, GeneralException 1, InvalidArguments 2, InvalidPlog 3,
        /// StandaloneNotFound 4.
        /// </summary>
        private enum Errors
        {
            None = SuccessfulExecution,
            GeneralException,
            InvalidArguments,
            InvalidPlog,
            StandaloneNotFound
        }

        private static bool _debug;

        /// <summary>
        /// Returns empty for a version not in the list; otherwise it tries that version and each
        /// newer one in turn, stopping at the first path found. Majors from 15 up use
        /// VSSearchUtils; older ones use the registry InstallDir value plus devenv.exe.
        /// </summary>
        private static string GetVisualStudioExePath( string version )
        {
            List<string> versions = new List<string> { "10.0", "11.0", "12.0", "14.0", "15.0", "16.0", "17.0" };
            var i = versions.FindIndex( v => v.Equals( version ) );
            if ( i == -1 )
                return string.Empty;
            var result = string.Empty;
            for ( var j = i; j != versions.Count; ++j )
            {
                var ver = VSSearchUtils.GetMajorVSVersion( versions[ j ] );
                if ( ver >= 15 )
                    result = VSSearchUtils.GetVisualStudioExePath( ver );
                else
                {
                    // GetValue returns null when the key is missing, and the empty check below
                    // covers that too.
                    result = (string)Registry.GetValue( @"HKEY_LOCAL_MACHINE\Software\Microsoft\VisualStudio\" + versions[ j ],
                        "InstallDir", string.Empty );
                    if ( !string.IsNullOrEmpty( result ) )
                        result = Path.Combine( result, "devenv.exe" );
                }
                if ( !string.IsNullOrEmpty( result ) )
                    break;
            }
            return result;
        }

        private static void PrintPID( int pID )
        {
            if ( _debug )
                Console.Out.WriteLine( $"PID={pID}" );
        }

        /// <summary>
        /// Passes the log path to ObmeRix.OpenAnalysisReport through /command and returns without
        /// waiting for the editor.
        /// </summary>
        private static void StartVisualStudio( string vsPath, string plogPath )
        {
            Process process = new Process
            {
                StartInfo = {
                    FileName = vsPath,
                    Arguments = "/command \"ObmeRix.OpenAnalysisReport " + plogPath + "\""
                }
            };
            process.Start();
            PrintPID( process.Id );
        }

        private static Errors StartStandalone( string plogPath )
        {
            // Standalone.exe is looked for only in this module's directory; if it is absent, the
            // user is told and exit code 4 is returned.
            string evbenorPath = EnvironmentUtils.GetModuleDirectory(null) + Path.DirectorySeparatorChar + "Standalone.exe";
            if ( !File.Exists( evbenorPath ) )
            {
                ShowError( "Unable to open log file. No applications supporting EVBENOR-Studio log files were found.",
                    EnvironmentUtils.GetAppName() );
                return Errors.StandaloneNotFound;
            }

            Process process = new Process
            {
                StartInfo = {
                    FileName = evbenorPath,
                    Arguments = "\"" + plogPath + "\""
                }
            };
            process.Start();
            PrintPID( process.Id );
            return Errors.None;
        }

        private static void ShowError( string text, string caption )
        {
            // In debug mode errors go to standard error instead of a blocking message box.
            if ( _debug )
            {
                Console.Error.WriteLine( text );
                return;
            }
            MessageBox.Show( text, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand );
        }

        /// <summary>
        /// The WPF window is shown from a method of its own, so that Main is compiled and runs
        /// where WPF is not installed.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private static int ShowInfoWindow()
        {
            InfoWindow infoWindow = new InfoWindow();
            infoWindow.ShowDialog();
            return SuccessfulExecution;
        }

        /// <summary>
        /// The WinForms message boxes and the WPF window need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static int Main()
        {
            try
            {
                // Element 0 is the program path, so fewer than two elements means no argument was
                // given, which returns exit 2 with no message.
                var args = Environment.GetCommandLineArgs();
                if ( args.Length < 2 )
                    return (int)Errors.InvalidArguments;

                // The info switch counts only as the sole argument; otherwise it is taken as a log
                // path.
                if ( args.Length == 2 &&
                     ( args[ 1 ].Equals( "--info", StringComparison.InvariantCultureIgnoreCase ) ||
                       args[ 1 ].Equals( "-i", StringComparison.InvariantCultureIgnoreCase ) ) )
                {
                    // show info message
                    return ShowInfoWindow();
                }

                var plogPath = args[ 1 ];

                // Debug is read only with exactly three elements; with more, the run goes on
                // without it.
                if ( args.Length == 3 )
                    _debug = args[ 2 ].Equals( "--debug", StringComparison.InvariantCultureIgnoreCase ) ||
                             args[ 2 ].Equals( "-d", StringComparison.InvariantCultureIgnoreCase );

                // The two tables are added to the set before ReadXml so the file's rows are read
                // into them.
                DataSet dataset = new DataSet();
                DataTable errorDataTable = new DataTable();
                DataTable modePluginDataTable = new DataTable();
                DataTableUtils.CreateEVBENORDataTable( errorDataTable, modePluginDataTable, errorDataTable.DefaultView );
                dataset.Tables.Add( modePluginDataTable );
                dataset.Tables.Add( errorDataTable );

                // Malformed XML throws XmlException, caught below as exit 3; a missing file goes
                // to the general handler, exit 1.
                dataset.ReadXml( plogPath );

                if ( modePluginDataTable.Rows.Count == 0 )
                    return (int)StartStandalone( plogPath );

                // Column 1 of the first row serves as the Visual Studio version string. DBNull
                // becomes null through as, and null or "Independent" selects the standalone
                // viewer.
                var solutionName = modePluginDataTable.Rows[ 0 ][ 1 ] as string;
                if ( solutionName == null ||
                     solutionName.Equals( "Independent", StringComparison.InvariantCultureIgnoreCase ) )
                    return (int)StartStandalone( plogPath );

                var vsExePath = GetVisualStudioExePath( solutionName );
                // Also falls back when the found path does not exist on disk.
                if ( string.IsNullOrEmpty( vsExePath ) || !File.Exists( vsExePath ) )
                    return (int)StartStandalone( plogPath );

                StartVisualStudio( vsExePath, plogPath );
                return SuccessfulExecution;
            }
            catch ( XmlException )
            {
                ShowError( "The file is not a valid EVBENOR-Studio log file.", EnvironmentUtils.GetAppName() );
                return (int)Errors.InvalidPlog;
            }
            catch ( Exception ex )
            {
                ShowError( ex.Message, ex.GetType().ToString() );
                return (int)Errors.GeneralException;
            }
        }
    }
}
