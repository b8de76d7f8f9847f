// PkgCmdIDList.cs
using System.Collections.Generic;
using System.Drawing;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly. Its constants are
    /// compile-time values, which are copied into each use site when that code is compiled.
    /// </summary>
    static class PkgCmdIDList
    {
        /// <summary>
        /// The numbers do not follow declaration order, so adding an identifier means checking the
        /// values already used rather than taking the next one in sequence.
        /// </summary>
        public const int cmdidCheckCurrentFile       =  257;
        public const int cmdidCheckCurrentProject    =  258;
        public const int cmdidCheckSolution          =  259;
        public const int cmdidCheckSelectedItems     =  310;
        public const int cmdidOptions                =  260;
        public const int cmdidLoadLog                =  261;
        public const int cmdidSaveLog                =  262;
        public const int cmdidSaveCurrentLog         =  263;         
        public const int cmdidSaveHtmlLog            =  264;
        public const int cmdidRegister               =  265;
        public const int cmdidCheckOpenFiles         =  266;
        public const int cmdidShowDocumentationPdf   =  291;      
        public const int cmdidShowDocumentationHtml  =  292;       
        public const int cmdidAskSupport             =  294;
        public const int cmdidTestGUI                =  305;
        public const int cmdidCheckForUpdates        =  306;
        public const int cmdidDefaults               =  307;
        public const int cmdidErrorsDefaults         =  297;
        public const int cmdidSaveConfig             =  308;
        public const int cmdidLoadConfig             =  309;
        public const int cmdidRetiredWizard          = 4499;
        public const int cmdidShowCwe                = 4505;
        public const int cmdidShowSAST               = 4608;

        /// <summary>
        /// Message navigation identifiers, declared apart from the main group yet drawn from the
        /// same number range.
        /// </summary>
        public const int cmdidGoToNextMsg            =  295;
        public const int cmdidGoToPrevMsg            =  296;
        public const int cmdidEVBENOROutputWindow        =  304;

        /// <summary>
        /// Mark and unmark are paired as consecutive values.
        /// </summary>
        public const int cmdidMarkMessageAsFalseAlarms     =  328;
        public const int cmdidUnmarkMessageAsFalseAlarms   =  329;

        public const int cmdidAddMessageToSuppress         =  336;
        public const int cmdidRemoveMessageFromSuppress    =  337;
        public const int cmdidMarkOrUnmarkMessagesAsImportant =  338;

        public const int cmdidOutputListHandling     =  322;
        public const int cmdidAnalyzewithEVBENORStudio   =  325;
        public const int cmdidAnalyzewithEVBENORStudioSln = 326;
        public const int cmdidAbout                  =  327;

        /// <summary>
        /// Enable and disable toggles sit in the higher 4500 range, next to ShowCwe.
        /// </summary>
        public const int cmdidEnableIncrementalToggle   = 4502;
        public const int cmdidDisableIncrementalToggle  = 4503;

        /// <summary>
        /// Written in hexadecimal, unlike the decimal identifiers above.
        /// </summary>
        public const int cmdidRecentLogsListPlaceholder = 0x2000;
        public const int SubMenuOpenRecentLogs = 0x1105;
      
        /// <summary>
        /// Built once when the class is first used. Keys are exact menu texts compared
        /// case-sensitively, so a text differing in case or punctuation finds no icon: the indexer
        /// throws, and TryGetValue returns false. A repeated key would make the initializer throw.
        /// Readonly fixes only the reference; entries can still be changed.
        /// </summary>
        public static readonly Dictionary<string, System.Drawing.Bitmap> MenuIcons = new Dictionary<string, Bitmap>()
        { 
          { "Check Current File",       Resources.icoCheckCurrentFile},
          { "Check Open File(s)",       Resources.icoCheckOpenFiles},
          { "Suppress Messages",        Resources.icoRetiredWizard},
          { "Show EVBENOR-Studio Output Window",    Resources.icoOutputWindow},
          { "Options",                  Resources.Icon_gear},
          { "Current Project",          Resources.icoCheckProject },
          { "Selected item(s)",         Resources.icoCheckSelectedItems},
          { "Solution",                 Resources.icoCheckSolution},
          { "Open Analysis Report",     Resources.icoLoadLog},
          { "Save Analysis Report",     Resources.icoSaveCurrentLog},
          { "Save Analysis Report As",  Resources.icoSaveLog},
          { "Save Filtered Report As HTML",  Resources.icoSaveHtmlLog},
          { "Open EVBENOR-Studio Documentation (html, online)",  Resources.icoShowDocumentationHtml},
          { "Check for Updates",        Resources.icoCheckForUpdates},
          { "Enter Registration Information",           Resources.icoKey},
        };
       
    };  // PkgCmdIDList
   
}
