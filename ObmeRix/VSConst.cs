namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Command names held as constants for later lookup by name. Names starting with
    /// "EVBENORStudio." refer to the plug-in's own commands. The "File.", "Build.", "View." and
    /// "Tools." names refer to the environment's built-in commands. Each value follows the
    /// environment's "Category.CommandName" form and has to match the registered name exactly,
    /// because any lookup compares the whole string. Renaming a constant is harmless, but changing
    /// its value breaks the lookup of that command.
    /// </summary>
    public class VSConst
    {
        //Open analysis report
        public const string CommandOpenAnalysisReport       = "EVBENORStudio.OpenAnalysisReport";
        //Show output window
        public const string CommandShowOutputWindow         = "EVBENORStudio.ShowEVBENORStudioOutputWindow";
        //Go to the next compilation message
        public const string CommandNavigateNext             = "EVBENORStudio.NavigateToNextMessage";
        //Go to the previous compilation message
        public const string CommandNavigatePrevious         = "EVBENORStudio.NavigateToPreviousMessage";
        //Mark selected compilation messages as false alarms
        public const string CommandMarkSelectedMessagesAsFalseAlarms = "EVBENORStudio.MarkSelectedMessagesAsFalseAlarms";
        //Remove false alarm mark from selected compilation messages
        public const string CommandRemoveFalseAlarmMarkFromSelectedMessages = "EVBENORStudio.RemoveFalseAlarmMarkFromSelectedMessages";
        //Add selected warnings to the suppress list
        public const string CommandAddSelectedMessagesToSuppressFile = "EVBENORStudio.AddSelectedMessagesToSuppressFile";
        //Remove from suppress file
        public const string CommandRemoveSelectedMessagesFromSuppressFile = "EVBENORStudio.RemoveSelectedMessagesFromSuppressFile";
        //Mark or unmark selected messages as important
        public const string CommandMarkOrUnmarkSelectedMessagesAsImportant  = "EVBENORStudio.MarkOrUnmarkSelectedMessagesAsImportant";
        //Save All
        public const string CommandFileSaveAll              = "File.SaveAll";
        //Save Selected Items
        public const string CommandFileSaveSelected         = "File.SaveSelectedItems";
        //Open Project
        public const string CommandFileOpenPrj              = "File.OpenProject";           
        //Exit
        public const string CommandFileExit                 = "File.Exit";
        //Build Configs
        public const string CommandBuildConfigs             = "Build.SolutionConfigurations";
        //Build Platforms
        public const string CommandBuildPlatforms           = "Build.SolutionPlatforms";
        //Show IDE Output Window
        public const string CommandViewOutput               = "View.Output";
        //Show options for IDE
        public const string CommandToolsOptions             = "Tools.Options";
    }
}
