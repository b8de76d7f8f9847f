/*
 * Static helpers the extension calls from many places: message boxes, log and error-list output,
 * file-extension tests, checks over analysis settings, background threads, external processes, and
 * bitmap cropping, scaling and tinting. Most Windows Forms messages pass through the private
 * ShowModalDialog overloads. When ProcessingEngine.Instance.RunFromCommandLine is set, those
 * overloads append the text to the file named by ExceptionsLogName and return a fixed answer
 * instead of showing a dialog. Internal errors go from ProcessInternalError to ExceptionMessage,
 * which builds a report from the exception chain plus GetSystemInfo. LogMessageFromExtension waits
 * for the DynamicErrorListControl singleton to exist before adding its row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Timers;
using System.Xml;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.UI;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using Size = System.Drawing.Size;
using MessageBox = System.Windows.Forms.MessageBox;

namespace BelraVex.ObmeRix
{
	public sealed partial class Utility
	{
		/// <summary>
		/// Returns true only for a Yes answer. When ShowModalDialog takes its command-line path,
		/// GetDialogResult supplies Yes, so this returns true without asking anyone.
		/// </summary>
		public static bool ProxyRequestHandler() { return InformationMessageYesNo(Resources.ProxyDetected) == DialogResult.Yes; }

		public static void RescaleToolstripIcons(ToolStrip ctrl)
		{
			Size newSize;
			try
			{
				var g = ctrl.CreateGraphics();
				const float round = 0.1f; // round to int gives incorrect values for 250% scale factor
				// The DPI ratio is rounded to the nearest tenth, not to a whole number. At 240
				// DPI: 240/96 = 2.5, 2.5/0.1 = 25, rounded stays 25, times 0.1 gives 2.5, and the
				// icons become 40x40. At 144 DPI the ratio is 1.5, giving 24x24.
				var hiddenMultX = Math.Round(g.DpiX / 96 / round) * round;
				var hiddenMultY = Math.Round(g.DpiY / 96 / round) * round;
				// Floor keeps the size at or below the scaled value; at 96 DPI the ratio is 1.0
				// and the size stays 16x16.
				newSize = new Size((int)(Math.Floor(16 * hiddenMultX)), (int)(Math.Floor(16 * hiddenMultY)));
			}
			catch //override of OnPaint with null graphics results in exception
			{
				// Falls back to the unscaled 16x16 icon size when no DPI can be read.
				newSize = new Size(16, 16);
			}
			ctrl.ImageScalingSize = newSize;
		}

		public static XmlNodeList EVBENORStudioNodes
		{
			get
			{
				// Each read builds a new XmlDocument from the resource text. The placeholder is
				// replaced with the DLL path in the module directory, so callers receive nodes
				// owned by a fresh document every time.
				string sBuildXML = Resources.EVBENORStudioMSBuildXML
					.Replace("%EVBENORStudio_AssemblyFilePath%", BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.GetModuleDirectory() + Path.DirectorySeparatorChar + "EVBENOR-Studio-MSBuild.dll");

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(sBuildXML);
				return xmlDoc.DocumentElement.ChildNodes;
			}
		}

		public static bool IsProcessOpen(string name)
		{
			foreach (Process clsProcess in Process.GetProcesses())
			{
				// Process names are matched as substrings. Because of the short-circuit &&, the
				// costly WMI owner lookup runs only for processes whose name already matches. The
				// owner test is a case-insensitive substring test against the current user name.
				if (clsProcess.ProcessName.Contains(name) &&
					GetProcessOwner(clsProcess.Id).ToLower().Contains(Environment.UserName.ToLower()))
				{
					return true;
				}
			}

			return false;
		}

		public static string GetProcessOwner(int processId)
		{
			// GetOwner fills its two out parameters into argList: the user name at index 0 and the
			// domain at index 1. A return value of 0 means success, and only the user name is
			// returned.
			string query = "Select * From Win32_Process Where ProcessID = " + processId;
			var searcher = new ManagementObjectSearcher(query);
			var processList = searcher.Get();

			foreach (ManagementObject obj in processList)
			{
				string[] argList = { string.Empty, string.Empty };
				int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
				if (returnVal == 0)
				{
					return argList[0];
				}
			}

			// This text is returned when WMI finds no matching process or no GetOwner call
			// succeeds.
			return "NO OWNER";
		}

		#region Check License
		public static bool IsLicenseInvalid()
		{
			// The Timeout and TrialMode states each log their marker message and call
			// DumpTestData, then return true. Any other registration state returns false with no
			// side effects.
			if (SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.Timeout)
			{
				LogMessageFromExtension(Resources.RenewMarker, Resources.LicenseExpired);
				BelraVex.ObmeRix.UI.DynamicErrorList.DynamicErrorListControl.Instance.DumpTestData();
				return true;
			}
			if (SettingsManager.Instance.LicenseInfo.RegistrationState == LicenseInfo.RegistrationStates.TrialMode)
			{
				LogMessageFromExtension(Resources.TrialMarker, Resources.TrialLicense);
				BelraVex.ObmeRix.UI.DynamicErrorList.DynamicErrorListControl.Instance.DumpTestData();
				return true;
			}
			return false;
		}
		#endregion

		private static bool SettingsContainVisibleErrors(bool disableAnalysis, ApplicationSettings settings, int minVisibleErrorNumber, int optionsPageDetectableErrorsCount)
		{
			// A disabled analyzer never has visible errors, whatever its individual codes say.
			if (disableAnalysis)
				return false;
			if (optionsPageDetectableErrorsCount == 0) // error diapason wasn't specified, so assume that some error will be shown
				return true;
			string disableDetectableErrors = settings.DisableDetectableErrors.ToLower();
			// Checks codes min through min+count-1 against the lowercased disable list using a
			// substring test, and returns true at the first code not found. For the C# range,
			// (2001, 17) tests "v2001" up to "v2017". Only when all seventeen appear in the list
			// does it return false.
			for (int v = minVisibleErrorNumber; v < minVisibleErrorNumber + optionsPageDetectableErrorsCount; v++)
				if (!disableDetectableErrors.Contains("v" + v))
					return true;
			return false;
		}

		public static bool SettingsContainVisibleCSErrors(ApplicationSettings settings)
		{
			// C# range: V2001–V2017, gated by DisableCSAnalysis.
			return SettingsContainVisibleErrors(settings.DisableCSAnalysis, settings, 2001, 17);
		}

		#region SAST visible errors

		public static bool SettingsContainVisibleSASTErrors(ApplicationSettings settings)
		{
			// True if any of the three families still has a visible code; evaluation stops at the
			// first true.
			return SettingsContainVisibleMISRAErrors(settings) || SettingsContainVisibleAUTOSARErrors(settings) || SettingsContainVisibleOWASPErrors(settings);
		}

		public static bool SettingsContainVisibleMISRAErrors(ApplicationSettings settings)
		{
			// Range V2501–V2622.
			return SettingsContainVisibleErrors(settings.DisableMISRAAnalysis, settings, 2501, 122);
		}

		public static bool SettingsContainVisibleAUTOSARErrors(ApplicationSettings settings)
		{
			// Range V3501–V3555.
			return SettingsContainVisibleErrors(settings.DisableAUTOSARAnalysis, settings, 3501, 55);
		}

		public static bool SettingsContainVisibleOWASPErrors(ApplicationSettings settings)
		{
			// Two ranges, V5001–V5038 and V5601–V5638, each gated by its own disable flag.
			return SettingsContainVisibleErrors(settings.DisableOWASPAnalysis, settings, 5001, 38) ||
			       SettingsContainVisibleErrors(settings.DisableOWASPAnalysisCs, settings, 5601, 38);
		}
		#endregion

		public static bool SettingsContainVisible64BitErrors(ApplicationSettings settings)
		{
			bool disableAnalysis = settings.Disable64BitAnalysis;
			// All four ranges share one flag: V101–V128, V201–V207, V220–V221 and V301–V303.
			// Setting Disable64BitAnalysis makes every branch return false.
			return SettingsContainVisibleErrors(disableAnalysis, settings, 101, 28) ||
				SettingsContainVisibleErrors(disableAnalysis, settings, 201, 7) ||
				SettingsContainVisibleErrors(disableAnalysis, settings, 220, 2) ||
				SettingsContainVisibleErrors(disableAnalysis, settings, 301, 3);
		}

		public static bool StringIsSupportedFile(string line)
		{
			try
			{
				if (String.IsNullOrEmpty(line))
				{
					return false;
				}
				// The extension test ignores case, so "a.CPP" is accepted, while a path with no
				// extension yields an empty string and returns false. Header extensions are
				// handled by StringIsCPPHeader, not here.
				string extension = Path.GetExtension(line);
				if (!String.IsNullOrEmpty(extension))
				{
					extension = extension.ToLower();
					if (extension.Equals(".c") || extension.Equals(".cc") || extension.Equals(".cpp") || extension.Equals(".cxx") || extension.Equals(".cs"))
						return true;
				}
				return false;
			}
			catch (ArgumentException ex)
			{
				// An ArgumentException from Path.GetExtension is written to the error list along
				// with the offending text. Any other exception shows an error dialog. Both paths
				// return false.
				LogMessageFromExtension(String.Empty, ex.Message + " " + line);
				return false;
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message);
				return false;
			}
		}

		public static bool StringIsCPPHeader(string line)
		{
			try
			{
				if (String.IsNullOrEmpty(line))
				{
					return false;
				}
				string extension = Path.GetExtension(line);
				if (!String.IsNullOrEmpty(extension))
				{
					extension = extension.ToLower();
					// Same pattern as StringIsSupportedFile, but matching only .h, .hh, .hpp and
					// .hxx.
					if (extension.Equals(".h") || extension.Equals(".hh") || extension.Equals(".hpp") || extension.Equals(".hxx"))
						return true;
				}
				return false;
			}
			catch (ArgumentException ex)
			{
				LogMessageFromExtension(String.Empty, ex.Message + " " + line);
				return false;
			}
			catch (Exception ex)
			{
				ErrorMessage(ex.Message);
				return false;
			}
		}

		public static int ExecuteCustomBuildStep(string args, string currentDirectory)
		{
			Process p = new Process();
			p.StartInfo.FileName = @"cmd.exe";

			// Splitting on each newline character separately means a CR LF pair leaves an empty
			// entry between the two characters. Each entry, including empty ones, runs as its own
			// "cmd /c" call.
			var argCommands = args.Split(Environment.NewLine.ToCharArray());
			foreach (var arg in argCommands)
			{
				p.StartInfo.Arguments = "/c " + arg;
				p.StartInfo.UseShellExecute = false;
				p.StartInfo.CreateNoWindow = true;
				p.StartInfo.WorkingDirectory = currentDirectory;
				// Commands run one at a time in currentDirectory, reusing a single Process object.
				// The first non-zero exit code is returned at once and the remaining lines are
				// skipped; 0 means every line succeeded.
				p.Start();
				p.WaitForExit();
				if (p.ExitCode != 0)
				{
					return p.ExitCode;
				}
			}
			return 0;
		}

		public static void RunCommandInThreadWithParam(System.Threading.ParameterizedThreadStart threadDelegate, object param, bool IsIncremental, System.Threading.ApartmentState ApState)
		{
			System.Threading.Thread thr = new System.Threading.Thread(threadDelegate);
			thr.Name = "EVBENOR-Studio Parameterized Thread";
			// param, IsIncremental
			thr.SetApartmentState(ApState);
			// The thread delegate receives an object[] holding {param, IsIncremental} and must
			// unpack it in that order. The apartment state has to be set before Start.
			thr.Start(new object[]
			{
				param,
				IsIncremental
			});
		}

		public static void RunCommandInThread(System.Threading.ThreadStart threadDelegate, System.Threading.ApartmentState ApState)
		{
			System.Threading.Thread thr = new System.Threading.Thread(threadDelegate);
			thr.Name = "EVBENOR-Studio Non-parameterized Thread";
			// The apartment state must be set before Start.
			thr.SetApartmentState(ApState);
			thr.Start();
		}

		public static Bitmap GetBitmapSection(Bitmap srcBitmap, Rectangle section)
		{
			// The new bitmap copies the source's resolution so the crop keeps the same physical
			// scale. The caller owns the returned bitmap.
			Bitmap bmp = new Bitmap(section.Width, section.Height);
			bmp.SetResolution(srcBitmap.HorizontalResolution, srcBitmap.VerticalResolution);

			Graphics g = Graphics.FromImage(bmp);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			g.DrawImage(srcBitmap, 0, 0, section, GraphicsUnit.Pixel);
			g.Save();
			g.Dispose();

			return bmp;
		}

		public static Bitmap GetIconFromBitmapStrip(int index, int IconWidth, Bitmap source)
		{
			// index is 1-based. With IconWidth 16, index 1 starts at x = 0 and index 3 at x = 32.
			// The slice always spans the full strip height.
			return GetBitmapSection(source, new Rectangle(IconWidth * (index - 1), 0, IconWidth, source.Height));
		}

		/// <summary>
		/// Log path used in command-line mode; while it is empty, AppendTextFileWithExceptions
		/// writes nothing.
		/// </summary>
		public static string ExceptionsLogName = String.Empty;
		public static bool GUITestMode = false;

		public static void LogMessageFromExtensionInBackground(string ErrorCode, string ErrorMessage, string ProjectName)
		{
			// The background variants add the row without raising the tool window.
			LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, FileName: string.Empty, ErrorLevel: 0, BringToFront: false);
		}
		public static void LogMessageFromExtensionInBackground(string ErrorCode, string ErrorMessage, string ProjectName, string FileName)
		{
			LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, FileName, ErrorLevel: 0, BringToFront: false);
		}

		public static void LogMessageFromExtension(string ErrorCode, string ErrorMessage, string ProjectName)
		{
			// The foreground variants bring the tool window forward when the row becomes visible.
			LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, FileName: string.Empty, ErrorLevel: 0, BringToFront: true);
		}
		public static void LogMessageFromExtension(string ErrorCode, string ErrorMessage, string ProjectName, string FileName)
		{
			LogMessageFromExtension(ErrorCode, ErrorMessage, ProjectName, FileName, ErrorLevel: 0, BringToFront: true);
		}
		public static void LogMessageFromExtension(string ErrorCode, string ErrorMessage, string ProjectName = "", string FileName = "", uint ErrorLevel = 0, bool BringToFront = true)
		{
			// An empty or null message is dropped before anything is queued.
			if (String.IsNullOrEmpty(ErrorMessage))
			{
				return;
			}
			var msgs = new Queue<ErrorInfo>();
			var Message = new ErrorInfo();
			Message.ErrorCode = ErrorCode;
			Message.Message = ErrorMessage;
			Message.AnalyzerType = AnalyzerType.Unknown;
			Message.Level = ErrorLevel;
			Message.ProjectNames = new List<string>();
			// Exactly one project name is stored, which may be an empty string.
			Message.ProjectNames.Add(ProjectName);
			Message.FileName = FileName;
			msgs.Enqueue(Message);
			if (DynamicErrorListControl.Instance == null)
			{
				ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
			} // call is async
			// Bringing the window forward creates the control asynchronously. This loop blocks the
			// calling thread in one-second steps until the singleton exists.
			while (DynamicErrorListControl.Instance == null)
				System.Threading.Thread.Sleep(1000);

			// The visible row count is taken before the append so that the window is raised only
			// when the append actually increased the number of visible rows.
			int RowsCount1 = DynamicErrorListControl.Instance.VisibleRowsCount;
			DynamicErrorListControl.Instance.AppendMessagesToErrorList(msgs);
			if (BringToFront && RowsCount1 < DynamicErrorListControl.Instance.VisibleRowsCount)
				//!значит число сообщений изменилось
				ProcessingEngine.PluginInstance.BringEVBENORToolWindowToFront();
		}

		public static void TestGUI()
		{
			MessageBox.Show("GUI Test Mode is enabled");
			// Sets the flag that other code can read to detect GUI test mode.
			GUITestMode = true;
		}

		public static string TrimFileName(string fileName)
		{
			// Strips quotes and spaces from both ends, so "\" a.cpp \"" becomes "a.cpp"; inner
			// characters are left alone.
			var result = fileName.Trim('"', ' ');
			return result;
		}

		public static void ShowDocumentationPdf()
		{
			// The PDF is opened by starting the file path itself. Any start failure is reported in
			// an information dialog that includes the path.
			string DocumentationFilePath = BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.GetModuleDirectory() + Path.DirectorySeparatorChar + "EVBENOR-Studio-Documentation.pdf";
			try
			{
				Process proc = new Process();
				proc.StartInfo.FileName = DocumentationFilePath;
				proc.Start();
			}
			catch (Exception e)
			{
				InformationMessage(e.Message + ": " + DocumentationFilePath);
			}
		}

		public static void WarningMessage(string msg)
		{
			// The Windows Forms wrappers below only choose buttons, icon and title, then go
			// through ShowModalDialog. An empty or null title becomes the application name there.
			ShowModalDialog(msg, MessageBoxButtons.OK, MessageBoxIcon.Warning, string.Empty);
		}

		public static DialogResult WarningMessageWithCancel(string msg)
		{
			return ShowModalDialog(msg, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, string.Empty);
		}

		public static void InformationMessage(string msg, IntPtr Parent)
		{
			ShowModalDialog(msg, MessageBoxButtons.OK, MessageBoxIcon.Information, string.Empty, Parent);
		}

		public static void InformationMessage(string msg)
		{
			ShowModalDialog(msg, MessageBoxButtons.OK, MessageBoxIcon.Information, string.Empty);
		}

		public static DialogResult InformationMessageYesNo(string msg)
		{
			return ShowModalDialog(msg, MessageBoxButtons.YesNo, MessageBoxIcon.Information, string.Empty);
		}

		public static DialogResult InformationMessageYesNo(string msg, IntPtr Parent)
		{
			return ShowModalDialog(msg, MessageBoxButtons.YesNo, MessageBoxIcon.Information, string.Empty, Parent);
		}

		public static void ErrorMessage(string msg, string caption)
		{
			ShowModalDialog(msg, MessageBoxButtons.OK, MessageBoxIcon.Error, caption);
		}

		public static void ErrorMessage(string msg)
		{
			ShowModalDialog(msg, MessageBoxButtons.OK, MessageBoxIcon.Error, null);
		}

		public static string GetSystemInfo()
		{
			try
			{
				// Each field is followed by two newlines. Any exception, for example from the DTE
				// calls, yields an empty string rather than partial text.
				string nl = String.Empty + Environment.NewLine + Environment.NewLine;
				string s = String.Empty;
				s += "EVBENOR-Studio Version: 7.20.63382.3731" + nl;
				s += "Visual Studio Version: " + ObmeRix.DTE.Version + " " + ObmeRix.DTE.Edition + nl;
				var culture = new System.Globalization.CultureInfo(ObmeRix.DTE.LocaleID);
				s += "Visual Studio LocaleID: " + culture.TwoLetterISOLanguageName + nl;
				OperatingSystem system = Environment.OSVersion;
				s += "Windows Version: " + system.VersionString + nl;
				return s;
			}
			catch (Exception)
			{
				return String.Empty;
			}
		}

		public static void ExceptionMessage(Exception e, string solution, string project, string file, string platform, string configuration)
		{
			string nl = String.Empty + Environment.NewLine + Environment.NewLine;
			string msg = String.Empty;
			Exception inner = e;
			bool is_inner = false;

			// Walks the exception chain from the outermost exception inward. Each inner level gets
			// a heading, then its message, type and stack.
			do
			{
				if (is_inner)
				{
					msg += "Inner Exception: " + Environment.NewLine + nl;
				}

				string stack = Common.GetStack(inner);

				msg += "Exception message: " + Environment.NewLine + inner.Message + nl;
				msg += "Exception type: " + Environment.NewLine + inner.GetType().ToString() + nl;
				msg += "Stack: " + stack + nl;

				inner = inner.InnerException;
				is_inner = true;
			}
			while (inner != null);

			// Context fields are added only when they are non-empty.
			if (!String.IsNullOrEmpty(solution))
			{
				msg += "Solution: " + solution + nl;
			}

			if (!String.IsNullOrEmpty(project))
			{
				msg += "Project: " + project + nl;
			}

			if (!String.IsNullOrEmpty(file))
			{
				msg += "File: " + file + nl;
			}

			if (!String.IsNullOrEmpty(platform))
			{
				msg += "Platform: " + platform + nl;
			}

			if (!String.IsNullOrEmpty(configuration))
			{
				msg += "Configuration: " + configuration + nl;
			}

			msg += GetSystemInfo();
			// This report bypasses ShowModalDialog: it goes straight to the log file in
			// command-line mode, or to a MessageBoxEx dialog otherwise.
			if (ProcessingEngine.Instance.RunFromCommandLine)
			{
				AppendTextFileWithExceptions(ExceptionsLogName, msg);
			}
			else
			{
				var m = new MessageBoxEx(Resources.InternalError, msg);
				m.ShowDialog();
			}
		}

		public static DialogResult QuestionMessage(string msg)
		{
			// In command-line mode the three question wrappers answer Yes, and
			// QuestionMessageRetry answers Ignore, through GetDialogResult.
			return ShowModalDialog(msg, MessageBoxButtons.YesNo, MessageBoxIcon.Question, BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.GetAppName());
		}
		public static DialogResult QuestionMessage2(string msg)
		{
			return ShowModalDialog(msg, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.GetAppName());
		}
		public static DialogResult QuestionMessageWithTitle(string msg, string title)
		{
			return ShowModalDialog(msg, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, title);
		}

		public static DialogResult QuestionMessageRetry(string msg, string title)
		{
			return ShowModalDialog(msg, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning, title);
		}

		public static void LinkInformationMessage(string message, string url, string urlWord)
		{
			// The MessageBoxLink form is used only when the plugin supplies an owner window;
			// otherwise the message shows as a plain box.
			ShowModalDialog(message, MessageBoxButtons.OK, MessageBoxIcon.Information, string.Empty, IntPtr.Zero, new MessageBoxLink(message, url, urlWord));
		}

		static private DialogResult ShowModalDialog(string msg, MessageBoxButtons buttons, MessageBoxIcon icon, string Title)
		{
			return ShowModalDialog(msg, buttons, icon, Title, IntPtr.Zero);
		}

		static private DialogResult ShowModalDialog(string msg, MessageBoxButtons buttons, MessageBoxIcon icon, string title, IntPtr parent, Form form = null)
		{
			// Order matters. First, command-line mode logs the text and returns a fixed answer,
			// except for messages starting with the LicenseExpired text, which still reach the UI.
			// Second, OK-only messages are dropped during an incremental run. Third, an explicit
			// parent gets a plain owned box. Only then is the IDE made modal.
			if (ProcessingEngine.Instance.RunFromCommandLine && !msg.StartsWith(Resources.LicenseExpired))
			{
				AppendTextFileWithExceptions(ExceptionsLogName, msg);
				return GetDialogResult(buttons);
			}
			if (ProcessingStarted.IsRunning && ProcessingStarted.IsRunningAndIncremental && buttons == MessageBoxButtons.OK)
				return DialogResult.OK;
			string mTitle = string.IsNullOrEmpty(title) ? BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.GetAppName() : title;

			if (parent != IntPtr.Zero)
			{
				// NativeWindowWrapper gives the raw handle to MessageBox as an owner.
				return MessageBox.Show(new NativeWindowWrapper(parent), msg, mTitle, buttons, icon);
			}

			DialogResult result = DialogResult.No;
			IWin32Window dw = ProcessingEngine.PluginInstance?.GetParent();
			// EnableModeless(0) disables the IDE's modeless windows while the dialog is up. If
			// that call fails, the box is shown without an owner and the re-enable step is
			// skipped.
			if (ObmeRix.UIShell.EnableModeless(0) != VSConstants.S_OK)
				//!нет возможности отключить окно VS, т.к. будет обрабатываться внутренний exception, где что-то показывается пользователю (w/o handle). Например, подключение debugger'a, когда они отключены.
				return ShowModalDialog(null, msg, mTitle, buttons, icon);
			else
			{
				if (form != null && dw != null)
					result = form.ShowDialog(dw);
				else
					result = ShowModalDialog(dw, msg, mTitle, buttons, icon);
				// Restores the IDE's modeless windows after the dialog closes; it runs only on the
				// branch where disabling succeeded.
				ObmeRix.UIShell.EnableModeless(1);
			}

			return result;
		}

		private static DialogResult GetDialogResult(MessageBoxButtons buttons)
		{
			// These fixed answers stand in for user input when no dialog is shown: Yes for yes/no
			// prompts, Ignore for abort/retry/ignore, and OK for everything else.
			if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
				return DialogResult.Yes;
			if (buttons == MessageBoxButtons.AbortRetryIgnore)
				return DialogResult.Ignore;
			return DialogResult.OK;
		}

		private static DialogResult ShowModalDialog(IWin32Window owner, string msg, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// A null owner produces an unowned box.
			if (owner != null)
				return MessageBox.Show(owner, msg, caption, buttons, icon);
			return MessageBox.Show(msg, caption, buttons, icon);
		}

		static private MessageBoxResult ShowWPFMessageBox(string msg, MessageBoxButton button, MessageBoxImage image, string title, Window owner)
		{
			// The WPF path skips ShowModalDialog, so it neither logs in command-line mode nor is
			// suppressed during incremental runs.
			string mTitle;
			if (String.IsNullOrEmpty(title))
			{
				mTitle = BelraVex.ObmeRix.CommonTypes.EnvironmentUtils.GetAppName();
			}
			else
			{
				mTitle = title;
			}
			MessageBoxResult result;
			if (owner == null)
			{
				result = System.Windows.MessageBox.Show(msg, mTitle, button, image);
			}
			else
			{
				result = System.Windows.MessageBox.Show(owner, msg, mTitle, button, image);
			}

			return result;
		}

		public static void InformationMessage(string msg, Window owner)
		{
			ShowWPFMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Information, null, owner);
		}

		public static void InformationMessage(string msg, string title, Window owner)
		{
			ShowWPFMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Information, title, owner);
		}

		public static void WarningMessage(string msg, Window owner)
		{
			ShowWPFMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Warning, null, owner);
		}

		public static void WarningMessage(string msg, string title, Window owner)
		{
			ShowWPFMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Warning, title, owner);
		}

		public static void ErrorMessage(string msg, Window owner)
		{
			ShowWPFMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Error, null, owner);
		}

		public static void ErrorMessage(string msg, string title, Window owner)
		{
			ShowWPFMessageBox(msg, MessageBoxButton.OK, MessageBoxImage.Error, title, owner);
		}

		public static void AppendTextFileWithExceptions(string fileName, string msg)
		{
			// Writes nothing when no log name is set or its directory is missing.
			if (String.IsNullOrEmpty(fileName))
				return;
			if (!System.IO.Directory.Exists(new FileInfo(fileName).DirectoryName))
				return;
			try
			{
				// Appends the text in UTF-16 (Encoding.Unicode) and makes sure each message ends
				// with a newline. If opening or writing fails, the text goes to standard error
				// instead.
				System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Write);
				System.IO.TextWriter writer = new System.IO.StreamWriter(stream, System.Text.Encoding.Unicode);
				if (!msg.EndsWith(Environment.NewLine))
					msg += Environment.NewLine;
				writer.Write(msg);
				writer.Close();
			}
			catch (Exception)
			{
				Console.Error.Write(msg);
			}
		}

		public static void ProcessInternalError(Exception e)
		{
			ProcessInternalError(e, string.Empty);
		}

		public static void ProcessInternalError(Exception e, string solutionName)
		{
			// Nothing is reported before the engine exists or while the IDE is shutting down.
			if (ProcessingEngine.Instance == null)
				return;
			if ((ProcessingEngine.PluginInstance?.IDEWantsShutDown()).GetValueOrDefault()) return;


			COMException ce = e as COMException;
			// A COMException with this specific HRESULT, and an InvalidConfigurationException,
			// each get a short fixed message. Only other exceptions get the full report and set
			// the flag.
			if (ce != null && ce.ErrorCode == unchecked((int)0x80010001))
			{
				InformationMessage(Resources.VSCOMIsBusy);
				return;
			}
			InvalidConfigurationException ice = e as InvalidConfigurationException;
			if (ice != null)
			{
				InformationMessage(Resources.CannotGetConfig);
				return;
			}
			Utility.ProcessInternalErrorFlag = true;
			Utility.ExceptionMessage(e, solutionName, String.Empty, String.Empty, String.Empty, String.Empty);
		}

		/// <summary>
		/// Set whenever a full internal-error report is produced; nothing here clears it.
		/// </summary>
		public static bool ProcessInternalErrorFlag = false;

		public static void CommonUIInvoke(Control userControl, Delegate method, params object[] args)
		{
			// Invoke runs the delegate synchronously on the control's thread. DynamicInvoke runs
			// it on the current thread. Either way the caller waits for it to finish.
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
			// The bitmap is whiteSpace pixels wider, so a 16x16 source becomes 18x16. The extra
			// columns on the right stay transparent because a new Bitmap starts fully transparent.
			Bitmap newBitmap = new Bitmap(src.Size.Width + whiteSpace, src.Size.Height);
			var g = Graphics.FromImage(newBitmap);

			g.DrawImage(src, 0, 0, src.Size.Width, src.Size.Height);
			g.FillRectangle(Brushes.Transparent, src.Size.Width, 0, whiteSpace, src.Size.Height);
			return newBitmap;
		}

		// Returns colorized bitmap
		public static Bitmap Colorize(Bitmap img, Color color, bool disableInvert = false)
		{
			// The input bitmap is changed in place and the same instance is returned. Each pixel
			// is replaced by px.MultipleRGB(color). With disableInvert, the top-right pixel is set
			// to Cyan instead.
			for (int x = 0; x < img.Width; x++)
			{
				for (int y = 0; y < img.Height; y++)
				{
					if (disableInvert && x == (img.Width - 1) && y == 0)
						img.SetPixel(x, y, Color.Cyan);
					else
					{
						Color px = img.GetPixel(x, y);
						img.SetPixel(x, y, px.MultipleRGB(color));
					}
				}
			}
			return img;
		}

		// Returns scaled bitmap that fits into maxWidth, maxHeight size
		public static Bitmap ScaleImage(Image image, int maxWidth, int maxHeight)
		{
			// The smaller ratio keeps the aspect ratio and fits both bounds, and smaller images
			// are enlarged. Example: 200x100 into 64x64 gives ratios 0.32 and 0.64; 0.32 is used
			// and the result is 64x32, with the int cast truncating.
			var ratioX = (double)maxWidth / image.Width;
			var ratioY = (double)maxHeight / image.Height;
			var ratio = Math.Min(ratioX, ratioY);
			var newWidth = (int)(image.Width * ratio);
			var newHeight = (int)(image.Height * ratio);

			var newBitmap = new Bitmap(newWidth, newHeight);
			using (Graphics g = Graphics.FromImage(newBitmap))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.DrawImage(image, 0, 0, newWidth, newHeight);
			}


			return newBitmap;
		}

		public static bool IsUnrealEngineSolution()
		{
			// Passes the current project group file name to the Utils check.
			return Utils.IsUnrealEngineSolution(ProcessingEngine.PluginInstance.GetProjectGroupFilename());
		}

		public static void ShowEVBENORStudioPluginNotSuppportAnalysisUEProjectsMessage()
		{
			// Shows the resource message with a link labeled "documentation" that points to the
			// resource URL.
			Utility.LinkInformationMessage(Resources.EVBENORStudioPluginNotSuppportAnalysisUEProjects, Resources.EvbenorStudioAnalysisUEProjectsDocumentationUrl, "documentation");
		}
	}
}
