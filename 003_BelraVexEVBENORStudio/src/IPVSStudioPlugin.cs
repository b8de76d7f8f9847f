/*
 * Defines what a hosting IDE provides to the analyzer side: loaded project and solution paths,
 * suppression file paths, configurations, editor position and text, navigation, status bar,
 * colours, dialogs and command key bindings, plus the analyzer session itself. Members that take
 * an object document leave that object's type to each host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Analyzer.Integration;

namespace BelraVex.ObmeRix
{
	public interface IPVSStudioPlugin
	{
		IEnumerable<string> LoadedProjectsPaths { get; }

		/// <summary>
		/// Returns IAnalyzerServiceSession, the interface that RemoteAnalyzerServiceSession
		/// implements.
		/// </summary>
		IAnalyzerServiceSession GetAnalyzerServiceSession();

		void ShowRegistrationPage();

		void DisableIncrementalAnalysisMenuItem();

		void UpdateIncrementalAnalysisMenuItem(bool saveAfterUpdate);

		IWin32Window GetParent();

		void ShowModalDialogForIDE(Form frm);

		string GetIDEIdentity();

		int GetDocBorderLineNumber(object IDESpecificDocument, bool TheEnd);

		int GetCurrentLineNumber(object IDESpecificDocument);

		void MoveSelectionToLineInIDEDocument(object IDESpecificDocument, int line);

		string GetCurrentLineText(object IDESpecificDocument);

		void UpdateEVBENORWindowPaneTitleAndIconForNewMessages();

		void StatusBarMakeProgress(bool Progress, string Text, int completed, int total);

		void StatusBarClear();

		void StatusBarSetMessage(string message);

		string GetTrialExtensionReturnIconExePath();

		void InitializeErrorListWindow();

		IEnumerable<string> GetSuppressFilePathsForProject(string projectName);

		Hashtable GetControlColors(out bool result);

		bool IDEWantsShutDown();

		void EnableCommands(bool Enable);

		string PlaceTODOMArkInCode(ErrorInfo ei);

		bool PlaceFAMarkInCode(ErrorInfo ei, bool enableMark);

		/// <summary>
		/// hightLightLines is optional and defaults to null when callers omit it.
		/// </summary>
		bool OpenFileInIDEAndNavigateTo(string path, int line, int column, int[] hightLightLines = null);

		bool IsProjectGroupOpen();

		IEnumerable<SuppressFilePath> GetSuppressPaths();

		IEnumerable<string> GetSolutionSuppressPaths();

		string GetCurrentEditorSelection();

		void OpenProjectInIDE(string Path);

		string GetIDEVersion();

		string GetProjectFullPathByName(string ProjectName);

		void BringEVBENORToolWindowToFront();

		string GetKeyBindingsForCommand(EVBENORStudioGLobalCommands Command);

		string GetProjectGroupDirectory();

		string GetProjectGroupFilename();

		/// <summary>
		/// Both out parameters are filled, configuration first; the next method takes them in the
		/// opposite order, platform first.
		/// </summary>
		void GetConfigurationForProject(string projectPath, out string configuration, out string platform);
		void GetActiveConfigurationAndPlatform(out string platform, out string configuration);

		void OpenURLInIDEWindow(string url);

		/// <summary>
		/// Returns a nullable bool, so callers must handle null as a third result besides true and
		/// false.
		/// </summary>
		bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo);

		bool CheckFolderViewMode();

		Bitmap ApplyColorTheme(Bitmap bmp, EVBENORColorIndexes backgroundColorIndex);
	}
}
