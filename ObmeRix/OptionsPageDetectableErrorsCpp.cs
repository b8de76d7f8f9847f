/*
 * Defines the C and C++ page of the detectable-errors options as public bool properties that a
 * property grid shows and edits through their attributes. Category and AnalysisGroupCategory text
 * put each row under a numbered group, and Description gives its help text. The group switches
 * read and write SettingsManager.Instance.Settings directly. The fails switch is fixed at false
 * and only shows a message when assigned. Each diagnostic code property sends its code string to
 * CodeIsEnabled on read and to ChangeInErrors on write. The page keeps no state of its own, and
 * group switches and code properties never read or write each other.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        /// <summary>
        /// Count of diagnostics in the customer-specific group. These four constants are public, so
        /// code outside this page may read them; the shown code never uses them. Per-code
        /// properties added or removed on this page are not counted here, so keep each number in
        /// step with its group by hand.
        /// </summary>
        public const int CSNum = 23;
        /// <summary>
        /// Because these are public const, each number is copied into any code that reads it when
        /// that code is compiled. After a change here, a caller in another assembly keeps the old
        /// value until it is rebuilt.
        /// </summary>
        public const int MisraNum = 177;
        /// <summary>
        /// Like its neighbours, this is a bare literal. Nothing on the page adds the four counts or
        /// checks one against another, so 55 is not worked out from 177 or 23, and each must be
        /// edited on its own.
        /// </summary>
        public const int AutosarNum = 55;
        public const int OwaspNum = 45;

        /// <summary>
        /// Title of this page in the options dialog.
        /// </summary>
        protected override string GetPageName() => "Detectable Errors (C, C++)";

        /// <summary>
        /// Hidden from the property grid by Browsable(false), but still public, so code can still
        /// read and set it. Fails cannot be turned off as a group, so it has no setting behind it.
        /// </summary>
        [Description("Disable Fails")]
        [AnalysisGroupCategory("0. Fails")]
        [Browsable(false)]
        public bool DisableFailsAnalysis {
            // Always false, whatever was assigned before, so callers never see the fails group as
            // disabled.
            get {
                return false;
            }
            // The value is thrown away and only a message is shown, so every assignment is a no-op
            // for the setting. Assigning false also shows the message, since the value is never
            // looked at.
            set {
                Utility.InformationMessage(Resources.UnableToDisableFails);
            }
        }
        /// <summary>
        /// Each group switch below passes straight through to the shared settings singleton with no
        /// copy on this page. A change here is seen at once by everything else that reads
        /// SettingsManager.Instance.Settings. It does not touch the per-code properties, which keep
        /// their own state.
        /// </summary>
        [Description("Disable General Analysis (C++)")]
        [AnalysisGroupCategory("1. General Analysis")]
        public bool DisableGAAnalysis {
            // The value is fetched from the singleton on every read, with no copy kept on the
            // page. If other code changes Settings.DisableGAAnalysis, the page shows the new value
            // at its next read, with no refresh logic here.
            get {
                // Neither Instance nor Settings is checked for null, so the settings manager must
                // be set up before the grid first reads or writes this page. The same holds for
                // every group switch below.
                return SettingsManager.Instance.Settings.DisableGAAnalysis;
            }
            set {
                // The value is written even when it equals the current one, and, unlike the fails
                // switch, nothing is shown to the user. Choosing True in the grid stores true
                // here, which reads as the general group being disabled.
                SettingsManager.Instance.Settings.DisableGAAnalysis = value;
            }
        }
        /// <summary>
        /// No DisplayName attribute is given, so the grid labels this row with the property name,
        /// DisableOPAnalysis. The Description text appears in the grid's help pane when the row is
        /// selected.
        /// </summary>
        [Description("Disable Optimization")]
        [AnalysisGroupCategory("2. Optimization")]
        public bool DisableOPAnalysis {
            get {
                return SettingsManager.Instance.Settings.DisableOPAnalysis;
            }
            set {
                SettingsManager.Instance.Settings.DisableOPAnalysis = value;
            }
        }
        /// <summary>
        /// Of the seven groups that can be switched off, only this one and general analysis also
        /// have rows for single codes. For 64-bit, those are the 40 properties from V101 to V303
        /// further down.
        /// </summary>
        [Description("Disable 64-bit")]
        [AnalysisGroupCategory("3. 64-bit")]
        public bool Disable64BitAnalysis {
            get {
                return SettingsManager.Instance.Settings.Disable64BitAnalysis;
            }
            set {
                SettingsManager.Instance.Settings.Disable64BitAnalysis = value;
            }
        }
        /// <summary>
        /// CSNum above is the only other member tied to this group, and only by its name. No code
        /// on the page links the count to this switch: turning the group off leaves CSNum at 23,
        /// and the count sets no limit on the switch.
        /// </summary>
        [Description("Disable Customers' Specific")]
        [AnalysisGroupCategory("4. Customers' Specific")]
        public bool DisableCSAnalysis {
            get {
                return SettingsManager.Instance.Settings.DisableCSAnalysis;
            }
            set {
                SettingsManager.Instance.Settings.DisableCSAnalysis = value;
            }
        }
        /// <summary>
        /// MisraNum matches this switch by name only. The switch stores a single bool for the whole
        /// MISRA group, however many codes that count says the group holds.
        /// </summary>
        [Description("Disable MISRA")]
        [AnalysisGroupCategory("5. MISRA")]
        public bool DisableMISRAAnalysis {
            get {
                return SettingsManager.Instance.Settings.DisableMISRAAnalysis;
            }
            set {
                SettingsManager.Instance.Settings.DisableMISRAAnalysis = value;
            }
        }
        [Description("Disable AUTOSAR")]
        [AnalysisGroupCategory("6. AUTOSAR")]
        public bool DisableAUTOSARAnalysis {
            get {
                return SettingsManager.Instance.Settings.DisableAUTOSARAnalysis;
            }
            set {
                SettingsManager.Instance.Settings.DisableAUTOSARAnalysis = value;
            }
        }
        /// <summary>
        /// This is the last group, numbered 7. When the grid sorts categories by their text, a new
        /// group numbered "10." would not land after OWASP. It would sort ahead of "2.
        /// Optimization", because its first character, '1', comes before '2'.
        /// </summary>
        [Description("Disable OWASP")]
        [AnalysisGroupCategory("7. OWASP")]
        public bool DisableOWASPAnalysis {
            get {
                return SettingsManager.Instance.Settings.DisableOWASPAnalysis;
            }
            set {
                SettingsManager.Instance.Settings.DisableOWASPAnalysis = value;
            }
        }
        /// <summary>
        /// The per-code properties below all follow one pattern. The property name, the code string
        /// passed to CodeIsEnabled, and the code string passed to ChangeInErrors must be the same
        /// text, or the checkbox would show one diagnostic and switch another. The Category text
        /// must match an AnalysisGroupCategory string above exactly, including the number prefix,
        /// so the code lands under its group. Unlike the group switches, these read as "enabled":
        /// true means the code is on.
        /// </summary>
        [Category("0. Fails")]
        [Description("A code fragment from 'file' cannot be analyzed.")]
        public bool V001 {
            // Unlike the group switches, this state is not read from SettingsManager.
            // CodeIsEnabled decides it, and because it is called unqualified, it comes from this
            // class or its base OptionsPageDetectableErrors. The page keeps no field, so the row
            // shows whatever that call returns, not the last value assigned.
            get {
                return CodeIsEnabled("V001");
            }
            set {
                // Example: setting V001 to False calls ChangeInErrors("V001", false), while
                // DisableFailsAnalysis still reads false. Single fail codes can be switched even
                // though the fails group as a whole cannot.
                ChangeInErrors("V001", value);
            }
        }
        /// <summary>
        /// Neither this nor any other code property has a Browsable attribute, so each one is shown
        /// in the grid. DisableFailsAnalysis, by contrast, is hidden.
        /// </summary>
        [Category("0. Fails")]
        [Description("Some diagnostic messages may contain incorrect line number.")]
        public bool V002 {
            // Each read is a fresh call with the code text, and nothing is cached. If the grid
            // reads the row several times, CodeIsEnabled runs each time.
            get {
                return CodeIsEnabled("V002");
            }
            set {
                ChangeInErrors("V002", value);
            }
        }
        /// <summary>
        /// The trailing dots belong to the Description text itself and are shown in the help pane
        /// as written.
        /// </summary>
        [Category("0. Fails")]
        [Description("Unrecognized error found...")]
        public bool V003 {
            get {
                return CodeIsEnabled("V003");
            }
            set {
                ChangeInErrors("V003", value);
            }
        }
        [Category("0. Fails")]
        [Description("Diagnostics from the 64-bit rule set are not entirely accurate without the appropriate 64-bit compiler. Consider utilizing 64-bit compiler if possible.")]
        public bool V004 {
            get {
                return CodeIsEnabled("V004");
            }
            set {
                ChangeInErrors("V004", value);
            }
        }
        /// <summary>
        /// A code is in the fails group only because of its Category text. The grid groups rows by
        /// that string, not by the number in the code, so V005 would move to another group if its
        /// Category changed, even with the same name.
        /// </summary>
        [Category("0. Fails")]
        [Description("Cannot determine active configuration for project. Please check projects and solution configurations.")]
        public bool V005 {
            get {
                return CodeIsEnabled("V005");
            }
            set {
                ChangeInErrors("V005", value);
            }
        }
        [Category("0. Fails")]
        [Description("File cannot be processed. Analysis aborted by timeout.")]
        public bool V006 {
            get {
                return CodeIsEnabled("V006");
            }
            set {
                ChangeInErrors("V006", value);
            }
        }
        [Category("0. Fails")]
        [Description("Deprecated CLR switch was detected. Incorrect diagnostics are possible.")]
        public bool V007 {
            get {
                return CodeIsEnabled("V007");
            }
            set {
                ChangeInErrors("V007", value);
            }
        }
        [Category("0. Fails")]
        [Description("Unable to start the analysis on this file.")]
        public bool V008 {
            get {
                return CodeIsEnabled("V008");
            }
            set {
                ChangeInErrors("V008", value);
            }
        }
        /// <summary>
        /// Written on one line, but it compiles the same as its neighbours: a getter through
        /// CodeIsEnabled and a setter through ChangeInErrors, both with "V009".
        /// </summary>
        [Category("0. Fails")]
        [Description("To use free version of EVBENOR-Studio, source code files are required to start with a special comment.")]
        public bool V009 { get { return CodeIsEnabled("V009"); } set { ChangeInErrors("V009", value); } }
        [Category("0. Fails")]
        [Description("Analysis for the project type or platform toolsets is not supported in this tool. Use direct analyzer integration or compiler monitoring instead.")]
        public bool V010 {
            get {
                return CodeIsEnabled("V010");
            }
            set {
                ChangeInErrors("V010", value);
            }
        }
        [Category("0. Fails")]
        [Description("Presence of #line directives may cause some diagnostic messages to have incorrect file name and line number.")]
        public bool V011 {
            get {
                return CodeIsEnabled("V011");
            }
            set {
                ChangeInErrors("V011", value);
            }
        }
        [Category("0. Fails")]
        [Description("Some warnings could have been disabled.")]
        public bool V012 {
            get {
                return CodeIsEnabled("V012");
            }
            set {
                ChangeInErrors("V012", value);
            }
        }
        [Category("0. Fails")]
        [Description("Intermodular analysis may be incomplete, as it is not run on all source files.")]
        public bool V013 {
            get {
                return CodeIsEnabled("V013");
            }
            set {
                ChangeInErrors("V013", value);
            }
        }
        [Category("0. Fails")]
        [Description("The version of your suppress file is outdated. Appending new suppressed messages to it is not possible. Consider re-generating your suppress file to continue updating it.")]
        public bool V014 {
            get {
                return CodeIsEnabled("V014");
            }
            set {
                ChangeInErrors("V014", value);
            }
        }
        [Category("0. Fails")]
        [Description("All analyzer messages were filtered out or marked as false positive. Use filter buttons or 'Don't Check Files' settings to enable message display.")]
        public bool V015 {
            get {
                return CodeIsEnabled("V015");
            }
            set {
                ChangeInErrors("V015", value);
            }
        }
        [Category("0. Fails")]
        [Description("User annotation was not applied to a virtual function. To force the annotation, use the 'enable_on_virtual' flag.")]
        public bool V016 {
            get {
                return CodeIsEnabled("V016");
            }
            set {
                ChangeInErrors("V016", value);
            }
        }
        [Category("0. Fails")]
        [Description("The analyzer terminated abnormally due to lack of memory.")]
        public bool V017 {
            get {
                return CodeIsEnabled("V017");
            }
            set {
                ChangeInErrors("V017", value);
            }
        }
        /// <summary>
        /// 'V_HASH_ONLY' is only text in the Description; nothing on this page reads or sets that
        /// option.
        /// </summary>
        [Category("0. Fails")]
        [Description("False Alarm marks without hash codes were ignored because the 'V_HASH_ONLY' option is enabled.")]
        public bool V018 {
            get {
                return CodeIsEnabled("V018");
            }
            set {
                ChangeInErrors("V018", value);
            }
        }
        [Category("0. Fails")]
        [Description("Error occurred while working with the user annotation mechanism.")]
        public bool V019 {
            get {
                return CodeIsEnabled("V019");
            }
            set {
                ChangeInErrors("V019", value);
            }
        }
        [Category("0. Fails")]
        [Description("Analyzer was run with incorrect configuration.")]
        public bool V020 {
            get {
                return CodeIsEnabled("V020");
            }
            set {
                ChangeInErrors("V020", value);
            }
        }
        /// <summary>
        /// V021 is the last fails code. When the grid sorts rows in a category by name, a new V022
        /// placed anywhere in the class would still appear right after V021, as long as its
        /// Category is "0. Fails".
        /// </summary>
        [Category("0. Fails")]
        [Description("The 'Foo' function is too complex to analyze entirely. Analysis was stopped from this line until the end of the function.")]
        public bool V021 {
            get {
                return CodeIsEnabled("V021");
            }
            set {
                ChangeInErrors("V021", value);
            }
        }
        /// <summary>
        /// The 64-bit group is not one number range. It runs over V101 to V128, V201 to V207, V220
        /// and V221, and V301 to V303, all under the same "3. 64-bit" category.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Implicit assignment type conversion to memsize type.")]
        public bool V101 {
            // V101 starts the 64-bit rows. Sorted as text, the names come out as V101 to V128,
            // V201 to V207, V220, V221 and V301 to V303, the same order as written here. The
            // written order itself does not decide where a row appears in a sorted grid.
            get {
                return CodeIsEnabled("V101");
            }
            set {
                ChangeInErrors("V101", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Usage of non memsize type for pointer arithmetic.")]
        public bool V102 {
            get {
                return CodeIsEnabled("V102");
            }
            set {
                ChangeInErrors("V102", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion from memsize type to 32-bit type.")]
        public bool V103 {
            get {
                return CodeIsEnabled("V103");
            }
            set {
                ChangeInErrors("V103", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion to memsize type in an arithmetic expression.")]
        public bool V104 {
            get {
                return CodeIsEnabled("V104");
            }
            set {
                ChangeInErrors("V104", value);
            }
        }
        /// <summary>
        /// 'N' in this Description, like 'foo' and 'Foo' elsewhere, is literal text. Description
        /// arguments are fixed attribute values, and the page fills nothing into them.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("N operand of '?:' operation: implicit type conversion to memsize type.")]
        public bool V105 {
            get {
                return CodeIsEnabled("V105");
            }
            set {
                ChangeInErrors("V105", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion N argument of function 'foo' to memsize type.")]
        public bool V106 {
            get {
                return CodeIsEnabled("V106");
            }
            set {
                ChangeInErrors("V106", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion N argument of function 'foo' to 32-bit type.")]
        public bool V107 {
            get {
                return CodeIsEnabled("V107");
            }
            set {
                ChangeInErrors("V107", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Incorrect index type: 'foo[not a memsize-type]'. Use memsize type instead.")]
        public bool V108 {
            get {
                return CodeIsEnabled("V108");
            }
            set {
                ChangeInErrors("V108", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion of return value to memsize type.")]
        public bool V109 {
            get {
                return CodeIsEnabled("V109");
            }
            set {
                ChangeInErrors("V109", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion of return value from memsize type to 32-bit type.")]
        public bool V110 {
            get {
                return CodeIsEnabled("V110");
            }
            set {
                ChangeInErrors("V110", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Call of function 'foo' with variable number of arguments. N argument has memsize type.")]
        public bool V111 {
            get {
                return CodeIsEnabled("V111");
            }
            set {
                ChangeInErrors("V111", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Dangerous magic number N used.")]
        public bool V112 {
            get {
                return CodeIsEnabled("V112");
            }
            set {
                ChangeInErrors("V112", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit type conversion from memsize to double type or vice versa.")]
        public bool V113 {
            get {
                return CodeIsEnabled("V113");
            }
            set {
                ChangeInErrors("V113", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Dangerous explicit type pointer conversion.")]
        public bool V114 {
            get {
                return CodeIsEnabled("V114");
            }
            set {
                ChangeInErrors("V114", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Memsize type is used for throw.")]
        public bool V115 {
            get {
                return CodeIsEnabled("V115");
            }
            set {
                ChangeInErrors("V115", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Memsize type is used for catch.")]
        public bool V116 {
            get {
                return CodeIsEnabled("V116");
            }
            set {
                ChangeInErrors("V116", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Memsize type is used in the union.")]
        public bool V117 {
            get {
                return CodeIsEnabled("V117");
            }
            set {
                ChangeInErrors("V117", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("malloc() function accepts a dangerous expression in the capacity of an argument.")]
        public bool V118 {
            get {
                return CodeIsEnabled("V118");
            }
            set {
                ChangeInErrors("V118", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("More than one sizeof() operator is used in one expression.")]
        public bool V119 {
            get {
                return CodeIsEnabled("V119");
            }
            set {
                ChangeInErrors("V119", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Member operator[] of object 'foo' is declared with 32-bit type argument, but is called with memsize type argument.")]
        public bool V120 {
            get {
                return CodeIsEnabled("V120");
            }
            set {
                ChangeInErrors("V120", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Implicit conversion of the type of 'new' operator's argument to size_t type.")]
        public bool V121 {
            get {
                return CodeIsEnabled("V121");
            }
            set {
                ChangeInErrors("V121", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Memsize type is used in the struct/class.")]
        public bool V122 {
            get {
                return CodeIsEnabled("V122");
            }
            set {
                ChangeInErrors("V122", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Allocation of memory by the pattern '(X*)malloc(sizeof(Y))' where the sizes of X and Y types are not equal.")]
        public bool V123 {
            get {
                return CodeIsEnabled("V123");
            }
            set {
                ChangeInErrors("V123", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Function 'Foo' writes/reads 'N' bytes. The alignment rules and type sizes have been changed. Consider reviewing this value.")]
        public bool V124 {
            get {
                return CodeIsEnabled("V124");
            }
            set {
                ChangeInErrors("V124", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("It is not advised to declare type 'T' as 32-bit type.")]
        public bool V125 {
            get {
                return CodeIsEnabled("V125");
            }
            set {
                ChangeInErrors("V125", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Be advised that the size of the type 'long' varies between LLP64/LP64 data models.")]
        public bool V126 {
            get {
                return CodeIsEnabled("V126");
            }
            set {
                ChangeInErrors("V126", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("An overflow of the 32-bit variable is possible inside a long cycle which utilizes a memsize-type loop counter.")]
        public bool V127 {
            get {
                return CodeIsEnabled("V127");
            }
            set {
                ChangeInErrors("V127", value);
            }
        }
        /// <summary>
        /// This is the last code of the first 64-bit run. V129 to V200 have no properties, so none
        /// of those codes can be switched from this page.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("A variable of the memsize type is read from a stream. Consider verifying the compatibility of 32 and 64 bit versions of the application in the context of a stored data.")]
        public bool V128 {
            get {
                return CodeIsEnabled("V128");
            }
            set {
                ChangeInErrors("V128", value);
            }
        }
        /// <summary>
        /// The second 64-bit run holds seven codes, V201 to V207, under the same category as the
        /// first.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Explicit conversion from 32-bit integer type to memsize type.")]
        public bool V201 {
            get {
                return CodeIsEnabled("V201");
            }
            set {
                ChangeInErrors("V201", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Explicit conversion from memsize type to 32-bit integer type.")]
        public bool V202 {
            get {
                return CodeIsEnabled("V202");
            }
            set {
                ChangeInErrors("V202", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Explicit type conversion from memsize to double type or vice versa.")]
        public bool V203 {
            get {
                return CodeIsEnabled("V203");
            }
            set {
                ChangeInErrors("V203", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Explicit conversion from 32-bit integer type to pointer type.")]
        public bool V204 {
            get {
                return CodeIsEnabled("V204");
            }
            set {
                ChangeInErrors("V204", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Explicit conversion of pointer type to 32-bit integer type.")]
        public bool V205 {
            get {
                return CodeIsEnabled("V205");
            }
            set {
                ChangeInErrors("V205", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Explicit conversion from 'void *' to 'int *'.")]
        public bool V206 {
            get {
                return CodeIsEnabled("V206");
            }
            set {
                ChangeInErrors("V206", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("A 32-bit variable is utilized as a reference to a pointer. A write outside the bounds of this variable may occur.")]
        public bool V207 {
            get {
                return CodeIsEnabled("V207");
            }
            set {
                ChangeInErrors("V207", value);
            }
        }
        /// <summary>
        /// The numbering jumps after V207: V208 to V219 have no rows, and V220 and V221 stand as a
        /// pair.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Suspicious sequence of types castings: memsize -> 32-bit integer -> memsize.")]
        public bool V220 {
            get {
                return CodeIsEnabled("V220");
            }
            set {
                ChangeInErrors("V220", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Suspicious sequence of types castings: pointer -> memsize -> 32-bit integer.")]
        public bool V221 {
            get {
                return CodeIsEnabled("V221");
            }
            set {
                ChangeInErrors("V221", value);
            }
        }
        /// <summary>
        /// The third run is V301 to V303; no code between V222 and V300 has a property.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Unexpected function overloading behavior. See N argument of function 'foo' in derived class 'derived' and base class 'base'.")]
        public bool V301 {
            get {
                return CodeIsEnabled("V301");
            }
            set {
                ChangeInErrors("V301", value);
            }
        }
        [Category("3. 64-bit")]
        [Description("Member operator[] of 'foo' class has a 32-bit type argument. Use memsize-type here.")]
        public bool V302 {
            get {
                return CodeIsEnabled("V302");
            }
            set {
                ChangeInErrors("V302", value);
            }
        }
        /// <summary>
        /// This is the last 64-bit code. The count is 28 in the V1xx run, 7 from V201 to V207, 2
        /// for V220 and V221, and 3 from V301 here, giving 40 rows under "3. 64-bit".
        /// </summary>
        [Category("3. 64-bit")]
        [Description("The function is deprecated in the Win64 system. It is safer to use the 'foo' function.")]
        public bool V303 {
            get {
                return CodeIsEnabled("V303");
            }
            set {
                ChangeInErrors("V303", value);
            }
        }
        /// <summary>
        /// General analysis codes start at V501 and run on in steps of one up to V534. No
        /// optimization, customer-specific, MISRA, AUTOSAR or OWASP codes have per-code properties
        /// on this page; those groups only have their group switches.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Identical sub-expressions to the left and to the right of 'foo' operator.")]
        public bool V501 {
            // The reverse of the group-switch rule also holds: V501's getter and setter never read
            // DisableGAAnalysis. V501 can read true while the group reads disabled, and setting
            // V501 to True does not clear the group switch. Nothing on this page reconciles the
            // two.
            get {
                return CodeIsEnabled("V501");
            }
            set {
                ChangeInErrors("V501", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The '?:' operator may not work as expected. The '?:' operator has a lower priority than the 'foo' operator.")]
        public bool V502 {
            get {
                return CodeIsEnabled("V502");
            }
            set {
                ChangeInErrors("V502", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Nonsensical comparison: pointer < 0.")]
        public bool V503 {
            get {
                return CodeIsEnabled("V503");
            }
            set {
                ChangeInErrors("V503", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Semicolon ';' is probably missing after the 'return' keyword.")]
        public bool V504 {
            get {
                return CodeIsEnabled("V504");
            }
            set {
                ChangeInErrors("V504", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'alloca' function is used inside the loop. This can quickly overflow stack.")]
        public bool V505 {
            get {
                return CodeIsEnabled("V505");
            }
            set {
                ChangeInErrors("V505", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Pointer to local variable 'X' is stored outside the scope of this variable. Such a pointer will become invalid.")]
        public bool V506 {
            get {
                return CodeIsEnabled("V506");
            }
            set {
                ChangeInErrors("V506", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Pointer to local array 'X' is stored outside the scope of this array. Such a pointer will become invalid.")]
        public bool V507 {
            get {
                return CodeIsEnabled("V507");
            }
            set {
                ChangeInErrors("V507", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'new type(n)' pattern was detected. Probably meant: 'new type[n]'.")]
        public bool V508 {
            get {
                return CodeIsEnabled("V508");
            }
            set {
                ChangeInErrors("V508", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Exceptions raised inside noexcept functions must be wrapped in a try..catch block.")]
        public bool V509 {
            get {
                return CodeIsEnabled("V509");
            }
            set {
                ChangeInErrors("V509", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'Foo' function receives class-type variable as Nth actual argument. This is unexpected behavior.")]
        public bool V510 {
            get {
                return CodeIsEnabled("V510");
            }
            set {
                ChangeInErrors("V510", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The sizeof() operator returns pointer size instead of array size.")]
        public bool V511 {
            get {
                return CodeIsEnabled("V511");
            }
            set {
                ChangeInErrors("V511", value);
            }
        }
        /// <summary>
        /// Example of the round trip for a general code: choosing False for V512 calls
        /// ChangeInErrors("V512", false). At the grid's next read of the row, the getter asks
        /// CodeIsEnabled("V512"), and that answer, not the assigned false, is what the row shows.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Call of the 'Foo' function will lead to buffer overflow.")]
        public bool V512 {
            get {
                return CodeIsEnabled("V512");
            }
            set {
                ChangeInErrors("V512", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Use _beginthreadex/_endthreadex functions instead of CreateThread/ExitThread functions.")]
        public bool V513 {
            get {
                return CodeIsEnabled("V513");
            }
            set {
                ChangeInErrors("V513", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Potential logical error. Size of a pointer is divided by another value.")]
        public bool V514 {
            get {
                return CodeIsEnabled("V514");
            }
            set {
                ChangeInErrors("V514", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'delete' operator is applied to non-pointer.")]
        public bool V515 {
            get {
                return CodeIsEnabled("V515");
            }
            set {
                ChangeInErrors("V515", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Non-null function pointer is compared to null. Consider inspecting the expression.")]
        public bool V516 {
            get {
                return CodeIsEnabled("V516");
            }
            set {
                ChangeInErrors("V516", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Potential logical error. The 'if (A) {...} else if (A) {...}' pattern was detected.")]
        public bool V517 {
            get {
                return CodeIsEnabled("V517");
            }
            set {
                ChangeInErrors("V517", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'malloc' function allocates suspicious amount of memory calculated by 'strlen(expr)'. Perhaps the correct expression is strlen(expr) + 1.")]
        public bool V518 {
            get {
                return CodeIsEnabled("V518");
            }
            set {
                ChangeInErrors("V518", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'x' variable is assigned values twice successively. Perhaps this is a mistake.")]
        public bool V519 {
            get {
                return CodeIsEnabled("V519");
            }
            set {
                ChangeInErrors("V519", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Comma operator ',' in array index expression.")]
        public bool V520 {
            get {
                return CodeIsEnabled("V520");
            }
            set {
                ChangeInErrors("V520", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Expressions that use comma operator ',' are dangerous. Make sure the expression is correct.")]
        public bool V521 {
            get {
                return CodeIsEnabled("V521");
            }
            set {
                ChangeInErrors("V521", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Possible null pointer dereference.")]
        public bool V522 {
            get {
                return CodeIsEnabled("V522");
            }
            set {
                ChangeInErrors("V522", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'then' statement is equivalent to the 'else' statement.")]
        public bool V523 {
            get {
                return CodeIsEnabled("V523");
            }
            set {
                ChangeInErrors("V523", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("It is suspicious that the body of 'Foo_1' function is fully equivalent to the body of 'Foo_2' function.")]
        public bool V524 {
            get {
                return CodeIsEnabled("V524");
            }
            set {
                ChangeInErrors("V524", value);
            }
        }
        /// <summary>
        /// X, Y, Z and N1, N2, N3 are placeholders written into the text and are shown as they
        /// stand.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Code contains collection of similar blocks. Check items X, Y, Z, ... in lines N1, N2, N3, ...")]
        public bool V525 {
            get {
                return CodeIsEnabled("V525");
            }
            set {
                ChangeInErrors("V525", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'strcmp' function returns 0 if corresponding strings are equal. Consider inspecting the condition for mistakes.")]
        public bool V526 {
            get {
                return CodeIsEnabled("V526");
            }
            set {
                ChangeInErrors("V526", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The 'zero' value is assigned to pointer. Probably meant: *ptr = zero.")]
        public bool V527 {
            get {
                return CodeIsEnabled("V527");
            }
            set {
                ChangeInErrors("V527", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Pointer is compared with 'zero' value. Probably meant: *ptr != zero.")]
        public bool V528 {
            get {
                return CodeIsEnabled("V528");
            }
            set {
                ChangeInErrors("V528", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Suspicious semicolon ';' after 'if/for/while' operator.")]
        public bool V529 {
            get {
                return CodeIsEnabled("V529");
            }
            set {
                ChangeInErrors("V529", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Return value of 'Foo' function is required to be used.")]
        public bool V530 {
            get {
                return CodeIsEnabled("V530");
            }
            set {
                ChangeInErrors("V530", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("The sizeof() operator is multiplied by sizeof(). Consider inspecting the expression.")]
        public bool V531 {
            get {
                return CodeIsEnabled("V531");
            }
            set {
                ChangeInErrors("V531", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("Consider inspecting the statement of '*pointer++' pattern. Probably meant: '(*pointer)++'.")]
        public bool V532 {
            get {
                return CodeIsEnabled("V532");
            }
            set {
                ChangeInErrors("V532", value);
            }
        }
        [Category("1. General Analysis")]
        [Description("It is possible that a wrong variable is incremented inside the 'for' operator. Consider inspecting 'X'.")]
        public bool V533 {
            get {
                return CodeIsEnabled("V533");
            }
            set {
                ChangeInErrors("V533", value);
            }
        }
        /// <summary>
        /// V534 closes the general run. The page has 95 code properties: 21 fails, 40 for 64-bit
        /// and 34 general. When the grid sorts names as text, a four-digit code such as V1001 would
        /// sort before V101, because at the fourth character '0' comes before '1'. Such a code
        /// would not land after V534.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that a wrong variable is compared inside the 'for' operator. Consider inspecting 'X'.")]
        public bool V534 {
            get {
                return CodeIsEnabled("V534");
            }
            set {
                ChangeInErrors("V534", value);
            }
        }
    }
}
