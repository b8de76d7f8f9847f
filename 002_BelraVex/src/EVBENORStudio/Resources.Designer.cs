namespace BelraVex.ObmeRix {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан средствами StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelraVex.ObmeRix.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Поиск доступа к локализованному ресурсу типа System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap about_unicorn {
            get {
                object obj = ResourceManager.GetObject("about_unicorn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string AboutEVBENORStudio {
            get {
                return ResourceManager.GetString("AboutEVBENORStudio", resourceCulture);
            }
        }
        
        internal static string AdditionalWorkingModesDescription {
            get {
                return ResourceManager.GetString("AdditionalWorkingModesDescription", resourceCulture);
            }
        }
        
        internal static string AllGroupsDisabled {
            get {
                return ResourceManager.GetString("AllGroupsDisabled", resourceCulture);
            }
        }
        
        internal static string AnalysisFinished {
            get {
                return ResourceManager.GetString("AnalysisFinished", resourceCulture);
            }
        }
        
        internal static string AnalysisStarted {
            get {
                return ResourceManager.GetString("AnalysisStarted", resourceCulture);
            }
        }
        
        internal static string AnalysisWasAborted {
            get {
                return ResourceManager.GetString("AnalysisWasAborted", resourceCulture);
            }
        }
        
        internal static string AnalyzerChannelClosedUnexpectedly {
            get {
                return ResourceManager.GetString("AnalyzerChannelClosedUnexpectedly", resourceCulture);
            }
        }
        
        internal static string AnalyzerChannelState {
            get {
                return ResourceManager.GetString("AnalyzerChannelState", resourceCulture);
            }
        }
        
        internal static string BackgroundLoadingInProgress {
            get {
                return ResourceManager.GetString("BackgroundLoadingInProgress", resourceCulture);
            }
        }
        
        internal static string BestWarnignsNoBestWarnings {
            get {
                return ResourceManager.GetString("BestWarnignsNoBestWarnings", resourceCulture);
            }
        }
        
        internal static string BestWarnignsNoWarnings {
            get {
                return ResourceManager.GetString("BestWarnignsNoWarnings", resourceCulture);
            }
        }
        
        internal static string BestWarningStartUse {
            get {
                return ResourceManager.GetString("BestWarningStartUse", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap BestWarningsTip {
            get {
                object obj = ResourceManager.GetObject("BestWarningsTip", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string BestWarningsTipLink {
            get {
                return ResourceManager.GetString("BestWarningsTipLink", resourceCulture);
            }
        }
        
        internal static string BuildConfigurationIssue {
            get {
                return ResourceManager.GetString("BuildConfigurationIssue", resourceCulture);
            }
        }
        
        internal static string BuildToolsEnvNotInitialized {
            get {
                return ResourceManager.GetString("BuildToolsEnvNotInitialized", resourceCulture);
            }
        }
        
        internal static string BuildToolsEnvVarAccessError {
            get {
                return ResourceManager.GetString("BuildToolsEnvVarAccessError", resourceCulture);
            }
        }
        
        internal static string ButtonHideSuppressMessagesText {
            get {
                return ResourceManager.GetString("ButtonHideSuppressMessagesText", resourceCulture);
            }
        }
        
        internal static string ButtonShowBestWarnings {
            get {
                return ResourceManager.GetString("ButtonShowBestWarnings", resourceCulture);
            }
        }
        
        internal static string ButtonShowSuppressMessagesText {
            get {
                return ResourceManager.GetString("ButtonShowSuppressMessagesText", resourceCulture);
            }
        }
        
        internal static string ButtonTextL1 {
            get {
                return ResourceManager.GetString("ButtonTextL1", resourceCulture);
            }
        }
        
        internal static string ButtonTextL2 {
            get {
                return ResourceManager.GetString("ButtonTextL2", resourceCulture);
            }
        }
        
        internal static string ButtonTextL3 {
            get {
                return ResourceManager.GetString("ButtonTextL3", resourceCulture);
            }
        }
        
        internal static string CannotDetermineSuppressPath {
            get {
                return ResourceManager.GetString("CannotDetermineSuppressPath", resourceCulture);
            }
        }
        
        internal static string CannotGetCompilerVersion {
            get {
                return ResourceManager.GetString("CannotGetCompilerVersion", resourceCulture);
            }
        }
        
        internal static string CannotGetConfig {
            get {
                return ResourceManager.GetString("CannotGetConfig", resourceCulture);
            }
        }
        
        internal static string CannotObtainTLogDirectory {
            get {
                return ResourceManager.GetString("CannotObtainTLogDirectory", resourceCulture);
            }
        }
        
        internal static string CannotPreprocess {
            get {
                return ResourceManager.GetString("CannotPreprocess", resourceCulture);
            }
        }
        
        internal static string CannotProcessHeaderFile {
            get {
                return ResourceManager.GetString("CannotProcessHeaderFile", resourceCulture);
            }
        }
        
        internal static string CannotSetConfiguration {
            get {
                return ResourceManager.GetString("CannotSetConfiguration", resourceCulture);
            }
        }
        
        internal static string CheckableFiles_FileDoesNotExist {
            get {
                return ResourceManager.GetString("CheckableFiles_FileDoesNotExist", resourceCulture);
            }
        }
        
        internal static string CheckableFiles_FileFileredOut {
            get {
                return ResourceManager.GetString("CheckableFiles_FileFileredOut", resourceCulture);
            }
        }
        
        internal static string CheckableFiles_FileToolsetIsNotSupported {
            get {
                return ResourceManager.GetString("CheckableFiles_FileToolsetIsNotSupported", resourceCulture);
            }
        }
        
        internal static string CheckableFilesNotFoundVisualCpp {
            get {
                return ResourceManager.GetString("CheckableFilesNotFoundVisualCpp", resourceCulture);
            }
        }
        
        internal static string CheckableFilesWereFilteredOut {
            get {
                return ResourceManager.GetString("CheckableFilesWereFilteredOut", resourceCulture);
            }
        }
        
        internal static string ClickToExpand {
            get {
                return ResourceManager.GetString("ClickToExpand", resourceCulture);
            }
        }
        
        internal static string ClipboardFail {
            get {
                return ResourceManager.GetString("ClipboardFail", resourceCulture);
            }
        }
        
        internal static string CLRMessage {
            get {
                return ResourceManager.GetString("CLRMessage", resourceCulture);
            }
        }
        
        internal static string COMExceptionMessage {
            get {
                return ResourceManager.GetString("COMExceptionMessage", resourceCulture);
            }
        }
        
        internal static string ComInteropException {
            get {
                return ResourceManager.GetString("ComInteropException", resourceCulture);
            }
        }
        
        internal static string CommandLineNotSupported {
            get {
                return ResourceManager.GetString("CommandLineNotSupported", resourceCulture);
            }
        }
        
        internal static string CommandLineTotals {
            get {
                return ResourceManager.GetString("CommandLineTotals", resourceCulture);
            }
        }
        
        internal static string CommandLineUtilityReturnValuesDescription {
            get {
                return ResourceManager.GetString("CommandLineUtilityReturnValuesDescription", resourceCulture);
            }
        }
        
        internal static string comments_msg {
            get {
                return ResourceManager.GetString("comments_msg", resourceCulture);
            }
        }
        
        internal static string ConfigurationNotFound {
            get {
                return ResourceManager.GetString("ConfigurationNotFound", resourceCulture);
            }
        }
        
        internal static string ContextMenuItemMarkAsImportant {
            get {
                return ResourceManager.GetString("ContextMenuItemMarkAsImportant", resourceCulture);
            }
        }
        
        internal static string ContextMenuItemMarkAsImportantRemove {
            get {
                return ResourceManager.GetString("ContextMenuItemMarkAsImportantRemove", resourceCulture);
            }
        }
        
        internal static string CounterUpdate {
            get {
                return ResourceManager.GetString("CounterUpdate", resourceCulture);
            }
        }
        
        internal static string CppFileNotFound {
            get {
                return ResourceManager.GetString("CppFileNotFound", resourceCulture);
            }
        }
        
        internal static string CPPNotFound {
            get {
                return ResourceManager.GetString("CPPNotFound", resourceCulture);
            }
        }
        
        internal static string CurrentFileInNotVisualCPP {
            get {
                return ResourceManager.GetString("CurrentFileInNotVisualCPP", resourceCulture);
            }
        }
        
        internal static string CurrentFileIsNotInSolution {
            get {
                return ResourceManager.GetString("CurrentFileIsNotInSolution", resourceCulture);
            }
        }
        
        internal static string CurrentLogFilePrefix {
            get {
                return ResourceManager.GetString("CurrentLogFilePrefix", resourceCulture);
            }
        }
        
        internal static string CurrentMode {
            get {
                return ResourceManager.GetString("CurrentMode", resourceCulture);
            }
        }
        
        internal static string CustomBuildStepFail {
            get {
                return ResourceManager.GetString("CustomBuildStepFail", resourceCulture);
            }
        }
        
        internal static string DataBindingStateIncorrect {
            get {
                return ResourceManager.GetString("DataBindingStateIncorrect", resourceCulture);
            }
        }
        
        internal static string DataSourceOutOfSync {
            get {
                return ResourceManager.GetString("DataSourceOutOfSync", resourceCulture);
            }
        }
        
        internal static string DetectableErrorsDisable {
            get {
                return ResourceManager.GetString("DetectableErrorsDisable", resourceCulture);
            }
        }
        
        internal static string DetectableErrorsHideAll {
            get {
                return ResourceManager.GetString("DetectableErrorsHideAll", resourceCulture);
            }
        }
        
        internal static string DetectableErrorsShowAll {
            get {
                return ResourceManager.GetString("DetectableErrorsShowAll", resourceCulture);
            }
        }
        
        internal static string DisabledInOptions {
            get {
                return ResourceManager.GetString("DisabledInOptions", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon document {
            get {
                object obj = ResourceManager.GetObject("document", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string DocumentationAdress {
            get {
                return ResourceManager.GetString("DocumentationAdress", resourceCulture);
            }
        }
        
        internal static string DocumentationAdress_RU {
            get {
                return ResourceManager.GetString("DocumentationAdress_RU", resourceCulture);
            }
        }
        
        internal static string DocumentationOutputWindow {
            get {
                return ResourceManager.GetString("DocumentationOutputWindow", resourceCulture);
            }
        }
        
        internal static string DocumentationOutputWindow_RU {
            get {
                return ResourceManager.GetString("DocumentationOutputWindow_RU", resourceCulture);
            }
        }
        
        internal static string DontCheckConfirm {
            get {
                return ResourceManager.GetString("DontCheckConfirm", resourceCulture);
            }
        }
        
        internal static string DontDeleteIntermediateFilesTraceMessage {
            get {
                return ResourceManager.GetString("DontDeleteIntermediateFilesTraceMessage", resourceCulture);
            }
        }
        
        internal static string DumpReadingError {
            get {
                return ResourceManager.GetString("DumpReadingError", resourceCulture);
            }
        }
        
        internal static string EmptyHtml {
            get {
                return ResourceManager.GetString("EmptyHtml", resourceCulture);
            }
        }
        
        internal static string EnabledFIPSSecurityPolicy {
            get {
                return ResourceManager.GetString("EnabledFIPSSecurityPolicy", resourceCulture);
            }
        }
        
        internal static string ErrorBackendVersion {
            get {
                return ResourceManager.GetString("ErrorBackendVersion", resourceCulture);
            }
        }
        
        internal static string ErrorCodeFilteredMessages {
            get {
                return ResourceManager.GetString("ErrorCodeFilteredMessages", resourceCulture);
            }
        }
        
        internal static string ErrorIncrementalAnalysisWithIntermodularMod {
            get {
                return ResourceManager.GetString("ErrorIncrementalAnalysisWithIntermodularMod", resourceCulture);
            }
        }
        
        internal static string ErrorIntermodularModWithCheckListFiles {
            get {
                return ResourceManager.GetString("ErrorIntermodularModWithCheckListFiles", resourceCulture);
            }
        }
        
        internal static string ErrorIntermodularModWithIncrementalAnalysis {
            get {
                return ResourceManager.GetString("ErrorIntermodularModWithIncrementalAnalysis", resourceCulture);
            }
        }
        
        internal static string ErrorMessageCannotObtainVCInstallDir {
            get {
                return ResourceManager.GetString("ErrorMessageCannotObtainVCInstallDir", resourceCulture);
            }
        }
        
        internal static string ErrorMessageDepGraphLoadError {
            get {
                return ResourceManager.GetString("ErrorMessageDepGraphLoadError", resourceCulture);
            }
        }
        
        internal static string ErrorMessageDepGraphSaveError {
            get {
                return ResourceManager.GetString("ErrorMessageDepGraphSaveError", resourceCulture);
            }
        }
        
        internal static string ErrorMessageIncorrectConfiguration {
            get {
                return ResourceManager.GetString("ErrorMessageIncorrectConfiguration", resourceCulture);
            }
        }
        
        internal static string ErrorMessageIncorrectConfigurationOrPlatform {
            get {
                return ResourceManager.GetString("ErrorMessageIncorrectConfigurationOrPlatform", resourceCulture);
            }
        }
        
        internal static string ErrorMessagePlatformOrConfigurationWereNotSpecifiedForIncrementalAnalysis {
            get {
                return ResourceManager.GetString("ErrorMessagePlatformOrConfigurationWereNotSpecifiedForIncrementalAnalysis", resourceCulture);
            }
        }
        
        internal static string ErrorMessageSourceFilesFiltersNotFound {
            get {
                return ResourceManager.GetString("ErrorMessageSourceFilesFiltersNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorMessageUnsupportedFileExtension {
            get {
                return ResourceManager.GetString("ErrorMessageUnsupportedFileExtension", resourceCulture);
            }
        }
        
        internal static string ErrorMessageVCInstallDirDoesNotExist {
            get {
                return ResourceManager.GetString("ErrorMessageVCInstallDirDoesNotExist", resourceCulture);
            }
        }
        
        internal static string ErrorParseJson {
            get {
                return ResourceManager.GetString("ErrorParseJson", resourceCulture);
            }
        }
        
        internal static string ErrorsReset {
            get {
                return ResourceManager.GetString("ErrorsReset", resourceCulture);
            }
        }
        
        internal static string ExecutionDlg_ExecutionDlg_Stop {
            get {
                return ResourceManager.GetString("ExecutionDlg_ExecutionDlg_Stop", resourceCulture);
            }
        }
        
        internal static string ExecutionDlg_MyClose_Close {
            get {
                return ResourceManager.GetString("ExecutionDlg_MyClose_Close", resourceCulture);
            }
        }
        
        internal static string ExportError {
            get {
                return ResourceManager.GetString("ExportError", resourceCulture);
            }
        }
        
        internal static string ExternalListNotFound {
            get {
                return ResourceManager.GetString("ExternalListNotFound", resourceCulture);
            }
        }
        
        internal static string FailedDeleteIntermediateFile {
            get {
                return ResourceManager.GetString("FailedDeleteIntermediateFile", resourceCulture);
            }
        }
        
        internal static string FailedToReadOrWriteFile {
            get {
                return ResourceManager.GetString("FailedToReadOrWriteFile", resourceCulture);
            }
        }
        
        internal static string FailedToWriteConfig {
            get {
                return ResourceManager.GetString("FailedToWriteConfig", resourceCulture);
            }
        }
        
        internal static string FeatureDeletion {
            get {
                return ResourceManager.GetString("FeatureDeletion", resourceCulture);
            }
        }
        
        internal static string FileAnalysisException {
            get {
                return ResourceManager.GetString("FileAnalysisException", resourceCulture);
            }
        }
        
        internal static string FIleDoesNotExist {
            get {
                return ResourceManager.GetString("FIleDoesNotExist", resourceCulture);
            }
        }
        
        internal static string FileMasksContainsDirs {
            get {
                return ResourceManager.GetString("FileMasksContainsDirs", resourceCulture);
            }
        }
        
        internal static string FileMasksContainsInvalidPathCharacters {
            get {
                return ResourceManager.GetString("FileMasksContainsInvalidPathCharacters", resourceCulture);
            }
        }
        
        internal static string FilterCodes {
            get {
                return ResourceManager.GetString("FilterCodes", resourceCulture);
            }
        }
        
        internal static string FilterCWE {
            get {
                return ResourceManager.GetString("FilterCWE", resourceCulture);
            }
        }
        
        internal static string FilteredEmptyTableMessage {
            get {
                return ResourceManager.GetString("FilteredEmptyTableMessage", resourceCulture);
            }
        }
        
        internal static string FilteredOutFiles {
            get {
                return ResourceManager.GetString("FilteredOutFiles", resourceCulture);
            }
        }
        
        internal static string FilterFiles {
            get {
                return ResourceManager.GetString("FilterFiles", resourceCulture);
            }
        }
        
        internal static string FilterMessages {
            get {
                return ResourceManager.GetString("FilterMessages", resourceCulture);
            }
        }
        
        internal static string FilterProjects {
            get {
                return ResourceManager.GetString("FilterProjects", resourceCulture);
            }
        }
        
        internal static string FilterSAST {
            get {
                return ResourceManager.GetString("FilterSAST", resourceCulture);
            }
        }
        
        internal static string FolderBrowserFullHTMLDescription {
            get {
                return ResourceManager.GetString("FolderBrowserFullHTMLDescription", resourceCulture);
            }
        }
        
        internal static string FolderViewModeUnavailable {
            get {
                return ResourceManager.GetString("FolderViewModeUnavailable", resourceCulture);
            }
        }
        
        internal static string FullTableBindedRowMistmatch {
            get {
                return ResourceManager.GetString("FullTableBindedRowMistmatch", resourceCulture);
            }
        }
        
        internal static string GettingSuppressionFilesForProjectErrorMessage {
            get {
                return ResourceManager.GetString("GettingSuppressionFilesForProjectErrorMessage", resourceCulture);
            }
        }
        
        internal static string HideAllConfirm {
            get {
                return ResourceManager.GetString("HideAllConfirm", resourceCulture);
            }
        }
        
        internal static string HideAllTypeErrors {
            get {
                return ResourceManager.GetString("HideAllTypeErrors", resourceCulture);
            }
        }
        
        internal static string HtmlFoot {
            get {
                return ResourceManager.GetString("HtmlFoot", resourceCulture);
            }
        }
        
        internal static string HtmlHead {
            get {
                return ResourceManager.GetString("HtmlHead", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap icoArrowLeft {
            get {
                object obj = ResourceManager.GetObject("icoArrowLeft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoArrowRight {
            get {
                object obj = ResourceManager.GetObject("icoArrowRight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoBestWarnings {
            get {
                object obj = ResourceManager.GetObject("icoBestWarnings", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoCheckCurrentFile {
            get {
                object obj = ResourceManager.GetObject("icoCheckCurrentFile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoCheckForUpdates {
            get {
                object obj = ResourceManager.GetObject("icoCheckForUpdates", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoCheckOpenFiles {
            get {
                object obj = ResourceManager.GetObject("icoCheckOpenFiles", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoCheckProject {
            get {
                object obj = ResourceManager.GetObject("icoCheckProject", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoCheckSelectedItems {
            get {
                object obj = ResourceManager.GetObject("icoCheckSelectedItems", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoCheckSolution {
            get {
                object obj = ResourceManager.GetObject("icoCheckSolution", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoKey {
            get {
                object obj = ResourceManager.GetObject("icoKey", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoLoadLog {
            get {
                object obj = ResourceManager.GetObject("icoLoadLog", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icon_clear {
            get {
                object obj = ResourceManager.GetObject("icon_clear", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_Copy {
            get {
                object obj = ResourceManager.GetObject("Icon_Copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_DontCHeckFiles {
            get {
                object obj = ResourceManager.GetObject("Icon_DontCHeckFiles", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_FalseAlarms {
            get {
                object obj = ResourceManager.GetObject("Icon_FalseAlarms", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_FalseAlarmsRemove {
            get {
                object obj = ResourceManager.GetObject("Icon_FalseAlarmsRemove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_gear {
            get {
                object obj = ResourceManager.GetObject("Icon_gear", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_hide {
            get {
                object obj = ResourceManager.GetObject("Icon_hide", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_Options {
            get {
                object obj = ResourceManager.GetObject("Icon_Options", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_search {
            get {
                object obj = ResourceManager.GetObject("Icon_search", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Icon_suppression {
            get {
                object obj = ResourceManager.GetObject("Icon_suppression", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoOutputWindow {
            get {
                object obj = ResourceManager.GetObject("icoOutputWindow", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoRetiredWizard {
            get {
                object obj = ResourceManager.GetObject("icoRetiredWizard", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoSaveCurrentLog {
            get {
                object obj = ResourceManager.GetObject("icoSaveCurrentLog", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoSaveHtmlLog {
            get {
                object obj = ResourceManager.GetObject("icoSaveHtmlLog", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoSaveLog {
            get {
                object obj = ResourceManager.GetObject("icoSaveLog", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoShowDocumentationHtml {
            get {
                object obj = ResourceManager.GetObject("icoShowDocumentationHtml", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoSourceFile {
            get {
                object obj = ResourceManager.GetObject("icoSourceFile", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoStatWizard {
            get {
                object obj = ResourceManager.GetObject("icoStatWizard", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoWatch {
            get {
                object obj = ResourceManager.GetObject("icoWatch", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoZoom {
            get {
                object obj = ResourceManager.GetObject("icoZoom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoZoomMinus {
            get {
                object obj = ResourceManager.GetObject("icoZoomMinus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap icoZoomPlus {
            get {
                object obj = ResourceManager.GetObject("icoZoomPlus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string IDNotFound {
            get {
                return ResourceManager.GetString("IDNotFound", resourceCulture);
            }
        }
        
        internal static string IfeoBackup1 {
            get {
                return ResourceManager.GetString("IfeoBackup1", resourceCulture);
            }
        }
        
        internal static string IfeoBackup2 {
            get {
                return ResourceManager.GetString("IfeoBackup2", resourceCulture);
            }
        }
        
        internal static string IfeoBackupRejectedFile {
            get {
                return ResourceManager.GetString("IfeoBackupRejectedFile", resourceCulture);
            }
        }
        
        internal static string IfeoBackupRejectedLine {
            get {
                return ResourceManager.GetString("IfeoBackupRejectedLine", resourceCulture);
            }
        }
        
        internal static string IfeoPrivileges {
            get {
                return ResourceManager.GetString("IfeoPrivileges", resourceCulture);
            }
        }
        
        internal static string IfeoRestoreFail {
            get {
                return ResourceManager.GetString("IfeoRestoreFail", resourceCulture);
            }
        }
        
        internal static string IfeoRestoreSuccess {
            get {
                return ResourceManager.GetString("IfeoRestoreSuccess", resourceCulture);
            }
        }
        
        internal static string IfeoUnprivileged {
            get {
                return ResourceManager.GetString("IfeoUnprivileged", resourceCulture);
            }
        }
        
        internal static string IncorrectCharacterInDirectory {
            get {
                return ResourceManager.GetString("IncorrectCharacterInDirectory", resourceCulture);
            }
        }
        
        internal static string IncorrectFilePathInMessage {
            get {
                return ResourceManager.GetString("IncorrectFilePathInMessage", resourceCulture);
            }
        }
        
        internal static string IncorrectFormat {
            get {
                return ResourceManager.GetString("IncorrectFormat", resourceCulture);
            }
        }
        
        internal static string IncorrectLog {
            get {
                return ResourceManager.GetString("IncorrectLog", resourceCulture);
            }
        }
        
        internal static string IncorrectParametersForCheckSolution {
            get {
                return ResourceManager.GetString("IncorrectParametersForCheckSolution", resourceCulture);
            }
        }
        
        internal static string IncorrectPathChars {
            get {
                return ResourceManager.GetString("IncorrectPathChars", resourceCulture);
            }
        }
        
        internal static string IncorrectRegistrationInfo {
            get {
                return ResourceManager.GetString("IncorrectRegistrationInfo", resourceCulture);
            }
        }
        
        internal static string IncorrectRemainingLicenseDaysMessage {
            get {
                return ResourceManager.GetString("IncorrectRemainingLicenseDaysMessage", resourceCulture);
            }
        }
        
        internal static string IncorrectSolution {
            get {
                return ResourceManager.GetString("IncorrectSolution", resourceCulture);
            }
        }
        
        internal static string IncrementalAnalysisForMulitTargetProjectsNotSupported {
            get {
                return ResourceManager.GetString("IncrementalAnalysisForMulitTargetProjectsNotSupported", resourceCulture);
            }
        }
        
        internal static string IncrementalAnalysisWasAbortedByTimeout {
            get {
                return ResourceManager.GetString("IncrementalAnalysisWasAbortedByTimeout", resourceCulture);
            }
        }
        
        internal static string IncrementalStarting {
            get {
                return ResourceManager.GetString("IncrementalStarting", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon Information {
            get {
                object obj = ResourceManager.GetObject("Information", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string InstallCorruptedState {
            get {
                return ResourceManager.GetString("InstallCorruptedState", resourceCulture);
            }
        }
        
        internal static string InstallX64Compiler {
            get {
                return ResourceManager.GetString("InstallX64Compiler", resourceCulture);
            }
        }
        
        internal static string IntegrationAlreadyPresent {
            get {
                return ResourceManager.GetString("IntegrationAlreadyPresent", resourceCulture);
            }
        }
        
        internal static string IntegrationNotFound {
            get {
                return ResourceManager.GetString("IntegrationNotFound", resourceCulture);
            }
        }
        
        internal static string IntelPlatformToolsetDetected {
            get {
                return ResourceManager.GetString("IntelPlatformToolsetDetected", resourceCulture);
            }
        }
        
        internal static string IntelProjectsPresent {
            get {
                return ResourceManager.GetString("IntelProjectsPresent", resourceCulture);
            }
        }
        
        internal static string InterfaceTrialRestriction {
            get {
                return ResourceManager.GetString("InterfaceTrialRestriction", resourceCulture);
            }
        }
        
        internal static string IntermodularAnalysisEnable {
            get {
                return ResourceManager.GetString("IntermodularAnalysisEnable", resourceCulture);
            }
        }
        
        internal static string IntermodularInformationStyle {
            get {
                return ResourceManager.GetString("IntermodularInformationStyle", resourceCulture);
            }
        }
        
        internal static string IntermodularStarted {
            get {
                return ResourceManager.GetString("IntermodularStarted", resourceCulture);
            }
        }
        
        internal static string InternalError {
            get {
                return ResourceManager.GetString("InternalError", resourceCulture);
            }
        }
        
        internal static string InvalidCharsInPath {
            get {
                return ResourceManager.GetString("InvalidCharsInPath", resourceCulture);
            }
        }
        
        internal static string InvalidConfigurationException {
            get {
                return ResourceManager.GetString("InvalidConfigurationException", resourceCulture);
            }
        }
        
        internal static string InvalidPathForFileWatcher {
            get {
                return ResourceManager.GetString("InvalidPathForFileWatcher", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon key {
            get {
                object obj = ResourceManager.GetObject("key", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string LabelSolStruct {
            get {
                return ResourceManager.GetString("LabelSolStruct", resourceCulture);
            }
        }
        
        internal static string LicenseExpired {
            get {
                return ResourceManager.GetString("LicenseExpired", resourceCulture);
            }
        }
        
        internal static string LicenseInfoNotFound {
            get {
                return ResourceManager.GetString("LicenseInfoNotFound", resourceCulture);
            }
        }
        
        internal static string LicenseNotChanged {
            get {
                return ResourceManager.GetString("LicenseNotChanged", resourceCulture);
            }
        }
        
        internal static string LogVersionIndependent {
            get {
                return ResourceManager.GetString("LogVersionIndependent", resourceCulture);
            }
        }
        
        internal static string MarkWithoutReview {
            get {
                return ResourceManager.GetString("MarkWithoutReview", resourceCulture);
            }
        }
        
        internal static string MaximumOpenedTabsMessage {
            get {
                return ResourceManager.GetString("MaximumOpenedTabsMessage", resourceCulture);
            }
        }
        
        internal static string MaxThread {
            get {
                return ResourceManager.GetString("MaxThread", resourceCulture);
            }
        }
        
        internal static string MaxThreadsNonEnterprise {
            get {
                return ResourceManager.GetString("MaxThreadsNonEnterprise", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap minimize {
            get {
                object obj = ResourceManager.GetObject("minimize", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string MultipleVersions {
            get {
                return ResourceManager.GetString("MultipleVersions", resourceCulture);
            }
        }
        
        internal static string MutexSyncSettingsUpdate {
            get {
                return ResourceManager.GetString("MutexSyncSettingsUpdate", resourceCulture);
            }
        }
        
        internal static string NeedForUpdate {
            get {
                return ResourceManager.GetString("NeedForUpdate", resourceCulture);
            }
        }
        
        internal static string NewMessagesInEVBENORWindow {
            get {
                return ResourceManager.GetString("NewMessagesInEVBENORWindow", resourceCulture);
            }
        }
        
        internal static string NewMessagesInEVBENORWindow_one {
            get {
                return ResourceManager.GetString("NewMessagesInEVBENORWindow_one", resourceCulture);
            }
        }
        
        internal static string NoCompilers {
            get {
                return ResourceManager.GetString("NoCompilers", resourceCulture);
            }
        }
        
        internal static string NoConnectionFound {
            get {
                return ResourceManager.GetString("NoConnectionFound", resourceCulture);
            }
        }
        
        internal static string NoDefaultMailClient {
            get {
                return ResourceManager.GetString("NoDefaultMailClient", resourceCulture);
            }
        }
        
        internal static string NoFilesOpenInIDE {
            get {
                return ResourceManager.GetString("NoFilesOpenInIDE", resourceCulture);
            }
        }
        
        internal static string NoMatchingFilesFound {
            get {
                return ResourceManager.GetString("NoMatchingFilesFound", resourceCulture);
            }
        }
        
        internal static string NoMessagesFound {
            get {
                return ResourceManager.GetString("NoMessagesFound", resourceCulture);
            }
        }
        
        internal static string NominalCaption {
            get {
                return ResourceManager.GetString("NominalCaption", resourceCulture);
            }
        }
        
        internal static string NoNeedForUpdate {
            get {
                return ResourceManager.GetString("NoNeedForUpdate", resourceCulture);
            }
        }
        
        internal static string NoProjectNameID {
            get {
                return ResourceManager.GetString("NoProjectNameID", resourceCulture);
            }
        }
        
        internal static string NoVersion {
            get {
                return ResourceManager.GetString("NoVersion", resourceCulture);
            }
        }
        
        internal static string NullFileName {
            get {
                return ResourceManager.GetString("NullFileName", resourceCulture);
            }
        }
        
        internal static string ObsoleteLog {
            get {
                return ResourceManager.GetString("ObsoleteLog", resourceCulture);
            }
        }
        
        internal static string OnlyRootedPathsAreSupported {
            get {
                return ResourceManager.GetString("OnlyRootedPathsAreSupported", resourceCulture);
            }
        }
        
        internal static string OpenCppSourceWarning {
            get {
                return ResourceManager.GetString("OpenCppSourceWarning", resourceCulture);
            }
        }
        
        internal static string OutputWindowCtrlS {
            get {
                return ResourceManager.GetString("OutputWindowCtrlS", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon Package {
            get {
                object obj = ResourceManager.GetObject("Package", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap pin {
            get {
                object obj = ResourceManager.GetObject("pin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap pin_down {
            get {
                object obj = ResourceManager.GetObject("pin_down", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PinButton {
            get {
                return ResourceManager.GetString("PinButton", resourceCulture);
            }
        }
        
        internal static string PipeEndpointNotFoundError {
            get {
                return ResourceManager.GetString("PipeEndpointNotFoundError", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap placeholder {
            get {
                object obj = ResourceManager.GetObject("placeholder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PlatformARMV4 {
            get {
                return ResourceManager.GetString("PlatformARMV4", resourceCulture);
            }
        }
        
        internal static string PlatformItanium {
            get {
                return ResourceManager.GetString("PlatformItanium", resourceCulture);
            }
        }
        
        internal static string PlatformNotSupported {
            get {
                return ResourceManager.GetString("PlatformNotSupported", resourceCulture);
            }
        }
        
        internal static string PlatformWin32 {
            get {
                return ResourceManager.GetString("PlatformWin32", resourceCulture);
            }
        }
        
        internal static string PlatformX64 {
            get {
                return ResourceManager.GetString("PlatformX64", resourceCulture);
            }
        }
        
        internal static string PlatformX86 {
            get {
                return ResourceManager.GetString("PlatformX86", resourceCulture);
            }
        }
        
        internal static string PlogConverterFail {
            get {
                return ResourceManager.GetString("PlogConverterFail", resourceCulture);
            }
        }
        
        internal static string PreprocessorIsNotSupported {
            get {
                return ResourceManager.GetString("PreprocessorIsNotSupported", resourceCulture);
            }
        }
        
        internal static string ProcessingEngineStartFailure {
            get {
                return ResourceManager.GetString("ProcessingEngineStartFailure", resourceCulture);
            }
        }
        
        internal static string ProcessTerminatedByTimeout {
            get {
                return ResourceManager.GetString("ProcessTerminatedByTimeout", resourceCulture);
            }
        }
        
        internal static string ProjectEvaluationError {
            get {
                return ResourceManager.GetString("ProjectEvaluationError", resourceCulture);
            }
        }
        
        internal static string ProjectItemChanged {
            get {
                return ResourceManager.GetString("ProjectItemChanged", resourceCulture);
            }
        }
        
        internal static string ProjectNotFound {
            get {
                return ResourceManager.GetString("ProjectNotFound", resourceCulture);
            }
        }
        
        internal static string ProjectNotSelected {
            get {
                return ResourceManager.GetString("ProjectNotSelected", resourceCulture);
            }
        }
        
        internal static string ProjectTypeNotSupported {
            get {
                return ResourceManager.GetString("ProjectTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string ProxyDetected {
            get {
                return ResourceManager.GetString("ProxyDetected", resourceCulture);
            }
        }
        
        internal static string EvbenorDownloadTrialUrl {
            get {
                return ResourceManager.GetString("EvbenorDownloadTrialUrl", resourceCulture);
            }
        }
        
        internal static string EVBENORLogFromUENotFound {
            get {
                return ResourceManager.GetString("EVBENORLogFromUENotFound", resourceCulture);
            }
        }
        
        internal static string EvbenorStudioAnalysisUEProjectsDocumentationUrl {
            get {
                return ResourceManager.GetString("EvbenorStudioAnalysisUEProjectsDocumentationUrl", resourceCulture);
            }
        }
        
        internal static string EVBENORStudioCppAnalyzerNotFound {
            get {
                return ResourceManager.GetString("EVBENORStudioCppAnalyzerNotFound", resourceCulture);
            }
        }
        
        internal static string EVBENORStudioMSBuildXML {
            get {
                return ResourceManager.GetString("EVBENORStudioMSBuildXML", resourceCulture);
            }
        }
        
        internal static string EVBENORStudioPluginNotSuppportAnalysisUEProjects {
            get {
                return ResourceManager.GetString("EVBENORStudioPluginNotSuppportAnalysisUEProjects", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap EvbenorTrayAnim_Orig {
            get {
                object obj = ResourceManager.GetObject("EvbenorTrayAnim_Orig", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string EVBENORTrayInProgress {
            get {
                return ResourceManager.GetString("EVBENORTrayInProgress", resourceCulture);
            }
        }
        
        internal static string EVBENORTrayMessage {
            get {
                return ResourceManager.GetString("EVBENORTrayMessage", resourceCulture);
            }
        }
        
        internal static string EVBENORTrayPauseAnalysis {
            get {
                return ResourceManager.GetString("EVBENORTrayPauseAnalysis", resourceCulture);
            }
        }
        
        internal static string EVBENORTrayResumeAnalysis {
            get {
                return ResourceManager.GetString("EVBENORTrayResumeAnalysis", resourceCulture);
            }
        }
        
        internal static string EVBENORTrayTooltip {
            get {
                return ResourceManager.GetString("EVBENORTrayTooltip", resourceCulture);
            }
        }
        
        internal static string ReadonlyFile {
            get {
                return ResourceManager.GetString("ReadonlyFile", resourceCulture);
            }
        }
        
        internal static string ReevaluationErrorMessage {
            get {
                return ResourceManager.GetString("ReevaluationErrorMessage", resourceCulture);
            }
        }
        
        internal static string ReevaluationErrorVerboseMessage {
            get {
                return ResourceManager.GetString("ReevaluationErrorVerboseMessage", resourceCulture);
            }
        }
        
        internal static string RelativeMarkerAbsent {
            get {
                return ResourceManager.GetString("RelativeMarkerAbsent", resourceCulture);
            }
        }
        
        internal static string RelativeMarkerAsSolutionIncorrect {
            get {
                return ResourceManager.GetString("RelativeMarkerAsSolutionIncorrect", resourceCulture);
            }
        }
        
        internal static string RelativeMarkerIncorrect {
            get {
                return ResourceManager.GetString("RelativeMarkerIncorrect", resourceCulture);
            }
        }
        
        internal static string RelativeMarkerPresent {
            get {
                return ResourceManager.GetString("RelativeMarkerPresent", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon renew {
            get {
                object obj = ResourceManager.GetObject("renew", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string RenewMarker {
            get {
                return ResourceManager.GetString("RenewMarker", resourceCulture);
            }
        }
        
        internal static string RequestHelpAdress {
            get {
                return ResourceManager.GetString("RequestHelpAdress", resourceCulture);
            }
        }
        
        internal static string Resume {
            get {
                return ResourceManager.GetString("Resume", resourceCulture);
            }
        }
        
        internal static string RetireAll {
            get {
                return ResourceManager.GetString("RetireAll", resourceCulture);
            }
        }
        
        internal static string RetireClean {
            get {
                return ResourceManager.GetString("RetireClean", resourceCulture);
            }
        }
        
        internal static string RetiredBaseMoreThanOneHandler {
            get {
                return ResourceManager.GetString("RetiredBaseMoreThanOneHandler", resourceCulture);
            }
        }
        
        internal static string RetiredProjectsRefreshing {
            get {
                return ResourceManager.GetString("RetiredProjectsRefreshing", resourceCulture);
            }
        }
        
        internal static string RetiredTooManySelected {
            get {
                return ResourceManager.GetString("RetiredTooManySelected", resourceCulture);
            }
        }
        
        internal static string RetiredUpdatingUI {
            get {
                return ResourceManager.GetString("RetiredUpdatingUI", resourceCulture);
            }
        }
        
        internal static string RetireFiltered {
            get {
                return ResourceManager.GetString("RetireFiltered", resourceCulture);
            }
        }
        
        internal static string RetireNoMessages {
            get {
                return ResourceManager.GetString("RetireNoMessages", resourceCulture);
            }
        }
        
        internal static string RetireNoProjectsSelected {
            get {
                return ResourceManager.GetString("RetireNoProjectsSelected", resourceCulture);
            }
        }
        
        internal static string RetireProgress {
            get {
                return ResourceManager.GetString("RetireProgress", resourceCulture);
            }
        }
        
        internal static string RetireProjectRemoving {
            get {
                return ResourceManager.GetString("RetireProjectRemoving", resourceCulture);
            }
        }
        
        internal static string RetireShowInOutput {
            get {
                return ResourceManager.GetString("RetireShowInOutput", resourceCulture);
            }
        }
        
        internal static string RetryOnFileMessage {
            get {
                return ResourceManager.GetString("RetryOnFileMessage", resourceCulture);
            }
        }
        
        internal static string RuleStorageNotFound_Directories {
            get {
                return ResourceManager.GetString("RuleStorageNotFound_Directories", resourceCulture);
            }
        }
        
        internal static string RunningCompilerFromIncrediBuild {
            get {
                return ResourceManager.GetString("RunningCompilerFromIncrediBuild", resourceCulture);
            }
        }
        
        internal static string SaveModifiedLog {
            get {
                return ResourceManager.GetString("SaveModifiedLog", resourceCulture);
            }
        }
        
        internal static string SaveModifiedLogIncremental {
            get {
                return ResourceManager.GetString("SaveModifiedLogIncremental", resourceCulture);
            }
        }
        
        internal static string SaveModifiedLogMSBuild {
            get {
                return ResourceManager.GetString("SaveModifiedLogMSBuild", resourceCulture);
            }
        }
        
        internal static string SearchCode {
            get {
                return ResourceManager.GetString("SearchCode", resourceCulture);
            }
        }
        
        internal static string SearchFile {
            get {
                return ResourceManager.GetString("SearchFile", resourceCulture);
            }
        }
        
        internal static string SearchMessage {
            get {
                return ResourceManager.GetString("SearchMessage", resourceCulture);
            }
        }
        
        internal static string SearchNothingFound {
            get {
                return ResourceManager.GetString("SearchNothingFound", resourceCulture);
            }
        }
        
        internal static string SelectMessagesToMark {
            get {
                return ResourceManager.GetString("SelectMessagesToMark", resourceCulture);
            }
        }
        
        internal static string SelectOneMessage {
            get {
                return ResourceManager.GetString("SelectOneMessage", resourceCulture);
            }
        }
        
        internal static string SettingsErrorWrite {
            get {
                return ResourceManager.GetString("SettingsErrorWrite", resourceCulture);
            }
        }
        
        internal static string SettingsFileNotFound {
            get {
                return ResourceManager.GetString("SettingsFileNotFound", resourceCulture);
            }
        }
        
        internal static string SettingsImportFailed {
            get {
                return ResourceManager.GetString("SettingsImportFailed", resourceCulture);
            }
        }
        
        internal static string SettingsLoadError {
            get {
                return ResourceManager.GetString("SettingsLoadError", resourceCulture);
            }
        }
        
        internal static string SettingsReadingError {
            get {
                return ResourceManager.GetString("SettingsReadingError", resourceCulture);
            }
        }
        
        internal static string SettingsReset {
            get {
                return ResourceManager.GetString("SettingsReset", resourceCulture);
            }
        }
        
        internal static string SettingsSaveFailed {
            get {
                return ResourceManager.GetString("SettingsSaveFailed", resourceCulture);
            }
        }
        
        internal static string SettingsUsingDefaultFile {
            get {
                return ResourceManager.GetString("SettingsUsingDefaultFile", resourceCulture);
            }
        }
        
        internal static string SolutionNotOpen {
            get {
                return ResourceManager.GetString("SolutionNotOpen", resourceCulture);
            }
        }
        
        internal static string SolutionUnderAnal {
            get {
                return ResourceManager.GetString("SolutionUnderAnal", resourceCulture);
            }
        }
        
        internal static string SomeAnalyzerWarningsCannotBeSuppressed {
            get {
                return ResourceManager.GetString("SomeAnalyzerWarningsCannotBeSuppressed", resourceCulture);
            }
        }
        
        internal static string SonarQubeScannerDirNotFound {
            get {
                return ResourceManager.GetString("SonarQubeScannerDirNotFound", resourceCulture);
            }
        }
        
        internal static string SourceTreeRootDisabled {
            get {
                return ResourceManager.GetString("SourceTreeRootDisabled", resourceCulture);
            }
        }
        
        internal static string SpecifyCorrectPaths {
            get {
                return ResourceManager.GetString("SpecifyCorrectPaths", resourceCulture);
            }
        }
        
        internal static string StatusBarAddFalseAlarm {
            get {
                return ResourceManager.GetString("StatusBarAddFalseAlarm", resourceCulture);
            }
        }
        
        internal static string StatusBarAddFalseAlarms {
            get {
                return ResourceManager.GetString("StatusBarAddFalseAlarms", resourceCulture);
            }
        }
        
        internal static string StatusBarAddSuppression {
            get {
                return ResourceManager.GetString("StatusBarAddSuppression", resourceCulture);
            }
        }
        
        internal static string StatusBarAddSuppressions {
            get {
                return ResourceManager.GetString("StatusBarAddSuppressions", resourceCulture);
            }
        }
        
        internal static string StatusBarDelFalseAlarm {
            get {
                return ResourceManager.GetString("StatusBarDelFalseAlarm", resourceCulture);
            }
        }
        
        internal static string StatusBarDelFalseAlarms {
            get {
                return ResourceManager.GetString("StatusBarDelFalseAlarms", resourceCulture);
            }
        }
        
        internal static string StatusBarDelSuppression {
            get {
                return ResourceManager.GetString("StatusBarDelSuppression", resourceCulture);
            }
        }
        
        internal static string StatusBarDelSuppressions {
            get {
                return ResourceManager.GetString("StatusBarDelSuppressions", resourceCulture);
            }
        }
        
        internal static string SuppressAllFinished {
            get {
                return ResourceManager.GetString("SuppressAllFinished", resourceCulture);
            }
        }
        
        internal static string SuppressAllFinishedStandalone {
            get {
                return ResourceManager.GetString("SuppressAllFinishedStandalone", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap SuppressAllTip {
            get {
                object obj = ResourceManager.GetObject("SuppressAllTip", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SuppressedMessagesEnableText {
            get {
                return ResourceManager.GetString("SuppressedMessagesEnableText", resourceCulture);
            }
        }
        
        internal static string SuppressedRowsAreNotSeparated {
            get {
                return ResourceManager.GetString("SuppressedRowsAreNotSeparated", resourceCulture);
            }
        }
        
        internal static string SuppressFileError {
            get {
                return ResourceManager.GetString("SuppressFileError", resourceCulture);
            }
        }
        
        internal static string SuppressFilesError {
            get {
                return ResourceManager.GetString("SuppressFilesError", resourceCulture);
            }
        }
        
        internal static string SuppressFileSingleOnlyAllowedPerProject {
            get {
                return ResourceManager.GetString("SuppressFileSingleOnlyAllowedPerProject", resourceCulture);
            }
        }
        
        internal static string SuppressFileSingleOnlyAllowedPerSolution {
            get {
                return ResourceManager.GetString("SuppressFileSingleOnlyAllowedPerSolution", resourceCulture);
            }
        }
        
        internal static string SuppressFileSolutionNotFound {
            get {
                return ResourceManager.GetString("SuppressFileSolutionNotFound", resourceCulture);
            }
        }
        
        internal static string SuppressFileSolutionNotFoundSelected {
            get {
                return ResourceManager.GetString("SuppressFileSolutionNotFoundSelected", resourceCulture);
            }
        }
        
        internal static string SuppressInfo {
            get {
                return ResourceManager.GetString("SuppressInfo", resourceCulture);
            }
        }
        
        internal static string SuppressMessagesConfirmation {
            get {
                return ResourceManager.GetString("SuppressMessagesConfirmation", resourceCulture);
            }
        }
        
        internal static string SuppressMessagesRemove {
            get {
                return ResourceManager.GetString("SuppressMessagesRemove", resourceCulture);
            }
        }
        
        internal static string SupressionOfFalsePositivesWarningsURL {
            get {
                return ResourceManager.GetString("SupressionOfFalsePositivesWarningsURL", resourceCulture);
            }
        }
        
        internal static string TableAlreadyInCache {
            get {
                return ResourceManager.GetString("TableAlreadyInCache", resourceCulture);
            }
        }
        
        internal static string TempFileCreationFail {
            get {
                return ResourceManager.GetString("TempFileCreationFail", resourceCulture);
            }
        }
        
        internal static string TimeoutRegistrationInfo {
            get {
                return ResourceManager.GetString("TimeoutRegistrationInfo", resourceCulture);
            }
        }
        
        internal static string TLogDirectoryPathDoesNotExist {
            get {
                return ResourceManager.GetString("TLogDirectoryPathDoesNotExist", resourceCulture);
            }
        }
        
        internal static string ToolTip_ErrorCode {
            get {
                return ResourceManager.GetString("ToolTip_ErrorCode", resourceCulture);
            }
        }
        
        internal static string ToolTip_FalseAlarm {
            get {
                return ResourceManager.GetString("ToolTip_FalseAlarm", resourceCulture);
            }
        }
        
        internal static string ToolTip_FavICon {
            get {
                return ResourceManager.GetString("ToolTip_FavICon", resourceCulture);
            }
        }
        
        internal static string ToolTip_FavICon_Rem {
            get {
                return ResourceManager.GetString("ToolTip_FavICon_Rem", resourceCulture);
            }
        }
        
        internal static string Tooltip_Renew {
            get {
                return ResourceManager.GetString("Tooltip_Renew", resourceCulture);
            }
        }
        
        internal static string TooManySelected {
            get {
                return ResourceManager.GetString("TooManySelected", resourceCulture);
            }
        }
        
        internal static string TracingLogLocked {
            get {
                return ResourceManager.GetString("TracingLogLocked", resourceCulture);
            }
        }
        
        internal static string TracingLogsTooMany {
            get {
                return ResourceManager.GetString("TracingLogsTooMany", resourceCulture);
            }
        }
        
        internal static string TrialExtensionRecieved {
            get {
                return ResourceManager.GetString("TrialExtensionRecieved", resourceCulture);
            }
        }
        
        internal static string TrialFieldsUnfilled {
            get {
                return ResourceManager.GetString("TrialFieldsUnfilled", resourceCulture);
            }
        }
        
        internal static string TrialLicense {
            get {
                return ResourceManager.GetString("TrialLicense", resourceCulture);
            }
        }
        
        internal static string TrialLineNumber {
            get {
                return ResourceManager.GetString("TrialLineNumber", resourceCulture);
            }
        }
        
        internal static string TrialMarker {
            get {
                return ResourceManager.GetString("TrialMarker", resourceCulture);
            }
        }
        
        internal static string TrialMessage {
            get {
                return ResourceManager.GetString("TrialMessage", resourceCulture);
            }
        }
        
        internal static string TrialNavigationFail {
            get {
                return ResourceManager.GetString("TrialNavigationFail", resourceCulture);
            }
        }
        
        internal static string TrialPointsSpent {
            get {
                return ResourceManager.GetString("TrialPointsSpent", resourceCulture);
            }
        }
        
        internal static string TrialResultsObfuscated {
            get {
                return ResourceManager.GetString("TrialResultsObfuscated", resourceCulture);
            }
        }
        
        internal static string TruncatedClipboard {
            get {
                return ResourceManager.GetString("TruncatedClipboard", resourceCulture);
            }
        }
        
        internal static string TruncatedLogFile {
            get {
                return ResourceManager.GetString("TruncatedLogFile", resourceCulture);
            }
        }
        
        internal static string UnableGetCompilerVersion {
            get {
                return ResourceManager.GetString("UnableGetCompilerVersion", resourceCulture);
            }
        }
        
        internal static string UnableToDeleteTMPUnparsedLog {
            get {
                return ResourceManager.GetString("UnableToDeleteTMPUnparsedLog", resourceCulture);
            }
        }
        
        internal static string UnableToDisableFails {
            get {
                return ResourceManager.GetString("UnableToDisableFails", resourceCulture);
            }
        }
        
        internal static string UnableToDisableGaCs {
            get {
                return ResourceManager.GetString("UnableToDisableGaCs", resourceCulture);
            }
        }
        
        internal static string UnableToLocateMessage {
            get {
                return ResourceManager.GetString("UnableToLocateMessage", resourceCulture);
            }
        }
        
        internal static string UnableToProcessSwitch {
            get {
                return ResourceManager.GetString("UnableToProcessSwitch", resourceCulture);
            }
        }
        
        internal static string UnableToRestoreFullPath {
            get {
                return ResourceManager.GetString("UnableToRestoreFullPath", resourceCulture);
            }
        }
        
        internal static string UnableToShowOptions {
            get {
                return ResourceManager.GetString("UnableToShowOptions", resourceCulture);
            }
        }
        
        internal static string UnableToWriteXML {
            get {
                return ResourceManager.GetString("UnableToWriteXML", resourceCulture);
            }
        }
        
        internal static string UNCPaths {
            get {
                return ResourceManager.GetString("UNCPaths", resourceCulture);
            }
        }
        
        internal static string UnhandledExceptionInAnotherAppDomain {
            get {
                return ResourceManager.GetString("UnhandledExceptionInAnotherAppDomain", resourceCulture);
            }
        }
        
        internal static string UnrealEngineAutoloadOptionEnableMessage {
            get {
                return ResourceManager.GetString("UnrealEngineAutoloadOptionEnableMessage", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap UnrealEngineAutoloadOptionEnableTip {
            get {
                object obj = ResourceManager.GetObject("UnrealEngineAutoloadOptionEnableTip", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string UnrealEngineRestrictionMessage {
            get {
                return ResourceManager.GetString("UnrealEngineRestrictionMessage", resourceCulture);
            }
        }
        
        internal static string UnrealEngineRestrictionMessageAutoload {
            get {
                return ResourceManager.GetString("UnrealEngineRestrictionMessageAutoload", resourceCulture);
            }
        }
        
        internal static string UnrealEngineSolutionSuppressFileNotFound {
            get {
                return ResourceManager.GetString("UnrealEngineSolutionSuppressFileNotFound", resourceCulture);
            }
        }
        
        internal static string UnsupportedCompilerVersion {
            get {
                return ResourceManager.GetString("UnsupportedCompilerVersion", resourceCulture);
            }
        }
        
        internal static string UnsupportedCompilerVersionOldVersions {
            get {
                return ResourceManager.GetString("UnsupportedCompilerVersionOldVersions", resourceCulture);
            }
        }
        
        internal static string UnsupportedLog {
            get {
                return ResourceManager.GetString("UnsupportedLog", resourceCulture);
            }
        }
        
        internal static string UpdaterFilename {
            get {
                return ResourceManager.GetString("UpdaterFilename", resourceCulture);
            }
        }
        
        internal static string UpgradeIncorrectWildcards {
            get {
                return ResourceManager.GetString("UpgradeIncorrectWildcards", resourceCulture);
            }
        }
        
        internal static string V003ErrorMessage {
            get {
                return ResourceManager.GetString("V003ErrorMessage", resourceCulture);
            }
        }
        
        internal static string V008ErrorMessage {
            get {
                return ResourceManager.GetString("V008ErrorMessage", resourceCulture);
            }
        }
        
        internal static string V009ErrorMessage {
            get {
                return ResourceManager.GetString("V009ErrorMessage", resourceCulture);
            }
        }
        
        internal static string V010ErrorMessage {
            get {
                return ResourceManager.GetString("V010ErrorMessage", resourceCulture);
            }
        }
        
        internal static string V013ErrorMessage {
            get {
                return ResourceManager.GetString("V013ErrorMessage", resourceCulture);
            }
        }
        
        internal static string VcVarsNotFoundMessage {
            get {
                return ResourceManager.GetString("VcVarsNotFoundMessage", resourceCulture);
            }
        }
        
        internal static string VersionIncompatible {
            get {
                return ResourceManager.GetString("VersionIncompatible", resourceCulture);
            }
        }
        
        internal static string VSCOMIsBusy {
            get {
                return ResourceManager.GetString("VSCOMIsBusy", resourceCulture);
            }
        }
        
        internal static string VSMacro_NOINHERIT {
            get {
                return ResourceManager.GetString("VSMacro_NOINHERIT", resourceCulture);
            }
        }
        
        internal static string WarningMessageAllFilesFilteredOut {
            get {
                return ResourceManager.GetString("WarningMessageAllFilesFilteredOut", resourceCulture);
            }
        }
        
        internal static string WarningMessageCacheWithoutRootPath {
            get {
                return ResourceManager.GetString("WarningMessageCacheWithoutRootPath", resourceCulture);
            }
        }
        
        internal static string WarningMessageSourceFilesCacheGenerationRequiered {
            get {
                return ResourceManager.GetString("WarningMessageSourceFilesCacheGenerationRequiered", resourceCulture);
            }
        }
        
        internal static string WildcardNotSupported {
            get {
                return ResourceManager.GetString("WildcardNotSupported", resourceCulture);
            }
        }
        
        internal static string WrapperConflictingFlag {
            get {
                return ResourceManager.GetString("WrapperConflictingFlag", resourceCulture);
            }
        }
        
        internal static string WrapperIncorrectCompiler {
            get {
                return ResourceManager.GetString("WrapperIncorrectCompiler", resourceCulture);
            }
        }
        
        internal static string WrapperUnsupportedCompiler {
            get {
                return ResourceManager.GetString("WrapperUnsupportedCompiler", resourceCulture);
            }
        }
        
        internal static string WriteModeNotSpecified {
            get {
                return ResourceManager.GetString("WriteModeNotSpecified", resourceCulture);
            }
        }
        
        internal static string WrongCppSourceItemType {
            get {
                return ResourceManager.GetString("WrongCppSourceItemType", resourceCulture);
            }
        }
        
        internal static string WrongFormatVersion {
            get {
                return ResourceManager.GetString("WrongFormatVersion", resourceCulture);
            }
        }
        
        internal static string WrongItemType {
            get {
                return ResourceManager.GetString("WrongItemType", resourceCulture);
            }
        }
    }
}
