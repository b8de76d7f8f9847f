/*
 * Static helpers for an IDE extension: message boxes, error-list logging, exception reports,
 * file-type checks, thread and process launching, and bitmap slicing, scaling and tinting. All
 * WinForms prompts go through one private ShowModalDialog core. In command-line runs that core
 * appends the text to the file named by ExceptionsLogName and returns a fixed answer instead of
 * showing a window. Messages for the extension's error list are wrapped in ErrorInfo objects and
 * passed to LogMessagesFromExtension, which waits until DynamicErrorListControl.Instance exists
 * before appending. The WPF overloads near the end skip the command-line and incremental-run
 * checks and always show a box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.CommonTypes.SpecificCompilation;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using EvbenorReportsLibrary.AnalyzerReport;
using EvbenorReportsLibrary.AnalyzerReport.Enums;

namespace BelraVex.ObmeRix
{
    public sealed partial class Utility
    {
        /// <summary>
        /// Set to true only by TestGUI in this class; it is public and static, so any code in the
        /// process can read it.
        /// </summary>
        public static bool GUITestMode = false;

        #region Messages

        public static void ShowSuppressionEndMessage(bool hasSpecialDiagnosticWithoutPositions, string standardMessageAboutEndSuppression = null)
        {
            // When the flag is set, the link message replaces the standard one, so the caller's
            // text is not shown at all.
            if (hasSpecialDiagnosticWithoutPositions)
            {
                ShowSomeAnalyzerWarningsCannotBeSuppressed();
                return;
            }

            // A null message falls back to the SuppressAllFinished resource, while an empty string
            // is passed on as it is.
            InformationMessage(standardMessageAboutEndSuppression ?? Resources.SuppressAllFinished);
        }

        public static void ShowSomeAnalyzerWarningsCannotBeSuppressed()
        {
            // The third argument goes to MessageBoxLink together with the message and the URL
            // resource, so the phrase has to match wording in that message resource.
            LinkInformationMessage(Resources.SomeAnalyzerWarningsCannotBeSuppressed, Resources.SuppressionOfFalsePositivesWarningsURL, "separate .pvsconfig files");
        }

        public static void ShowSomeAnalyzerWarningsCannotBeMarkedAsFalseAlarmMessage()
        {
            LinkInformationMessage(Resources.SomeAnalyzerWarningsCannotBeMarkedAsFalseAlarmMessage, Resources.SuppressionOfFalsePositivesWarningsURL, "separate .pvsconfig files");
        }

        public static bool ProxyRequestHandler()
        {
            // Only a Yes answer returns true. In command-line runs GetDialogResult maps YesNo to
            // Yes, so the proxy prompt is accepted without any user input.
            return InformationMessageYesNo(Resources.ProxyDetected) == System.Windows.Forms.DialogResult.Yes;
        }

        /// <summary>
        /// Rescale the toolstrip icons
        /// </summary>
        public static void RescaleToolstripIcons(System.Windows.Forms.ToolStrip ctrl)
        {
            // Holds the final icon size: either the DPI-scaled size from the try block or the
            // 16x16 fallback.
            Size scalesize;
            try
            {
                Graphics gfx = ctrl.CreateGraphics();

                float parts = 0.1f;
                // The DPI ratio to 96 is rounded to one decimal place. For 144 DPI: 144/96 = 1.5,
                // 1.5/0.1 = 15, which rounds to 15 and gives 1.5, so the icons become 24x24. For
                // 120 DPI: 1.25 gives 12.5, which rounds to 12, giving 1.2 and floor(19.2) = 19.
                double newFactorX = Math.Round(gfx.DpiX / 96f / parts) * parts;
                double newFactorY = Math.Round(gfx.DpiY / 96f / parts) * parts;
                scalesize = new Size((int)Math.Floor(16 * newFactorX), (int)Math.Floor(16 * newFactorY));
            }
            catch
            {
                // Any failure while reading the DPI, including CreateGraphics throwing, leaves the
                // icons at their unscaled 16x16 size.
                scalesize = new Size(16, 16);
            }
            ctrl.ImageScalingSize = scalesize;
        }

        public static XmlNodeList PVSStudioNodes
        {
            get
            {
                // The placeholder is replaced with the module directory, a separator and the
                // MSBuild assembly file name before parsing. Each read of this property reloads
                // the resource and parses it again, so callers get a fresh node list every time.
                string expandedResource = Resources.ObmeRixMSBuildXML.Replace("%PVSStudio_AssemblyFilePath%", EnvironmentUtilsSpecific.GetModuleDirectory(null) + Path.DirectorySeparatorChar + "PVS-Studio-MSBuild.dll");

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(expandedResource);
                // Only the direct children of the root element are returned; the XmlDocument stays
                // reachable through the nodes.
                XmlNodeList nodes = doc.DocumentElement.ChildNodes;
                return nodes;
            }
        }

        public static bool IsProcessOpen(string name)
        {
            // Every process is checked in turn, and the method stops at the first process that
            // matches both conditions.
            foreach (Process clsProcess in Process.GetProcesses())
            {
                string processName;
                try
                {
                    processName = clsProcess.ProcessName;
                }
                catch (InvalidOperationException)
                {
                    // The process exited after the list was taken.
                    continue;
                }
                // The name test is a case-sensitive substring match. The owner test lowercases
                // both sides and checks containment, so an owner of "DOMAIN\User" style text still
                // matches user "user". Because of &&, the WMI owner query runs only for processes
                // whose name already matched.
                if (processName.Contains(name) && GetProcessOwner(clsProcess.Id).ToLower().Contains(Environment.UserName.ToLower()))
                    return true;
            }
            return false;
        }

        public static string GetProcessOwner(int processId)
        {
            // A WMI query for the one Win32_Process row with this id; the id is formatted straight
            // into the query text.
            string query = "Select * From Win32_Process Where ProcessID = " + processId;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            foreach (ManagementObject envVar in searcher.Get())
            {
                // GetOwner fills its out parameters through this array: the user name goes to slot
                // 0 and the domain to slot 1.
                string[] args = { String.Empty, String.Empty };
                // A GetOwner return value of 0 means success. Any other value, or no matching row
                // because the process has gone, leads to the sentinel below.
                if (Convert.ToInt32(envVar.InvokeMethod("GetOwner", args)) == 0)
                    return args[0];
            }
            // The sentinel string is compared like a real owner name by IsProcessOpen.
            return "NO OWNER";
        }

        #endregion Messages

        public static bool IsLicenseInvalid()
        {
            // Timeout and Demo are the only two states treated as invalid. Both log a marker
            // message to the error list and call DumpTestData before returning true; every other
            // state returns false without side effects.
            if (SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Timeout)
            {
                LogMessageFromExtension(Resources.RenewMarker, Resources.LicenseExpired);
                DynamicErrorListControl.Instance.DumpTestData();
                return true;
            }

            if (SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Demo)
            {
                LogMessageFromExtension(Resources.TrialMarker, Resources.TrialLicense);
                DynamicErrorListControl.Instance.DumpTestData();
                return true;
            }

            return false;
        }


        /// <summary>
        /// Is the string argument a supported file with the .c, .cc, .cpp, .cxx or .cs extension (case-insensitive)
        /// </summary>
        public static bool StringIsSupportedFile(string line)
        {
            try
            {
                // Null and empty input return false before Path.GetExtension is called.
                if (string.IsNullOrEmpty(line))
                {
                    return false;
                }

                // GetExtension returns only the last dotted segment, so "a.tar.CPP" yields ".CPP",
                // which becomes ".cpp" and returns true. A name with no extension, such as
                // "Makefile", yields an empty string and returns false.
                string extension = Path.GetExtension(line);
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.ToLower();
                    if (extension.Equals(".c")
                     || extension.Equals(".cc")
                     || extension.Equals(".cpp")
                     || extension.Equals(".cxx")
                     || extension.Equals(".cs"))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (ArgumentException ex)
            {
                // a string contains invalid characters as defined by InvalidPathChars
                Utility.LogMessageFromExtension(string.Empty, ex.Message + " " + line);
                // Invalid path characters are logged quietly to the error list with the offending
                // string, rather than shown in a dialog.
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is shown as a modal error box, or written to the exception log
                // in command-line runs.
                Utility.ErrorMessage(ex.Message);
                return false;
            }
        }

        public static bool StringIsCPPHeader(string line)
        {
            try
            {
                if (string.IsNullOrEmpty(line))
                {
                    return false;
                }

                // Uses the same extension lookup as StringIsSupportedFile, but with header
                // extensions only. The two lists share no entry, so a path is never both a
                // supported file and a header.
                string extension = Path.GetExtension(line);
                if (!string.IsNullOrEmpty(extension))
                {
                    extension = extension.ToLower();
                    // ".h.cpp" has the last extension ".cpp" and so fails this check, because only
                    // the final segment is compared.
                    if (extension.Equals(".h")
                     || extension.Equals(".hh")
                     || extension.Equals(".hpp")
                     || extension.Equals(".hxx"))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (ArgumentException ex)
            {
                // a string contains invalid characters as defined by InvalidPathChars
                Utility.LogMessageFromExtension(string.Empty, ex.Message + " " + line);
                return false;
            }
            catch (Exception ex)
            {
                Utility.ErrorMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Execute each line of the build step with cmd.exe in the given directory.
        /// </summary>
        public static int ExecuteCustomBuildStep(string args, string currentDirectory)
        {
            // One Process object is reused for every line; its StartInfo is reassigned before each
            // Start.
            Process file = new Process();
            file.StartInfo.FileName = "cmd.exe";
            // The text is split on each newline character on its own, not on the whole newline
            // sequence, and each piece is run as a separate "cmd.exe /c" call.
            foreach (string arg in args.Split(Environment.NewLine.ToCharArray()))
            {
                file.StartInfo.Arguments = "/c " + arg;
                file.StartInfo.UseShellExecute = false;
                file.StartInfo.CreateNoWindow = true;
                file.StartInfo.WorkingDirectory = currentDirectory;
                file.Start();
                // Each step finishes before the next one starts, so the steps run strictly in
                // order.
                file.WaitForExit();
                if (file.ExitCode != 0)
                {
                    // Stops at the first nonzero exit code and returns it, so later lines are
                    // never run. It returns 0 only if every line exits with 0.
                    return file.ExitCode;
                }
            }
            return 0;
        }

        public static void RunCommandInThreadWithParam(ParameterizedThreadStart threadDelegate, 
            string param, bool IntermodularAnalysisCpp, bool analyzeModifiedFiles = false,
            ApartmentState ApState = ApartmentState.STA)
        {
            // IsBackground is left at its default, so the new thread is a foreground thread.
            Thread thr = new Thread(threadDelegate);
            thr.Name = "PVS-Studio Parameterized Thread";
            // The delegate receives one object[] in this fixed order: the string param, the
            // intermodular flag, and then the modified-files flag. It has to cast each element by
            // position.
            var args = new object[] { param, IntermodularAnalysisCpp, analyzeModifiedFiles };
            // The apartment state must be set before Start; it defaults to STA for both thread
            // helpers.
            thr.SetApartmentState(ApState);
            thr.Start(args);
        }

        public static void RunCommandInThread(ThreadStart threadDelegate, ApartmentState ApState = ApartmentState.STA)
        {
            var thr = new Thread(threadDelegate);
            thr.Name = "PVS-Studio Non-parameterized Thread";
            thr.SetApartmentState(ApState);
            thr.Start();
        }

        /// <summary>
        /// Get a section of a bitmap
        /// </summary>
        public static Bitmap GetBitmapSection(Bitmap srcBitmap, Rectangle section)
        {
            // Create the new bitmap and associated graphics object
            Bitmap bmp = new Bitmap(section.Width, section.Height);
            // Copying the source resolution keeps the slice at the same DPI as the strip, so
            // drawing it does not rescale it.
            bmp.SetResolution(srcBitmap.HorizontalResolution, srcBitmap.VerticalResolution);
            Graphics g = Graphics.FromImage(bmp);

            // Draw the specified section of the source bitmap to the new one
            g.SmoothingMode = SmoothingMode.HighQuality;
            // The section rectangle selects the source pixels, and they are drawn at the origin of
            // the new bitmap at their original pixel size. The caller owns the returned bitmap.
            g.DrawImage(srcBitmap, 0, 0, section, GraphicsUnit.Pixel);

            // Clean up
            g.Save();
            g.Dispose();

            return bmp;
        }

        public static Bitmap GetIconFromBitmapStrip(int index, int IconWidth, Bitmap source)
        {
            // The index is 1-based: index 3 with IconWidth 16 gives x = 32, and the slice uses the
            // full strip height.
            return GetBitmapSection(source, new Rectangle(IconWidth * (index - 1), 0, IconWidth, source.Height));
        }

        static List<string> SplitTheMessageBySubstring(string message, string separator)
        {
            // A null message gives an empty list. RemoveEmptyEntries drops blank pieces, so four
            // line breaks in a row between "a" and "b" still give just ["a", "b"].
            var strings = message?.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();

            return strings;
        }

        public static void LogMessageFromExtensionInBackground(string ErrorCode, string ErrorMessage, string ProjectName)
        {
            // Null is rejected here; an empty message gives no ErrorInfo at all after the split.
            if (ErrorMessage == null)
            {
                return;
            }

            var errors = new List<ErrorInfo>();
            // Each block separated by a blank line becomes its own error-list row, with an empty
            // file name and level 0.
            foreach (var message in SplitTheMessageBySubstring(ErrorMessage, "\r\n\r\n"))
            {
                var ei = new ErrorInfo
                {
                    ErrorCode = ErrorCode,
                    Message = message,
                    ProjectNames = new List<string> { ProjectName },
                    FileName = "",
                    Level = 0
                };
                errors.Add(ei);
            }

            // Passing false means these background rows never bring the tool window to the front.
            LogMessagesFromExtension(errors, false);
        }

        public static void LogMessageFromExtensionInBackground(string ErrorCode, string ErrorMessage, string ProjectName, string FileName)
        {
            // The same as the public four-argument overload below, except that BringToFront is
            // false.
            LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, FileName, 0, false);
        }

        public static void LogMessageFromExtension(string ErrorCode, string ErrorMessage, string ProjectName)
        {
            LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, string.Empty, 0, true);
        }

        public static void LogMessageFromExtension(string ErrorCode, string ErrorMessage, string ProjectName, string FileName)
        {
            LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, FileName, 0, true);
        }

        public static void LogMessageFromExtension(string ErrorCode, string ErrorMessage, string ProjectName = "", string FileName = "", uint ErrorLevel = 0, bool BringToFront = true)
        {
            var errorInfo = new ErrorInfo
            {
                ErrorCode = ErrorCode,
                Message = ErrorMessage,
                ProjectNames = new List<string> { ProjectName },
                FileName = FileName,
                Level = ErrorLevel
            };
            // A single message is wrapped in a one-item list, so every overload ends in
            // LogMessagesFromExtension.
            LogMessagesFromExtension(new List<ErrorInfo> { errorInfo }, BringToFront);
        }

        public static void LogMessagesFromExtension(List<ErrorInfo> errors, bool BringToFront = true)
        {
            var queue = new Queue<ErrorInfo>();
            foreach (var ei in errors)
            {
                // Rows with a null or empty message are dropped. The kept ErrorInfo objects are
                // changed in place: their AnalyzerType is set on the caller's own instances.
                if (!string.IsNullOrEmpty(ei.Message))
                {
                    ei.AnalyzerType = AnalyzerType.ObmeRix;
                    queue.Enqueue(ei);
                }
            }

            if (DynamicErrorListControl.Instance == null)
            {
                // If the error-list control does not exist yet, the plugin is asked to bring its
                // tool window forward before the wait below.
                ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
            }

            // Polls once a second and blocks the calling thread for as long as the control
            // instance stays null.
            while (DynamicErrorListControl.Instance == null)
            {
                Thread.Sleep(1000);
            }

            // The row count is taken before appending so the method can tell whether the append
            // made any new row visible.
            var prevVisibleRowsCount = DynamicErrorListControl.Instance.VisibleRowsCount;
            DynamicErrorListControl.Instance.AppendMessagesToErrorList(queue);

            // The window is brought forward only when the caller asked for it and the visible row
            // count actually grew. An append that shows no new rows leaves the window where it is.
            if (BringToFront && prevVisibleRowsCount < DynamicErrorListControl.Instance.VisibleRowsCount)
            {
                ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
            }
        }

        public static void TestGUI()
        {
            System.Windows.Forms.MessageBox.Show("GUI Test Mode is enabled");
            // The flag is set only after the confirmation box is closed.
            GUITestMode = true;
        }

        public static string TrimFileName(string fileName)
        {
            // Strips quotes and spaces from both ends only, so "\" a.cpp \"" becomes "a.cpp" while
            // inner spaces are kept.
            return fileName.Trim(new[] { '"', ' ' });
        }

        /// <summary>
        /// Открытие pdf-документации
        /// </summary>
        public static void ShowDocumentationPdf()
        {
            string installFolder = EnvironmentUtilsSpecific.GetModuleDirectory(null);
            // Open the documentation file
            string documentationFile = installFolder + System.IO.Path.DirectorySeparatorChar +
                                       "PVS-Studio-Documentation.pdf";
            try
            {
                // Starting the .pdf path hands it to the program associated with that file type.
                var process = new Process();
                process.StartInfo.FileName = documentationFile;
                process.Start();
            }
            catch (Exception ex)
            {
                // Failures such as a missing file or no associated viewer are shown as an
                // information box that includes the full path.
                InformationMessage(ex.Message + @": " + documentationFile);
            }
        }

        public static void WarningMessage(string msg)
        {
            ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning, string.Empty);
        }

        /// <summary>
        /// Warning message with Ok and Cancel buttons
        /// </summary>
        /// <param name="msg">message</param>
        /// <returns>Yes = Ok, No = Cancel</returns>
        public static System.Windows.Forms.DialogResult WarningMessageWithCancel(string msg)
        {
            // Returns OK or Cancel; in command-line runs GetDialogResult returns OK without
            // showing anything.
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning, string.Empty);
        }

        public static void InformationMessage(string msg, IntPtr Parent)
        {
            // A nonzero Parent handle takes the NativeWindowWrapper branch in ShowModalDialog,
            // which skips the EnableModeless handling.
            ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, string.Empty, Parent);
        }

        public static void InformationMessage(string msg)
        {
            ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, string.Empty);
        }

        /// <summary>
        /// Information message prompts Yes/No
        /// </summary>
        /// <param name="msg">message</param>
        /// <returns>Serialization.DialogResult (Yes or No)</returns>
        public static System.Windows.Forms.DialogResult InformationMessageYesNo(string msg)
        {
            // In command-line runs this returns Yes without showing anything.
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information, string.Empty);
        }

        /// <summary>
        /// Information message prompts Yes/No
        /// </summary>
        /// <param name="msg">message</param>
        /// <returns>Serialization.DialogResult (Yes or No)</returns>
        public static System.Windows.Forms.DialogResult InformationMessageYesNo(string msg, IntPtr Parent)
        {
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information, string.Empty, Parent);
        }

        /// <summary>
        /// Displays error
        /// </summary>
        /// <param name="msg">error message</param>
        public static void ErrorMessage(string msg, string caption, IntPtr parent)
        {
            ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, caption, parent);
        }

        /// <summary>
        /// Displays error
        /// </summary>
        /// <param name="msg">error message</param>
        /// <param name="caption">Caption of message box</param>
        public static void ErrorMessage(string msg, string caption)
        {
            ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, caption);
        }

        public static void ErrorMessage(string msg)
        {
            // A null title makes the caption fall back to the application name.
            ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, null);
        }

        public static string GetSystemInfo()
        {
            try
            {
                // Every entry is followed by two newlines, so the lines come out separated by
                // blank lines.
                string lineBreak = string.Empty + Environment.NewLine + Environment.NewLine;
                string exMessage = string.Empty;
                // Dump version of Visual Studio
                exMessage += "PVS-Studio Version: 8.01.112455.57" + lineBreak;
                exMessage += "Visual Studio Version: " + ObmeRix.DTE.Version + " " + ObmeRix.DTE.Edition + lineBreak;

                // The IDE's LocaleID is turned into a CultureInfo, and only its two-letter
                // language code is reported.
                var currentCulture = new System.Globalization.CultureInfo(ObmeRix.DTE.LocaleID);
                exMessage += "Visual Studio LocaleID: " + currentCulture.TwoLetterISOLanguageName + lineBreak;

                // OS Info
                OperatingSystem os = Environment.OSVersion;
                exMessage += "Windows Version: " + os.VersionString + lineBreak;

                // Any failure, for example DTE not being available, discards the partial text and
                // returns an empty string, so the caller's report is still produced.
                return exMessage;
            }
            catch (Exception)
            { }

            return string.Empty;
        }

        public static void ExceptionMessage(Exception e, string solution, string project, string file, string platform, string configuration)
        {
            string lineBreak = string.Empty + Environment.NewLine + Environment.NewLine;
            string exMessage = string.Empty;

            Exception ex = e;
            int counter = 0;

            // Walks the InnerException chain. An exception with one inner exception gives two
            // blocks, and the second is headed "Inner Exception".
            do
            {
                if (counter > 0)
                {
                    exMessage += "Inner Exception: " + Environment.NewLine + lineBreak;
                }

                string stack = Common.GetStack(ex);

                // Dump exception message
                exMessage += "Exception message: " + Environment.NewLine + ex.Message + lineBreak;
                exMessage += "Exception type: " + Environment.NewLine + ex.GetType().ToString() + lineBreak;

                exMessage += "Stack: " + stack + lineBreak;

                ex = ex.InnerException;
                ++counter;
            }
            while (ex != null);

            // Each context field is added only when it is not null or empty, so the report lists
            // only the context the caller knows.
            if (!string.IsNullOrEmpty(solution))
            {
                exMessage += "Solution: " + solution + lineBreak;
            }

            if (!string.IsNullOrEmpty(project))
            {
                exMessage += "Project: " + project + lineBreak;
            }

            if (!string.IsNullOrEmpty(file))
            {
                exMessage += "File: " + file + lineBreak;
            }

            if (!string.IsNullOrEmpty(platform))
            {
                exMessage += "Platform: " + platform + lineBreak;
            }

            if (!string.IsNullOrEmpty(configuration))
            {
                exMessage += "Configuration: " + configuration + lineBreak;
            }

            exMessage += GetSystemInfo();

            // Command-line runs append the report to the exception log with no UI. Otherwise it is
            // shown in MessageBoxEx with the help-request link texts from CustomResources.
            if (ProcessingEngine.Instance.RunFromCommandLine)
            {
                AppendTextFileWithExceptions(ExceptionsLogName, exMessage);
            }
            else
            {
                new MessageBoxEx(CustomResources.Get("InternalError"), exMessage, CustomResources.Get("RequestHelpClickable"), CustomResources.Get("RequestHelpAddress")).ShowDialog();
            }
        }

        /// <summary>
        /// Question message prompts Yes/No
        /// </summary>
        /// <param name="msg">message</param>
        /// <returns>Serialization.DialogResult (Yes or No)</returns>
        public static System.Windows.Forms.DialogResult QuestionMessage(string msg)
        {
            // Uses the application name as the title; command-line runs get Yes.
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, EnvironmentUtils.GetAppName());
        }

        /// <summary>
        /// Question message prompts Yes/No/Cancel
        /// </summary>
        /// <param name="msg">message</param>
        /// <returns>Serialization.DialogResult (Yes, No/Cancel)</returns>
        public static System.Windows.Forms.DialogResult QuestionMessage2(string msg)
        {
            // In command-line runs GetDialogResult maps YesNoCancel to Yes, never to Cancel.
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question, EnvironmentUtils.GetAppName());
        }

        public static System.Windows.Forms.DialogResult QuestionMessageWithTitle(string msg, string title)
        {
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question, title);
        }

        public static System.Windows.Forms.DialogResult QuestionMessageRetry(string msg, string title)
        {
            // In command-line runs this returns Ignore, the default that GetDialogResult gives
            // AbortRetryIgnore.
            return ShowModalDialog(msg, System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore, System.Windows.Forms.MessageBoxIcon.Warning, title);
        }

        public static void LinkInformationMessage(string message, string url, string urlWord)
        {
            var messageBoxLink = new MessageBoxLink(message, url, urlWord);
            // The link form is passed with a zero parent. ShowModalDialog uses the form only when
            // the plugin supplies an owner; otherwise the same text appears in a plain box with no
            // link.
            ShowModalDialog(message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, string.Empty, IntPtr.Zero, messageBoxLink);
        }

        private static System.Windows.Forms.DialogResult ShowModalDialog(string msg, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon, string Title)
        {
            // Adds a zero parent handle, which sends the call down the owner-lookup path of the
            // full overload.
            return ShowModalDialog(msg, buttons, icon, Title, IntPtr.Zero);
        }

        private static System.Windows.Forms.DialogResult ShowModalDialog(
            string msg,
            System.Windows.Forms.MessageBoxButtons buttons,
            System.Windows.Forms.MessageBoxIcon icon,
            string title,
            IntPtr parent,
            System.Windows.Forms.Form form = null)
        {
            // Command-line runs write the text to the exception log and return a default answer.
            // The exception is a message that starts with the LicenseExpired text, which falls
            // through to a real dialog.
            if (ProcessingEngine.Instance.RunFromCommandLine && !msg.StartsWith(CustomResources.Get("LicenseExpired")))
            {
                AppendTextFileWithExceptions(ExceptionsLogName, msg);
                return GetDialogResult(buttons);
            }

            // During an incremental run, OK-only boxes are dropped and OK is returned without
            // logging. Prompts with other buttons still appear.
            if (ProcessingStarted.IsRunning && ProcessingStarted.IsRunningAndIncremental && buttons == System.Windows.Forms.MessageBoxButtons.OK)
            {
                return System.Windows.Forms.DialogResult.OK;
            }

            string caption = string.IsNullOrEmpty(title) ? EnvironmentUtils.GetAppName() : title;

            // An explicit parent handle is used directly and returns at once, without the owner
            // lookup or the EnableModeless calls below.
            if (parent != IntPtr.Zero)
            {
                var windowWrapper = new NativeWindowWrapper(parent);

                return System.Windows.Forms.MessageBox.Show(windowWrapper, msg, caption, buttons, icon);
            }

            // Starts as No and is replaced by whichever dialog runs below.
            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.No;
            var owner = ProcessingEngine.PluginInstance?.GetParent();
            // A nonzero EnableModeless(0) result shows an unowned box and returns directly, so the
            // EnableModeless(1) call at the end is not reached on this path.
            if (ObmeRix.UIShell != null && ObmeRix.UIShell.EnableModeless(0) != 0)
            {
                return ShowModalDialog(null, msg, caption, buttons, icon);
            }
            // The custom form is shown only when an owner exists. Without an owner the plain
            // message text is shown instead, so any link in the form is lost.
            if (form != null && owner != null)
            {
                result = form.ShowDialog(owner);
            }
            else
            {
                result = ShowModalDialog(owner, msg, caption, buttons, icon);
            }
            // Called on both the form path and the plain box path; the null check covers runs
            // where no UI shell is present.
            ObmeRix.UIShell?.EnableModeless(1);
            return result;
        }

        private static System.Windows.Forms.DialogResult GetDialogResult(System.Windows.Forms.MessageBoxButtons buttons)
        {
            // The default answers are: YesNo and YesNoCancel give Yes, AbortRetryIgnore gives
            // Ignore, and every other button set, including OKCancel and RetryCancel, gives OK.
            if (buttons == System.Windows.Forms.MessageBoxButtons.YesNo || buttons == System.Windows.Forms.MessageBoxButtons.YesNoCancel)
            {
                return System.Windows.Forms.DialogResult.Yes;
            }

            if (buttons == System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore)
            {
                return System.Windows.Forms.DialogResult.Ignore;
            }

            return System.Windows.Forms.DialogResult.OK;
        }

        private static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, string msg, string caption,
            System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            System.Windows.Forms.DialogResult result;

            // A null owner shows the box without an owner window.
            if (owner != null)
            {
                result = System.Windows.Forms.MessageBox.Show(owner, msg, caption, buttons, icon);
            }
            else
            {
                result = System.Windows.Forms.MessageBox.Show(msg, caption, buttons, icon);
            }

            return result;
        }

        /// <summary>
        /// Unlike ShowModalDialog, this WPF path never checks for command-line or incremental runs,
        /// so it always shows a box.
        /// </summary>
        private static System.Windows.MessageBoxResult ShowWPFMessageBox(string msg, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage image, string title, System.Windows.Window owner)
        {
            string caption;

            // A null or empty title falls back to the application name, the same rule
            // ShowModalDialog uses.
            if (string.IsNullOrEmpty(title))
            {
                caption = EnvironmentUtils.GetAppName();
            }
            else
            {
                caption = title;
            }

            System.Windows.MessageBoxResult result;
            if (owner == null)
            {
                result = System.Windows.MessageBox.Show(msg, caption, button, image);
            }
            else
            {
                result = System.Windows.MessageBox.Show(owner, msg, caption, button, image);
            }
            return result;
        }

        public static void InformationMessage(string msg, System.Windows.Window owner)
        {
            // The WPF overloads that take no title pass null, which makes the caption the
            // application name.
            ShowWPFMessageBox(msg, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, null, owner);
        }

        public static void InformationMessage(string msg, string title, System.Windows.Window owner)
        {
            ShowWPFMessageBox(msg, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, title, owner);
        }

        public static void WarningMessage(string msg, System.Windows.Window owner)
        {
            ShowWPFMessageBox(msg, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, null, owner);
        }

        public static void WarningMessage(string msg, string title, System.Windows.Window owner)
        {
            ShowWPFMessageBox(msg, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, title, owner);
        }

        public static void ErrorMessage(string msg, System.Windows.Window owner)
        {
            ShowWPFMessageBox(msg, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, null, owner);
        }

        public static void ErrorMessage(string msg, string title, System.Windows.Window owner)
        {
            ShowWPFMessageBox(msg, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error, title, owner);
        }

        /// <summary>
        /// Empty by default; until it is set, AppendTextFileWithExceptions returns without writing
        /// anything, so command-line messages are lost.
        /// </summary>
        public static string ExceptionsLogName = string.Empty;

        public static void AppendTextFileWithExceptions(string fileName, string msg)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // A log path whose directory does not exist is skipped silently; the directory is
            // never created.
            if (!Directory.Exists(new FileInfo(fileName).DirectoryName))
            {
                return;
            }

            // Opens the file for appending, allows other writers to share it, and encodes the text
            // as UTF-16.
            TextWriter writer = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write), System.Text.Encoding.Unicode);
            try
            {
                // Adds a trailing newline only when it is missing, so each message ends on its own
                // line without doubled line breaks.
                if (!msg.EndsWith(Environment.NewLine))
                {
                    msg += Environment.NewLine;
                }
                writer.Write(msg);
            }
            catch (Exception)
            {
                // If writing fails, the message goes to standard error instead; the writer is
                // closed in finally in both cases.
                Console.Error.Write(msg);
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Displaying internal exception message box with solution name.
        /// Otherwise, solution name can be found in the log.
        /// </summary>
        public static void ProcessInternalError(Exception e)
        {
            ProcessInternalError(e, string.Empty);
        }

        /// <summary>
        /// Set once a full internal-error report is produced; nothing in this class resets it.
        /// </summary>
        public static bool ProcessInternalErrorFlag = false;
        public static void ProcessInternalError(Exception e, string solutionName)
        {
            // The checks run in this order: no engine, IDE shutting down, the one COM error code
            // that gets the busy message, and configuration errors. Only exceptions that pass all
            // four set the flag and get the full report.
            if (ProcessingEngine.Instance == null)
            {
                return;
            }

            if (ProcessingEngine.PluginInstance?.IDEWantsShutDown() ?? false)
            {
                return;
            }

            // This COM error code is reported with the VSCOMIsBusy message instead of a full
            // exception report.
            if (e is COMException comException && comException.ErrorCode == -2147418111)
            {
                InformationMessage(Resources.VSCOMIsBusy);
                return;
            }

            if (e is InvalidConfigurationException)
            {
                InformationMessage(Resources.CannotGetConfig);
                return;
            }

            ProcessInternalErrorFlag = true;
            ExceptionMessage(e, solutionName, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public static void CommonUIInvoke(System.Windows.Forms.Control userControl, Delegate method, params object[] args)
        {
            // From a non-UI thread, Invoke runs the delegate on the control's thread and waits for
            // it to finish. On the UI thread, DynamicInvoke runs it directly, and any exception
            // arrives wrapped in TargetInvocationException.
            if (userControl.InvokeRequired)
            {
                userControl.Invoke(method, args);
            }
            else
            {
                method.DynamicInvoke(args);
            }
        }

        public static Bitmap AppendRightPixels(Bitmap src, int whiteSpace = 2)
        {
            // The new bitmap is whiteSpace pixels wider: a 16x16 source with the default of 2
            // becomes 18x16, and the source is drawn at the left edge.
            Bitmap backingNewBitmap = new Bitmap(src.Width + whiteSpace, src.Height);
            Graphics g = Graphics.FromImage(backingNewBitmap);
            g.DrawImage(src, 0, 0, src.Width, src.Height);
            g.FillRectangle(Brushes.Transparent, src.Width, 0, whiteSpace, src.Height);
            return backingNewBitmap;
        }

        public static Bitmap Colorize(Bitmap img, Color color, bool disableInvert = false)
        {
            // The bitmap is changed in place and the same instance is returned. Here y steps over
            // columns (Width) and x over rows (Height), which matches the SetPixel(column, row)
            // argument order.
            for (var y = 0; y < img.Width; y++)
                for (var x = 0; x < img.Height; x++)
                {
                    // With disableInvert set, the top-right pixel (last column, row 0) is set to
                    // Cyan instead of being tinted.
                    if (disableInvert && y == img.Width - 1 && x == 0)
                    {
                        img.SetPixel(y, x, Color.Cyan);
                    }
                    else
                    {
                        Color backingPixel = img.GetPixel(y, x);
                        // Every other pixel is replaced by the MultipleRGB result of its own
                        // colour and the given colour.
                        img.SetPixel(y, x, backingPixel.MultipleRGB(color));
                    }
                }

            return img;
        }

        public static Bitmap ScaleImage(Image image, int maxWidth, int maxHeight)
        {
            var ratioX = (double)maxWidth / image.Width;
            var ratioY = (double)maxHeight / image.Height;
            // The smaller ratio keeps the aspect ratio and fits the image inside the box. For
            // 200x100 into 64x64 the ratios are 0.32 and 0.64, so 0.32 gives 64x32. Smaller images
            // are enlarged: 10x10 into 64x64 becomes 64x64.
            var ratio = Math.Min(ratioX, ratioY);

            // Casting to int truncates, so sizes are rounded down.
            var newWidth = (int)(image.Width * ratio);
            var newHeight = (int)(image.Height * ratio);

            var newImage = new Bitmap(newWidth, newHeight);

            using (var graphics = Graphics.FromImage(newImage))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.DrawImage(image, 0, 0, newWidth, newHeight);
            }

            return newImage;
        }

        public static void OpenWebPage(string url)
        {
            // Process.Start with a URL string opens it through its registered handler, normally
            // the default browser.
            Process.Start(url);
        }

        public static void ShowDocumentationHtml()
        {
            // Only the Russian help language picks the Russian address; every other setting uses
            // the default one.
            if (SettingsManager.Instance.Settings.HelpLanguage == IntegratedHelpLanguage.Russian)
            {
                OpenWebPage(Resources.DocumentationAdress_RU);
            }
            else
            {
                OpenWebPage(Resources.DocumentationAdress);
            }
        }

        public static void OpenCustomHelpPage()
        {
            var helpPageUrl = CustomResources.Get("HelpUrl");

            try
            {
                // A non-empty custom HelpUrl replaces the built-in documentation; an empty or
                // missing one falls back to ShowDocumentationHtml.
                if (!string.IsNullOrEmpty(helpPageUrl))
                {
                    OpenWebPage(helpPageUrl);
                }
                else
                {
                    ShowDocumentationHtml();
                }
            }
            catch (Exception e)
            {
                // Errors from either path are reported with the custom URL, which is empty when
                // the built-in documentation failed.
                ErrorMessage(string.Format(Resources.CustomHelpUrlErrorMessage, helpPageUrl, e.Message));
            }
        }
        
        public static bool IsUnrealEngineSolution()
        {
            // Gets the solution file path from the plugin and leaves the actual test to
            // Utils.IsUnrealEngineSolution.
            var solutionPath = ProcessingEngine.PluginInstance.GetProjectGroupFilename();
            return BelraVex.ObmeRix.Utils.IsUnrealEngineSolution(solutionPath);
        }

        public static void ShowPVSStudioPluginNotSuppportAnalysisUEProjectsMessage()
        {
            var message = Resources.ObmeRixPluginNotSuppportAnalysisUEProjects;

            var link = Resources.ObmeRixAnalysisUEProjectsDocumentationUrl;

            // This word is passed to LinkInformationMessage as the URL word, so it must appear in
            // the message resource text.
            const string patternInMessage = "documentation";

            LinkInformationMessage(message, link, patternInMessage);
        }
    }
}
