/*
 * Holds string names of commands: one group for the add-in's own commands, which share one prefix,
 * and one for built-in host commands. Being const, each value is compiled into calling code, so
 * renaming one means rebuilding its callers.
 */
using System.ComponentModel.Design;

namespace BelraVex.ObmeRix
{
    public class VSConst
    {
        /// <summary>
        /// Add-in command names all start with the "EVBENORStudio." prefix followed by the
        /// command's own name.
        /// </summary>
        public const string CommandOpenAnalysisReport = "EVBENORStudio.OpenAnalysisReport";
        /// <summary>
        /// The name after the prefix differs from this constant's name, so match on the string
        /// value.
        /// </summary>
        public const string CommandShowOutputWindow = "EVBENORStudio.ShowEVBENORStudioOutputWindow";
        public const string CommandNavigateNext = "EVBENORStudio.NavigateToNextMessage";
        public const string CommandNavigatePrevious = "EVBENORStudio.NavigateToPreviousMessage";
        /// <summary>
        /// The mark and add commands each pair with a remove command below, while the important
        /// flag uses a single command.
        /// </summary>
        public const string CommandMarkSelectedMessagesAsFalseAlarms = "EVBENORStudio.MarkSelectedMessagesAsFalseAlarms";
        public const string CommandRemoveFalseAlarmMarkFromSelectedMessages = "EVBENORStudio.RemoveFalseAlarmMarkFromSelectedMessages";
        public const string CommandAddSelectedMessagesToSuppressFile = "EVBENORStudio.AddSelectedMessagesToSuppressFile";
        public const string CommandRemoveSelectedMessagesFromSuppressFile = "EVBENORStudio.RemoveSelectedMessagesFromSuppressFile";
        public const string CommandMarkOrUnmarkSelectedMessagesAsImportant = "EVBENORStudio.MarkOrUnmarkSelectedMessagesAsImportant";

        /// <summary>
        /// Built-in commands take the Category.Name form with no add-in prefix.
        /// </summary>
        public const string CommandFileSaveAll = "File.SaveAll";
        public const string CommandFileSaveSelected = "File.SaveSelectedItems";
        public const string CommandFileOpenPrj = "File.OpenProject";
        public const string CommandFileExit = "File.Exit";
        public const string CommandBuildConfigs = "Build.SolutionConfigurations";
        public const string CommandBuildPlatforms = "Build.SolutionPlatforms";
        public const string CommandViewOutput = "View.Output";
        public const string CommandToolsOptions = "Tools.Options";
    }
}
