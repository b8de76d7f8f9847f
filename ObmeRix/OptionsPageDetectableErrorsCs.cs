/*
 * Maps each C# diagnostic code to a boolean property so a settings page can show and switch the
 * codes one at a time, grouped by category and with help text. Every per-code property sends its
 * getter to the inherited CodeIsEnabled and its setter to the inherited ChangeInErrors, both with
 * the same code string, so this class keeps no per-code state of its own. Three group switches
 * instead read and write fields on SettingsManager.Instance.Settings. A fourth switch, for the
 * Fails group, is hidden, always reads false and only shows a message when assigned. GetPageName
 * gives the page its title.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The fixed Guid gives the page type a stable identity. Anything that registers or finds the
    /// page by this value stops matching if it changes, so it must stay unique among page types.
    /// </summary>
    [Guid("b2c79415-bbf4-49c6-8032-cc6e7b17dfac")]
    public class OptionsPageDetectableErrorsCs : OptionsPageDetectableErrors
    {
        /// <summary>
        /// Overrides the base class hook for the page title. It returns a constant, so the name
        /// does not depend on any setting or instance state.
        /// </summary>
        protected override string GetPageName()
        {
            return "Detectable Errors (C#)";
        }

#region Categories

        /// <summary>
        /// Group switch for the General Analysis codes below. Its AnalysisGroupCategory text is the
        /// same string as their Category attribute, which is the only link between them visible in
        /// this class. The switch keeps its value in the DisableGAAnalysisCs settings field, apart
        /// from the per-code state behind CodeIsEnabled. Its setter makes no ChangeInErrors call,
        /// so the individual ticks are left as they were.
        /// </summary>
        [Description("Disable General Analysis (C#)")]
        [AnalysisGroupCategory("1. General Analysis")]
        public bool DisableGAAnalysis
        {
            // Reads the field through SettingsManager.Instance on every call instead of caching it
            // in the page. It therefore returns whatever the shared settings hold at the moment of
            // the call.
            get { return SettingsManager.Instance.Settings.DisableGAAnalysisCs; }
            // Assigns the value from the grid as is. Both true and false are accepted, with no
            // message or check, unlike the Fails switch.
            set { SettingsManager.Instance.Settings.DisableGAAnalysisCs = value; }
        }

        /// <summary>
        /// Browsable(false) is the standard ComponentModel attribute that keeps a property out of a
        /// property grid, so users are not offered this switch. It still exists for any code that
        /// assigns it directly.
        /// </summary>
        [Description("Disable Fails")]
        [AnalysisGroupCategory("0. Fails")]
        [Browsable(false)]
        public bool DisableFailsAnalysis
        {
            // Hard-coded to false with no backing field. The Fails group therefore always reports
            // itself as not disabled, whatever was assigned before.
            get { return false; }
            // Ignores the incoming value entirely and only calls Utility.InformationMessage with
            // the UnableToDisableFails resource text. Assigning false, which asks for the state it
            // already reports, shows the message as well.
            set { Utility.InformationMessage(Resources.UnableToDisableFails); }
        }

        /// <summary>
        /// Group switch for the OWASP codes V5601 to V5631, kept in the DisableOWASPAnalysisCs
        /// field. It is declared before the Optimization switch. In a grid that sorts categories by
        /// name, as the standard PropertyGrid does, the leading digit of the category text decides
        /// where each group appears, not the order of declaration.
        /// </summary>
        [Description("Disable OWASP")]
        [AnalysisGroupCategory("2. OWASP")]
        public bool DisableOWASPAnalysis
        {
            // Same read-through pattern as the General switch, pointing at the OWASP field. A
            // mistyped field name here would tie this switch to another group's flag, and the
            // compiler cannot catch it because all three fields are bools.
            get { return SettingsManager.Instance.Settings.DisableOWASPAnalysisCs; }
            set { SettingsManager.Instance.Settings.DisableOWASPAnalysisCs = value; }
        }

        /// <summary>
        /// Group switch for the Optimization codes V4001 to V4008. The property name shortens the
        /// group to OP, so the category text is the readable label that ties the switch to those
        /// codes.
        /// </summary>
        [Description("Disable Optimization")]
        [AnalysisGroupCategory("3. Optimization")]
        public bool DisableOPAnalysis
        {
            // Like the other two working switches, this accessor pair reads and writes a single
            // Cs-suffixed field. The three switches differ only in which field they name.
            get { return SettingsManager.Instance.Settings.DisableOPAnalysisCs; }
            set { SettingsManager.Instance.Settings.DisableOPAnalysisCs = value; }
        }

        /// <summary>
        /// First of the Fails codes. The Fails group switch is hidden and inert, so these three
        /// per-code properties are the only way shown here to change a Fails code.
        /// </summary>
        [Category("0. Fails")]
        [Description("Some of the references in project are missing or incorrect. The analysis results could be incomplete. Consider making the project fully compilable and building it before analysis.")]
        public bool V051
        {
            // Fails codes use a three-digit number, so the key is "V051" exactly as written, with
            // no padding to four digits. The getter and setter must pass the identical literal.
            // Otherwise the box would show one code's state while writing another's.
            get { return CodeIsEnabled("V051"); }
            // Passes the grid's bool unchanged. For example, unticking the box calls
            // ChangeInErrors("V051", false), and the next read of the property comes back through
            // CodeIsEnabled("V051").
            set { ChangeInErrors("V051", value); }
        }

        /// <summary>
        /// The standard property grid groups rows by exact Category text, so "0. Fails" must be
        /// typed identically on each Fails code. A stray space or a different digit would put the
        /// code in a separate group of its own.
        /// </summary>
        [Category("0. Fails")]
        [Description("A critical error had occurred.")]
        public bool V052
        {
            get { return CodeIsEnabled("V052"); }
            set { ChangeInErrors("V052", value); }
        }

        /// <summary>
        /// Last Fails code. The numbering then jumps to V3001, so the codes are not one contiguous
        /// range across the page, and a new code belongs in its own group's series.
        /// </summary>
        [Category("0. Fails")]
        [Description("Failed to load .NET built-in types for a project.")]
        public bool V053
        {
            get { return CodeIsEnabled("V053"); }
            set { ChangeInErrors("V053", value); }
        }

        /// <summary>
        /// General Analysis codes run from V3001 to V3232 with no gaps. Each is declared the same
        /// way: the category, a Description used as help text, and a bool property named after the
        /// code string it passes on. The compiler does not check that the property name and the
        /// literal agree, so both must be edited together.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("There are identical sub-expressions to the left and to the right of the 'foo' operator.")]
        public bool V3001
        {
            // The getter consults only this code's state through CodeIsEnabled. Nothing in it
            // reads DisableGAAnalysis, so within this class the group switch and this value are
            // reported independently.
            get { return CodeIsEnabled("V3001"); }
            // The setter forwards to ChangeInErrors without comparing the new value with the
            // current one. Assigning the same value again therefore still makes the call.
            set { ChangeInErrors("V3001", value); }
        }

        [Category("1. General Analysis")]
        [Description("The switch statement does not cover all values of the enum.")]
        public bool V3002
        {
            get { return CodeIsEnabled("V3002"); }
            set { ChangeInErrors("V3002", value); }
        }

        /// <summary>
        /// The braces and ellipses in this text are plain characters of an attribute argument. They
        /// would be read as format items only if the string were passed to a formatting call, which
        /// this class never does.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The use of 'if (A) {...} else if (A) {...}' pattern was detected. There is a probability of logical error presence.")]
        public bool V3003
        {
            get { return CodeIsEnabled("V3003"); }
            set { ChangeInErrors("V3003", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'then' statement is equivalent to the 'else' statement.")]
        public bool V3004
        {
            get { return CodeIsEnabled("V3004"); }
            set { ChangeInErrors("V3004", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'x' variable is assigned to itself.")]
        public bool V3005
        {
            get { return CodeIsEnabled("V3005"); }
            set { ChangeInErrors("V3005", value); }
        }

        /// <summary>
        /// V5602 in the OWASP group repeats this text after an "OWASP." prefix. The two properties
        /// pass different code strings, so they are separate rows and each must be changed on its
        /// own.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The object was created but it is not being used. The 'throw' keyword could be missing.")]
        public bool V3006
        {
            get { return CodeIsEnabled("V3006"); }
            set { ChangeInErrors("V3006", value); }
        }

        [Category("1. General Analysis")]
        [Description("Odd semicolon ';' after 'if/for/while' operator.")]
        public bool V3007
        {
            get { return CodeIsEnabled("V3007"); }
            set { ChangeInErrors("V3007", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'x' variable is assigned values twice successively. Perhaps this is a mistake.")]
        public bool V3008
        {
            get { return CodeIsEnabled("V3008"); }
            set { ChangeInErrors("V3008", value); }
        }

        /// <summary>
        /// Placeholders such as NN in the descriptions are literal text. No value is substituted
        /// into them anywhere in this class.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It's odd that this method always returns one and the same value of NN.")]
        public bool V3009
        {
            get { return CodeIsEnabled("V3009"); }
            set { ChangeInErrors("V3009", value); }
        }

        [Category("1. General Analysis")]
        [Description("The return value of function 'Foo' is required to be utilized.")]
        public bool V3010
        {
            get { return CodeIsEnabled("V3010"); }
            set { ChangeInErrors("V3010", value); }
        }

        [Category("1. General Analysis")]
        [Description("Two opposite conditions were encountered. The second condition is always false.")]
        public bool V3011
        {
            get { return CodeIsEnabled("V3011"); }
            set { ChangeInErrors("V3011", value); }
        }

        /// <summary>
        /// Single quotes inside a double-quoted C# string need no escaping, so operator names like
        /// '?:' appear in the help text exactly as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The '?:' operator, regardless of its conditional expression, always returns one and the same value.")]
        public bool V3012
        {
            get { return CodeIsEnabled("V3012"); }
            set { ChangeInErrors("V3012", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is odd that the body of 'Foo_1' function is fully equivalent to the body of 'Foo_2' function.")]
        public bool V3013
        {
            get { return CodeIsEnabled("V3013"); }
            set { ChangeInErrors("V3013", value); }
        }

        /// <summary>
        /// V3014 and V3015 share their wording except for one word. They are still distinct codes,
        /// each with its own literal in both accessors.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is likely that a wrong variable is being incremented inside the 'for' operator. Consider reviewing 'X'.")]
        public bool V3014
        {
            get { return CodeIsEnabled("V3014"); }
            set { ChangeInErrors("V3014", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is likely that a wrong variable is being compared inside the 'for' operator. Consider reviewing 'X'.")]
        public bool V3015
        {
            get { return CodeIsEnabled("V3015"); }
            set { ChangeInErrors("V3015", value); }
        }

        [Category("1. General Analysis")]
        [Description("The variable 'X' is being used for this loop and for the outer loop.")]
        public bool V3016
        {
            get { return CodeIsEnabled("V3016"); }
            set { ChangeInErrors("V3016", value); }
        }

        [Category("1. General Analysis")]
        [Description("A pattern was detected: A || (A && ...). The expression is excessive or contains a logical error.")]
        public bool V3017
        {
            get { return CodeIsEnabled("V3017"); }
            set { ChangeInErrors("V3017", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the application's logic. It's possible that 'else' keyword is missing.")]
        public bool V3018
        {
            get { return CodeIsEnabled("V3018"); }
            set { ChangeInErrors("V3018", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is possible that an incorrect variable is compared with null after type conversion using 'as' keyword.")]
        public bool V3019
        {
            get { return CodeIsEnabled("V3019"); }
            set { ChangeInErrors("V3019", value); }
        }

        [Category("1. General Analysis")]
        [Description("An unconditional 'break/continue/return/goto' within a loop.")]
        public bool V3020
        {
            get { return CodeIsEnabled("V3020"); }
            set { ChangeInErrors("V3020", value); }
        }

        [Category("1. General Analysis")]
        [Description("There are two 'if' statements with identical conditional expressions. The first 'if' statement contains method return. This means that the second 'if' statement is senseless.")]
        public bool V3021
        {
            get { return CodeIsEnabled("V3021"); }
            set { ChangeInErrors("V3021", value); }
        }

        /// <summary>
        /// There is no DisplayName attribute, so a property grid labels this row with the property
        /// name. The user therefore sees "V3022" as the label, with this sentence as the help text.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Expression is always true/false.")]
        public bool V3022
        {
            get { return CodeIsEnabled("V3022"); }
            set { ChangeInErrors("V3022", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting this expression. The expression is excessive or contains a misprint.")]
        public bool V3023
        {
            get { return CodeIsEnabled("V3023"); }
            set { ChangeInErrors("V3023", value); }
        }

        /// <summary>
        /// The Math.Abs expression is only example text for the user; nothing here evaluates it.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("An odd precise comparison. Consider using a comparison with defined precision: Math.Abs(A - B) < Epsilon or Math.Abs(A - B) > Epsilon.")]
        public bool V3024
        {
            get { return CodeIsEnabled("V3024"); }
            set { ChangeInErrors("V3024", value); }
        }

        /// <summary>
        /// The phrase 'N format items' is literal wording. As with the other descriptions, no count
        /// is filled in.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Incorrect format. Consider checking the N format items of the 'Foo' function.")]
        public bool V3025
        {
            get { return CodeIsEnabled("V3025"); }
            set { ChangeInErrors("V3025", value); }
        }

        [Category("1. General Analysis")]
        [Description("The constant NN is being utilized. The resulting value could be inaccurate. Consider using the KK constant.")]
        public bool V3026
        {
            get { return CodeIsEnabled("V3026"); }
            set { ChangeInErrors("V3026", value); }
        }

        [Category("1. General Analysis")]
        [Description("The variable was utilized in the logical expression before it was verified against null in the same logical expression.")]
        public bool V3027
        {
            get { return CodeIsEnabled("V3027"); }
            set { ChangeInErrors("V3027", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the 'for' operator. Initial and final values of the iterator are the same.")]
        public bool V3028
        {
            get { return CodeIsEnabled("V3028"); }
            set { ChangeInErrors("V3028", value); }
        }

        [Category("1. General Analysis")]
        [Description("The conditional expressions of the 'if' statements situated alongside each other are identical.")]
        public bool V3029
        {
            get { return CodeIsEnabled("V3029"); }
            set { ChangeInErrors("V3029", value); }
        }

        [Category("1. General Analysis")]
        [Description("Recurring check. This condition was already verified in previous line.")]
        public bool V3030
        {
            get { return CodeIsEnabled("V3030"); }
            set { ChangeInErrors("V3030", value); }
        }

        [Category("1. General Analysis")]
        [Description("An excessive check can be simplified. The operator '||' operator is surrounded by opposite expressions 'x' and '!x'.")]
        public bool V3031
        {
            get { return CodeIsEnabled("V3031"); }
            set { ChangeInErrors("V3031", value); }
        }

        [Category("1. General Analysis")]
        [Description("Waiting on this expression is unreliable, as compiler may optimize some of the variables. Use volatile variable(s) or synchronization primitives to avoid this.")]
        public bool V3032
        {
            get { return CodeIsEnabled("V3032"); }
            set { ChangeInErrors("V3032", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is possible that this 'else' branch must apply to the previous 'if' statement.")]
        public bool V3033
        {
            get { return CodeIsEnabled("V3033"); }
            set { ChangeInErrors("V3033", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the expression. Probably the '!=' should be used here.")]
        public bool V3034
        {
            get { return CodeIsEnabled("V3034"); }
            set { ChangeInErrors("V3034", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the expression. Probably the '+=' should be used here.")]
        public bool V3035
        {
            get { return CodeIsEnabled("V3035"); }
            set { ChangeInErrors("V3035", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the expression. Probably the '-=' should be used here.")]
        public bool V3036
        {
            get { return CodeIsEnabled("V3036"); }
            set { ChangeInErrors("V3036", value); }
        }

        [Category("1. General Analysis")]
        [Description("An odd sequence of assignments of this kind: A = B; B = A;")]
        public bool V3037
        {
            get { return CodeIsEnabled("V3037"); }
            set { ChangeInErrors("V3037", value); }
        }

        [Category("1. General Analysis")]
        [Description("The argument was passed to method several times. It is possible that another argument should be passed instead.")]
        public bool V3038
        {
            get { return CodeIsEnabled("V3038"); }
            set { ChangeInErrors("V3038", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the 'Foo' function call. Defining an absolute path to the file or directory is considered a poor style.")]
        public bool V3039
        {
            get { return CodeIsEnabled("V3039"); }
            set { ChangeInErrors("V3039", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression contains a suspicious mix of integer and real types.")]
        public bool V3040
        {
            get { return CodeIsEnabled("V3040"); }
            set { ChangeInErrors("V3040", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression was implicitly cast from integer type to real type. Consider utilizing an explicit type cast to avoid the loss of a fractional part.")]
        public bool V3041
        {
            get { return CodeIsEnabled("V3041"); }
            set { ChangeInErrors("V3041", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible NullReferenceException. The '?.' and '.' operators are used for accessing members of the same object.")]
        public bool V3042
        {
            get { return CodeIsEnabled("V3042"); }
            set { ChangeInErrors("V3042", value); }
        }

        [Category("1. General Analysis")]
        [Description("The code's operational logic does not correspond with its formatting.")]
        public bool V3043
        {
            get { return CodeIsEnabled("V3043"); }
            set { ChangeInErrors("V3043", value); }
        }

        /// <summary>
        /// V3044 to V3049 form a run of descriptions prefixed with "WPF:". The prefix is only text,
        /// and these codes sit in the General category like the rest.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("WPF: writing and reading are performed on a different Dependency Properties.")]
        public bool V3044
        {
            get { return CodeIsEnabled("V3044"); }
            set { ChangeInErrors("V3044", value); }
        }

        [Category("1. General Analysis")]
        [Description("WPF: the names of the property registered for DependencyProperty, and of the property used to access it, do not correspond with each other.")]
        public bool V3045
        {
            get { return CodeIsEnabled("V3045"); }
            set { ChangeInErrors("V3045", value); }
        }

        [Category("1. General Analysis")]
        [Description("WPF: the type registered for DependencyProperty does not correspond with the type of the property used to access it.")]
        public bool V3046
        {
            get { return CodeIsEnabled("V3046"); }
            set { ChangeInErrors("V3046", value); }
        }

        [Category("1. General Analysis")]
        [Description("WPF: A class containing registered property does not correspond with a type that is passed as the ownerType.type.")]
        public bool V3047
        {
            get { return CodeIsEnabled("V3047"); }
            set { ChangeInErrors("V3047", value); }
        }

        [Category("1. General Analysis")]
        [Description("WPF: several Dependency Properties are registered with a same name within the owner type.")]
        public bool V3048
        {
            get { return CodeIsEnabled("V3048"); }
            set { ChangeInErrors("V3048", value); }
        }

        [Category("1. General Analysis")]
        [Description("WPF: readonly field of 'DependencyProperty' type is not initialized.")]
        public bool V3049
        {
            get { return CodeIsEnabled("V3049"); }
            set { ChangeInErrors("V3049", value); }
        }

        /// <summary>
        /// Angle brackets such as &lt;/XX&gt; are ordinary characters in a C# string and need no
        /// escaping.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possibly an incorrect HTML. The </XX> closing tag was encountered, while the </YY> tag was expected.")]
        public bool V3050
        {
            get { return CodeIsEnabled("V3050"); }
            set { ChangeInErrors("V3050", value); }
        }

        [Category("1. General Analysis")]
        [Description("An excessive type cast or check. The object is already of the same type.")]
        public bool V3051
        {
            get { return CodeIsEnabled("V3051"); }
            set { ChangeInErrors("V3051", value); }
        }

        /// <summary>
        /// V5603 under OWASP carries this text behind an "OWASP." prefix and a different code, so
        /// each one is switched on its own.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The original exception object was swallowed. Stack of original exception could be lost.")]
        public bool V3052
        {
            get { return CodeIsEnabled("V3052"); }
            set { ChangeInErrors("V3052", value); }
        }

        [Category("1. General Analysis")]
        [Description("An excessive expression. Examine the substrings 'abc' and 'abcd'.")]
        public bool V3053
        {
            get { return CodeIsEnabled("V3053"); }
            set { ChangeInErrors("V3053", value); }
        }

        /// <summary>
        /// The same text, with the OWASP prefix, appears on V5604. The literal "V3054" is what
        /// keeps this row apart from that one.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Potentially unsafe double-checked locking. Use volatile variable(s) or synchronization primitives to avoid this.")]
        public bool V3054
        {
            get { return CodeIsEnabled("V3054"); }
            set { ChangeInErrors("V3054", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious assignment inside the condition expression of 'if/while/for' operator.")]
        public bool V3055
        {
            get { return CodeIsEnabled("V3055"); }
            set { ChangeInErrors("V3055", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider reviewing the correctness of 'X' item's usage.")]
        public bool V3056
        {
            get { return CodeIsEnabled("V3056"); }
            set { ChangeInErrors("V3056", value); }
        }

        [Category("1. General Analysis")]
        [Description("Function receives an odd argument.")]
        public bool V3057
        {
            get { return CodeIsEnabled("V3057"); }
            set { ChangeInErrors("V3057", value); }
        }

        [Category("1. General Analysis")]
        [Description("An item with the same key has already been added.")]
        public bool V3058
        {
            get { return CodeIsEnabled("V3058"); }
            set { ChangeInErrors("V3058", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider adding '[Flags]' attribute to the enum.")]
        public bool V3059
        {
            get { return CodeIsEnabled("V3059"); }
            set { ChangeInErrors("V3059", value); }
        }

        [Category("1. General Analysis")]
        [Description("A value of variable is not modified. Consider inspecting the expression. It is possible that other value should be present instead of '0'.")]
        public bool V3060
        {
            get { return CodeIsEnabled("V3060"); }
            set { ChangeInErrors("V3060", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parameter 'A' is always rewritten in method body before being used.")]
        public bool V3061
        {
            get { return CodeIsEnabled("V3061"); }
            set { ChangeInErrors("V3061", value); }
        }

        [Category("1. General Analysis")]
        [Description("An object is used as an argument to its own method. Consider checking the first actual argument of the 'Foo' method.")]
        public bool V3062
        {
            get { return CodeIsEnabled("V3062"); }
            set { ChangeInErrors("V3062", value); }
        }

        [Category("1. General Analysis")]
        [Description("A part of conditional expression is always true/false if it is evaluated.")]
        public bool V3063
        {
            get { return CodeIsEnabled("V3063"); }
            set { ChangeInErrors("V3063", value); }
        }

        [Category("1. General Analysis")]
        [Description("Division or mod division by zero.")]
        public bool V3064
        {
            get { return CodeIsEnabled("V3064"); }
            set { ChangeInErrors("V3064", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parameter is not utilized inside method's body.")]
        public bool V3065
        {
            get { return CodeIsEnabled("V3065"); }
            set { ChangeInErrors("V3065", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible incorrect order of arguments passed to method.")]
        public bool V3066
        {
            get { return CodeIsEnabled("V3066"); }
            set { ChangeInErrors("V3066", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is possible that 'else' block was forgotten or commented out, thus altering the program's operation logics.")]
        public bool V3067
        {
            get { return CodeIsEnabled("V3067"); }
            set { ChangeInErrors("V3067", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling overrideable class member from constructor is dangerous.")]
        public bool V3068
        {
            get { return CodeIsEnabled("V3068"); }
            set { ChangeInErrors("V3068", value); }
        }

        [Category("1. General Analysis")]
        [Description("It's possible that the line was commented out improperly, thus altering the program's operation logics.")]
        public bool V3069
        {
            get { return CodeIsEnabled("V3069"); }
            set { ChangeInErrors("V3069", value); }
        }

        [Category("1. General Analysis")]
        [Description("Uninitialized variables are used when initializing the 'A' variable.")]
        public bool V3070
        {
            get { return CodeIsEnabled("V3070"); }
            set { ChangeInErrors("V3070", value); }
        }

        [Category("1. General Analysis")]
        [Description("The object is returned from inside 'using' block. 'Dispose' will be invoked before exiting method.")]
        public bool V3071
        {
            get { return CodeIsEnabled("V3071"); }
            set { ChangeInErrors("V3071", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'A' class containing IDisposable members does not itself implement IDisposable.")]
        public bool V3072
        {
            get { return CodeIsEnabled("V3072"); }
            set { ChangeInErrors("V3072", value); }
        }

        [Category("1. General Analysis")]
        [Description("Not all IDisposable members are properly disposed. Call 'Dispose' when disposing 'A' class.")]
        public bool V3073
        {
            get { return CodeIsEnabled("V3073"); }
            set { ChangeInErrors("V3073", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'A' class contains 'Dispose' method. Consider making it implement 'IDisposable' interface.")]
        public bool V3074
        {
            get { return CodeIsEnabled("V3074"); }
            set { ChangeInErrors("V3074", value); }
        }

        [Category("1. General Analysis")]
        [Description("The operation is executed 2 or more times in succession.")]
        public bool V3075
        {
            get { return CodeIsEnabled("V3075"); }
            set { ChangeInErrors("V3075", value); }
        }

        [Category("1. General Analysis")]
        [Description("Comparison with 'double.NaN' is meaningless. Use 'double.IsNaN()' method instead.")]
        public bool V3076
        {
            get { return CodeIsEnabled("V3076"); }
            set { ChangeInErrors("V3076", value); }
        }

        [Category("1. General Analysis")]
        [Description("Property setter / event accessor does not utilize its 'value' parameter.")]
        public bool V3077
        {
            get { return CodeIsEnabled("V3077"); }
            set { ChangeInErrors("V3077", value); }
        }

        [Category("1. General Analysis")]
        [Description("Sorting keys priority will be reversed relative to the order of 'OrderBy' method calls. Perhaps, 'ThenBy' should be used instead.")]
        public bool V3078
        {
            get { return CodeIsEnabled("V3078"); }
            set { ChangeInErrors("V3078", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'ThreadStatic' attribute is applied to a non-static 'A' field and will be ignored.")]
        public bool V3079
        {
            get { return CodeIsEnabled("V3079"); }
            set { ChangeInErrors("V3079", value); }
        }

        /// <summary>
        /// V3080 and V3146 both open with the words "Possible null dereference" but pass different
        /// codes. Search by code string, not by description, when locating one of them.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possible null dereference.")]
        public bool V3080
        {
            get { return CodeIsEnabled("V3080"); }
            set { ChangeInErrors("V3080", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'X' counter is not used inside a nested loop. Consider inspecting usage of 'Y' counter.")]
        public bool V3081
        {
            get { return CodeIsEnabled("V3081"); }
            set { ChangeInErrors("V3081", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'Thread' object is created but is not started. It is possible that a call to 'Start' method is missing.")]
        public bool V3082
        {
            get { return CodeIsEnabled("V3082"); }
            set { ChangeInErrors("V3082", value); }
        }

        /// <summary>
        /// V5605 under OWASP repeats this description. Changing this box calls
        /// ChangeInErrors("V3083", value) only, leaving V5605 to its own property.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Unsafe invocation of event, NullReferenceException is possible. Consider assigning event to a local variable before invoking it.")]
        public bool V3083
        {
            get { return CodeIsEnabled("V3083"); }
            set { ChangeInErrors("V3083", value); }
        }

        [Category("1. General Analysis")]
        [Description("Anonymous function is used to unsubscribe from event. No handlers will be unsubscribed, as a separate delegate instance is created for each anonymous function declaration.")]
        public bool V3084
        {
            get { return CodeIsEnabled("V3084"); }
            set { ChangeInErrors("V3084", value); }
        }

        [Category("1. General Analysis")]
        [Description("The name of 'X' field/property in a nested type is ambiguous. The outer type contains static field/property with identical name.")]
        public bool V3085
        {
            get { return CodeIsEnabled("V3085"); }
            set { ChangeInErrors("V3085", value); }
        }

        [Category("1. General Analysis")]
        [Description("Variables are initialized through the call to the same function. It's probably an error or un-optimized code.")]
        public bool V3086
        {
            get { return CodeIsEnabled("V3086"); }
            set { ChangeInErrors("V3086", value); }
        }

        [Category("1. General Analysis")]
        [Description("Type of variable enumerated in 'foreach' is not guaranteed to be castable to the type of collection's elements.")]
        public bool V3087
        {
            get { return CodeIsEnabled("V3087"); }
            set { ChangeInErrors("V3087", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression was enclosed by parentheses twice: ((expression)). One pair of parentheses is unnecessary or misprint is present.")]
        public bool V3088
        {
            get { return CodeIsEnabled("V3088"); }
            set { ChangeInErrors("V3088", value); }
        }

        [Category("1. General Analysis")]
        [Description("Initializer of a field marked by [ThreadStatic] attribute will be called once on the first accessing thread. The field will have default value on different threads.")]
        public bool V3089
        {
            get { return CodeIsEnabled("V3089"); }
            set { ChangeInErrors("V3089", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unsafe locking on an object.")]
        public bool V3090
        {
            get { return CodeIsEnabled("V3090"); }
            set { ChangeInErrors("V3090", value); }
        }

        [Category("1. General Analysis")]
        [Description("Empirical analysis. It is possible that a typo is present inside the string literal. The 'foo' word is suspicious.")]
        public bool V3091
        {
            get { return CodeIsEnabled("V3091"); }
            set { ChangeInErrors("V3091", value); }
        }

        [Category("1. General Analysis")]
        [Description("Range intersections are possible within conditional expressions.")]
        public bool V3092
        {
            get { return CodeIsEnabled("V3092"); }
            set { ChangeInErrors("V3092", value); }
        }

        [Category("1. General Analysis")]
        [Description("The operator evaluates both operands. Perhaps a short-circuit operator should be used instead.")]
        public bool V3093
        {
            get { return CodeIsEnabled("V3093"); }
            set { ChangeInErrors("V3093", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible exception when deserializing type. The Ctor(SerializationInfo, StreamingContext) constructor is missing.")]
        public bool V3094
        {
            get { return CodeIsEnabled("V3094"); }
            set { ChangeInErrors("V3094", value); }
        }

        /// <summary>
        /// V3095 and V3125 differ only in "before" and "after". The N1, N2 in the text stay as
        /// written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The object was used before it was verified against null. Check lines: N1, N2.")]
        public bool V3095
        {
            get { return CodeIsEnabled("V3095"); }
            set { ChangeInErrors("V3095", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible exception when serializing type. [Serializable] attribute is missing.")]
        public bool V3096
        {
            get { return CodeIsEnabled("V3096"); }
            set { ChangeInErrors("V3096", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible exception: type marked by [Serializable] contains non-serializable members not marked by [NonSerialized].")]
        public bool V3097
        {
            get { return CodeIsEnabled("V3097"); }
            set { ChangeInErrors("V3097", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'continue' operator will terminate 'do { ... } while (false)' loop because the condition is always false.")]
        public bool V3098
        {
            get { return CodeIsEnabled("V3098"); }
            set { ChangeInErrors("V3098", value); }
        }

        [Category("1. General Analysis")]
        [Description("Not all the members of type are serialized inside 'GetObjectData' method.")]
        public bool V3099
        {
            get { return CodeIsEnabled("V3099"); }
            set { ChangeInErrors("V3099", value); }
        }

        [Category("1. General Analysis")]
        [Description("NullReferenceException is possible. Unhandled exceptions in destructor lead to termination of runtime.")]
        public bool V3100
        {
            get { return CodeIsEnabled("V3100"); }
            set { ChangeInErrors("V3100", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potential resurrection of 'this' object instance from destructor. Without re-registering for finalization, destructor will not be called a second time on resurrected object.")]
        public bool V3101
        {
            get { return CodeIsEnabled("V3101"); }
            set { ChangeInErrors("V3101", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious access to element by a constant index inside a loop.")]
        public bool V3102
        {
            get { return CodeIsEnabled("V3102"); }
            set { ChangeInErrors("V3102", value); }
        }

        [Category("1. General Analysis")]
        [Description("A private Ctor(SerializationInfo, StreamingContext) constructor in unsealed type will not be accessible when deserializing derived types.")]
        public bool V3103
        {
            get { return CodeIsEnabled("V3103"); }
            set { ChangeInErrors("V3103", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'GetObjectData' implementation in unsealed type is not virtual, incorrect serialization of derived type is possible.")]
        public bool V3104
        {
            get { return CodeIsEnabled("V3104"); }
            set { ChangeInErrors("V3104", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'a' variable was used after it was assigned through null-conditional operator. NullReferenceException is possible.")]
        public bool V3105
        {
            get { return CodeIsEnabled("V3105"); }
            set { ChangeInErrors("V3105", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possibly index is out of bound.")]
        public bool V3106
        {
            get { return CodeIsEnabled("V3106"); }
            set { ChangeInErrors("V3106", value); }
        }

        [Category("1. General Analysis")]
        [Description("Identical expression to the left and to the right of compound assignment.")]
        public bool V3107
        {
            get { return CodeIsEnabled("V3107"); }
            set { ChangeInErrors("V3107", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is not recommended to return null or throw exceptions from 'ToString()' method.")]
        public bool V3108
        {
            get { return CodeIsEnabled("V3108"); }
            set { ChangeInErrors("V3108", value); }
        }

        /// <summary>
        /// The wording overlaps V3001, but the code strings differ, so each is its own row with its
        /// own state.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The same sub-expression is present on both sides of the operator. The expression is incorrect or it can be simplified.")]
        public bool V3109
        {
            get { return CodeIsEnabled("V3109"); }
            set { ChangeInErrors("V3109", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible infinite recursion.")]
        public bool V3110
        {
            get { return CodeIsEnabled("V3110"); }
            set { ChangeInErrors("V3110", value); }
        }

        [Category("1. General Analysis")]
        [Description("Checking value for null will always return false when generic type is instantiated with a value type.")]
        public bool V3111
        {
            get { return CodeIsEnabled("V3111"); }
            set { ChangeInErrors("V3111", value); }
        }

        [Category("1. General Analysis")]
        [Description("An abnormality within similar comparisons. It is possible that a typo is present inside the expression.")]
        public bool V3112
        {
            get { return CodeIsEnabled("V3112"); }
            set { ChangeInErrors("V3112", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the loop expression. It is possible that different variables are used inside initializer and iterator.")]
        public bool V3113
        {
            get { return CodeIsEnabled("V3113"); }
            set { ChangeInErrors("V3113", value); }
        }

        [Category("1. General Analysis")]
        [Description("IDisposable object is not disposed before method returns.")]
        public bool V3114
        {
            get { return CodeIsEnabled("V3114"); }
            set { ChangeInErrors("V3114", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is not recommended to throw exceptions from 'Equals(object obj)' method.")]
        public bool V3115
        {
            get { return CodeIsEnabled("V3115"); }
            set { ChangeInErrors("V3115", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider inspecting the 'for' operator. It's possible that the loop will be executed incorrectly or won't be executed at all.")]
        public bool V3116
        {
            // Properties are declared in code-number order. A grid that sorts rows by name within
            // a category, as the standard one does, keeps the same order, because the codes in
            // each group have the same number of digits.
            get { return CodeIsEnabled("V3116"); }
            set { ChangeInErrors("V3116", value); }
        }

        [Category("1. General Analysis")]
        [Description("Constructor parameter is not used.")]
        public bool V3117
        {
            get { return CodeIsEnabled("V3117"); }
            set { ChangeInErrors("V3117", value); }
        }

        [Category("1. General Analysis")]
        [Description("A component of TimeSpan is used, which does not represent full time interval. Possibly 'Total*' value was intended instead.")]
        public bool V3118
        {
            get { return CodeIsEnabled("V3118"); }
            set { ChangeInErrors("V3118", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling a virtual (overridden) event may lead to unpredictable behavior. Consider implementing event accessors explicitly or use 'sealed' keyword.")]
        public bool V3119
        {
            get { return CodeIsEnabled("V3119"); }
            set { ChangeInErrors("V3119", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potentially infinite loop. The variable from the loop exit condition does not change its value between iterations.")]
        public bool V3120
        {
            get { return CodeIsEnabled("V3120"); }
            set { ChangeInErrors("V3120", value); }
        }

        [Category("1. General Analysis")]
        [Description("An enumeration was declared with 'Flags' attribute, but does not set any initializers to override default values.")]
        public bool V3121
        {
            get { return CodeIsEnabled("V3121"); }
            set { ChangeInErrors("V3121", value); }
        }

        [Category("1. General Analysis")]
        [Description("Uppercase (lowercase) string is compared with a different lowercase (uppercase) string.")]
        public bool V3122
        {
            get { return CodeIsEnabled("V3122"); }
            set { ChangeInErrors("V3122", value); }
        }

        [Category("1. General Analysis")]
        [Description("Perhaps the '??' operator works in a different way than it was expected. Its priority is lower than priority of other operators in its left part.")]
        public bool V3123
        {
            get { return CodeIsEnabled("V3123"); }
            set { ChangeInErrors("V3123", value); }
        }

        [Category("1. General Analysis")]
        [Description("Appending an element and checking for key uniqueness is performed on two different variables.")]
        public bool V3124
        {
            get { return CodeIsEnabled("V3124"); }
            set { ChangeInErrors("V3124", value); }
        }

        [Category("1. General Analysis")]
        [Description("The object was used after it was verified against null. Check lines: N1, N2.")]
        public bool V3125
        {
            get { return CodeIsEnabled("V3125"); }
            set { ChangeInErrors("V3125", value); }
        }

        [Category("1. General Analysis")]
        [Description("Type implementing IEquatable<T> interface does not override 'GetHashCode' method.")]
        public bool V3126
        {
            get { return CodeIsEnabled("V3126"); }
            set { ChangeInErrors("V3126", value); }
        }

        [Category("1. General Analysis")]
        [Description("Two similar code fragments were found. Perhaps, this is a typo and 'X' variable should be used instead of 'Y'.")]
        public bool V3127
        {
            get { return CodeIsEnabled("V3127"); }
            set { ChangeInErrors("V3127", value); }
        }

        [Category("1. General Analysis")]
        [Description("The field (property) is used before it is initialized in constructor.")]
        public bool V3128
        {
            get { return CodeIsEnabled("V3128"); }
            set { ChangeInErrors("V3128", value); }
        }

        [Category("1. General Analysis")]
        [Description("The value of the captured variable will be overwritten on the next iteration of the loop in each instance of anonymous function that captures it.")]
        public bool V3129
        {
            get { return CodeIsEnabled("V3129"); }
            set { ChangeInErrors("V3129", value); }
        }

        [Category("1. General Analysis")]
        [Description("Priority of the '&&' operator is higher than that of the '||' operator. Possible missing parentheses.")]
        public bool V3130
        {
            get { return CodeIsEnabled("V3130"); }
            set { ChangeInErrors("V3130", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression is checked for compatibility with the type 'A', but is casted to the 'B' type.")]
        public bool V3131
        {
            get { return CodeIsEnabled("V3131"); }
            set { ChangeInErrors("V3131", value); }
        }

        /// <summary>
        /// Each doubled backslash is a C# escape that produces one backslash, so the help text
        /// shows '\0xNN' and '\xNN'.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("A terminal null is present inside a string. The '\\0xNN' characters were encountered. Probably meant: '\\xNN'.")]
        public bool V3132
        {
            get { return CodeIsEnabled("V3132"); }
            set { ChangeInErrors("V3132", value); }
        }

        [Category("1. General Analysis")]
        [Description("Postfix increment/decrement is senseless because this variable is overwritten.")]
        public bool V3133
        {
            get { return CodeIsEnabled("V3133"); }
            set { ChangeInErrors("V3133", value); }
        }

        [Category("1. General Analysis")]
        [Description("Shift by N bits is greater than the size of type.")]
        public bool V3134
        {
            get { return CodeIsEnabled("V3134"); }
            set { ChangeInErrors("V3134", value); }
        }

        [Category("1. General Analysis")]
        [Description("The initial value of the index in the nested loop equals 'i'. Consider using 'i + 1' instead.")]
        public bool V3135
        {
            get { return CodeIsEnabled("V3135"); }
            set { ChangeInErrors("V3135", value); }
        }

        [Category("1. General Analysis")]
        [Description("Constant expression in switch statement.")]
        public bool V3136
        {
            get { return CodeIsEnabled("V3136"); }
            set { ChangeInErrors("V3136", value); }
        }

        [Category("1. General Analysis")]
        [Description("The variable is assigned but is not used by the end of the function.")]
        public bool V3137
        {
            get { return CodeIsEnabled("V3137"); }
            set { ChangeInErrors("V3137", value); }
        }

        [Category("1. General Analysis")]
        [Description("String literal contains potential interpolated expression.")]
        public bool V3138
        {
            get { return CodeIsEnabled("V3138"); }
            set { ChangeInErrors("V3138", value); }
        }

        [Category("1. General Analysis")]
        [Description("Two or more case-branches perform the same actions.")]
        public bool V3139
        {
            get { return CodeIsEnabled("V3139"); }
            set { ChangeInErrors("V3139", value); }
        }

        [Category("1. General Analysis")]
        [Description("Property accessors use different backing fields.")]
        public bool V3140
        {
            get { return CodeIsEnabled("V3140"); }
            set { ChangeInErrors("V3140", value); }
        }

        [Category("1. General Analysis")]
        [Description("Expression under 'throw' is a potential null, which can lead to NullReferenceException.")]
        public bool V3141
        {
            get { return CodeIsEnabled("V3141"); }
            set { ChangeInErrors("V3141", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unreachable code detected. It is possible that an error is present.")]
        public bool V3142
        {
            get { return CodeIsEnabled("V3142"); }
            set { ChangeInErrors("V3142", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'value' parameter is rewritten inside a property setter, and is not used after that.")]
        public bool V3143
        {
            get { return CodeIsEnabled("V3143"); }
            set { ChangeInErrors("V3143", value); }
        }

        /// <summary>
        /// The words "This file" belong to the message shown for this code. They refer to whatever
        /// file is being analysed, not to this source file.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("This file is marked with a copyleft license, which may require you to disclose source code and modifications of the file.")]
        public bool V3144
        {
            get { return CodeIsEnabled("V3144"); }
            set { ChangeInErrors("V3144", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unsafe dereference of a WeakReference target. The object could have been garbage collected before the 'Target' property was accessed.")]
        public bool V3145
        {
            get { return CodeIsEnabled("V3145"); }
            set { ChangeInErrors("V3145", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible null dereference. A method can return default null value.")]
        public bool V3146
        {
            get { return CodeIsEnabled("V3146"); }
            set { ChangeInErrors("V3146", value); }
        }

        [Category("1. General Analysis")]
        [Description("Non-atomic modification of volatile variable.")]
        public bool V3147
        {
            get { return CodeIsEnabled("V3147"); }
            set { ChangeInErrors("V3147", value); }
        }

        [Category("1. General Analysis")]
        [Description("Casting potential 'null' value to a value type can lead to NullReferenceException.")]
        public bool V3148
        {
            get { return CodeIsEnabled("V3148"); }
            set { ChangeInErrors("V3148", value); }
        }

        [Category("1. General Analysis")]
        [Description("Dereferencing the result of 'as' operator can lead to NullReferenceException.")]
        public bool V3149
        {
            get { return CodeIsEnabled("V3149"); }
            set { ChangeInErrors("V3149", value); }
        }

        [Category("1. General Analysis")]
        [Description("Loop break conditions do not depend on the number of iterations.")]
        public bool V3150
        {
            get { return CodeIsEnabled("V3150"); }
            set { ChangeInErrors("V3150", value); }
        }

        /// <summary>
        /// V3151 and V3152 mirror each other: one covers use before the zero check, the other the
        /// check before use. Both are ordinary General codes with separate literals.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Potential division by zero. Variable was used as a divisor before it was compared to zero. Check lines: N1, N2.")]
        public bool V3151
        {
            get { return CodeIsEnabled("V3151"); }
            set { ChangeInErrors("V3151", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potential division by zero. Variable was compared to zero before it was used as a divisor. Check lines: N1, N2.")]
        public bool V3152
        {
            get { return CodeIsEnabled("V3152"); }
            set { ChangeInErrors("V3152", value); }
        }

        [Category("1. General Analysis")]
        [Description("Dereferencing the result of null-conditional access operator can lead to NullReferenceException.")]
        public bool V3153
        {
            get { return CodeIsEnabled("V3153"); }
            set { ChangeInErrors("V3153", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'a % b' expression always evaluates to 0.")]
        public bool V3154
        {
            get { return CodeIsEnabled("V3154"); }
            set { ChangeInErrors("V3154", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression is incorrect or it can be simplified.")]
        public bool V3155
        {
            get { return CodeIsEnabled("V3155"); }
            set { ChangeInErrors("V3155", value); }
        }

        [Category("1. General Analysis")]
        [Description("The argument of the method is not expected to be null.")]
        public bool V3156
        {
            get { return CodeIsEnabled("V3156"); }
            set { ChangeInErrors("V3156", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious division. Absolute value of the left operand is less than the right operand.")]
        public bool V3157
        {
            get { return CodeIsEnabled("V3157"); }
            set { ChangeInErrors("V3157", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious division. Absolute values of both operands are equal.")]
        public bool V3158
        {
            get { return CodeIsEnabled("V3158"); }
            set { ChangeInErrors("V3158", value); }
        }

        [Category("1. General Analysis")]
        [Description("Modified value of the operand is not used after the increment/decrement operation.")]
        public bool V3159
        {
            get { return CodeIsEnabled("V3159"); }
            set { ChangeInErrors("V3159", value); }
        }

        [Category("1. General Analysis")]
        [Description("Argument of incorrect type is passed to the 'Enum.HasFlag' method.")]
        public bool V3160
        {
            get { return CodeIsEnabled("V3160"); }
            set { ChangeInErrors("V3160", value); }
        }

        [Category("1. General Analysis")]
        [Description("Comparing value type variables with 'ReferenceEquals' is incorrect because compared values will be boxed.")]
        public bool V3161
        {
            get { return CodeIsEnabled("V3161"); }
            set { ChangeInErrors("V3161", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious return of an always empty collection.")]
        public bool V3162
        {
            get { return CodeIsEnabled("V3162"); }
            set { ChangeInErrors("V3162", value); }
        }

        /// <summary>
        /// This text is repeated, with the OWASP prefix, on V5606, and distinct code strings keep
        /// the two rows apart.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("An exception handling block does not contain any code.")]
        public bool V3163
        {
            get { return CodeIsEnabled("V3163"); }
            set { ChangeInErrors("V3163", value); }
        }

        /// <summary>
        /// The same holds here: V5607 carries this text under OWASP and is toggled through its own
        /// property.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Exception classes should be publicly accessible.")]
        public bool V3164
        {
            get { return CodeIsEnabled("V3164"); }
            set { ChangeInErrors("V3164", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression of the 'char' type is passed as an argument of the 'A' type whereas similar overload with the string parameter exists.")]
        public bool V3165
        {
            get { return CodeIsEnabled("V3165"); }
            set { ChangeInErrors("V3165", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling the 'SingleOrDefault' method may lead to 'InvalidOperationException'.")]
        public bool V3166
        {
            get { return CodeIsEnabled("V3166"); }
            set { ChangeInErrors("V3166", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parameter of 'CancellationToken' type is not used inside function's body.")]
        public bool V3167
        {
            get { return CodeIsEnabled("V3167"); }
            set { ChangeInErrors("V3167", value); }
        }

        [Category("1. General Analysis")]
        [Description("Awaiting on expression with potential null value can lead to throwing of 'NullReferenceException'.")]
        public bool V3168
        {
            get { return CodeIsEnabled("V3168"); }
            set { ChangeInErrors("V3168", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious return of a local reference variable which always equals null.")]
        public bool V3169
        {
            get { return CodeIsEnabled("V3169"); }
            set { ChangeInErrors("V3169", value); }
        }

        [Category("1. General Analysis")]
        [Description("Both operands of the '??' operator are identical.")]
        public bool V3170
        {
            get { return CodeIsEnabled("V3170"); }
            set { ChangeInErrors("V3170", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potentially negative value is used as the size of an array.")]
        public bool V3171
        {
            get { return CodeIsEnabled("V3171"); }
            set { ChangeInErrors("V3171", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'if/if-else/for/while/foreach' statement and code block after it are not related. Inspect the program's logic.")]
        public bool V3172
        {
            get { return CodeIsEnabled("V3172"); }
            set { ChangeInErrors("V3172", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible incorrect initialization of variable. Consider verifying the initializer.")]
        public bool V3173
        {
            get { return CodeIsEnabled("V3173"); }
            set { ChangeInErrors("V3173", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious subexpression in a sequence of similar comparisons.")]
        public bool V3174
        {
            get { return CodeIsEnabled("V3174"); }
            set { ChangeInErrors("V3174", value); }
        }

        [Category("1. General Analysis")]
        [Description("Locking operations must be performed on the same thread. Using 'await' in a critical section may lead to a lock being released on a different thread.")]
        public bool V3175
        {
            get { return CodeIsEnabled("V3175"); }
            set { ChangeInErrors("V3175", value); }
        }

        [Category("1. General Analysis")]
        [Description("The '&=' or '|=' operator is redundant because the right operand is always true/false.")]
        public bool V3176
        {
            get { return CodeIsEnabled("V3176"); }
            set { ChangeInErrors("V3176", value); }
        }

        [Category("1. General Analysis")]
        [Description("Logical literal belongs to second operator with a higher priority. It is possible literal was intended to belong to '??' operator instead.")]
        public bool V3177
        {
            get { return CodeIsEnabled("V3177"); }
            set { ChangeInErrors("V3177", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling method or accessing property of potentially disposed object may result in exception.")]
        public bool V3178
        {
            get { return CodeIsEnabled("V3178"); }
            set { ChangeInErrors("V3178", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling element access method for potentially empty collection may result in exception.")]
        public bool V3179
        {
            get { return CodeIsEnabled("V3179"); }
            set { ChangeInErrors("V3179", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'HasFlag' method always returns 'true' because the value '0' is passed as its argument.")]
        public bool V3180
        {
            get { return CodeIsEnabled("V3180"); }
            set { ChangeInErrors("V3180", value); }
        }

        [Category("1. General Analysis")]
        [Description("The result of '&' operator is '0' because one of the operands is '0'.")]
        public bool V3181
        {
            get { return CodeIsEnabled("V3181"); }
            set { ChangeInErrors("V3181", value); }
        }

        [Category("1. General Analysis")]
        [Description("The result of '&' operator is always '0'.")]
        public bool V3182
        {
            get { return CodeIsEnabled("V3182"); }
            set { ChangeInErrors("V3182", value); }
        }

        [Category("1. General Analysis")]
        [Description("Code formatting implies that the statement should not be a part of the 'then' branch that belongs to the preceding 'if' statement.")]
        public bool V3183
        {
            get { return CodeIsEnabled("V3183"); }
            set { ChangeInErrors("V3183", value); }
        }

        [Category("1. General Analysis")]
        [Description("The argument's value is greater than the size of the collection. Passing the value into the 'Foo' method will result in an exception.")]
        public bool V3184
        {
            get { return CodeIsEnabled("V3184"); }
            set { ChangeInErrors("V3184", value); }
        }

        [Category("1. General Analysis")]
        [Description("An argument containing a file path could be mixed up with another argument. The other function parameter expects a file path instead.")]
        public bool V3185
        {
            get { return CodeIsEnabled("V3185"); }
            set { ChangeInErrors("V3185", value); }
        }

        [Category("1. General Analysis")]
        [Description("The arguments violate the bounds of collection. Passing these values into the method will result in an exception.")]
        public bool V3186
        {
            get { return CodeIsEnabled("V3186"); }
            set { ChangeInErrors("V3186", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parts of an SQL query are not delimited by any separators or whitespaces. Executing this query may lead to an error.")]
        public bool V3187
        {
            get { return CodeIsEnabled("V3187"); }
            set { ChangeInErrors("V3187", value); }
        }

        /// <summary>
        /// This is the first General code whose description is tagged "Unity Engine.". Later
        /// Unity-tagged codes here and all eight Optimization codes share the prefix, but it plays
        /// no part in how the accessors behave.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Unity Engine. The value of an expression is a potentially destroyed Unity object or null. Member invocation on this value may lead to an exception.")]
        public bool V3188
        {
            get { return CodeIsEnabled("V3188"); }
            set { ChangeInErrors("V3188", value); }
        }

        [Category("1. General Analysis")]
        [Description("The assignment to a member of the readonly field will have no effect when the field is of a value type. Consider restricting the type parameter to reference types.")]
        public bool V3189
        {
            get { return CodeIsEnabled("V3189"); }
            set { ChangeInErrors("V3189", value); }
        }

        [Category("1. General Analysis")]
        [Description("Concurrent modification of a variable may lead to errors.")]
        public bool V3190
        {
            get { return CodeIsEnabled("V3190"); }
            set { ChangeInErrors("V3190", value); }
        }

        [Category("1. General Analysis")]
        [Description("Iteration through collection makes no sense because it is always empty.")]
        public bool V3191
        {
            get { return CodeIsEnabled("V3191"); }
            set { ChangeInErrors("V3191", value); }
        }

        [Category("1. General Analysis")]
        [Description("Type member is used in the 'GetHashCode' method but is missing from the 'Equals' method.")]
        public bool V3192
        {
            get { return CodeIsEnabled("V3192"); }
            set { ChangeInErrors("V3192", value); }
        }

        [Category("1. General Analysis")]
        [Description("Data processing results are potentially used before asynchronous output reading is complete. Consider calling 'WaitForExit' overload with no arguments before using the data.")]
        public bool V3193
        {
            get { return CodeIsEnabled("V3193"); }
            set { ChangeInErrors("V3193", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling 'OfType' for collection will return an empty collection. It is not possible to cast collection elements to the type parameter.")]
        public bool V3194
        {
            get { return CodeIsEnabled("V3194"); }
            set { ChangeInErrors("V3194", value); }
        }

        [Category("1. General Analysis")]
        [Description("Collection initializer implicitly calls 'Add' method. Using it on member with default value of null will result in null dereference exception.")]
        public bool V3195
        {
            get { return CodeIsEnabled("V3195"); }
            set { ChangeInErrors("V3195", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parameter is not utilized inside the method body, but an identifier with a similar name is used inside the same method.")]
        public bool V3196
        {
            get { return CodeIsEnabled("V3196"); }
            set { ChangeInErrors("V3196", value); }
        }

        [Category("1. General Analysis")]
        [Description("The compared value inside the 'Object.Equals' override is converted to a different type that does not contain the override.")]
        public bool V3197
        {
            get { return CodeIsEnabled("V3197"); }
            set { ChangeInErrors("V3197", value); }
        }

        [Category("1. General Analysis")]
        [Description("The variable is assigned the same value that it already holds.")]
        public bool V3198
        {
            get { return CodeIsEnabled("V3198"); }
            set { ChangeInErrors("V3198", value); }
        }

        [Category("1. General Analysis")]
        [Description("The index from end operator is used with the value that is less than or equal to zero. Collection index will be out of bounds.")]
        public bool V3199
        {
            get { return CodeIsEnabled("V3199"); }
            set { ChangeInErrors("V3199", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible overflow. The expression will be evaluated before casting. Consider casting one of the operands instead.")]
        public bool V3200
        {
            get { return CodeIsEnabled("V3200"); }
            set { ChangeInErrors("V3200", value); }
        }

        [Category("1. General Analysis")]
        [Description("Return value is not always used. Consider inspecting the 'foo' method.")]
        public bool V3201
        {
            get { return CodeIsEnabled("V3201"); }
            set { ChangeInErrors("V3201", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unreachable code detected. The 'case' value is out of the range of the match expression.")]
        public bool V3202
        {
            get { return CodeIsEnabled("V3202"); }
            set { ChangeInErrors("V3202", value); }
        }

        [Category("1. General Analysis")]
        [Description("Method parameter is not used.")]
        public bool V3203
        {
            get { return CodeIsEnabled("V3203"); }
            set { ChangeInErrors("V3203", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression is always false due to implicit type conversion. Overflow check is incorrect.")]
        public bool V3204
        {
            get { return CodeIsEnabled("V3204"); }
            set { ChangeInErrors("V3204", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Improper creation of\u00A0'MonoBehaviour' or 'ScriptableObject' object using the 'new' operator. Use the special object creation method instead.")]
        public bool V3205
        {
            get { return CodeIsEnabled("V3205"); }
            set { ChangeInErrors("V3205", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. A direct call to the coroutine-like method will not start it. Use the 'StartCoroutine' method instead.")]
        public bool V3206
        {
            get { return CodeIsEnabled("V3206"); }
            set { ChangeInErrors("V3206", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'not A or B' logical pattern may not work as expected. The 'not' pattern is matched only to the first expression from the 'or' pattern.")]
        public bool V3207
        {
            get { return CodeIsEnabled("V3207"); }
            set { ChangeInErrors("V3207", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Using 'WeakReference' with 'UnityEngine.Object' is not supported. GC will not reclaim the object's memory because it is linked to a native object.")]
        public bool V3208
        {
            get { return CodeIsEnabled("V3208"); }
            set { ChangeInErrors("V3208", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Using await on 'Awaitable' object more than once can lead to exception or deadlock, as such objects are returned to the pool after being awaited.")]
        public bool V3209
        {
            get { return CodeIsEnabled("V3209"); }
            set { ChangeInErrors("V3209", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Unity does not allow removing the 'Transform' component using 'Destroy' or 'DestroyImmediate' methods. The method call will be ignored.")]
        public bool V3210
        {
            get { return CodeIsEnabled("V3210"); }
            set { ChangeInErrors("V3210", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. The operators '?.', '??' and '??=' do not correctly handle destroyed objects derived from 'UnityEngine.Object'.")]
        public bool V3211
        {
            get { return CodeIsEnabled("V3211"); }
            set { ChangeInErrors("V3211", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Pattern matching does not correctly handle destroyed objects derived from 'UnityEngine.Object'.")]
        public bool V3212
        {
            get { return CodeIsEnabled("V3212"); }
            set { ChangeInErrors("V3212", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. The 'GetComponent' method must be instantiated with a type that inherits from 'UnityEngine.Component'.")]
        public bool V3213
        {
            get { return CodeIsEnabled("V3213"); }
            set { ChangeInErrors("V3213", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Using Unity API in the background thread may result in an error.")]
        public bool V3214
        {
            get { return CodeIsEnabled("V3214"); }
            set { ChangeInErrors("V3214", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Passing a method name as a string literal into the 'StartCoroutine' is unreliable.")]
        public bool V3215
        {
            get { return CodeIsEnabled("V3215"); }
            set { ChangeInErrors("V3215", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unity Engine. Checking a field with a specific Unity Engine type for null may not work correctly due to implicit field initialization by the engine.")]
        public bool V3216
        {
            get { return CodeIsEnabled("V3216"); }
            set { ChangeInErrors("V3216", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible overflow as a result of an arithmetic operation.")]
        public bool V3217
        {
            get { return CodeIsEnabled("V3217"); }
            set { ChangeInErrors("V3217", value); }
        }

        [Category("1. General Analysis")]
        [Description("Loop condition may be incorrect due to an off-by-one error.")]
        public bool V3218
        {
            get { return CodeIsEnabled("V3218"); }
            set { ChangeInErrors("V3218", value); }
        }

        [Category("1. General Analysis")]
        [Description("The variable was changed after it was captured in a LINQ method with deferred execution. The original value will not be used when the method is executed.")]
        public bool V3219
        {
            get { return CodeIsEnabled("V3219"); }
            set { ChangeInErrors("V3219", value); }
        }

        [Category("1. General Analysis")]
        [Description("The result of the LINQ method with deferred execution is never used. The method will not be executed.")]
        public bool V3220
        {
            get { return CodeIsEnabled("V3220"); }
            set { ChangeInErrors("V3220", value); }
        }

        [Category("1. General Analysis")]
        [Description("Modifying a collection during its enumeration will lead to an exception.")]
        public bool V3221
        {
            get { return CodeIsEnabled("V3221"); }
            set { ChangeInErrors("V3221", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potential resource leak. An inner IDisposable object might remain non-disposed if the constructor of the outer object throws an exception.")]
        public bool V3222
        {
            get { return CodeIsEnabled("V3222"); }
            set { ChangeInErrors("V3222", value); }
        }

        [Category("1. General Analysis")]
        [Description("Inconsistent use of a potentially shared variable with and without a lock can lead to a data race.")]
        public bool V3223
        {
            get { return CodeIsEnabled("V3223"); }
            set { ChangeInErrors("V3223", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider using an overload with 'IEqualityComparer', as it is present in similar cases for the same collection element type.")]
        public bool V3224
        {
            get { return CodeIsEnabled("V3224"); }
            set { ChangeInErrors("V3224", value); }
        }

        [Category("1. General Analysis")]
        [Description("A data reading method returns the number of bytes that were read and cannot return the value of -1.")]
        public bool V3225
        {
            get { return CodeIsEnabled("V3225"); }
            set { ChangeInErrors("V3225", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potential resource leak. The disposing method will not be called if an exception occurs in the 'try' block. Consider calling it in the 'finally' block.")]
        public bool V3226
        {
            get { return CodeIsEnabled("V3226"); }
            set { ChangeInErrors("V3226", value); }
        }

        [Category("1. General Analysis")]
        [Description("The precedence of the arithmetic operator is higher than that of the shift operator. Consider using parentheses in the expression.")]
        public bool V3227
        {
            get { return CodeIsEnabled("V3227"); }
            set { ChangeInErrors("V3227", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is possible that an assigned variable should be used in the next condition. Consider checking for misprints.")]
        public bool V3228
        {
            get { return CodeIsEnabled("V3228"); }
            set { ChangeInErrors("V3228", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'GetHashCode' method may return different hash codes for equal objects. It uses an object reference to generate a hash for a variable. Check the implementation of the 'Equals' method.")]
        public bool V3229
        {
            get { return CodeIsEnabled("V3229"); }
            set { ChangeInErrors("V3229", value); }
        }

        [Category("1. General Analysis")]
        [Description("Comparison with 'typeof(Nullable<T>)' is meaningless. Calling 'GetType()' on a nullable variable never returns 'Nullable<T>'.")]
        public bool V3230
        {
            get { return CodeIsEnabled("V3230"); }
            set { ChangeInErrors("V3230", value); }
        }

        [Category("1. General Analysis")]
        [Description("Async method returning 'void' throws an exception. Callers will not be able to catch this exception. Consider replacing the return type with 'Task'.")]
        public bool V3231
        {
            get { return CodeIsEnabled("V3231"); }
            set { ChangeInErrors("V3231", value); }
        }

        /// <summary>
        /// Last General Analysis code. Its description is repeated on V5631 under OWASP, and as
        /// with the other shared texts the two codes are switched separately.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Use of externally-controlled format string. Potentially tainted data is used as a format string.")]
        public bool V3232
        {
            get { return CodeIsEnabled("V3232"); }
            set { ChangeInErrors("V3232", value); }
        }

        /// <summary>
        /// Optimization codes V4001 to V4008 are declared exactly like the General ones. Only the
        /// Category text differs, so moving a code to another group in the grid means changing just
        /// that attribute.
        /// </summary>
        [Category("3. Optimization")]
        [Description("Unity Engine. Boxing inside a frequently called method may decrease performance.")]
        public bool V4001
        {
            // Like every per-code getter, this returns CodeIsEnabled's answer as is.
            // DisableOPAnalysis is not consulted here.
            get { return CodeIsEnabled("V4001"); }
            set { ChangeInErrors("V4001", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. Avoid storing consecutive concatenations inside a single string in performance-sensitive context. Consider using StringBuilder to improve performance.")]
        public bool V4002
        {
            get { return CodeIsEnabled("V4002"); }
            set { ChangeInErrors("V4002", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. Avoid capturing variable in performance-sensitive context. This can lead to decreased performance.")]
        public bool V4003
        {
            get { return CodeIsEnabled("V4003"); }
            set { ChangeInErrors("V4003", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. New array object is returned from method or property. Using such member in performance-sensitive context can lead to decreased performance.")]
        public bool V4004
        {
            get { return CodeIsEnabled("V4004"); }
            set { ChangeInErrors("V4004", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. The expensive operation is performed inside method or property. Using such member in performance-sensitive context can lead to decreased performance.")]
        public bool V4005
        {
            get { return CodeIsEnabled("V4005"); }
            set { ChangeInErrors("V4005", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. Multiple operations between complex and numeric values. Prioritizing operations between numeric values can optimize execution time.")]
        public bool V4006
        {
            get { return CodeIsEnabled("V4006"); }
            set { ChangeInErrors("V4006", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. Avoid creating and destroying UnityEngine objects in performance-sensitive context. Consider activating and deactivating them instead.")]
        public bool V4007
        {
            get { return CodeIsEnabled("V4007"); }
            set { ChangeInErrors("V4007", value); }
        }

        [Category("3. Optimization")]
        [Description("Unity Engine. Avoid using memory allocation Physics APIs in performance-sensitive context.")]
        public bool V4008
        {
            get { return CodeIsEnabled("V4008"); }
            set { ChangeInErrors("V4008", value); }
        }

        /// <summary>
        /// The OWASP codes V5601 to V5631 follow, each description starting with "OWASP.". As
        /// elsewhere, the accessor pair is the only behaviour, and the state goes through the
        /// inherited methods.
        /// </summary>
        [Category("2. OWASP")]
        [Description("OWASP. Storing credentials inside source code can lead to security issues.")]
        public bool V5601
        {
            get { return CodeIsEnabled("V5601"); }
            set { ChangeInErrors("V5601", value); }
        }

        /// <summary>
        /// V5602 through V5607 reuse the texts of V3006, V3052, V3054, V3083, V3163 and V3164
        /// behind the OWASP prefix. Each has its own literal and its own row.
        /// </summary>
        [Category("2. OWASP")]
        [Description("OWASP. The object was created but it is not being used. The 'throw' keyword could be missing.")]
        public bool V5602
        {
            get { return CodeIsEnabled("V5602"); }
            set { ChangeInErrors("V5602", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. The original exception object was swallowed. Stack of original exception could be lost.")]
        public bool V5603
        {
            get { return CodeIsEnabled("V5603"); }
            set { ChangeInErrors("V5603", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Potentially unsafe double-checked locking. Use volatile variable(s) or synchronization primitives to avoid this.")]
        public bool V5604
        {
            get { return CodeIsEnabled("V5604"); }
            set { ChangeInErrors("V5604", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Unsafe invocation of event, NullReferenceException is possible. Consider assigning event to a local variable before invoking it.")]
        public bool V5605
        {
            get { return CodeIsEnabled("V5605"); }
            set { ChangeInErrors("V5605", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. An exception handling block does not contain any code.")]
        public bool V5606
        {
            get { return CodeIsEnabled("V5606"); }
            set { ChangeInErrors("V5606", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Exception classes should be publicly accessible.")]
        public bool V5607
        {
            get { return CodeIsEnabled("V5607"); }
            set { ChangeInErrors("V5607", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible SQL injection. Potentially tainted data is used to create SQL command.")]
        public bool V5608
        {
            get { return CodeIsEnabled("V5608"); }
            set { ChangeInErrors("V5608", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible path traversal vulnerability. Potentially tainted data is used as a path.")]
        public bool V5609
        {
            get { return CodeIsEnabled("V5609"); }
            set { ChangeInErrors("V5609", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible XSS vulnerability. Potentially tainted data might be used to execute a malicious script.")]
        public bool V5610
        {
            get { return CodeIsEnabled("V5610"); }
            set { ChangeInErrors("V5610", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Potential insecure deserialization vulnerability. Potentially tainted data is used to create an object using deserialization.")]
        public bool V5611
        {
            get { return CodeIsEnabled("V5611"); }
            set { ChangeInErrors("V5611", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Do not use old versions of SSL/TLS protocols as it may cause security issues.")]
        public bool V5612
        {
            get { return CodeIsEnabled("V5612"); }
            set { ChangeInErrors("V5612", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Use of outdated cryptographic algorithm is not recommended.")]
        public bool V5613
        {
            get { return CodeIsEnabled("V5613"); }
            set { ChangeInErrors("V5613", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Potential XXE vulnerability. Insecure XML parser is used to process potentially tainted data.")]
        public bool V5614
        {
            get { return CodeIsEnabled("V5614"); }
            set { ChangeInErrors("V5614", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Potential XEE vulnerability. Insecure XML parser is used to process potentially tainted data.")]
        public bool V5615
        {
            get { return CodeIsEnabled("V5615"); }
            set { ChangeInErrors("V5615", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible command injection. Potentially tainted data is used to create OS command.")]
        public bool V5616
        {
            get { return CodeIsEnabled("V5616"); }
            set { ChangeInErrors("V5616", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Assigning potentially negative or large value as timeout of HTTP session can lead to excessive session expiration time.")]
        public bool V5617
        {
            get { return CodeIsEnabled("V5617"); }
            set { ChangeInErrors("V5617", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible server-side request forgery. Potentially tainted data is used in the URL.")]
        public bool V5618
        {
            get { return CodeIsEnabled("V5618"); }
            set { ChangeInErrors("V5618", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible log injection. Potentially tainted data is written into logs.")]
        public bool V5619
        {
            get { return CodeIsEnabled("V5619"); }
            set { ChangeInErrors("V5619", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible LDAP injection. Potentially tainted data is used in a search filter.")]
        public bool V5620
        {
            get { return CodeIsEnabled("V5620"); }
            set { ChangeInErrors("V5620", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Error message contains potentially sensitive data that may be exposed.")]
        public bool V5621
        {
            get { return CodeIsEnabled("V5621"); }
            set { ChangeInErrors("V5621", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible XPath injection. Potentially tainted data is used in the XPath expression.")]
        public bool V5622
        {
            get { return CodeIsEnabled("V5622"); }
            set { ChangeInErrors("V5622", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible open redirect vulnerability. Potentially tainted data is used in the URL.")]
        public bool V5623
        {
            get { return CodeIsEnabled("V5623"); }
            set { ChangeInErrors("V5623", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Use of potentially tainted data in configuration may lead to security issues.")]
        public bool V5624
        {
            get { return CodeIsEnabled("V5624"); }
            set { ChangeInErrors("V5624", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Referenced package contains vulnerability.")]
        public bool V5625
        {
            get { return CodeIsEnabled("V5625"); }
            set { ChangeInErrors("V5625", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible ReDoS vulnerability. Potentially tainted data is processed by regular expression that contains an unsafe pattern.")]
        public bool V5626
        {
            get { return CodeIsEnabled("V5626"); }
            set { ChangeInErrors("V5626", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible NoSQL injection. Potentially tainted data is used to create query.")]
        public bool V5627
        {
            get { return CodeIsEnabled("V5627"); }
            set { ChangeInErrors("V5627", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible Zip Slip vulnerability. Potentially tainted data is used in the path to\u00A0extract\u00A0the file.")]
        public bool V5628
        {
            get { return CodeIsEnabled("V5628"); }
            set { ChangeInErrors("V5628", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Code contains invisible characters that may alter its logic. Consider enabling the display of invisible characters in the code editor.")]
        public bool V5629
        {
            get { return CodeIsEnabled("V5629"); }
            set { ChangeInErrors("V5629", value); }
        }

        [Category("2. OWASP")]
        [Description("OWASP. Possible cookie injection. Potentially tainted data is used to create a cookie.")]
        public bool V5630
        {
            get { return CodeIsEnabled("V5630"); }
            set { ChangeInErrors("V5630", value); }
        }

        /// <summary>
        /// Last property in the region, and its text matches V3232. A new OWASP code would follow
        /// here with the next number and the same "2. OWASP" category text.
        /// </summary>
        [Category("2. OWASP")]
        [Description("OWASP. Use of externally-controlled format string. Potentially tainted data is used as a format string.")]
        public bool V5631
        {
            get { return CodeIsEnabled("V5631"); }
            set { ChangeInErrors("V5631", value); }
        }

        #endregion
    }
}
