/*
 * Exposes C and C++ analyzer diagnostics as boolean properties of a settings page, so a property
 * grid can show them as checkboxes grouped by the Category and AnalysisGroupCategory texts and
 * explained by Description. The group toggles read and write fields on
 * SettingsManager.Instance.Settings and keep no copy of their own, so every change lands on that
 * shared object at once. Each per-diagnostic property passes its code string to the inherited
 * CodeIsEnabled when read and to ChangeInErrors when written. The Fails group toggle is the
 * exception: it always reads false and only shows a message when set.
 */
using System.Linq;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        /// <summary>
        /// These are public compile-time constants, and C# copies a const value into every assembly
        /// that reads it at build time. After changing one of these numbers, any dependent assembly
        /// has to be rebuilt to see the new value.
        /// </summary>
        public const int CSNum = 17;
        public const int MisraNum = 122;
        public const int AutosarNum = 55;
        public const int OwaspNum = 38;
        /// <summary>
        /// Gives the page its title through the base class's override hook. The result is a fixed
        /// literal, so renaming the page means editing only this string.
        /// </summary>
        protected override string GetPageName()
        {
            return "Detectable Errors (C, C++)";
        }

        #region Analysis groups
        /// <summary>
        /// Browsable(false) hides this switch from the property grid's normal view. Its
        /// AnalysisGroupCategory text is still the same '0. Fails' string used as the Category of
        /// V001 through V015.
        /// </summary>
        [Description("Disable Fails")]
        [AnalysisGroupCategory("0. Fails")]
        [Browsable(false)]
        public bool DisableFailsAnalysis
        {
            // Returns false no matter what was assigned before, so the Fails group can never
            // appear disabled through this property.
            get { return false; }
            // The assigned value is ignored: nothing is written to the settings, the user only
            // gets an informational message, and the next get still returns false. Assigning true
            // and assigning false behave the same way.
            set { Utility.InformationMessage(Resources.UnableToDisableFails); }
        }

        /// <summary>
        /// These group toggles carry AnalysisGroupCategory rather than Category. A standard
        /// PropertyGrid lists a property that has no Category attribute under its default 'Misc'
        /// category, so placement depends on how the page handles this custom attribute.
        /// </summary>
        [Description("Disable General Analysis (C++)")]
        [AnalysisGroupCategory("1. General Analysis")]
        public bool DisableGAAnalysis
        {
            // Both accessors go through Instance and Settings on every call instead of holding a
            // reference. If the manager's Settings object is replaced, this property follows the
            // new object, and a change made elsewhere on that object shows up on the next read.
            get { return SettingsManager.Instance.Settings.DisableGAAnalysis; }
            set { SettingsManager.Instance.Settings.DisableGAAnalysis = value; }
        }

        /// <summary>
        /// The numeric prefix in each group label, here 2, makes the labels sort in the intended
        /// order when listed alphabetically. For example, '0. Fails' comes before '1. General
        /// Analysis', which comes before '2. Optimization'.
        /// </summary>
        [Description("Disable Optimisation")]
        [AnalysisGroupCategory("2. Optimization")]
        public bool DisableOPAnalysis
        {
            get { return SettingsManager.Instance.Settings.DisableOPAnalysis; }
            set { SettingsManager.Instance.Settings.DisableOPAnalysis = value; }
        }

        /// <summary>
        /// The label '3. 64-bit' is the same text as the Category of the V1xx, V2xx and V3xx
        /// properties below, so this toggle and those per-code switches share one label.
        /// </summary>
        [Description("Disable 64-bit")]
        [AnalysisGroupCategory("3. 64-bit")]
        public bool Disable64BitAnalysis
        {
            get { return SettingsManager.Instance.Settings.Disable64BitAnalysis; }
            set { SettingsManager.Instance.Settings.Disable64BitAnalysis = value; }
        }

        /// <summary>
        /// Passes the value straight to the shared settings: assigning true stores true on the
        /// singleton at once. There is no validation and no message, unlike the Fails toggle above.
        /// </summary>
        [Description("Disable Customers' Specific")]
        [AnalysisGroupCategory("4. Customers' Specific")]
        public bool DisableCSAnalysis
        {
            get { return SettingsManager.Instance.Settings.DisableCSAnalysis; }
            set { SettingsManager.Instance.Settings.DisableCSAnalysis = value; }
        }

        /// <summary>
        /// Each group toggle touches exactly one field on Settings, and the property name equals
        /// the field name (DisableMISRAAnalysis on both sides). A search for either name therefore
        /// finds both ends.
        /// </summary>
        [Description("Disable MISRA")]
        [AnalysisGroupCategory("5. MISRA")]
        public bool DisableMISRAAnalysis
        {
            get { return SettingsManager.Instance.Settings.DisableMISRAAnalysis; }
            set { SettingsManager.Instance.Settings.DisableMISRAAnalysis = value; }
        }

        /// <summary>
        /// Works the same way as the other settings-backed toggles: whatever the shared Settings
        /// object holds is what the grid shows for AUTOSAR.
        /// </summary>
        [Description("Disable AUTOSAR")]
        [AnalysisGroupCategory("6. AUTOSAR")]
        public bool DisableAUTOSARAnalysis
        {
            get { return SettingsManager.Instance.Settings.DisableAUTOSARAnalysis; }
            set { SettingsManager.Instance.Settings.DisableAUTOSARAnalysis = value; }
        }

        /// <summary>
        /// This is the last group toggle. Its label '7. OWASP' continues the 0 to 7 numbering, so a
        /// group added after it would take the prefix 8 to keep alphabetical order matching the
        /// intended order.
        /// </summary>
        [Description("Disable OWASP")]
        [AnalysisGroupCategory("7. OWASP")]
        public bool DisableOWASPAnalysis
        {
            get { return SettingsManager.Instance.Settings.DisableOWASPAnalysis; }
            set { SettingsManager.Instance.Settings.DisableOWASPAnalysis = value; }
        }
        #endregion

        #region V0 Fails
        /// <summary>
        /// Every per-diagnostic property has this shape: the code literal appears twice, once in
        /// the getter and once in the setter, and it equals the property name. If the two literals
        /// differed, ticking the box would change one code while the box kept showing the state of
        /// another.
        /// </summary>
        [Category("0. Fails")]
        [Description("A code fragment from 'file' cannot be analyzed.")]
        public bool V001 { get { return CodeIsEnabled("V001"); } set { ChangeInErrors("V001", value); } }

        /// <summary>
        /// The Description text is what the grid shows for the selected row. Rewording it does not
        /// change the code string passed to CodeIsEnabled or ChangeInErrors.
        /// </summary>
        [Category("0. Fails")]
        [Description("Some diagnostic messages may contain incorrect line number.")]
        public bool V002 { get { return CodeIsEnabled("V002"); } set { ChangeInErrors("V002", value); } }

        [Category("0. Fails")]
        [Description("Unrecognized error found...")]
        public bool V003 { get { return CodeIsEnabled("V003"); } set { ChangeInErrors("V003", value); } }

        [Category("0. Fails")]
        [Description("Diagnostics from the 64-bit rule set are not entirely accurate without the appropriate 64-bit compiler. Consider utilizing 64-bit compiler if possible.")]
        public bool V004 { get { return CodeIsEnabled("V004"); } set { ChangeInErrors("V004", value); } }

        [Category("0. Fails")]
        [Description("Cannot determine active configuration for project. Please check projects and solution configurations.")]
        public bool V005 { get { return CodeIsEnabled("V005"); } set { ChangeInErrors("V005", value); } }

        [Category("0. Fails")]
        [Description("File cannot be processed. Analysis aborted by timeout.")]
        public bool V006 { get { return CodeIsEnabled("V006"); } set { ChangeInErrors("V006", value); } }

        [Category("0. Fails")]
        [Description("Deprecated CLR switch was detected. Incorrect diagnostics are possible.")]
        public bool V007 { get { return CodeIsEnabled("V007"); } set { ChangeInErrors("V007", value); } }

        [Category("0. Fails")]
        [Description("Unable to start the analysis on this file.")]
        public bool V008 { get { return CodeIsEnabled("V008"); } set { ChangeInErrors("V008", value); } }

        [Category("0. Fails")]
        [Description("To use free version of EVBENOR-Studio, source code files are required to start with a special comment.")]
        public bool V009 { get { return CodeIsEnabled("V009"); } set { ChangeInErrors("V009", value); } }

        /// <summary>
        /// Long descriptions like this one are single literals. A property grid wraps them in its
        /// description pane, so they need no manual line breaks.
        /// </summary>
        [Category("0. Fails")]
        [Description("Analysis of 'Makefile/Utility' type projects is not supported in this tool. Use direct analyzer integration or compiler monitoring instead.")]
        public bool V010 { get { return CodeIsEnabled("V010"); } set { ChangeInErrors("V010", value); } }

        [Category("0. Fails")]
        [Description("Presence of #line directives may cause some diagnostic messages to have incorrect file name and line number.")]
        public bool V011 { get { return CodeIsEnabled("V011"); } set { ChangeInErrors("V011", value); } }

        [Category("0. Fails")]
        [Description("Some warnings could have been disabled.")]
        public bool V012 { get { return CodeIsEnabled("V012"); } set { ChangeInErrors("V012", value); } }

        [Category("0. Fails")]
        [Description("Intermodular analysis may be incomplete, as it is not run on all source files.")]
        public bool V013 { get { return CodeIsEnabled("V013"); } set { ChangeInErrors("V013", value); } }

        [Category("0. Fails")]
        [Description("The version of your suppress file is outdated. Appending new suppressed messages to it is not possible. Consider re-generating your suppress file to continue updating it.")]
        public bool V014 { get { return CodeIsEnabled("V014"); } set { ChangeInErrors("V014", value); } }

        /// <summary>
        /// This ends the Fails group. The region covers V001 through V015 with no gaps, so a new
        /// fail code would follow V015 under the same '0. Fails' category.
        /// </summary>
        [Category("0. Fails")]
        [Description("All analyzer messages were filtered out or marked as false positive. Use filter buttons or 'Don't Check Files' settings to enable message display.")]
        public bool V015 { get { return CodeIsEnabled("V015"); } set { ChangeInErrors("V015", value); } }
        #endregion

        #region V1 64-bit
        /// <summary>
        /// This region also holds the V2xx and V3xx properties, all with the Category '3. 64-bit'.
        /// So the category decides where a row is listed, not the region or the first digit of the
        /// code.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Implicit assignment type conversion to memsize type.")]
        public bool V101 { get { return CodeIsEnabled("V101"); } set { ChangeInErrors("V101", value); } }

        [Category("3. 64-bit")]
        [Description("Usage of non memsize type for pointer arithmetic.")]
        public bool V102 { get { return CodeIsEnabled("V102"); } set { ChangeInErrors("V102", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion from memsize type to 32-bit type.")]
        public bool V103 { get { return CodeIsEnabled("V103"); } set { ChangeInErrors("V103", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion to memsize type in an arithmetic expression.")]
        public bool V104 { get { return CodeIsEnabled("V104"); } set { ChangeInErrors("V104", value); } }

        /// <summary>
        /// Description strings are plain literals, so placeholders such as N and 'foo' appear
        /// exactly as written and are never filled in.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("N operand of '?:' operation: implicit type conversion to memsize type.")]
        public bool V105 { get { return CodeIsEnabled("V105"); } set { ChangeInErrors("V105", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion N argument of function 'foo' to memsize type.")]
        public bool V106 { get { return CodeIsEnabled("V106"); } set { ChangeInErrors("V106", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion N argument of function 'foo' to 32-bit type.")]
        public bool V107 { get { return CodeIsEnabled("V107"); } set { ChangeInErrors("V107", value); } }

        [Category("3. 64-bit")]
        [Description("Incorrect index type: 'foo[not a memsize-type]'. Use memsize type instead.")]
        public bool V108 { get { return CodeIsEnabled("V108"); } set { ChangeInErrors("V108", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion of return value to memsize type.")]
        public bool V109 { get { return CodeIsEnabled("V109"); } set { ChangeInErrors("V109", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion of return value from memsize type to 32-bit type.")]
        public bool V110 { get { return CodeIsEnabled("V110"); } set { ChangeInErrors("V110", value); } }

        [Category("3. 64-bit")]
        [Description("Call of function 'foo' with variable number of arguments. N argument has memsize type.")]
        public bool V111 { get { return CodeIsEnabled("V111"); } set { ChangeInErrors("V111", value); } }

        [Category("3. 64-bit")]
        [Description("Dangerous magic number N used.")]
        public bool V112 { get { return CodeIsEnabled("V112"); } set { ChangeInErrors("V112", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit type conversion from memsize to double type or vice versa.")]
        public bool V113 { get { return CodeIsEnabled("V113"); } set { ChangeInErrors("V113", value); } }

        [Category("3. 64-bit")]
        [Description("Dangerous explicit type pointer conversion.")]
        public bool V114 { get { return CodeIsEnabled("V114"); } set { ChangeInErrors("V114", value); } }

        [Category("3. 64-bit")]
        [Description("Memsize type is used for throw.")]
        public bool V115 { get { return CodeIsEnabled("V115"); } set { ChangeInErrors("V115", value); } }

        [Category("3. 64-bit")]
        [Description("Memsize type is used for catch.")]
        public bool V116 { get { return CodeIsEnabled("V116"); } set { ChangeInErrors("V116", value); } }

        [Category("3. 64-bit")]
        [Description("Memsize type is used in the union.")]
        public bool V117 { get { return CodeIsEnabled("V117"); } set { ChangeInErrors("V117", value); } }

        /// <summary>
        /// The parentheses and single quotes inside this literal need no escaping. In a regular C#
        /// string only double quotes and backslashes would.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("malloc() function accepts a dangerous expression in the capacity of an argument.")]
        public bool V118 { get { return CodeIsEnabled("V118"); } set { ChangeInErrors("V118", value); } }

        [Category("3. 64-bit")]
        [Description("More than one sizeof() operator is used in one expression.")]
        public bool V119 { get { return CodeIsEnabled("V119"); } set { ChangeInErrors("V119", value); } }

        [Category("3. 64-bit")]
        [Description("Member operator[] of object 'foo' is declared with 32-bit type argument, but is called with memsize type argument.")]
        public bool V120 { get { return CodeIsEnabled("V120"); } set { ChangeInErrors("V120", value); } }

        [Category("3. 64-bit")]
        [Description("Implicit conversion of the type of 'new' operator's argument to size_t type.")]
        public bool V121 { get { return CodeIsEnabled("V121"); } set { ChangeInErrors("V121", value); } }

        [Category("3. 64-bit")]
        [Description("Memsize type is used in the struct/class.")]
        public bool V122 { get { return CodeIsEnabled("V122"); } set { ChangeInErrors("V122", value); } }

        [Category("3. 64-bit")]
        [Description("Allocation of memory by the pattern '(X*)malloc(sizeof(Y))' where the sizes of X and Y types are not equal.")]
        public bool V123 { get { return CodeIsEnabled("V123"); } set { ChangeInErrors("V123", value); } }

        [Category("3. 64-bit")]
        [Description("Function 'Foo' writes/reads 'N' bytes. The alignment rules and type sizes have been changed. Consider reviewing this value.")]
        public bool V124 { get { return CodeIsEnabled("V124"); } set { ChangeInErrors("V124", value); } }

        [Category("3. 64-bit")]
        [Description("It is not advised to declare type 'T' as 32-bit type.")]
        public bool V125 { get { return CodeIsEnabled("V125"); } set { ChangeInErrors("V125", value); } }

        [Category("3. 64-bit")]
        [Description("Be advised that the size of the type 'long' varies between LLP64/LP64 data models.")]
        public bool V126 { get { return CodeIsEnabled("V126"); } set { ChangeInErrors("V126", value); } }

        [Category("3. 64-bit")]
        [Description("An overflow of the 32-bit variable is possible inside a long cycle which utilizes a memsize-type loop counter.")]
        public bool V127 { get { return CodeIsEnabled("V127"); } set { ChangeInErrors("V127", value); } }

        [Category("3. 64-bit")]
        [Description("A variable of the memsize type is read from a stream. Consider verifying the compatibility of 32 and 64 bit versions of the application in the context of a stored data.")]
        public bool V128 { get { return CodeIsEnabled("V128"); } set { ChangeInErrors("V128", value); } }        

        /// <summary>
        /// The numbers jump from V128 to V201, from V207 to V220 and from V221 to V301. Nothing in
        /// these properties needs consecutive codes; each property simply carries the code its
        /// literal names.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Explicit conversion from 32-bit integer type to memsize type.")]
        public bool V201 { get { return CodeIsEnabled("V201"); } set { ChangeInErrors("V201", value); } }

        [Category("3. 64-bit")]
        [Description("Explicit conversion from memsize type to 32-bit integer type.")]
        public bool V202 { get { return CodeIsEnabled("V202"); } set { ChangeInErrors("V202", value); } }

        [Category("3. 64-bit")]
        [Description("Explicit type conversion from memsize to double type or vice versa.")]
        public bool V203 { get { return CodeIsEnabled("V203"); } set { ChangeInErrors("V203", value); } }

        [Category("3. 64-bit")]
        [Description("Explicit conversion from 32-bit integer type to pointer type.")]
        public bool V204 { get { return CodeIsEnabled("V204"); } set { ChangeInErrors("V204", value); } }

        [Category("3. 64-bit")]
        [Description("Explicit conversion of pointer type to 32-bit integer type.")]
        public bool V205 { get { return CodeIsEnabled("V205"); } set { ChangeInErrors("V205", value); } }

        [Category("3. 64-bit")]
        [Description("Explicit conversion from 'void *' to 'int *'.")]
        public bool V206 { get { return CodeIsEnabled("V206"); } set { ChangeInErrors("V206", value); } }

        [Category("3. 64-bit")]
        [Description("A 32-bit variable is utilized as a reference to a pointer. A write outside the bounds of this variable may occur.")]
        public bool V207 { get { return CodeIsEnabled("V207"); } set { ChangeInErrors("V207", value); } }

        /// <summary>
        /// The setter passes only its own literal, V220 here, to ChangeInErrors, as V221 below does
        /// with its own code.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Suspicious sequence of types castings: memsize -> 32-bit integer -> memsize.")]
        public bool V220 { get { return CodeIsEnabled("V220"); } set { ChangeInErrors("V220", value); } }

        [Category("3. 64-bit")]
        [Description("Suspicious sequence of types castings: pointer -> memsize -> 32-bit integer.")]
        public bool V221 { get { return CodeIsEnabled("V221"); } set { ChangeInErrors("V221", value); } }


        /// <summary>
        /// V301 through V303 keep the '3. 64-bit' category even though their numbers start with 3.
        /// They are therefore listed with the V1xx and V2xx rows, not in a group of their own.
        /// </summary>
        [Category("3. 64-bit")]
        [Description("Unexpected function overloading behavior. See N argument of function 'foo' in derived class 'derived' and base class 'base'.")]
        public bool V301 { get { return CodeIsEnabled("V301"); } set { ChangeInErrors("V301", value); } }

        [Category("3. 64-bit")]
        [Description("Member operator[] of 'foo' class has a 32-bit type argument. Use memsize-type here.")]
        public bool V302 { get { return CodeIsEnabled("V302"); } set { ChangeInErrors("V302", value); } }

        [Category("3. 64-bit")]
        [Description("The function is deprecated in the Win64 system. It is safer to use the 'foo' function.")]
        public bool V303 { get { return CodeIsEnabled("V303"); } set { ChangeInErrors("V303", value); } }
        #endregion

        #region V5 Common Analysis
        /// <summary>
        /// General Analysis codes start at V501. Their Category text equals the
        /// AnalysisGroupCategory of DisableGAAnalysis, whose name uses GA instead of the full
        /// label, so searching for the label text finds these rows and that toggle together.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Identical sub-expressions to the left and to the right of 'foo' operator.")]
        public bool V501 { get { return CodeIsEnabled("V501"); } set { ChangeInErrors("V501", value); } }

        [Category("1. General Analysis")]
        [Description("The '?:' operator may not work as expected. The '?:' operator has a lower priority than the 'foo' operator.")]
        public bool V502 { get { return CodeIsEnabled("V502"); } set { ChangeInErrors("V502", value); } }

        [Category("1. General Analysis")]
        [Description("Nonsensical comparison: pointer < 0.")]
        public bool V503 { get { return CodeIsEnabled("V503"); } set { ChangeInErrors("V503", value); } }

        [Category("1. General Analysis")]
        [Description("Semicolon ';' is probably missing after the 'return' keyword.")]
        public bool V504 { get { return CodeIsEnabled("V504"); } set { ChangeInErrors("V504", value); } }

        [Category("1. General Analysis")]
        [Description("The 'alloca' function is used inside the loop. This can quickly overflow stack.")]
        public bool V505 { get { return CodeIsEnabled("V505"); } set { ChangeInErrors("V505", value); } }

        [Category("1. General Analysis")]
        [Description("Pointer to local variable 'X' is stored outside the scope of this variable. Such a pointer will become invalid.")]
        public bool V506 { get { return CodeIsEnabled("V506"); } set { ChangeInErrors("V506", value); } }

        [Category("1. General Analysis")]
        [Description("Pointer to local array 'X' is stored outside the scope of this array. Such a pointer will become invalid.")]
        public bool V507 { get { return CodeIsEnabled("V507"); } set { ChangeInErrors("V507", value); } }

        [Category("1. General Analysis")]
        [Description("The 'new type(n)' pattern was detected. Probably meant: 'new type[n]'.")]
        public bool V508 { get { return CodeIsEnabled("V508"); } set { ChangeInErrors("V508", value); } }

        [Category("1. General Analysis")]
        [Description("Exceptions raised inside noexcept functions must be wrapped in a try..catch block.")]
        public bool V509 { get { return CodeIsEnabled("V509"); } set { ChangeInErrors("V509", value); } }

        [Category("1. General Analysis")]
        [Description("The 'Foo' function receives class-type variable as 'N'th actual argument. This is unexpected behavior.")]
        public bool V510 { get { return CodeIsEnabled("V510"); } set { ChangeInErrors("V510", value); } }

        [Category("1. General Analysis")]
        [Description("The sizeof() operator returns pointer size instead of array size.")]
        public bool V511 { get { return CodeIsEnabled("V511"); } set { ChangeInErrors("V511", value); } }

        [Category("1. General Analysis")]
        [Description("Call of the 'Foo' function will lead to buffer overflow.")]
        public bool V512 { get { return CodeIsEnabled("V512"); } set { ChangeInErrors("V512", value); } }

        [Category("1. General Analysis")]
        [Description("Use _beginthreadex/_endthreadex functions instead of CreateThread/ExitThread functions.")]
        public bool V513 { get { return CodeIsEnabled("V513"); } set { ChangeInErrors("V513", value); } }

        [Category("1. General Analysis")]
        [Description("Potential logical error. Size of a pointer is divided by another value.")]
        public bool V514 { get { return CodeIsEnabled("V514"); } set { ChangeInErrors("V514", value); } }

        [Category("1. General Analysis")]
        [Description("The 'delete' operator is applied to non-pointer.")]
        public bool V515 { get { return CodeIsEnabled("V515"); } set { ChangeInErrors("V515", value); } }

        [Category("1. General Analysis")]
        [Description("Non-null function pointer is compared to null. Consider inspecting the expression.")]
        public bool V516 { get { return CodeIsEnabled("V516"); } set { ChangeInErrors("V516", value); } }

        [Category("1. General Analysis")]
        [Description("Potential logical error. The 'if (A) {...} else if (A) {...}' pattern was detected.")]
        public bool V517 { get { return CodeIsEnabled("V517"); } set { ChangeInErrors("V517", value); } }

        [Category("1. General Analysis")]
        [Description("The 'malloc' function allocates suspicious amount of memory calculated by 'strlen(expr)'. Perhaps the correct expression is strlen(expr) + 1.")]
        public bool V518 { get { return CodeIsEnabled("V518"); } set { ChangeInErrors("V518", value); } }

        [Category("1. General Analysis")]
        [Description("The 'x' variable is assigned values twice successively. Perhaps this is a mistake.")]
        public bool V519 { get { return CodeIsEnabled("V519"); } set { ChangeInErrors("V519", value); } }

        [Category("1. General Analysis")]
        [Description("Comma operator ',' in array index expression.")]
        public bool V520 { get { return CodeIsEnabled("V520"); } set { ChangeInErrors("V520", value); } }

        [Category("1. General Analysis")]
        [Description("Expressions that use comma operator ',' are dangerous. Make sure the expression is correct.")]
        public bool V521 { get { return CodeIsEnabled("V521"); } set { ChangeInErrors("V521", value); } }

        /// <summary>
        /// This follows the same accessor pattern. Reading calls CodeIsEnabled("V522") every time,
        /// so the checkbox shows the current result rather than a value cached on the page.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possible null pointer dereference.")]
        public bool V522 { get { return CodeIsEnabled("V522"); } set { ChangeInErrors("V522", value); } }

        [Category("1. General Analysis")]
        [Description("The 'then' statement is equivalent to the 'else' statement.")]
        public bool V523 { get { return CodeIsEnabled("V523"); } set { ChangeInErrors("V523", value); } }

        [Category("1. General Analysis")]
        [Description("It is suspicious that the body of 'Foo_1' function is fully equivalent to the body of 'Foo_2' function.")]
        public bool V524 { get { return CodeIsEnabled("V524"); } set { ChangeInErrors("V524", value); } }

        [Category("1. General Analysis")]
        [Description("Code contains collection of similar blocks. Check items X, Y, Z, ... in lines N1, N2, N3, ...")]
        public bool V525 { get { return CodeIsEnabled("V525"); } set { ChangeInErrors("V525", value); } }

        [Category("1. General Analysis")]
        [Description("The 'strcmp' function returns 0 if corresponding strings are equal. Consider inspecting the condition for mistakes.")]
        public bool V526 { get { return CodeIsEnabled("V526"); } set { ChangeInErrors("V526", value); } }

        [Category("1. General Analysis")]
        [Description("The 'zero' value is assigned to pointer. Probably meant: *ptr = zero.")]
        public bool V527 { get { return CodeIsEnabled("V527"); } set { ChangeInErrors("V527", value); } }

        [Category("1. General Analysis")]
        [Description("Pointer is compared with 'zero' value. Probably meant: *ptr != zero.")]
        public bool V528 { get { return CodeIsEnabled("V528"); } set { ChangeInErrors("V528", value); } }

        [Category("1. General Analysis")]
        [Description("Suspicious semicolon ';' after 'if/for/while' operator.")]
        public bool V529 { get { return CodeIsEnabled("V529"); } set { ChangeInErrors("V529", value); } }

        [Category("1. General Analysis")]
        [Description("Return value of 'Foo' function is required to be used.")]
        public bool V530 { get { return CodeIsEnabled("V530"); } set { ChangeInErrors("V530", value); } }

        [Category("1. General Analysis")]
        [Description("The sizeof() operator is multiplied by sizeof(). Consider inspecting the expression.")]
        public bool V531 { get { return CodeIsEnabled("V531"); } set { ChangeInErrors("V531", value); } }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the statement of '*pointer++' pattern. Probably meant: '(*pointer)++'.")]
        public bool V532 { get { return CodeIsEnabled("V532"); } set { ChangeInErrors("V532", value); } }

        [Category("1. General Analysis")]
        [Description("It is possible that a wrong variable is incremented inside the 'for' operator. Consider inspecting 'X'.")]
        public bool V533 { get { return CodeIsEnabled("V533"); } set { ChangeInErrors("V533", value); } }

        [Category("1. General Analysis")]
        [Description("It is possible that a wrong variable is compared inside the 'for' operator. Consider inspecting 'X'.")]
        public bool V534 { get { return CodeIsEnabled("V534"); } set { ChangeInErrors("V534", value); } }

        [Category("1. General Analysis")]
        [Description("The 'X' variable is used for this loop and outer loops.")]
        public bool V535 { get { return CodeIsEnabled("V535"); } set { ChangeInErrors("V535", value); } }

        [Category("1. General Analysis")]
        [Description("Constant value is represented by an octal form.")]
        public bool V536 { get { return CodeIsEnabled("V536"); } set { ChangeInErrors("V536", value); } }

        [Category("1. General Analysis")]
        [Description("Potential incorrect use of item 'X'. Consider inspecting the expression.")]
        public bool V537 { get { return CodeIsEnabled("V537"); } set { ChangeInErrors("V537", value); } }

        /// <summary>
        /// The characters 0x0B in this description are literal text inside the string; the string
        /// itself contains no vertical tab control character.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The line contains control character 0x0B (vertical tabulation).")]
        public bool V538 { get { return CodeIsEnabled("V538"); } set { ChangeInErrors("V538", value); } }

        [Category("1. General Analysis")]
        [Description("Iterators are passed as arguments to 'Foo' function. Consider inspecting the expression.")]
        public bool V539 { get { return CodeIsEnabled("V539"); } set { ChangeInErrors("V539", value); } }

        /// <summary>
        /// This is the last property in the class body. A new General Analysis code would go after
        /// it with the '1. General Analysis' category, the same code literal in both accessors, and
        /// a Description for the grid.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Member 'x' should point to string terminated by two 0 characters.")]
        public bool V540 { get { return CodeIsEnabled("V540"); } set { ChangeInErrors("V540", value); } }
        #endregion
    }
}
