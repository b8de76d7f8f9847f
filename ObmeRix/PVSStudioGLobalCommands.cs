using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;
using Newtonsoft.Json;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.PVSRulesConfig;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Collections.Concurrent;
using Microsoft.VisualStudio.PlatformUI;
#pragma warning disable CS0436

namespace BelraVex.ObmeRix
{ 
	#region Types

	/// <summary>
	/// Global commands for all Visual Studio pane windows with errors.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Commands are invoked via any possible way: via keyboard shortcuts, context menu and Edit menu.
	/// </para>
	/// <para>
	/// For Edit menu commands to be available, the corresponding menu item must exist in
	/// particular Visual Studio pane window, otherwise the command won't be executed by VS.
	/// Please note that the same menu item, for example, Edit -> Copy could be (and is) used by
	/// multiple panes. VS doesn't seem to be particularly concerned about the counts of same keyboard
	/// shortcut or command name associations.
	/// </para>
	/// <para>
	/// For each pane window there must be a corresponding section in .vsct file 
	/// (a button as in registered menu item or separate menu or combination of buttons and menus).
	/// </para>
	/// <para>
	/// Buttons defined there must have matching identification numbers (<see cref="CommandId.CommandID"/>
	/// field). This way the IDE can dispatch the command to appropriate execution routine.
	/// </para>
	/// <para>
	/// For key bindings to work, corresponding key definitions must be present in .vsct file for
	/// each of the commands below (including only specific IDE-command groups like Edit.). Otherwise
	/// the corresponding key bindings aren't created and aren't accessed by the IDE.
	/// </para>
	/// </remarks>
	public enum PVSStudioGLobalCommands
	{
		/// <summary>
		/// Values are implicit, starting at 0 in declaration order. Reordering or inserting members
		/// renumbers every member after that point.
		/// </summary>
		AnalyzerOutputNavigateToNext,
		AnalyzerOutputNavigateToPrevious,
		AnalyzerOutputMarkSelectedMessagesAsFalseAlarms,
		AnalyzerOutputRemoveFalseAlarmMarkFromSelectedMessages,
		AnalyzerOutputAddSelectedMessagesToSuppressFile,
		AnalyzerOutputRemoveSelectedMessagesFromSuppressFile,
		AnalyzerOutputMarkOrUnmarkSelectedMessagesAsImportant
	}
	#endregion
}
