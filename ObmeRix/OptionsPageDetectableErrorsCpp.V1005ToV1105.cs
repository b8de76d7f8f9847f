/*
 * Exposes one boolean switch for each diagnostic code from V1005 through V1105 on an options page
 * derived from OptionsPageDetectableErrors, with labels for a System.ComponentModel property grid.
 * No property has a field of its own. Reading a switch calls CodeIsEnabled with the code string,
 * and writing one passes the new value to ChangeInErrors with the same string, so the state behind
 * those two calls is the single source of truth. The Category and Description attributes only
 * control how the grid groups and explains each switch, and they play no part in the lookup.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
	public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
	{
		/// <summary>
		/// All 101 switches in this class carry exactly this category text, so a categorized
		/// property grid shows them under one heading. The grid orders category headings
		/// alphabetically, so the leading "1." places this heading ahead of any whose names start
		/// with a later digit or a letter. The property name below is the row label, and it matches
		/// the code literal in the accessors.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("The resource was acquired using 'X' function but was released using incompatible 'Y' function.")]
		public bool V1005
		{
			// The getter keeps no cached copy and recomputes on every read, so the grid always
			// shows what CodeIsEnabled("V1005") reports at that moment. If that answer changes
			// elsewhere, the next read picks it up without any event from this class.
			get { return this.CodeIsEnabled("V1005"); }
			// The value from the grid passes straight through, unchanged and unvalidated. What
			// true versus false means is decided inside ChangeInErrors, not by this property.
			set { this.ChangeInErrors("V1005", value); }
		}

		/// <summary>
		/// The Description attribute just below supplies the help text that the grid shows when
		/// this row is selected. It is read only for display, so rewording it does not change which
		/// code is toggled.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Several shared_ptr objects are initialized by the same pointer. A double memory deallocation will occur.")]
		public bool V1006
		{
			// The string literal is the only link between this property and the stored state,
			// because the property name itself is never looked up. A mistyped literal would
			// silently bind this row to a different code.
			get { return this.CodeIsEnabled("V1006"); }
			// Getter and setter must use the same literal. If this wrote one code while the getter
			// read another, toggling the row would seem to have no effect once the grid refreshed.
			set { this.ChangeInErrors("V1006", value); }
		}

		/// <summary>
		/// The row appears because the grid reflects over public properties and reads these
		/// attributes. Making a property non-public would hide its row even though its accessors
		/// would still work.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Value from the uninitialized optional is used. It may be an error.")]
		public bool V1007
		{
			// Example trace: unchecking V1007 in the grid assigns false, so the setter calls
			// ChangeInErrors("V1007", false). On its next redraw the grid calls this getter, which
			// returns whatever CodeIsEnabled("V1007") now reports.
			get { return this.CodeIsEnabled("V1007"); }
			// The value arrives as a non-nullable bool, so null cannot reach this call.
			// ChangeInErrors always receives a definite true or false from this setter.
			set { this.ChangeInErrors("V1007", value); }
		}

		/// <summary>
		/// Because the property type is bool, the grid offers a plain True/False choice and needs
		/// no custom converter. There is no third value for a code whose state is unknown.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("No more than one iteration of the loop will be performed. Consider inspecting the 'for' operator.")]
		public bool V1008
		{
			// A read only calls CodeIsEnabled and writes nothing here, so the grid can query it on
			// every repaint without side effects in this class.
			get { return this.CodeIsEnabled("V1008"); }
			// Only "V1008" is passed, so changing this switch does not touch V1007 or V1009
			// through anything in this class. Each code is independent at this level.
			set { this.ChangeInErrors("V1008", value); }
		}

		/// <summary>
		/// Within a category, the grid lists rows alphabetically by name. Every code here has
		/// exactly four digits after the V, so alphabetical and numeric order agree: V1009 sorts
		/// before V1010.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Check the array initialization. Only the first element is initialized explicitly.")]
		public bool V1009
		{
			get { return this.CodeIsEnabled("V1009"); }
			set { this.ChangeInErrors("V1009", value); }
		}

		/// <summary>
		/// The category string is repeated verbatim in every block. A one-character difference,
		/// such as a missing period, would split these rows under two separate headings.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Unchecked tainted data is used in expression.")]
		public bool V1010
		{
			get { return this.CodeIsEnabled("V1010"); }
			// Nothing here catches exceptions. A failure inside ChangeInErrors propagates out of
			// this setter to whatever assigned V1010, including the grid when a user commits a
			// change.
			set { this.ChangeInErrors("V1010", value); }
		}

		/// <summary>
		/// Advice in a description such as "Consider specifying..." is about the analyzed code, not
		/// an extra option on this page. The only setting exposed per code is this single bool.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Function execution could be deferred. Consider specifying execution policy explicitly.")]
		public bool V1011
		{
			get { return this.CodeIsEnabled("V1011"); }
			// Assigning V1011 from code instead of through the grid takes the same path.
			// Programmatic changes and user changes end up in the same ChangeInErrors call.
			set { this.ChangeInErrors("V1011", value); }
		}

		/// <summary>
		/// Wording such as "always false" describes the diagnostic, not this property. The getter
		/// returns true or false purely from CodeIsEnabled, whatever the text says.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("The expression is always false. Overflow check is incorrect.")]
		public bool V1012
		{
			get { return this.CodeIsEnabled("V1012"); }
			// This setter raises no change event of its own. Whether other views learn of the
			// change depends entirely on what ChangeInErrors does.
			set { this.ChangeInErrors("V1012", value); }
		}

		/// <summary>
		/// Both attribute arguments are compile-time constant strings, so the heading and help text
		/// cannot vary by user, culture or state at run time.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Suspicious subexpression in a sequence of similar comparisons.")]
		public bool V1013
		{
			get { return this.CodeIsEnabled("V1013"); }
			// Reading V1013 right after setting it returns whatever CodeIsEnabled then reports.
			// This class does not guarantee that equals the value just written, since that depends
			// on how ChangeInErrors updates the state.
			set { this.ChangeInErrors("V1013", value); }
		}

		/// <summary>
		/// A new code such as V1106 needs one more block in this pattern: the same category, a
		/// description, and the code string used identically in the property name, getter and
		/// setter.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Structures with members of real type are compared byte-wise.")]
		public bool V1014
		{
			get { return this.CodeIsEnabled("V1014"); }
			// Each accessor makes exactly one call and takes no lock. If these properties are
			// reached from several threads, any synchronisation has to come from CodeIsEnabled and
			// ChangeInErrors.
			set { this.ChangeInErrors("V1014", value); }
		}

		[Category("1. General Analysis")]
		[Description("Suspicious simultaneous use of bitwise and logical operators.")]
		public bool V1015
		{
			get { return this.CodeIsEnabled("V1015"); }
			set { this.ChangeInErrors("V1015", value); }
		}

		[Category("1. General Analysis")]
		[Description("The value is out of range of enum values. This causes unspecified or undefined behavior.")]
		public bool V1016
		{
			get { return this.CodeIsEnabled("V1016"); }
			set { this.ChangeInErrors("V1016", value); }
		}

		/// <summary>
		/// Single quotes around names inside these double-quoted C# literals need no escaping, and
		/// they appear in the help pane exactly as written.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Variable of the 'string_view' type references a temporary object, which will be removed after evaluation of an expression.")]
		public bool V1017
		{
			get { return this.CodeIsEnabled("V1017"); }
			set { this.ChangeInErrors("V1017", value); }
		}

		[Category("1. General Analysis")]
		[Description("Usage of a suspicious mutex wrapper. It is probably unused, uninitialized, or already locked.")]
		public bool V1018
		{
			get { return this.CodeIsEnabled("V1018"); }
			// Assigning the same value to V1018 twice in a row produces two ChangeInErrors calls
			// with identical arguments. Repeated writes are not filtered here.
			set { this.ChangeInErrors("V1018", value); }
		}

		[Category("1. General Analysis")]
		[Description("Compound assignment expression is used inside condition.")]
		public bool V1019
		{
			get { return this.CodeIsEnabled("V1019"); }
			set { this.ChangeInErrors("V1019", value); }
		}

		[Category("1. General Analysis")]
		[Description("Function exited without performing epilogue actions. It is possible that there is an error.")]
		public bool V1020
		{
			get { return this.CodeIsEnabled("V1020"); }
			set { this.ChangeInErrors("V1020", value); }
		}

		/// <summary>
		/// The code travels as a string and is never parsed as a number here. Matching depends on
		/// the exact characters, including the leading V.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("The variable is assigned the same value on several loop iterations.")]
		public bool V1021
		{
			get { return this.CodeIsEnabled("V1021"); }
			set { this.ChangeInErrors("V1021", value); }
		}

		[Category("1. General Analysis")]
		[Description("Exception was thrown by pointer. Consider throwing it by value instead.")]
		public bool V1022
		{
			get { return this.CodeIsEnabled("V1022"); }
			set { this.ChangeInErrors("V1022", value); }
		}

		[Category("1. General Analysis")]
		[Description("A pointer without owner is added to the container by the 'emplace_back' method. A memory leak will occur in case of an exception.")]
		public bool V1023
		{
			get { return this.CodeIsEnabled("V1023"); }
			set { this.ChangeInErrors("V1023", value); }
		}

		[Category("1. General Analysis")]
		[Description("Potential use of invalid data. The stream is checked for EOF before reading from it but is not checked after reading.")]
		public bool V1024
		{
			get { return this.CodeIsEnabled("V1024"); }
			// A failure inside CodeIsEnabled is not caught here. It surfaces to whoever read
			// V1024, such as the grid while painting this row.
			set { this.ChangeInErrors("V1024", value); }
		}

		[Category("1. General Analysis")]
		[Description("New variable with default value is created instead of 'std::unique_lock' that locks on the mutex.")]
		public bool V1025
		{
			get { return this.CodeIsEnabled("V1025"); }
			set { this.ChangeInErrors("V1025", value); }
		}

		[Category("1. General Analysis")]
		[Description("The variable is incremented in the loop. Undefined behavior will occur in case of signed integer overflow.")]
		public bool V1026
		{
			get { return this.CodeIsEnabled("V1026"); }
			set { this.ChangeInErrors("V1026", value); }
		}

		[Category("1. General Analysis")]
		[Description("Pointer to an object of the class is cast to unrelated class.")]
		public bool V1027
		{
			get { return this.CodeIsEnabled("V1027"); }
			set { this.ChangeInErrors("V1027", value); }
		}

		[Category("1. General Analysis")]
		[Description("Possible overflow. Consider casting operands, not the result.")]
		public bool V1028
		{
			get { return this.CodeIsEnabled("V1028"); }
			set { this.ChangeInErrors("V1028", value); }
		}

		/// <summary>
		/// Placeholders in the help texts, such as 'N', 'X', 'Y' or 'foo', are literal text.
		/// Nothing in this class substitutes real values for them, so the help pane shows them as
		/// written.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Numeric Truncation Error. Return value of function is written to N-bit variable.")]
		public bool V1029
		{
			get { return this.CodeIsEnabled("V1029"); }
			set { this.ChangeInErrors("V1029", value); }
		}

		[Category("1. General Analysis")]
		[Description("Variable is used after it is moved.")]
		public bool V1030
		{
			get { return this.CodeIsEnabled("V1030"); }
			set { this.ChangeInErrors("V1030", value); }
		}

		[Category("1. General Analysis")]
		[Description("Function is not declared. The passing of data to or from this function may be affected.")]
		public bool V1031
		{
			get { return this.CodeIsEnabled("V1031"); }
			set { this.ChangeInErrors("V1031", value); }
		}

		[Category("1. General Analysis")]
		[Description("Pointer is cast to a more strictly aligned pointer type.")]
		public bool V1032
		{
			get { return this.CodeIsEnabled("V1032"); }
			set { this.ChangeInErrors("V1032", value); }
		}

		[Category("1. General Analysis")]
		[Description("Variable is declared as auto in C. Its default type is int.")]
		public bool V1033
		{
			get { return this.CodeIsEnabled("V1033"); }
			set { this.ChangeInErrors("V1033", value); }
		}

		/// <summary>
		/// The code string appears three times per block: in the name, the getter and the setter.
		/// Searching for "V1034" finds all three, which is how to confirm a block is consistent
		/// after an edit.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Do not use real-type variables as loop counters.")]
		public bool V1034
		{
			get { return this.CodeIsEnabled("V1034"); }
			set { this.ChangeInErrors("V1034", value); }
		}

		[Category("1. General Analysis")]
		[Description("Only values returned from fgetpos() can be used as arguments to fsetpos().")]
		public bool V1035
		{
			get { return this.CodeIsEnabled("V1035"); }
			set { this.ChangeInErrors("V1035", value); }
		}

		[Category("1. General Analysis")]
		[Description("Potentially unsafe double-checked locking.")]
		public bool V1036
		{
			get { return this.CodeIsEnabled("V1036"); }
			set { this.ChangeInErrors("V1036", value); }
		}

		[Category("1. General Analysis")]
		[Description("Two or more case-branches perform the same actions.")]
		public bool V1037
		{
			get { return this.CodeIsEnabled("V1037"); }
			set { this.ChangeInErrors("V1037", value); }
		}

		[Category("1. General Analysis")]
		[Description("It is suspicious that a char or string literal is added to a pointer.")]
		public bool V1038
		{
			get { return this.CodeIsEnabled("V1038"); }
			set { this.ChangeInErrors("V1038", value); }
		}

		[Category("1. General Analysis")]
		[Description("Character escape is used in multicharacter literal. This causes implementation-defined behavior.")]
		public bool V1039
		{
			get { return this.CodeIsEnabled("V1039"); }
			set { this.ChangeInErrors("V1039", value); }
		}

		[Category("1. General Analysis")]
		[Description("Possible typo in the spelling of a pre-defined macro name.")]
		public bool V1040
		{
			get { return this.CodeIsEnabled("V1040"); }
			set { this.ChangeInErrors("V1040", value); }
		}

		[Category("1. General Analysis")]
		[Description("Class member is initialized with dangling reference.")]
		public bool V1041
		{
			get { return this.CodeIsEnabled("V1041"); }
			set { this.ChangeInErrors("V1041", value); }
		}

		/// <summary>
		/// Although this description concerns licensing rather than code defects, the switch is
		/// handled like every other: one bool per code with the same category.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("This file is marked with a copyleft license, which may require you to disclose source code and modifications of the file.")]
		public bool V1042
		{
			get { return this.CodeIsEnabled("V1042"); }
			set { this.ChangeInErrors("V1042", value); }
		}

		[Category("1. General Analysis")]
		[Description("A global object variable is declared in the header. Multiple copies of it will be created in all translation units that include this header file.")]
		public bool V1043
		{
			get { return this.CodeIsEnabled("V1043"); }
			set { this.ChangeInErrors("V1043", value); }
		}

		[Category("1. General Analysis")]
		[Description("Loop break conditions do not depend on the number of iterations.")]
		public bool V1044
		{
			get { return this.CodeIsEnabled("V1044"); }
			set { this.ChangeInErrors("V1044", value); }
		}

		[Category("1. General Analysis")]
		[Description("The DllMain function throws an exception. Consider wrapping the throw operator in a try..catch block.")]
		public bool V1045
		{
			get { return this.CodeIsEnabled("V1045"); }
			set { this.ChangeInErrors("V1045", value); }
		}

		[Category("1. General Analysis")]
		[Description("Unsafe usage of the 'bool' and integer types together in the operation '&='.")]
		public bool V1046
		{
			get { return this.CodeIsEnabled("V1046"); }
			set { this.ChangeInErrors("V1046", value); }
		}

		[Category("1. General Analysis")]
		[Description("Lifetime of the lambda is greater than lifetime of the local variable captured by reference.")]
		public bool V1047
		{
			get { return this.CodeIsEnabled("V1047"); }
			set { this.ChangeInErrors("V1047", value); }
		}

		[Category("1. General Analysis")]
		[Description("Variable 'foo' was assigned the same value.")]
		public bool V1048
		{
			get { return this.CodeIsEnabled("V1048"); }
			set { this.ChangeInErrors("V1048", value); }
		}

		[Category("1. General Analysis")]
		[Description("The 'foo' include guard is already defined in the 'bar1.h' header. The 'bar2.h' header will be excluded from compilation.")]
		public bool V1049
		{
			get { return this.CodeIsEnabled("V1049"); }
			set { this.ChangeInErrors("V1049", value); }
		}

		[Category("1. General Analysis")]
		[Description("Uninitialized class member is used when initializing the base class.")]
		public bool V1050
		{
			get { return this.CodeIsEnabled("V1050"); }
			set { this.ChangeInErrors("V1050", value); }
		}

		[Category("1. General Analysis")]
		[Description("It is possible that an assigned variable should be checked in the next condition. Consider checking for typos.")]
		public bool V1051
		{
			get { return this.CodeIsEnabled("V1051"); }
			set { this.ChangeInErrors("V1051", value); }
		}

		[Category("1. General Analysis")]
		[Description("Declaring virtual methods in a class marked as 'final' is pointless.")]
		public bool V1052
		{
			get { return this.CodeIsEnabled("V1052"); }
			set { this.ChangeInErrors("V1052", value); }
		}

		[Category("1. General Analysis")]
		[Description("Calling the 'foo' virtual function in the constructor/destructor may lead to unexpected result at runtime.")]
		public bool V1053
		{
			get { return this.CodeIsEnabled("V1053"); }
			set { this.ChangeInErrors("V1053", value); }
		}

		[Category("1. General Analysis")]
		[Description("Object slicing. Derived class object was copied to the base class object.")]
		public bool V1054
		{
			get { return this.CodeIsEnabled("V1054"); }
			set { this.ChangeInErrors("V1054", value); }
		}

		[Category("1. General Analysis")]
		[Description("The 'sizeof' expression returns the size of the container type, not the number of elements. Consider using the 'size()' function.")]
		public bool V1055
		{
			get { return this.CodeIsEnabled("V1055"); }
			set { this.ChangeInErrors("V1055", value); }
		}

		[Category("1. General Analysis")]
		[Description("The predefined identifier '__func__' always contains the string 'operator()' inside function body of the overloaded 'operator()'.")]
		public bool V1056
		{
			get { return this.CodeIsEnabled("V1056"); }
			set { this.ChangeInErrors("V1056", value); }
		}

		[Category("1. General Analysis")]
		[Description("Pseudo random sequence is the same at every program run. Consider assigning the seed to a value not known at compile-time.")]
		public bool V1057
		{
			get { return this.CodeIsEnabled("V1057"); }
			// Deleting a block removes only this row and its two calls. This class holds nothing
			// else for the code, so no other member needs updating.
			set { this.ChangeInErrors("V1057", value); }
		}

		[Category("1. General Analysis")]
		[Description("Nonsensical comparison of two different functions' addresses.")]
		public bool V1058
		{
			get { return this.CodeIsEnabled("V1058"); }
			set { this.ChangeInErrors("V1058", value); }
		}

		[Category("1. General Analysis")]
		[Description("Macro name overrides a keyword/reserved name. This may lead to undefined behavior.")]
		public bool V1059
		{
			get { return this.CodeIsEnabled("V1059"); }
			set { this.ChangeInErrors("V1059", value); }
		}

		[Category("1. General Analysis")]
		[Description("Passing 'BSTR ' to the 'SysAllocString' function may lead to incorrect object creation.")]
		public bool V1060
		{
			get { return this.CodeIsEnabled("V1060"); }
			set { this.ChangeInErrors("V1060", value); }
		}

		[Category("1. General Analysis")]
		[Description("Extending 'std' or 'posix' namespace may result in undefined behavior.")]
		public bool V1061
		{
			get { return this.CodeIsEnabled("V1061"); }
			set { this.ChangeInErrors("V1061", value); }
		}

		[Category("1. General Analysis")]
		[Description("Class defines a custom new or delete operator. The opposite operator must also be defined.")]
		public bool V1062
		{
			get { return this.CodeIsEnabled("V1062"); }
			set { this.ChangeInErrors("V1062", value); }
		}

		[Category("1. General Analysis")]
		[Description("The modulo by 1 operation is meaningless. The result will always be zero.")]
		public bool V1063
		{
			get { return this.CodeIsEnabled("V1063"); }
			set { this.ChangeInErrors("V1063", value); }
		}

		[Category("1. General Analysis")]
		[Description("The left operand of integer division is less than the right one. The result will always be zero.")]
		public bool V1064
		{
			get { return this.CodeIsEnabled("V1064"); }
			set { this.ChangeInErrors("V1064", value); }
		}

		[Category("1. General Analysis")]
		[Description("Expression can be simplified: check similar operands.")]
		public bool V1065
		{
			get { return this.CodeIsEnabled("V1065"); }
			set { this.ChangeInErrors("V1065", value); }
		}

		[Category("1. General Analysis")]
		[Description("The 'SysFreeString' function should be called only for objects of the 'BSTR' type.")]
		public bool V1066
		{
			get { return this.CodeIsEnabled("V1066"); }
			// Setting V1066 and then V1067 makes two separate calls, because no batch path exists.
			// Each switch is applied on its own, in the order the assignments happen.
			set { this.ChangeInErrors("V1066", value); }
		}

		[Category("1. General Analysis")]
		[Description("Throwing from exception constructor may lead to unexpected behavior.")]
		public bool V1067
		{
			get { return this.CodeIsEnabled("V1067"); }
			set { this.ChangeInErrors("V1067", value); }
		}

		[Category("1. General Analysis")]
		[Description("Do not define an unnamed namespace in a header file.")]
		public bool V1068
		{
			get { return this.CodeIsEnabled("V1068"); }
			set { this.ChangeInErrors("V1068", value); }
		}

		[Category("1. General Analysis")]
		[Description("Do not concatenate string literals with different prefixes.")]
		public bool V1069
		{
			get { return this.CodeIsEnabled("V1069"); }
			set { this.ChangeInErrors("V1069", value); }
		}

		[Category("1. General Analysis")]
		[Description("Signed value is converted to an unsigned one with subsequent expansion to a larger type in ternary operator.")]
		public bool V1070
		{
			get { return this.CodeIsEnabled("V1070"); }
			set { this.ChangeInErrors("V1070", value); }
		}

		[Category("1. General Analysis")]
		[Description("Return value is not always used. Consider inspecting the 'foo' function.")]
		public bool V1071
		{
			get { return this.CodeIsEnabled("V1071"); }
			set { this.ChangeInErrors("V1071", value); }
		}

		[Category("1. General Analysis")]
		[Description("Buffer needs to be securely cleared on all execution paths.")]
		public bool V1072
		{
			get { return this.CodeIsEnabled("V1072"); }
			set { this.ChangeInErrors("V1072", value); }
		}

		[Category("1. General Analysis")]
		[Description("Check the following code block after the 'if' statement. Consider checking for typos.")]
		public bool V1073
		{
			get { return this.CodeIsEnabled("V1073"); }
			set { this.ChangeInErrors("V1073", value); }
		}

		[Category("1. General Analysis")]
		[Description("Boundary between numeric escape sequence and string is unclear. The escape sequence ends with a letter and the next character is also a letter. Check for typos.")]
		public bool V1074
		{
			get { return this.CodeIsEnabled("V1074"); }
			set { this.ChangeInErrors("V1074", value); }
		}

		[Category("1. General Analysis")]
		[Description("The function expects the file to be opened in one mode, but it was opened in different mode.")]
		public bool V1075
		{
			get { return this.CodeIsEnabled("V1075"); }
			set { this.ChangeInErrors("V1075", value); }
		}

		[Category("1. General Analysis")]
		[Description("Code contains invisible characters that may alter its logic. Consider enabling the display of invisible characters in the code editor.")]
		public bool V1076
		{
			get { return this.CodeIsEnabled("V1076"); }
			set { this.ChangeInErrors("V1076", value); }
		}

		[Category("1. General Analysis")]
		[Description("Conditional initialization inside the constructor may leave some members uninitialized.")]
		public bool V1077
		{
			get { return this.CodeIsEnabled("V1077"); }
			set { this.ChangeInErrors("V1077", value); }
		}

		[Category("1. General Analysis")]
		[Description("An empty container is iterated. The loop will not be executed.")]
		public bool V1078
		{
			get { return this.CodeIsEnabled("V1078"); }
			set { this.ChangeInErrors("V1078", value); }
		}

		[Category("1. General Analysis")]
		[Description("Parameter of 'std::stop_token' type is not used inside function's body.")]
		public bool V1079
		{
			get { return this.CodeIsEnabled("V1079"); }
			set { this.ChangeInErrors("V1079", value); }
		}

		[Category("1. General Analysis")]
		[Description("Call of 'std::is_constant_evaluated' function always returns the same value.")]
		public bool V1080
		{
			get { return this.CodeIsEnabled("V1080"); }
			set { this.ChangeInErrors("V1080", value); }
		}

		[Category("1. General Analysis")]
		[Description("Argument of abs() function is minimal negative value. Such absolute value can't be represented in two's complement. This leads to undefined behavior.")]
		public bool V1081
		{
			get { return this.CodeIsEnabled("V1081"); }
			set { this.ChangeInErrors("V1081", value); }
		}

		[Category("1. General Analysis")]
		[Description("Function marked as 'noreturn' may return control. This will result in undefined behavior.")]
		public bool V1082
		{
			get { return this.CodeIsEnabled("V1082"); }
			set { this.ChangeInErrors("V1082", value); }
		}

		[Category("1. General Analysis")]
		[Description("Signed integer overflow in arithmetic expression. This leads to undefined behavior.")]
		public bool V1083
		{
			get { return this.CodeIsEnabled("V1083"); }
			set { this.ChangeInErrors("V1083", value); }
		}

		[Category("1. General Analysis")]
		[Description("The expression is always true/false. The value is out of range of enum values.")]
		public bool V1084
		{
			get { return this.CodeIsEnabled("V1084"); }
			set { this.ChangeInErrors("V1084", value); }
		}

		[Category("1. General Analysis")]
		[Description("Negative value is implicitly converted to unsigned integer type in arithmetic expression.")]
		public bool V1085
		{
			get { return this.CodeIsEnabled("V1085"); }
			set { this.ChangeInErrors("V1085", value); }
		}

		[Category("1. General Analysis")]
		[Description("Call of the 'Foo' function will lead to buffer underflow.")]
		public bool V1086
		{
			get { return this.CodeIsEnabled("V1086"); }
			set { this.ChangeInErrors("V1086", value); }
		}

		[Category("1. General Analysis")]
		[Description("Upper bound of case range is less than its lower bound. This case may be unreachable.")]
		public bool V1087
		{
			get { return this.CodeIsEnabled("V1087"); }
			set { this.ChangeInErrors("V1087", value); }
		}

		[Category("1. General Analysis")]
		[Description("No objects are passed to the 'std::scoped_lock' constructor. No locking will be performed. This can cause concurrency issues.")]
		public bool V1088
		{
			get { return this.CodeIsEnabled("V1088"); }
			set { this.ChangeInErrors("V1088", value); }
		}

		[Category("1. General Analysis")]
		[Description("Waiting on condition variable without predicate. A thread can wait indefinitely or experience a spurious wake-up.")]
		public bool V1089
		{
			get { return this.CodeIsEnabled("V1089"); }
			set { this.ChangeInErrors("V1089", value); }
		}

		[Category("1. General Analysis")]
		[Description("The 'std::uncaught_exception' function is deprecated since C++17 and is removed in C++20. Consider replacing this function with 'std::uncaught_exceptions'.")]
		public bool V1090
		{
			get { return this.CodeIsEnabled("V1090"); }
			set { this.ChangeInErrors("V1090", value); }
		}

		[Category("1. General Analysis")]
		[Description("The pointer is cast to an integer type of a larger size. Casting pointer to a type of a larger size is an implementation-defined behavior.")]
		public bool V1091
		{
			get { return this.CodeIsEnabled("V1091"); }
			// The grid shows a property without a public setter as read-only. Dropping a set line
			// would therefore keep the row visible but make it uneditable, while reads still go
			// through CodeIsEnabled.
			set { this.ChangeInErrors("V1091", value); }
		}

		[Category("1. General Analysis")]
		[Description("Recursive function call during the static/thread_local variable initialization might occur. This may lead to undefined behavior.")]
		public bool V1092
		{
			get { return this.CodeIsEnabled("V1092"); }
			set { this.ChangeInErrors("V1092", value); }
		}

		[Category("1. General Analysis")]
		[Description("The result of the right shift operation will always be 0. The right operand is greater than or equal to the number of bits in the left operand.")]
		public bool V1093
		{
			get { return this.CodeIsEnabled("V1093"); }
			set { this.ChangeInErrors("V1093", value); }
		}

		[Category("1. General Analysis")]
		[Description("Conditional escape sequence in literal. Its representation is implementation-defined.")]
		public bool V1094
		{
			get { return this.CodeIsEnabled("V1094"); }
			set { this.ChangeInErrors("V1094", value); }
		}

		[Category("1. General Analysis")]
		[Description("Usage of potentially invalid handle. The value should be non-negative.")]
		public bool V1095
		{
			get { return this.CodeIsEnabled("V1095"); }
			set { this.ChangeInErrors("V1095", value); }
		}

		[Category("1. General Analysis")]
		[Description("Variable with static storage duration is declared inside the inline function with external linkage. This may lead to ODR violation.")]
		public bool V1096
		{
			get { return this.CodeIsEnabled("V1096"); }
			set { this.ChangeInErrors("V1096", value); }
		}

		[Category("1. General Analysis")]
		[Description("Line splice results in a character sequence that matches the syntax of a universal-character-name. Using this sequence lead to undefined behavior.")]
		public bool V1097
		{
			get { return this.CodeIsEnabled("V1097"); }
			set { this.ChangeInErrors("V1097", value); }
		}

		[Category("1. General Analysis")]
		[Description("The 'emplace' / 'insert' function call contains potentially dangerous move operation. Moved object can be destroyed even if there is no insertion.")]
		public bool V1098
		{
			get { return this.CodeIsEnabled("V1098"); }
			set { this.ChangeInErrors("V1098", value); }
		}

		[Category("1. General Analysis")]
		[Description("Using the function of uninitialized derived class while initializing the base class will lead to undefined behavior.")]
		public bool V1099
		{
			get { return this.CodeIsEnabled("V1099"); }
			set { this.ChangeInErrors("V1099", value); }
		}

		/// <summary>
		/// Rows whose descriptions begin with "Unreal Engine." still use the same category, so
		/// these switches get no heading of their own.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Unreal Engine. Declaring a pointer to a type derived from 'UObject' in a class that is not derived from 'UObject' is dangerous. The pointer may start pointing to an invalid object after garbage collection.")]
		public bool V1100
		{
			get { return this.CodeIsEnabled("V1100"); }
			set { this.ChangeInErrors("V1100", value); }
		}

		[Category("1. General Analysis")]
		[Description("Changing the default argument of a virtual function parameter in a derived class may result in unexpected behavior.")]
		public bool V1101
		{
			get { return this.CodeIsEnabled("V1101"); }
			set { this.ChangeInErrors("V1101", value); }
		}

		[Category("1. General Analysis")]
		[Description("Unreal Engine. Violation of naming conventions may cause Unreal Header Tool to work incorrectly.")]
		public bool V1102
		{
			get { return this.CodeIsEnabled("V1102"); }
			// Rows sort by code, not by topic, so V1101 falls between the two Unreal Engine rows
			// V1100 and V1102 in the grid.
			set { this.ChangeInErrors("V1102", value); }
		}

		[Category("1. General Analysis")]
		[Description("The values of padding bytes are unspecified. Comparing objects with padding using 'memcmp' may lead to unexpected result.")]
		public bool V1103
		{
			get { return this.CodeIsEnabled("V1103"); }
			set { this.ChangeInErrors("V1103", value); }
		}

		[Category("1. General Analysis")]
		[Description("Priority of the 'M' operator is higher than that of the 'N' operator. Possible missing parentheses.")]
		public bool V1104
		{
			get { return this.CodeIsEnabled("V1104"); }
			set { this.ChangeInErrors("V1104", value); }
		}

		/// <summary>
		/// This block has the highest code here, so V1105 sorts after every other name and appears
		/// last under the heading.
		/// </summary>
		[Category("1. General Analysis")]
		[Description("Suspicious string modification using the 'operator+='. The right operand is implicitly converted to a character type.")]
		public bool V1105
		{
			get { return this.CodeIsEnabled("V1105"); }
			// Like every setter in this class, this passes its own code and the assigned value to
			// ChangeInErrors and returns nothing, so the outcome is left to that call.
			set { this.ChangeInErrors("V1105", value); }
		}
	}
}
