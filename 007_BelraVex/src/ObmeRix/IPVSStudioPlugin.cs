using System.Collections.Generic;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;

namespace BelraVex.ObmeRix
{
	using Analyzer;
	using Analyzer.Core;
	using Analyzer.Integration;
	using CommonTypes;


/// <summary>
/// PVS-Studio plugin interface.
/// </summary>
/// <remarks><para>
/// Abstracts plugin from custom object types defined by different environments.
/// Function definitions use these abstracted objects instead of Environment specific ones.
/// </para>
/// <para>
/// This is to make the plugin code re-usable across multiple environments.
/// </para>
/// <para>
/// Please keep all Environment specific code in IDE plugin assembly and use methods of this
/// abstract class to perform environment specific tasks.
/// </para>
/// </remarks>
	public interface IPVSStudioPlugin
	{
		#region Environment specific methods
		#region IDocuments methods
		/// <summary>
		/// TheEnd chooses which border line is returned, the end or the start.
		/// </summary>
		int GetDocBorderLineNumber(object IDESpecificDocument, bool TheEnd);
		int GetCurrentLineNumber(object IDESpecificDocument);
		void MoveSelectionToLineInIDEDocument(object IDESpecificDocument, int line);
		string GetCurrentLineText(object IDESpecificDocument);
		void UpdatePVSWindowPaneTitleAndIconForNewMessages();
		void StatusBarMakeProgress(bool Progress, string Text, int completed, int total);

		void StatusBarClear();
		void StatusBarSetMessage(string message);

		string GetTrialExtensionReturnIconExePath();

		/// <summary>
		/// The result flag reports whether the colors could be read. Check it before using the
		/// table.
		/// </summary>
		Hashtable GetControlColors(out bool result);
		bool IDEWantsShutDown();
		void EnableCommands(bool Enable);
		string PlaceTODOMArkInCode(CommonTypes.ErrorInfo ei);
		bool PlaceFAMarkInCode(CommonTypes.ErrorInfo ei, bool enableMark);
		/// <summary>
		/// When hightLightLines is omitted, it is null and no extra lines are highlighted.
		/// </summary>
		bool OpenFileInIDEAndNavigateTo(
			string path,
			int line,
			int column,
			int[] hightLightLines = null);
		bool IsProjectGroupOpen();
		/// <summary>
		/// The out flag reports a failed project evaluation. The overload below gives no such
		/// signal.
		/// </summary>
		IList<SuppressFilePath> GetSuppressPaths(out bool isProjectEvaluationFailed);
		IList<SuppressFilePath> GetSuppressPaths();
		IEnumerable<string> GetSolutionSuppressPaths();
		string GetCurrentEditorSelection();
		void OpenProjectInIDE(string Path);
		string GetIDEVersion();
		string GetProjectFullPathByName(string ProjectName);
		void BringPVSToolWindowToFront();
		string GetKeyBindingsForCommand(PVSStudioGLobalCommands Command);
		string GetProjectGroupDirectory();
		string GetProjectGroupFilename();
		bool IsUseSolutionDirAsSourceTreeRoot();
		bool GetIsDisableSuppressFileSorting();
		bool GetEnableFalseAlarmsWithHash();
		bool HasUsePvsStudioInstalledVersion();
		/// <summary>
		/// The out order is configuration, then platform. This is the reverse of
		/// GetActiveConfigurationAndPlatform.
		/// </summary>
		void GetConfigurationForProject(string projectPath, out string configuration, out string platform);
		void OpenURLInIDEWindow(string url);
		/// <summary>
		/// Three hash values give the target line with its neighbours above and below. The nullable
		/// result is a three-way outcome, and lineToGo holds the line found.
		/// </summary>
		bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo);
		IList<string> GetSuppressFilePathsForProject(string projectName);
		IEnumerable<string> GetAllSuppressPaths(string projectName);
		IEnumerable<string> LoadedProjectsPaths { get; }
		/// <summary>
		/// The out order is platform, then configuration. This is the reverse of
		/// GetConfigurationForProject and the reverse of this method's name.
		/// </summary>
		void GetActiveConfigurationAndPlatform(out string platform, out string configuration);
		void ShowRegistrationPage();
		bool CheckFolderViewMode();
		Bitmap ApplyColorTheme(Bitmap bmp, PVSColorIndexes backgroundColorIndex);
		void InitializeErrorListWindow();
		#endregion

		#region Analyzer service methods
		/// <summary>
		/// This is the session with the background analysis service.
		/// </summary>
		IAnalyzerServiceSession GetAnalyzerServiceSession();

		#endregion

		#region Settings methods

		void DisableIncrementalAnalysisMenuItem();
		void UpdateIncrementalAnalysisMenuItem(bool saveAfterUpdate);

		#endregion Settings methods
		
		#endregion

		#region Environment agnostic methods
		/// <summary>
		/// Environment -> Plugin mapping of Parent Window/Environment window.
		/// </summary>
		/// <returns>Parent window of the VS Studio IDE.</returns>
		IWin32Window GetParent();

		#endregion

		void ShowModalDialogForIDE(Form frm);
		string GetIDEIdentity();
	}
}
