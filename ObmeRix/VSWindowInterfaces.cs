/*
 * Declares the contracts between the analyzer's windows and the hosting IDE: a COM message filter
 * for incoming and outgoing calls, the IObmeRixPlugin interface through which analysis and report
 * code reaches IDE services such as the status bar, document navigation, suppress files,
 * configurations and color themes, and enums naming theme color slots and global commands.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using BelraVex.ObmeRix.Analyzer.Integration;

namespace BelraVex.ObmeRix
{
	/// <summary>
	/// COM message filter interface, identified by its fixed interface GUID; the methods return
	/// HRESULT-style ints directly because of PreserveSig.
	/// </summary>
	[ComImport, Guid("00000016-0000-0000-C000-000000000046"),
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMessageFilter
	{
		/// <summary>
		/// Under the standard COM contract, this returns a SERVERCALL code that decides whether an
		/// incoming call is handled, rejected or retried later.
		/// </summary>
		[PreserveSig]
		int HandleInComingCall(int dwCallType, System.IntPtr hTaskCaller, int dwTickCount,
							   System.IntPtr lpInterfaceInfo);

		/// <summary>
		/// Under the standard COM contract, returning -1 cancels the call, while a non-negative
		/// value gives the delay in milliseconds before the call is retried.
		/// </summary>
		[PreserveSig]
		int RetryRejectedCall(System.IntPtr hTaskCallee, int dwTickCount, int dwRejectType);

		/// <summary>
		/// This returns a PENDINGMSG code telling COM how to treat window messages that arrive
		/// while an outgoing call is waiting.
		/// </summary>
		[PreserveSig]
		int MessagePending(System.IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}

	/// <summary>
	/// These are IDE-side services that analysis and report code call without depending on one IDE;
	/// IDESpecificDocument parameters are typed as object, so each host passes its own document
	/// type.
	/// </summary>
	public interface IObmeRixPlugin
	{
		IAnalyzerServiceSession GetAnalyzerServiceSession();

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

		bool IDEWantsShutDown();

		void EnableCommands(bool Enable);

		string PlaceTODOMArkInCode(BelraVex.ObmeRix.CommonTypes.ErrorInfo ei);

		bool PlaceFAMarkInCode(BelraVex.ObmeRix.CommonTypes.ErrorInfo ei, bool enableMark);

		/// <summary>
		/// hightLightLines defaults to null, so callers may leave it out when no extra lines need
		/// highlighting.
		/// </summary>
		bool OpenFileInIDEAndNavigateTo(string path, int line, int column, int[] hightLightLines = null);

		bool IsProjectGroupOpen();

		IEnumerable<SuppressFilePath> GetSuppressPaths();

		IEnumerable<string> GetSolutionSuppressPaths();

	    IEnumerable<string> LoadedProjectsPaths { get; }

	    string GetCurrentEditorSelection();

		void OpenProjectInIDE(string Path);

		string GetIDEVersion();

		string GetProjectFullPathByName(string ProjectName);

		void BringEVBENORToolWindowToFront();

		string GetKeyBindingsForCommand(ObmeRixGLobalCommands Command);

		string GetProjectGroupDirectory();

		string GetProjectGroupFilename();

		/// <summary>
		/// Both results come back through out parameters, so an implementation must assign both on
		/// every normal return, even when the project is not found.
		/// </summary>
		void GetConfigurationForProject(string projectPath, out string configuration, out string platform);

		void ShowRegistrationPage();

		void OpenURLInIDEWindow(string url);

		/// <summary>
		/// The return type is a nullable bool, so callers must handle a null outcome besides true
		/// and false, and lineToGo is assigned on every normal return.
		/// </summary>
		bool? SearchForLine(uint TargetLineHash_Cur, uint TargetLineHash_Prev, uint TargetLineHash_Next, out int lineToGo);

		IEnumerable<string> GetSuppressFilePathsForProject(string projectName);

		/// <summary>
		/// The out parameters come in the order platform then configuration, the reverse of
		/// GetConfigurationForProject, so positional arguments are easy to swap.
		/// </summary>
		void GetActiveConfigurationAndPlatform(out string platform, out string configuration);

	    Bitmap ApplyColorTheme(Bitmap bmp, EVBENORColorIndexes backgroundColorIndex);

	    bool CheckFolderViewMode();

        void InitializeErrorListWindow();

		// Members the report window, ProcessingEngine and the report model call (as in the later
		// form of this interface, 007_BelraVex/src/ObmeRix/IPVSStudioPlugin.cs).
		System.Collections.Hashtable GetControlColors(out bool result);
		bool IsUseSolutionDirAsSourceTreeRoot();
		bool GetIsDisableSuppressFileSorting();
		bool GetEnableFalseAlarmsWithHash();
		bool HasUseEvbenorStudioInstalledVersion();
		IEnumerable<string> GetAllSuppressPaths(string projectName);
		// Called for each message the report window adds to or removes from the suppress files.
		void SetError(BelraVex.ObmeRix.CommonTypes.ErrorInfo ei);
		// Whether suppressing this message is undesirable because it is marked as a false alarm.
		bool IsFalseAlarmSuppressUndesirable(BelraVex.ObmeRix.CommonTypes.ErrorInfo ei);
		// Whether the message stands in a suppress file of its project.
		bool IsSuppressed(BelraVex.ObmeRix.CommonTypes.ErrorInfo ei);
	}

	/// <summary>
	/// The values are implicit, starting at 0 in declaration order, so inserting a member in the
	/// middle renumbers every later one and shifts any stored or array-indexed value.
	/// </summary>
	public enum EVBENORColorIndexes
	{
		GridHeaderBackground,
		GridHeaderText,
		GridBackground,
		GridText,
		GridTextSelected,
		GridLink,
		GridSelection,

		RetiredMessageText,

		ToolStripCheckedButtonBackground,
		ToolStripHoveredButtonBackground,
		ToolStripHoveredCheckedButtonBackground,
		ToolStripPressedButtonBackground,
		ToolStripPressedButtonText,
		ToolStripPressedButtonBorder,
		ToolStripUnPressedButtonText,
		ToolStripBackgroundGradientBegin,
		ToolStripBackgroundGradientMiddle,
		ToolStripBackgroundGradientEnd,
		ToolStripSeparatorHighlight,
		ToolStripSeparatorBackground,

		SearchFieldBackground,
		SearchFieldText,
		SearchFieldDefaultText,

		ToolWindowBackgroundCommon,

		PropertyGridBorder,
		PropertyGridTextBold,
		PropertyGridText,
		PropertyComboBoxBackground,
		PropertyComboBoxText,

		MenuBackgroundGradientBegin,
		MenuBackgroundGradientEnd,
		MenuSubmenuGlyph,
		MenuSeparatorBackground,
		MenuText,
		MenuMouseOverColorMain,
		MenuMouseOverColor1,
		MenuMouseOverColor2

	}	

	/// <summary>
	/// The seven members take the implicit values 0 to 6 in declaration order;
	/// GetKeyBindingsForCommand takes one of them.
	/// </summary>
	public enum ObmeRixGLobalCommands
	{
		AnalyzerOutputNavigateToNext,
		AnalyzerOutputNavigateToPrevious,
		AnalyzerOutputMarkSelectedMessagesAsFalseAlarms,
		AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages,
		AnalyzerOutputAddSelectedMessagesToSuppressFile,
		AnalyzerOutputRemoveSelectedMessagesFromSuppressFile,
		AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant
	}
}
