/*
 * Presents one on/off switch per diagnostic code as a public bool property, so the codes can be
 * listed, grouped and toggled in a property grid. No property stores anything itself. The getter
 * asks the inherited CodeIsEnabled about the property's code string, and the setter hands that
 * same string and the new value to ChangeInErrors, so the state lives wherever those two calls
 * keep it. Category and Description attributes from System.ComponentModel give each entry its
 * group heading and its help text. The codes fall into three numbered groups by range.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        #region 1. General Analysis

        /// <summary>
        /// The Category text is the group key, matched as an exact string. Every property in this
        /// first region carries "1. General Analysis", and a single character of difference, such
        /// as a lower-case "a", would put that property under a second heading of its own. In
        /// categorized view a property grid sorts group headings alphabetically, so the leading
        /// digit is what places this group before "4. Customers' Specific" and "5. MISRA".
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious simultaneous use of bitwise and logical operators.")]
        public bool V1015
        {
            // There is no backing field, so each read calls CodeIsEnabled again instead of
            // returning a cached copy. Whatever that call answers when the grid refreshes is what
            // the entry shows, including changes made to the same code by other means.
            get { return CodeIsEnabled("V1015"); }
            // The setter forwards the code and the assigned value and neither keeps nor checks
            // anything itself. The literal here must equal the one in the getter. If the getter
            // read "V1015" while the setter wrote "V1016", choosing False would change V1016. On
            // the next refresh this entry would read V1015 again and show its old value, and the
            // V1016 entry would change unexpectedly.
            set { ChangeInErrors("V1015", value); }
        }

        /// <summary>
        /// The Description text is shown as help for the selected entry, and nothing in this class
        /// reads it. Editing it changes only what the user sees, not which code the property reads
        /// or writes.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The value is out of range of enum values. This causes unspecified or undefined behavior.")]
        public bool V1016
        {
            // The property type is bool, which a property grid edits as a True/False choice. Both
            // a public getter and a public setter are needed for the entry to be editable; without
            // the setter the grid shows it as read-only.
            get { return CodeIsEnabled("V1016"); }
            set { ChangeInErrors("V1016", value); }
        }

        /// <summary>
        /// Single quotes inside a regular C# string literal need no escaping, so names such as
        /// 'string_view' are written just as they should appear in the help text.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Variable of the 'string_view' type references a temporary object, which will be removed after evaluation of an expression.")]
        public bool V1017
        {
            get { return CodeIsEnabled("V1017"); }
            set { ChangeInErrors("V1017", value); }
        }

        /// <summary>
        /// Category and Description are the short forms of CategoryAttribute and
        /// DescriptionAttribute, because C# lets the Attribute suffix be dropped. They resolve only
        /// through the System.ComponentModel import at the top of the file.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Usage of a suspicious mutex wrapper. It is probably unused, uninitialized, or already locked.")]
        public bool V1018
        {
            get { return CodeIsEnabled("V1018"); }
            set { ChangeInErrors("V1018", value); }
        }

        [Category("1. General Analysis")]
        [Description("Compound assignment expression is used inside condition.")]
        public bool V1019
        {
            get { return CodeIsEnabled("V1019"); }
            set { ChangeInErrors("V1019", value); }
        }

        [Category("1. General Analysis")]
        [Description("Function exited without performing epilogue actions. It is possible that there is an error.")]
        public bool V1020
        {
            get { return CodeIsEnabled("V1020"); }
            set { ChangeInErrors("V1020", value); }
        }

        /// <summary>
        /// No DisplayName attribute is given, so the grid labels each entry with the property name
        /// itself. Renaming a property changes the label the user sees, and it breaks anything that
        /// looks the property up by name.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The variable is assigned the same value on several loop iterations.")]
        public bool V1021
        {
            get { return CodeIsEnabled("V1021"); }
            set { ChangeInErrors("V1021", value); }
        }

        [Category("1. General Analysis")]
        [Description("Exception was thrown by pointer. Consider throwing it by value instead.")]
        public bool V1022
        {
            get { return CodeIsEnabled("V1022"); }
            set { ChangeInErrors("V1022", value); }
        }

        [Category("1. General Analysis")]
        [Description("A pointer without owner is added to the container by the 'emplace_back' method. A memory leak will occur in case of an exception.")]
        public bool V1023
        {
            get { return CodeIsEnabled("V1023"); }
            set { ChangeInErrors("V1023", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potential use of invalid data. The stream is checked for EOF before reading from it but is not checked after reading.")]
        public bool V1024
        {
            get { return CodeIsEnabled("V1024"); }
            set { ChangeInErrors("V1024", value); }
        }

        [Category("1. General Analysis")]
        [Description("New variable with default value is created instead of 'std::unique_lock' that locks on the mutex.")]
        public bool V1025
        {
            get { return CodeIsEnabled("V1025"); }
            set { ChangeInErrors("V1025", value); }
        }

        /// <summary>
        /// Within a group the grid lists entries by property name in text order. Every name here is
        /// V followed by four digits, so text order matches numeric order: V1026 comes after V1025
        /// and before V1027. A name with a different digit count would break this, because "V10000"
        /// compares lower than "V1015" at its fourth character.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The variable is incremented in the loop. Undefined behavior will occur in case of signed integer overflow.")]
        public bool V1026
        {
            get { return CodeIsEnabled("V1026"); }
            set { ChangeInErrors("V1026", value); }
        }

        [Category("1. General Analysis")]
        [Description("Pointer to an object of the class is cast to unrelated class.")]
        public bool V1027
        {
            get { return CodeIsEnabled("V1027"); }
            set { ChangeInErrors("V1027", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible overflow. Consider casting operands, not the result.")]
        public bool V1028
        {
            get { return CodeIsEnabled("V1028"); }
            set { ChangeInErrors("V1028", value); }
        }

        [Category("1. General Analysis")]
        [Description("Numeric Truncation Error. Return value of function is written to N-bit variable.")]
        public bool V1029
        {
            get { return CodeIsEnabled("V1029"); }
            set { ChangeInErrors("V1029", value); }
        }

        [Category("1. General Analysis")]
        [Description("Variable is used after it is moved.")]
        public bool V1030
        {
            get { return CodeIsEnabled("V1030"); }
            set { ChangeInErrors("V1030", value); }
        }

        [Category("1. General Analysis")]
        [Description("Function is not declared. The passing of data to or from this function may be affected.")]
        public bool V1031
        {
            get { return CodeIsEnabled("V1031"); }
            set { ChangeInErrors("V1031", value); }
        }

        [Category("1. General Analysis")]
        [Description("Pointer is cast to a more strictly aligned pointer type.")]
        public bool V1032
        {
            get { return CodeIsEnabled("V1032"); }
            set { ChangeInErrors("V1032", value); }
        }

        [Category("1. General Analysis")]
        [Description("Variable is declared as auto in C. Its default type is int.")]
        public bool V1033
        {
            get { return CodeIsEnabled("V1033"); }
            set { ChangeInErrors("V1033", value); }
        }

        [Category("1. General Analysis")]
        [Description("Do not use real-type variables as loop counters.")]
        public bool V1034
        {
            get { return CodeIsEnabled("V1034"); }
            set { ChangeInErrors("V1034", value); }
        }

        [Category("1. General Analysis")]
        [Description("Only values returned from fgetpos() can be used as arguments to fsetpos().")]
        public bool V1035
        {
            get { return CodeIsEnabled("V1035"); }
            set { ChangeInErrors("V1035", value); }
        }

        [Category("1. General Analysis")]
        [Description("Potentially unsafe double-checked locking.")]
        public bool V1036
        {
            get { return CodeIsEnabled("V1036"); }
            set { ChangeInErrors("V1036", value); }
        }

        [Category("1. General Analysis")]
        [Description("Two or more case-branches perform the same actions.")]
        public bool V1037
        {
            get { return CodeIsEnabled("V1037"); }
            set { ChangeInErrors("V1037", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is suspicious that a char or string literal is added to a pointer.")]
        public bool V1038
        {
            get { return CodeIsEnabled("V1038"); }
            set { ChangeInErrors("V1038", value); }
        }

        [Category("1. General Analysis")]
        [Description("Character escape is used in multicharacter literal. This causes implementation-defined behavior.")]
        public bool V1039
        {
            get { return CodeIsEnabled("V1039"); }
            set { ChangeInErrors("V1039", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible typo in the spelling of a pre-defined macro name.")]
        public bool V1040
        {
            get { return CodeIsEnabled("V1040"); }
            set { ChangeInErrors("V1040", value); }
        }

        [Category("1. General Analysis")]
        [Description("Class member is initialized with dangling reference.")]
        public bool V1041
        {
            get { return CodeIsEnabled("V1041"); }
            set { ChangeInErrors("V1041", value); }
        }

        [Category("1. General Analysis")]
        [Description("This file is marked with copyleft license, which requires you to open the derived source code.")]
        public bool V1042
        {
            get { return CodeIsEnabled("V1042"); }
            set { ChangeInErrors("V1042", value); }
        }

        [Category("1. General Analysis")]
        [Description("A global object variable is declared in the header. Multiple copies of it will be created in all translation units that include this header file.")]
        public bool V1043
        {
            get { return CodeIsEnabled("V1043"); }
            set { ChangeInErrors("V1043", value); }
        }

        [Category("1. General Analysis")]
        [Description("Loop break conditions do not depend on the number of iterations.")]
        public bool V1044
        {
            get { return CodeIsEnabled("V1044"); }
            set { ChangeInErrors("V1044", value); }
        }

        [Category("1. General Analysis")]
        [Description("The DllMain function throws an exception. Consider wrapping the throw operator in a try..catch block.")]
        public bool V1045
        {
            get { return CodeIsEnabled("V1045"); }
            set { ChangeInErrors("V1045", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unsafe usage of the 'bool' and integer types together in the operation '&='.")]
        public bool V1046
        {
            get { return CodeIsEnabled("V1046"); }
            set { ChangeInErrors("V1046", value); }
        }

        [Category("1. General Analysis")]
        [Description("Lifetime of the lambda is greater than lifetime of the local variable captured by reference.")]
        public bool V1047
        {
            get { return CodeIsEnabled("V1047"); }
            set { ChangeInErrors("V1047", value); }
        }

        /// <summary>
        /// Placeholders such as 'foo' stay in the text exactly as written. Nothing here formats the
        /// Description, so the grid shows these literal words rather than any real name.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Variable 'foo' was assigned the same value.")]
        public bool V1048
        {
            get { return CodeIsEnabled("V1048"); }
            set { ChangeInErrors("V1048", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'foo' include guard is already defined in the 'bar1.h' header. The 'bar2.h' header will be excluded from compilation.")]
        public bool V1049
        {
            get { return CodeIsEnabled("V1049"); }
            set { ChangeInErrors("V1049", value); }
        }

        [Category("1. General Analysis")]
        [Description("Uninitialized class member is used when initializing the base class.")]
        public bool V1050
        {
            get { return CodeIsEnabled("V1050"); }
            set { ChangeInErrors("V1050", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is possible that an assigned variable should be checked in the next condition. Consider checking for typos.")]
        public bool V1051
        {
            get { return CodeIsEnabled("V1051"); }
            set { ChangeInErrors("V1051", value); }
        }

        [Category("1. General Analysis")]
        [Description("Declaring virtual methods in a class marked as 'final' is pointless.")]
        public bool V1052
        {
            get { return CodeIsEnabled("V1052"); }
            set { ChangeInErrors("V1052", value); }
        }

        [Category("1. General Analysis")]
        [Description("Calling the 'foo' virtual function in the constructor/destructor may lead to unexpected result at runtime.")]
        public bool V1053
        {
            get { return CodeIsEnabled("V1053"); }
            set { ChangeInErrors("V1053", value); }
        }

        [Category("1. General Analysis")]
        [Description("Object slicing. Derived class object was copied to the base class object.")]
        public bool V1054
        {
            get { return CodeIsEnabled("V1054"); }
            set { ChangeInErrors("V1054", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'sizeof' expression returns the size of the container type, not the number of elements. Consider using the 'size()' function.")]
        public bool V1055
        {
            get { return CodeIsEnabled("V1055"); }
            set { ChangeInErrors("V1055", value); }
        }

        [Category("1. General Analysis")]
        [Description("The predefined identifier '__func__' always contains the string 'operator()' inside function body of the overloaded 'operator()'.")]
        public bool V1056
        {
            get { return CodeIsEnabled("V1056"); }
            set { ChangeInErrors("V1056", value); }
        }

        [Category("1. General Analysis")]
        [Description("Pseudo random sequence is the same at every program run. Consider assigning the seed to a value not known at compile-time.")]
        public bool V1057
        {
            get { return CodeIsEnabled("V1057"); }
            set { ChangeInErrors("V1057", value); }
        }

        [Category("1. General Analysis")]
        [Description("Nonsensical comparison of two different functions' addresses.")]
        public bool V1058
        {
            get { return CodeIsEnabled("V1058"); }
            set { ChangeInErrors("V1058", value); }
        }

        [Category("1. General Analysis")]
        [Description("Macro name overrides a keyword/reserved name. This may lead to undefined behavior.")]
        public bool V1059
        {
            get { return CodeIsEnabled("V1059"); }
            set { ChangeInErrors("V1059", value); }
        }

        [Category("1. General Analysis")]
        [Description("Passing 'BSTR ' to the 'SysAllocString' function may lead to incorrect object creation.")]
        public bool V1060
        {
            get { return CodeIsEnabled("V1060"); }
            set { ChangeInErrors("V1060", value); }
        }

        [Category("1. General Analysis")]
        [Description("Extending 'std' or 'posix' namespace may result in undefined behavior.")]
        public bool V1061
        {
            get { return CodeIsEnabled("V1061"); }
            set { ChangeInErrors("V1061", value); }
        }

        [Category("1. General Analysis")]
        [Description("Class defines a custom new or delete operator. The opposite operator must also be defined.")]
        public bool V1062
        {
            get { return CodeIsEnabled("V1062"); }
            set { ChangeInErrors("V1062", value); }
        }

        [Category("1. General Analysis")]
        [Description("The modulo by 1 operation is meaningless. The result will always be zero.")]
        public bool V1063
        {
            get { return CodeIsEnabled("V1063"); }
            set { ChangeInErrors("V1063", value); }
        }

        [Category("1. General Analysis")]
        [Description("The left operand of integer division is less than the right one. The result will always be zero.")]
        public bool V1064
        {
            get { return CodeIsEnabled("V1064"); }
            set { ChangeInErrors("V1064", value); }
        }

        [Category("1. General Analysis")]
        [Description("Expression can be simplified: check similar operands.")]
        public bool V1065
        {
            get { return CodeIsEnabled("V1065"); }
            set { ChangeInErrors("V1065", value); }
        }

        [Category("1. General Analysis")]
        [Description("The 'SysFreeString' function should be called only for objects of the 'BSTR' type.")]
        public bool V1066
        {
            get { return CodeIsEnabled("V1066"); }
            set { ChangeInErrors("V1066", value); }
        }

        [Category("1. General Analysis")]
        [Description("Throwing from exception constructor may lead to unexpected behavior.")]
        public bool V1067
        {
            get { return CodeIsEnabled("V1067"); }
            set { ChangeInErrors("V1067", value); }
        }

        [Category("1. General Analysis")]
        [Description("Do not define an unnamed namespace in a header file.")]
        public bool V1068
        {
            get { return CodeIsEnabled("V1068"); }
            set { ChangeInErrors("V1068", value); }
        }

        [Category("1. General Analysis")]
        [Description("Do not concatenate string literals with different prefixes.")]
        public bool V1069
        {
            get { return CodeIsEnabled("V1069"); }
            set { ChangeInErrors("V1069", value); }
        }

        [Category("1. General Analysis")]
        [Description("Signed value is converted to an unsigned one with subsequent expansion to a larger type in ternary operator.")]
        public bool V1070
        {
            get { return CodeIsEnabled("V1070"); }
            set { ChangeInErrors("V1070", value); }
        }

        [Category("1. General Analysis")]
        [Description("Return value is not always used. Consider inspecting the 'foo' function.")]
        public bool V1071
        {
            get { return CodeIsEnabled("V1071"); }
            set { ChangeInErrors("V1071", value); }
        }

        [Category("1. General Analysis")]
        [Description("Buffer needs to be securely cleared on all execution paths.")]
        public bool V1072
        {
            get { return CodeIsEnabled("V1072"); }
            set { ChangeInErrors("V1072", value); }
        }

        [Category("1. General Analysis")]
        [Description("Check the following code block after the 'if' statement. Consider checking for typos.")]
        public bool V1073
        {
            get { return CodeIsEnabled("V1073"); }
            set { ChangeInErrors("V1073", value); }
        }

        [Category("1. General Analysis")]
        [Description("Boundary between numeric escape sequence and string is unclear. The escape sequence ends with a letter and the next character is also a letter. Check for typos.")]
        public bool V1074
        {
            get { return CodeIsEnabled("V1074"); }
            set { ChangeInErrors("V1074", value); }
        }

        [Category("1. General Analysis")]
        [Description("The function expects the file to be opened in one mode, but it was opened in different mode.")]
        public bool V1075
        {
            get { return CodeIsEnabled("V1075"); }
            set { ChangeInErrors("V1075", value); }
        }

        [Category("1. General Analysis")]
        [Description("Code contains invisible characters that may alter its logic. Consider enabling the display of invisible characters in the code editor.")]
        public bool V1076
        {
            get { return CodeIsEnabled("V1076"); }
            set { ChangeInErrors("V1076", value); }
        }

        [Category("1. General Analysis")]
        [Description("Constructor contains potentially uninitialized members.")]
        public bool V1077
        {
            get { return CodeIsEnabled("V1077"); }
            set { ChangeInErrors("V1077", value); }
        }

        [Category("1. General Analysis")]
        [Description("An empty container is iterated. The loop will not be executed.")]
        public bool V1078
        {
            get { return CodeIsEnabled("V1078"); }
            set { ChangeInErrors("V1078", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parameter of 'std::stop_token' type is not used inside function's body.")]
        public bool V1079
        {
            get { return CodeIsEnabled("V1079"); }
            set { ChangeInErrors("V1079", value); }
        }

        [Category("1. General Analysis")]
        [Description("Call of 'std::is_constant_evaluated' function always returns the same value.")]
        public bool V1080
        {
            get { return CodeIsEnabled("V1080"); }
            set { ChangeInErrors("V1080", value); }
        }

        [Category("1. General Analysis")]
        [Description("Argument of abs() function is minimal negative value. Such absolute value can't be represented in two's complement. This leads to undefined behavior.")]
        public bool V1081
        {
            get { return CodeIsEnabled("V1081"); }
            set { ChangeInErrors("V1081", value); }
        }

        [Category("1. General Analysis")]
        [Description("Function marked as 'noreturn' may return control. This will result in undefined behavior.")]
        public bool V1082
        {
            get { return CodeIsEnabled("V1082"); }
            set { ChangeInErrors("V1082", value); }
        }

        [Category("1. General Analysis")]
        [Description("Signed integer overflow in arithmetic expression. This leads to undefined behavior.")]
        public bool V1083
        {
            get { return CodeIsEnabled("V1083"); }
            set { ChangeInErrors("V1083", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression is always true/false. The value is out of range of enum values.")]
        public bool V1084
        {
            get { return CodeIsEnabled("V1084"); }
            set { ChangeInErrors("V1084", value); }
        }

        [Category("1. General Analysis")]
        [Description("Negative value is implicitly converted to unsigned integer type in arithmetic expression.")]
        public bool V1085
        {
            get { return CodeIsEnabled("V1085"); }
            set { ChangeInErrors("V1085", value); }
        }

        [Category("1. General Analysis")]
        [Description("Call of the 'Foo' function will lead to buffer underflow.")]
        public bool V1086
        {
            get { return CodeIsEnabled("V1086"); }
            set { ChangeInErrors("V1086", value); }
        }

        [Category("1. General Analysis")]
        [Description("Upper bound of case range is less than its lower bound. This case may be unreachable.")]
        public bool V1087
        {
            get { return CodeIsEnabled("V1087"); }
            set { ChangeInErrors("V1087", value); }
        }

        [Category("1. General Analysis")]
        [Description("No objects are passed to the 'std::scoped_lock' constructor. No locking will be performed. This can cause concurrency issues.")]
        public bool V1088
        {
            get { return CodeIsEnabled("V1088"); }
            set { ChangeInErrors("V1088", value); }
        }

        /// <summary>
        /// The #region blocks only fold code in the editor. Grouping in the grid comes from the
        /// Category strings alone, so a property moved between regions without a change to its
        /// Category stays in its old group.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Waiting on condition variable without predicate. A thread can wait indefinitely or experience a spurious wake-up.")]
        public bool V1089
        {
            get { return CodeIsEnabled("V1089"); }
            // This closes the first group, whose codes run from V1015 to V1089 without gaps, with
            // one property per code.
            set { ChangeInErrors("V1089", value); }
        }

        #endregion


        #region 4. Customers' Specific

        /// <summary>
        /// This is the second group. Its heading contains an apostrophe, which a double-quoted C#
        /// literal holds without escaping. Every property in this region repeats the same heading
        /// text, so they all share one heading.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("Consider using the extended version of the 'foo' function here.")]
        public bool V2001
        {
            // This uses the same delegation as the first group. The getter is the only source of
            // this entry's value, so the grid shows True or False as CodeIsEnabled reports it for
            // "V2001".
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
        /// V2003 and V2004 differ only in the signed or unsigned target named in their help text.
        /// Each has its own code string, so the two are switched on and off independently.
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

        [Category("4. Customers' Specific")]
        [Description("C-style explicit type casting is utilized. Consider using: static_cast/const_cast/reinterpret_cast.")]
        public bool V2005
        {
            get { return CodeIsEnabled("V2005"); }
            set { ChangeInErrors("V2005", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Implicit type conversion from enum type to integer type.")]
        public bool V2006
        {
            get { return CodeIsEnabled("V2006"); }
            set { ChangeInErrors("V2006", value); }
        }

        /// <summary>
        /// NN here is literal text in the help string, and this code substitutes no number for it.
        /// </summary>
        [Category("4. Customers' Specific")]
        [Description("This expression can be simplified. One of the operands in the operation equals NN. Probably it is a mistake.")]
        public bool V2007
        {
            get { return CodeIsEnabled("V2007"); }
            set { ChangeInErrors("V2007", value); }
        }

        [Category("4. Customers' Specific")]
        [Description("Cyclomatic complexity: NN. Consider refactoring the 'Foo' function.")]
        public bool V2008
        {
            get { return CodeIsEnabled("V2008"); }
            set { ChangeInErrors("V2008", value); }
        }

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
            // Code strings in this region run from V2001 to V2017 without gaps, and each property
            // name equals the literal its accessors pass. Keeping that pairing lets a reader find
            // the entry for a reported code by name alone.
            set { ChangeInErrors("V2017", value); }
        }

        #endregion

        #region 5. MISRA

        /// <summary>
        /// This is the third group, headed "5. MISRA". Each Description here also begins with
        /// "MISRA.", which keeps that word visible in alphabetical view, where the grid shows no
        /// headings.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Octal constants should not be used.")]
        public bool V2501
        {
            get { return CodeIsEnabled("V2501"); }
            set { ChangeInErrors("V2501", value); }
        }

        /// <summary>
        /// V2502 and V2505 both concern the goto statement but carry separate code strings. Turning
        /// one off leaves the other as CodeIsEnabled reports it.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The 'goto' statement should not be used.")]
        public bool V2502
        {
            get { return CodeIsEnabled("V2502"); }
            set { ChangeInErrors("V2502", value); }
        }

        /// <summary>
        /// The dash in this literal is a non-ASCII character. The source file must be saved in an
        /// encoding that keeps it, or the compiled help text will show a different character.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Implicitly specified enumeration constants should be unique – consider specifying non-unique constants explicitly.")]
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

        /// <summary>
        /// In a regular C# string, "\\" is an escaped backslash, so the help text reads
        /// "loop\conditional" with one backslash. Removing one of the two backslashes would leave
        /// "\c", which is not a recognized escape and fails to compile.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The body of a loop\\conditional statement should be enclosed in braces.")]
        public bool V2507
        {
            get { return CodeIsEnabled("V2507"); }
            set { ChangeInErrors("V2507", value); }
        }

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
        /// This is the last entry. To add a code, copy one property whole. Change the property name
        /// and the literal in both accessors to the same new code, and write its Description. The
        /// Category must match an existing heading exactly to join that group.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Memory allocation and deallocation functions should not be used.")]
        public bool V2511
        {
            // The displayed value comes from this getter, not from what was last assigned. It
            // agrees with the setter only if ChangeInErrors and CodeIsEnabled work on the same
            // record for "V2511".
            get { return CodeIsEnabled("V2511"); }
            // The value is the bool chosen in the grid. It is passed unchanged along with the code
            // string, and this class keeps no copy of it.
            set { ChangeInErrors("V2511", value); }
        }

        #endregion
    }
}
