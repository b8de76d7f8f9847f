/*
 * Exposes C++ diagnostic codes as on/off bool properties for a settings page, one property per
 * code, in three categories: General Analysis, Customers' Specific and MISRA. No property keeps
 * state of its own. Its getter asks the inherited CodeIsEnabled about the code string, and its
 * setter hands the new value to ChangeInErrors, so those two methods decide where each flag lives
 * and how it is kept. The Category and Description attributes from System.ComponentModel are
 * metadata that designers, such as a property grid, read through reflection to group the rows and
 * show help text. Nothing but matching spelling ties a property's name to the code string its
 * accessors pass on.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        #region General Analysis Category

        #region V1106 - V1119

        /// <summary>
        /// Category groups by exact string match, so every General Analysis property must repeat
        /// "1. General Analysis" character for character; a one-letter difference creates a
        /// separate group. The leading number means a designer that sorts category names
        /// alphabetically lists this group before the "4." and "5." groups.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Qt. Class inherited from 'QObject' should contain at least one constructor that takes a pointer to 'QObject'.")]
        public bool V1106
        {
            // The getter has no backing field and calls CodeIsEnabled on every read, so a designer
            // refreshing the row sees whatever state that method consults at that moment, never a
            // copy cached in this property.
            get { return CodeIsEnabled("V1106"); }
            // The setter passes value on unchanged for both true and false, so the meaning of a
            // tick rests entirely on ChangeInErrors. The key here must stay identical to the
            // getter's; otherwise the box would show one code while editing another.
            set { ChangeInErrors("V1106", value); }
        }

        /// <summary>
        /// To add a diagnostic, copy one block and change four things together: the property name,
        /// the description, and the code string in both accessors. For example, a hypothetical
        /// V1120 entry would need "V1120" as the name, in CodeIsEnabled and in ChangeInErrors.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function was declared as accepting unspecified number of parameters. Consider explicitly specifying the function parameters list.")]
        public bool V1107
        {
            get { return CodeIsEnabled("V1107"); }
            set { ChangeInErrors("V1107", value); }
        }

        /// <summary>
        /// Attribute arguments must be compile-time constants, so this description can't be
        /// assembled or translated at run time inside the attribute; changing the wording means
        /// editing the literal itself.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Constraint specified in a custom function annotation on the parameter is violated.")]
        public bool V1108
        {
            get { return CodeIsEnabled("V1108"); }
            set { ChangeInErrors("V1108", value); }
        }

        /// <summary>
        /// No DisplayName attribute is given, so designers label the row with the property name,
        /// here V1109, and the Description text is the only readable explanation of the code that
        /// the user sees.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function is deprecated. Consider switching to an equivalent newer function.")]
        public bool V1109
        {
            get { return CodeIsEnabled("V1109"); }
            set { ChangeInErrors("V1109", value); }
        }

        /// <summary>
        /// V1106 and V1110 both concern classes derived from 'QObject', but the "Qt." prefix
        /// appears only in V1106's description text. Grouping comes from Category alone, so the two
        /// sit together in General Analysis whatever their text says.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Constructor of a class inherited from 'QObject' does not use a pointer to a parent object.")]
        public bool V1110
        {
            get { return CodeIsEnabled("V1110"); }
            set { ChangeInErrors("V1110", value); }
        }

        /// <summary>
        /// Properties are declared in ascending code order, but a designer that sorts rows
        /// alphabetically orders them by name anyway, so position in the file does not by itself
        /// control the displayed order.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The index was used without check after it was checked in previous lines.")]
        public bool V1111
        {
            get { return CodeIsEnabled("V1111"); }
            set { ChangeInErrors("V1111", value); }
        }

        /// <summary>
        /// The property type is bool, so a designer offers exactly two states; there is no third
        /// value for an unknown or inherited setting at this level.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Comparing expressions with different signedness can lead to unexpected results.")]
        public bool V1112
        {
            get { return CodeIsEnabled("V1112"); }
            set { ChangeInErrors("V1112", value); }
        }

        /// <summary>
        /// Quoted identifiers such as 'memset' use single quotes, which need no escaping inside a
        /// C# string literal; a double quote in the text would need one.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Potential resource leak. Calling the 'memset' function will change the pointer itself, not the allocated resource. Check the first and third arguments.")]
        public bool V1113
        {
            get { return CodeIsEnabled("V1113"); }
            set { ChangeInErrors("V1113", value); }
        }

        /// <summary>
        /// Neither accessor validates anything, so any bool assignment, from a designer or from
        /// code, reaches ChangeInErrors directly.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious use of type conversion operator when working with COM interfaces. Consider using the 'QueryInterface' member function.")]
        public bool V1114
        {
            get { return CodeIsEnabled("V1114"); }
            set { ChangeInErrors("V1114", value); }
        }

        /// <summary>
        /// Each accessor names only its own code, so reading or writing V1115 passes no other
        /// code's key to CodeIsEnabled or ChangeInErrors.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function annotated with the 'pure' attribute has side effects.")]
        public bool V1115
        {
            get { return CodeIsEnabled("V1115"); }
            set { ChangeInErrors("V1115", value); }
        }

        [Category("1. General Analysis")]
        [Description("Creating an exception object without an explanatory message may result in insufficient logging.")]
        public bool V1116
        {
            // Reading the property has no side effect here beyond the CodeIsEnabled call, so
            // designers may query it as often as they refresh.
            get { return CodeIsEnabled("V1116"); }
            set { ChangeInErrors("V1116", value); }
        }

        [Category("1. General Analysis")]
        [Description("The declared function type is cv-qualified. The behavior when using this type is undefined.")]
        public bool V1117
        {
            get { return CodeIsEnabled("V1117"); }
            set { ChangeInErrors("V1117", value); }
        }

        /// <summary>
        /// The description text is what a user reads to decide whether to enable the code, so
        /// rewording it changes only the help shown and not which key V1118 reads or writes.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Excessive file permissions can lead to vulnerabilities. Consider restricting file permissions.")]
        public bool V1118
        {
            get { return CodeIsEnabled("V1118"); }
            set { ChangeInErrors("V1118", value); }
        }

        /// <summary>
        /// This is the last General Analysis entry; a new code for this group belongs in this
        /// region, with the same Category string as the entries above.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Preprocessing directive is present within a macro argument. This leads to undefined behavior.")]
        public bool V1119
        {
            // The key "V1119" is a plain string literal, so a typo here still compiles; a
            // misspelled key would only show up as a row that doesn't reflect its code's setting.
            get { return CodeIsEnabled("V1119"); }
            set { ChangeInErrors("V1119", value); }
        }

        #endregion

        #endregion

        #region Customers' Specific Category

        #region V2001 - V2023

        /// <summary>
        /// The Customers' Specific category string includes the apostrophe and the "4." prefix, and
        /// every property in this section must spell it exactly this way to land in one group.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Consider using the extended version of the 'foo' function here.")]
        public bool V2001
        {
            // Same accessor pattern as the General Analysis entries: the read goes straight to
            // CodeIsEnabled with "V2001", and nothing is stored in this class.
            get { return CodeIsEnabled("V2001"); }
            set { ChangeInErrors("V2001", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Consider using the 'Ptr' version of the 'foo' function here.")]
        public bool V2002
        {
            get { return CodeIsEnabled("V2002"); }
            set { ChangeInErrors("V2002", value); }
        }

        /// <summary>
        /// V2003 and V2004 are separate keys for the signed and unsigned cases of float-to-integer
        /// conversion, so a user can enable one without the other.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Explicit conversion from 'float/double' type to signed integer type.")]
        public bool V2003
        {
            get { return CodeIsEnabled("V2003"); }
            set { ChangeInErrors("V2003", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Explicit conversion from 'float/double' type to unsigned integer type.")]
        public bool V2004
        {
            get { return CodeIsEnabled("V2004"); }
            set { ChangeInErrors("V2004", value); }
        }

        /// <summary>
        /// V2005 here and V2533 in the MISRA group both describe C-style casts but use distinct
        /// keys and categories; toggling one passes only its own key to ChangeInErrors.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("C-style explicit type casting is utilized. Consider using: static_cast/const_cast/reinterpret_cast.")]
        public bool V2005
        {
            get { return CodeIsEnabled("V2005"); }
            set { ChangeInErrors("V2005", value); }
        }

        /// <summary>
        /// V2006 covers enum-to-integer conversion and V2022 the opposite direction; they are
        /// independent flags even though their descriptions mirror each other.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Implicit type conversion from enum type to integer type.")]
        public bool V2006
        {
            get { return CodeIsEnabled("V2006"); }
            set { ChangeInErrors("V2006", value); }
        }

        /// <summary>
        /// "NN" in this description is literal text: an attribute string is a constant, so nothing
        /// in this class replaces it with an actual value before it is displayed.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("This expression can be simplified. One of the operands in the operation equals NN. Probably it is a mistake.")]
        public bool V2007
        {
            get { return CodeIsEnabled("V2007"); }
            set { ChangeInErrors("V2007", value); }
        }

        /// <summary>
        /// "NN" and 'Foo' here are likewise shown verbatim in the help text; substituting a real
        /// complexity number or function name can't happen through this attribute.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Cyclomatic complexity: NN. Consider refactoring the 'Foo' function.")]
        public bool V2008
        {
            get { return CodeIsEnabled("V2008"); }
            set { ChangeInErrors("V2008", value); }
        }

        /// <summary>
        /// The quoted 'Foo' is part of the constant description and reaches the user exactly as
        /// written.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Consider passing the 'Foo' argument as a pointer/reference to const.")]
        public bool V2009
        {
            get { return CodeIsEnabled("V2009"); }
            set { ChangeInErrors("V2009", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Handling of two different exception types is identical.")]
        public bool V2010
        {
            get { return CodeIsEnabled("V2010"); }
            set { ChangeInErrors("V2010", value); }
        }

        /// <summary>
        /// This text mixes both placeholder styles, "NN" and 'Foo'; like the others it is passed to
        /// the attribute unchanged.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Consider inspecting signed and unsigned function arguments. See NN argument of function 'Foo' in derived class and base class.")]
        public bool V2011
        {
            get { return CodeIsEnabled("V2011"); }
            set { ChangeInErrors("V2011", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Possibility of decreased performance. It is advised to pass arguments to std::unary_function/std::binary_function template as references.")]
        public bool V2012
        {
            get { return CodeIsEnabled("V2012"); }
            set { ChangeInErrors("V2012", value); }
        }

        /// <summary>
        /// The single letter "N" here is also placeholder text kept as written; it is not a format
        /// argument, since no formatting happens on Description values in this class.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Consider inspecting the correctness of handling the N argument in the 'Foo' function.")]
        public bool V2013
        {
            get { return CodeIsEnabled("V2013"); }
            set { ChangeInErrors("V2013", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Don't use terminating functions in library code.")]
        public bool V2014
        {
            get { return CodeIsEnabled("V2014"); }
            set { ChangeInErrors("V2014", value); }
        }

        /// <summary>
        /// Getter and setter spell the same key "V2015", which keeps reading and writing on one
        /// code.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("An identifier declared in an inner scope should not hide an identifier in an outer scope.")]
        public bool V2015
        {
            get { return CodeIsEnabled("V2015"); }
            set { ChangeInErrors("V2015", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Consider inspecting the function call. The function was annotated as dangerous.")]
        public bool V2016
        {
            get { return CodeIsEnabled("V2016"); }
            set { ChangeInErrors("V2016", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("String literal is identical to variable name. It is possible that the variable should be used instead of the string literal.")]
        public bool V2017
        {
            get { return CodeIsEnabled("V2017"); }
            set { ChangeInErrors("V2017", value); }
        }

        /// <summary>
        /// V2018 and V2019 split qualifier removal into 'const' and 'volatile' cases with separate
        /// keys, so each is toggled on its own.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Cast should not remove 'const' qualifier from the type that is pointed to by a pointer or a reference.")]
        public bool V2018
        {
            get { return CodeIsEnabled("V2018"); }
            set { ChangeInErrors("V2018", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Cast should not remove 'volatile' qualifier from the type that is pointed to by a pointer or a reference.")]
        public bool V2019
        {
            get { return CodeIsEnabled("V2019"); }
            set { ChangeInErrors("V2019", value); }
        }

        /// <summary>
        /// The description can mention C++ syntax such as 'break;' because it is plain display
        /// text; the semicolons have no meaning to this class.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("The loop body contains the 'break;' / 'continue;' statement. This may complicate the control flow.")]
        public bool V2020
        {
            get { return CodeIsEnabled("V2020"); }
            set { ChangeInErrors("V2020", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Using assertions may cause the abnormal program termination in undesirable contexts.")]
        public bool V2021
        {
            get { return CodeIsEnabled("V2021"); }
            set { ChangeInErrors("V2021", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Implicit type conversion from integer type to enum type.")]
        public bool V2022
        {
            get { return CodeIsEnabled("V2022"); }
            set { ChangeInErrors("V2022", value); }
        }

        /// <summary>
        /// This is the last Customers' Specific entry; a new code in this range belongs in this
        /// region with the "4. Customers' Specific" category string.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Absence of the 'override' specifier when overriding a virtual function may cause a mismatch of signatures.")]
        public bool V2023
        {
            // As in every property here, the setter's key matches the property name, so the row
            // labelled V2023 edits the V2023 flag.
            get { return CodeIsEnabled("V2023"); }
            set { ChangeInErrors("V2023", value); }
        }

        #endregion

        #endregion

        #region MISRA Category

        #region V2501 - V2565

        /// <summary>
        /// The MISRA category is "5. MISRA", so under alphabetical sorting of category names this
        /// group follows "4. Customers' Specific". Each description in this section also begins
        /// with "MISRA."; that prefix is only text and doesn't affect grouping.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Octal constants should not be used.")]
        public bool V2501
        {
            get { return CodeIsEnabled("V2501"); }
            set { ChangeInErrors("V2501", value); }
        }

        /// <summary>
        /// V2502, V2505 and V2529 all concern 'goto' but are distinct keys; disabling the general
        /// ban in V2502 passes only "V2502" to ChangeInErrors and leaves the other two entries as
        /// they are.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The 'goto' statement should not be used.")]
        public bool V2502
        {
            get { return CodeIsEnabled("V2502"); }
            set { ChangeInErrors("V2502", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Implicitly specified enumeration constants should be unique. Consider specifying non-unique constants explicitly.")]
        public bool V2503
        {
            get { return CodeIsEnabled("V2503"); }
            set { ChangeInErrors("V2503", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Size of an array is not specified.")]
        public bool V2504
        {
            get { return CodeIsEnabled("V2504"); }
            set { ChangeInErrors("V2504", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The 'goto' statement shouldn't jump to a label declared earlier.")]
        public bool V2505
        {
            get { return CodeIsEnabled("V2505"); }
            set { ChangeInErrors("V2505", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. A function should have a single point of exit at the end.")]
        public bool V2506
        {
            get { return CodeIsEnabled("V2506"); }
            set { ChangeInErrors("V2506", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The body of a loop or conditional statement should be enclosed in braces.")]
        public bool V2507
        {
            get { return CodeIsEnabled("V2507"); }
            set { ChangeInErrors("V2507", value); }
        }

        /// <summary>
        /// Function names inside a description, such as 'atof/atoi/atol/atoll', are display text
        /// only; this class does not parse them.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The function with the 'atof/atoi/atol/atoll' name should not be used.")]
        public bool V2508
        {
            get { return CodeIsEnabled("V2508"); }
            set { ChangeInErrors("V2508", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The function with the 'abort/exit/getenv/system' name should not be used.")]
        public bool V2509
        {
            get { return CodeIsEnabled("V2509"); }
            set { ChangeInErrors("V2509", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The function with the 'qsort/bsearch' name should not be used.")]
        public bool V2510
        {
            get { return CodeIsEnabled("V2510"); }
            set { ChangeInErrors("V2510", value); }
        }

        /// <summary>
        /// Each MISRA property follows the same get/set shape, so a rule's enabled state depends
        /// only on what CodeIsEnabled returns for its key.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Memory allocation and deallocation functions should not be used.")]
        public bool V2511
        {
            get { return CodeIsEnabled("V2511"); }
            set { ChangeInErrors("V2511", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The macro with the 'setjmp' name and the function with the 'longjmp' name should not be used.")]
        public bool V2512
        {
            get { return CodeIsEnabled("V2512"); }
            set { ChangeInErrors("V2512", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Unbounded functions performing string operations should not be used.")]
        public bool V2513
        {
            get { return CodeIsEnabled("V2513"); }
            set { ChangeInErrors("V2513", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Unions should not be used.")]
        public bool V2514
        {
            get { return CodeIsEnabled("V2514"); }
            set { ChangeInErrors("V2514", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Declaration should contain no more than two levels of pointer nesting.")]
        public bool V2515
        {
            get { return CodeIsEnabled("V2515"); }
            set { ChangeInErrors("V2515", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The 'if' ... 'else if' construct should be terminated with an 'else' statement.")]
        public bool V2516
        {
            get { return CodeIsEnabled("V2516"); }
            set { ChangeInErrors("V2516", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Literal suffixes should not contain lowercase characters.")]
        public bool V2517
        {
            get { return CodeIsEnabled("V2517"); }
            set { ChangeInErrors("V2517", value); }
        }

        /// <summary>
        /// V2518 and V2522 both constrain where 'default' sits in a switch, with different
        /// strictness; as separate flags they can be on together or apart.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The 'default' label should be either the first or the last label of a 'switch' statement.")]
        public bool V2518
        {
            get { return CodeIsEnabled("V2518"); }
            set { ChangeInErrors("V2518", value); }
        }

        /// <summary>
        /// V2519, V2520 and V2525 also deal with switch statements; each keeps its own key, so the
        /// switch rules can be mixed freely in the settings.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Every 'switch' statement should have a 'default' label, which, in addition to the terminating 'break' statement, should contain either a statement or a comment.")]
        public bool V2519
        {
            get { return CodeIsEnabled("V2519"); }
            set { ChangeInErrors("V2519", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Every switch-clause should be terminated by an unconditional 'break' or 'throw' statement.")]
        public bool V2520
        {
            get { return CodeIsEnabled("V2520"); }
            set { ChangeInErrors("V2520", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Only the first member of enumerator list should be explicitly initialized, unless all members are explicitly initialized.")]
        public bool V2521
        {
            get { return CodeIsEnabled("V2521"); }
            set { ChangeInErrors("V2521", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The 'switch' statement should have 'default' as the last label.")]
        public bool V2522
        {
            get { return CodeIsEnabled("V2522"); }
            set { ChangeInErrors("V2522", value); }
        }

        /// <summary>
        /// The setter hands both true and false straight to ChangeInErrors, so clearing this box is
        /// as much a call as ticking it.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. All integer constants of unsigned type should have 'u' or 'U' suffix.")]
        public bool V2523
        {
            get { return CodeIsEnabled("V2523"); }
            set { ChangeInErrors("V2523", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. A switch-label should only appear at the top level of the compound statement forming the body of a 'switch' statement.")]
        public bool V2524
        {
            get { return CodeIsEnabled("V2524"); }
            set { ChangeInErrors("V2524", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Every 'switch' statement should contain non-empty switch-clauses.")]
        public bool V2525
        {
            get { return CodeIsEnabled("V2525"); }
            set { ChangeInErrors("V2525", value); }
        }

        /// <summary>
        /// The slash in 'time.h/ctime' is part of the description literal and needs no escaping in
        /// a C# string.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The functions from time.h/ctime should not be used.")]
        public bool V2526
        {
            get { return CodeIsEnabled("V2526"); }
            set { ChangeInErrors("V2526", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. A switch-expression should not have Boolean type. Consider using of 'if-else' construct.")]
        public bool V2527
        {
            get { return CodeIsEnabled("V2527"); }
            set { ChangeInErrors("V2527", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The comma operator should not be used.")]
        public bool V2528
        {
            get { return CodeIsEnabled("V2528"); }
            set { ChangeInErrors("V2528", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Any label should be declared in the same block as 'goto' statement or in any block enclosing it.")]
        public bool V2529
        {
            get { return CodeIsEnabled("V2529"); }
            set { ChangeInErrors("V2529", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Any loop should be terminated with no more than one 'break' or 'goto' statement.")]
        public bool V2530
        {
            get { return CodeIsEnabled("V2530"); }
            set { ChangeInErrors("V2530", value); }
        }

        /// <summary>
        /// 'foo' and 'bar' in this text are constant placeholder words shown as written, just like
        /// 'Foo' in the Customers' Specific section.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Expression of essential type 'foo' should not be explicitly cast to essential type 'bar'.")]
        public bool V2531
        {
            get { return CodeIsEnabled("V2531"); }
            set { ChangeInErrors("V2531", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. String literal should not be assigned to object unless it has type of pointer to const-qualified char.")]
        public bool V2532
        {
            get { return CodeIsEnabled("V2532"); }
            set { ChangeInErrors("V2532", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. C-style and functional notation casts should not be performed.")]
        public bool V2533
        {
            get { return CodeIsEnabled("V2533"); }
            set { ChangeInErrors("V2533", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The loop counter should not have floating-point type.")]
        public bool V2534
        {
            get { return CodeIsEnabled("V2534"); }
            set { ChangeInErrors("V2534", value); }
        }

        /// <summary>
        /// Reads go through CodeIsEnabled each time the designer asks, so a change made elsewhere
        /// to the V2535 state is picked up on the next refresh.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Unreachable code should not be present in the project.")]
        public bool V2535
        {
            get { return CodeIsEnabled("V2535"); }
            set { ChangeInErrors("V2535", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Function should not contain labels not used by any 'goto' statements.")]
        public bool V2536
        {
            get { return CodeIsEnabled("V2536"); }
            set { ChangeInErrors("V2536", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Functions should not have unused parameters.")]
        public bool V2537
        {
            get { return CodeIsEnabled("V2537"); }
            set { ChangeInErrors("V2537", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The value of uninitialized variable should not be used.")]
        public bool V2538
        {
            get { return CodeIsEnabled("V2538"); }
            set { ChangeInErrors("V2538", value); }
        }

        /// <summary>
        /// Nothing in this accessor throws or catches, so any failure inside CodeIsEnabled or
        /// ChangeInErrors surfaces to whichever designer or code is using the property.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Class destructor should not exit with an exception.")]
        public bool V2539
        {
            get { return CodeIsEnabled("V2539"); }
            set { ChangeInErrors("V2539", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Arrays should not be partially initialized.")]
        public bool V2540
        {
            get { return CodeIsEnabled("V2540"); }
            set { ChangeInErrors("V2540", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Function should not be declared implicitly.")]
        public bool V2541
        {
            get { return CodeIsEnabled("V2541"); }
            set { ChangeInErrors("V2541", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Function with a non-void return type should return a value from all exit paths.")]
        public bool V2542
        {
            get { return CodeIsEnabled("V2542"); }
            set { ChangeInErrors("V2542", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Value of the essential character type should be used appropriately in the addition/subtraction operations.")]
        public bool V2543
        {
            get { return CodeIsEnabled("V2543"); }
            set { ChangeInErrors("V2543", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The values used in expressions should have appropriate essential types.")]
        public bool V2544
        {
            get { return CodeIsEnabled("V2544"); }
            set { ChangeInErrors("V2544", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Conversion between pointers of different object types should not be performed.")]
        public bool V2545
        {
            get { return CodeIsEnabled("V2545"); }
            set { ChangeInErrors("V2545", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Expression resulting from the macro expansion should be surrounded by parentheses.")]
        public bool V2546
        {
            get { return CodeIsEnabled("V2546"); }
            set { ChangeInErrors("V2546", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The return value of non-void function should be used.")]
        public bool V2547
        {
            get { return CodeIsEnabled("V2547"); }
            set { ChangeInErrors("V2547", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The address of an object with local scope should not be passed out of its scope.")]
        public bool V2548
        {
            get { return CodeIsEnabled("V2548"); }
            set { ChangeInErrors("V2548", value); }
        }

        /// <summary>
        /// V2549 and V2556 both deal with pointers to FILE and are independent flags under separate
        /// keys.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Pointer to FILE should not be dereferenced.")]
        public bool V2549
        {
            get { return CodeIsEnabled("V2549"); }
            set { ChangeInErrors("V2549", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Floating-point values should not be tested for equality or inequality.")]
        public bool V2550
        {
            get { return CodeIsEnabled("V2550"); }
            set { ChangeInErrors("V2550", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Variable should be declared in a scope that minimizes its visibility.")]
        public bool V2551
        {
            get { return CodeIsEnabled("V2551"); }
            set { ChangeInErrors("V2551", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Expressions with enum underlying type should have values corresponding to the enumerators of the enumeration.")]
        public bool V2552
        {
            get { return CodeIsEnabled("V2552"); }
            set { ChangeInErrors("V2552", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Unary minus operator should not be applied to an expression of the unsigned type.")]
        public bool V2553
        {
            get { return CodeIsEnabled("V2553"); }
            set { ChangeInErrors("V2553", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Expression containing increment (++) or decrement (--) should not have other side effects.")]
        public bool V2554
        {
            get { return CodeIsEnabled("V2554"); }
            set { ChangeInErrors("V2554", value); }
        }

        /// <summary>
        /// The short description for V2555 gives the user less to go on than the others, since
        /// Description is the only explanation attached to the row.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Incorrect shifting expression.")]
        public bool V2555
        {
            get { return CodeIsEnabled("V2555"); }
            set { ChangeInErrors("V2555", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Use of a pointer to FILE when the associated stream has already been closed.")]
        public bool V2556
        {
            get { return CodeIsEnabled("V2556"); }
            set { ChangeInErrors("V2556", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Operand of sizeof() operator should not have other side effects.")]
        public bool V2557
        {
            get { return CodeIsEnabled("V2557"); }
            set { ChangeInErrors("V2557", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. A pointer/reference parameter in a function should be declared as pointer/reference to const if the corresponding object was not modified.")]
        public bool V2558
        {
            get { return CodeIsEnabled("V2558"); }
            set { ChangeInErrors("V2558", value); }
        }

        /// <summary>
        /// Symbols such as '&gt;' and '&lt;=' are fine inside a C# string literal; they need no
        /// escaping in the attribute.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Subtraction, >, >=, <, <= should be applied only to pointers that address elements of the same array.")]
        public bool V2559
        {
            get { return CodeIsEnabled("V2559"); }
            set { ChangeInErrors("V2559", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. There should be no user-defined variadic functions.")]
        public bool V2560
        {
            get { return CodeIsEnabled("V2560"); }
            set { ChangeInErrors("V2560", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. The result of an assignment expression should not be used.")]
        public bool V2561
        {
            get { return CodeIsEnabled("V2561"); }
            set { ChangeInErrors("V2561", value); }
        }

        /// <summary>
        /// Operator symbols in quotes are display text; the description of V2562 is passed through
        /// unchanged like every other.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Expressions with pointer type should not be used in the '+', '-', '+=' and '-=' operations.")]
        public bool V2562
        {
            get { return CodeIsEnabled("V2562"); }
            set { ChangeInErrors("V2562", value); }
        }

        /// <summary>
        /// The long description for V2563 stays a single literal; attribute arguments can't be
        /// split into run-time concatenations of non-constant values.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Array indexing should be the only form of pointer arithmetic and it should be applied only to objects defined as an array type.")]
        public bool V2563
        {
            get { return CodeIsEnabled("V2563"); }
            set { ChangeInErrors("V2563", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. There should be no implicit integral-floating conversion.")]
        public bool V2564
        {
            get { return CodeIsEnabled("V2564"); }
            set { ChangeInErrors("V2564", value); }
        }

        /// <summary>
        /// This is the last MISRA entry and the last property in the class; a new MISRA code
        /// belongs in this region with the "5. MISRA" category string.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. A function should not call itself either directly or indirectly.")]
        public bool V2565
        {
            // The getter key "V2565" matches the property name, like every other property in this
            // class.
            get { return CodeIsEnabled("V2565"); }
            // The setter uses the same key as the getter, so the row reflects the flag it edits; a
            // mismatch would still compile, since nothing checks these strings.
            set { ChangeInErrors("V2565", value); }
        }

        #endregion

        #endregion
    }
}
