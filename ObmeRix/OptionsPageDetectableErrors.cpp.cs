/*
 * Presents the C++ analysis rules V645 through V744 as public bool properties, so that a property
 * grid can list each rule as an on/off switch with its own help text, all under one shared
 * category. No property stores anything. Reading a switch asks CodeIsEnabled whether that rule's
 * code is on, and writing a switch passes the code and the new value to ChangeInErrors. Every
 * property has the same getter-setter pair, and only the code string and the description change
 * from one to the next. The properties do not depend on each other, so the grid may read or set
 * them in any order.
 */
namespace BelraVex.ObmeRix
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;

	using EnvDTE;

	public partial class OptionsPageDetectableErrorsCpp :
  OptionsPageDetectableErrors
	{
		/// <summary>
		/// Every switch in this class uses this same category string. The property grid groups
		/// properties by exact text, so any change in spelling, spacing or numbering splits a rule
		/// into a separate group. When the grid sorts categories by name, the leading "1." is what
		/// decides where this group falls relative to the others.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Function call may lead to buffer overflow. Bounds should not contain size of a buffer, but a number of characters it can hold.")]
		public bool V645
		{
			// The code string passed here must match the property name exactly, because the
			// property name is the label the grid shows for the switch. If they differ, the grid
			// shows one rule while reading and writing the state of another. Copying a block to
			// add a rule is where this mismatch usually creeps in.
			get{ return CodeIsEnabled("V645");}
			// The setter passes the grid's new value straight through with the same code as the
			// getter. Keep the two strings identical, or toggling the switch would change one rule
			// while the displayed value kept coming from another.
			set{ChangeInErrors("V645", value);}
		}

		/// <summary>
		/// The getter and setter here make the same two calls as every other switch, with only the
		/// code changed. What this switch does therefore depends entirely on the string "V646", not
		/// on any logic inside the property.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The 'else' keyword may be missing. Consider inspecting the program's logic.")]
		public bool V646
		{
			// There is no backing field. Each time the grid asks for the value it calls the getter
			// again, so what is shown reflects the current state behind CodeIsEnabled rather than
			// a copy taken when the page opened.
			get{ return CodeIsEnabled("V646");}
			// Each switch writes its change through ChangeInErrors on its own. Toggling one rule
			// does not touch any other property on this page.
			set{ChangeInErrors("V646", value);}
		}

		/// <summary>
		/// This rule has only the one bool on this page. No severity, threshold or other option is
		/// attached to V647 here, so anything more would need a new member rather than a change to
		/// this property.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Value of 'A' type is assigned to a pointer of 'B' type.")]
		public bool V647
		{
			// When the grid draws the V647 row, it calls this getter, which returns the result of
			// CodeIsEnabled("V647") unchanged. If that result is false, the row shows False; if it
			// is true, the row shows True.
			get{ return CodeIsEnabled("V647");}
			// Choosing False in the grid leads to ChangeInErrors("V647", false). The setter does
			// not compare the new value with the current state, so picking the value already shown
			// still makes the call.
			set{ChangeInErrors("V647", value);}
		}

		/// <summary>
		/// The '&amp;&amp;' and '||' in this description need no escaping. Ampersands and vertical
		/// bars are ordinary characters in any C# string literal, verbatim or not.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Priority of '&&' operation is higher than priority of '||' operation.")]
		public bool V648
		{
			get{ return CodeIsEnabled("V648");}
			// The grid sees only this bool, so it cannot tell whether ChangeInErrors accepted the
			// value. What it shows next comes from whatever the getter returns the next time the
			// property is read.
			set{ChangeInErrors("V648", value);}
		}

		/// <summary>
		/// The trailing whitespace after this attribute has no effect; the attribute text alone
		/// decides what the grid shows.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Two 'if' statements with identical conditional expressions. The first 'if' statement contains function return. This means that the second 'if' statement is senseless.")]		
		public bool V649
		{
			get{ return CodeIsEnabled("V649");}
			set{ChangeInErrors("V649", value);}
		}

		/// <summary>
		/// The quoted cast expression is shown exactly as written, parentheses included, so the
		/// user can compare it with their own code.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Type casting is used 2 times in a row. The '+' operation is executed. Probably meant: (T1)((T2)a + b).")]		
		public bool V650
		{
			get{ return CodeIsEnabled("V650");}
			set{ChangeInErrors("V650", value);}
		}

		/// <summary>
		/// The slash and parentheses in 'sizeof(X)/sizeof(T)' are plain text. Nothing parses the
		/// description, so operators inside it mean nothing to the code.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Suspicious operation of 'sizeof(X)/sizeof(T)' kind, where 'X' is of the 'class' type.")]
		public bool V651
		{
			get{ return CodeIsEnabled("V651");}
			set{ChangeInErrors("V651", value);}
		}

		/// <summary>
		/// The number 3 in this help text is wording for the user, not a limit that this property
		/// enforces. The property accepts only true or false and passes that value on unchanged.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Operation is executed 3 or more times in a row.")]
		public bool V652
		{
			// Neither accessor catches exceptions. If CodeIsEnabled fails for "V652", the
			// exception reaches whatever asked for the value; it is not turned into a default.
			get{ return CodeIsEnabled("V652");}
			set{ChangeInErrors("V652", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Suspicious string consisting of two parts is used for initialization. Comma may be missing.")]
		public bool V653
		{
			get{ return CodeIsEnabled("V653");}
			set{ChangeInErrors("V653", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Condition of a loop is always true/false.")]
		public bool V654
		{
			get{ return CodeIsEnabled("V654");}
			// A bool has no range to check. Both values are forwarded as they are, so turning V654
			// off is the same call as turning it on, with false in place of true.
			set{ChangeInErrors("V654", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Strings were concatenated but not used. Consider inspecting the expression.")]
		public bool V655
		{
			get{ return CodeIsEnabled("V655");}
			set{ChangeInErrors("V655", value);}
		}

		/// <summary>
		/// The apostrophe in "It's" sits inside a verbatim string, where only a double quote would
		/// need doubling, so the text compiles and displays as written.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Variables are initialized through the call to the same function. It's probably an error or un-optimized code.")]
		public bool V656
		{
			get{ return CodeIsEnabled("V656");}
			set{ChangeInErrors("V656", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Function always returns the same value of NN. Consider inspecting the function.")]
		public bool V657
		{
			get{ return CodeIsEnabled("V657");}
			set{ChangeInErrors("V657", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Value is subtracted from unsigned variable. It can result in an overflow. In such a case, the comparison operation may behave unexpectedly.")]
		public bool V658
		{
			get{ return CodeIsEnabled("V658");}
			set{ChangeInErrors("V658", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Functions' declarations with 'Foo' name differ in 'const' keyword only, while these functions' bodies have different composition. It is suspicious and can possibly be an error.")]
		public bool V659
		{
			get{ return CodeIsEnabled("V659");}
			set{ChangeInErrors("V659", value);}
		}

		/// <summary>
		/// 'CC:AA()' and 'CC::AA()' differ by a single colon, and the help text depends on that
		/// difference. Keep both spellings exactly as they are when editing this description.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Program contains an unused label and function call: 'CC:AA()'. Probably meant: 'CC::AA()'.")]
		public bool V660
		{
			get{ return CodeIsEnabled("V660");}
			set{ChangeInErrors("V660", value);}
		}

		/// <summary>
		/// The brackets and the comparison sign are plain characters inside the string literal. No
		/// escaping is needed, because only quote characters would need it in a verbatim string.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Suspicious expression 'A[B < C]'. Probably meant 'A[B] < C'.")]
		public bool V661
		{
			// CodeIsEnabled receives the literal "V661". Nothing here builds the code from the
			// property name at run time, so renaming the property alone leaves the code string
			// unchanged.
			get{ return CodeIsEnabled("V661");}
			set{ChangeInErrors("V661", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Different containers are used to set up initial and final values of iterator. Consider inspecting the loop expression.")]
		public bool V662
		{
			get{ return CodeIsEnabled("V662");}
			set{ChangeInErrors("V662", value);}
		}

		/// <summary>
		/// Text such as 'cin.eof()' in the description is never called. It is only shown in the
		/// help pane when the V663 row is selected.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Infinite loop is possible. The 'cin.eof()' condition is insufficient to break from the loop. Consider adding the 'cin.fail()' function call to the conditional expression.")]
		public bool V663
		{
			get{ return CodeIsEnabled("V663");}
			set{ChangeInErrors("V663", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Pointer is dereferenced on the initialization list before its check for null inside the body of a constructor function.")]
		public bool V664
		{
			get{ return CodeIsEnabled("V664");}
			set{ChangeInErrors("V664", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Possible incorrect use of '#pragma warning(default: X)'. The '#pragma warning(push/pop)' should be used instead.")]
		public bool V665
		{
			get{ return CodeIsEnabled("V665");}
			set{ChangeInErrors("V665", value);}
		}

		/// <summary>
		/// The grid displays NN, YY and 'Foo' literally in this text. They are not replaced with
		/// real values anywhere on this page.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Value may not correspond with the length of a string passed with YY argument. Consider inspecting the NNth argument of the 'Foo' function.")]
		public bool V666
		{
			get{ return CodeIsEnabled("V666");}
			set{ChangeInErrors("V666", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'throw' operator does not have any arguments and is not located within the 'catch' block.")]
		public bool V667
		{
			get{ return CodeIsEnabled("V667");}
			set{ChangeInErrors("V667", value);}
		}

		/// <summary>
		/// Like every switch in this class, V668 takes no arguments beyond the bool. The sentence
		/// about 'new' and exceptions is help text and does not affect what the accessors do.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Possible meaningless check for null, as memory was allocated using 'new' operator. Memory allocation will lead to an exception.")]
		public bool V668
		{
			get{ return CodeIsEnabled("V668");}
			set{ChangeInErrors("V668", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Argument is a non-constant reference. The analyzer is unable to determine the position where this argument is modified. Consider checking the function for an error.")]
		public bool V669
		{
			get{ return CodeIsEnabled("V669");}
			set{ChangeInErrors("V669", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Uninitialized class member is used to initialize another member. Remember that members are initialized in the order of their declarations inside a class.")]
		public bool V670
		{
			get{ return CodeIsEnabled("V670");}
			set{ChangeInErrors("V670", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'swap' function may interchange a variable with itself.")]
		public bool V671
		{
			get{ return CodeIsEnabled("V671");}
			set{ChangeInErrors("V671", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is possible that creating a new variable is unnecessary. One of the function's arguments has the same name and this argument is a reference.")]
		public bool V672
		{
			get{ return CodeIsEnabled("V672");}
			set{ChangeInErrors("V672", value);}
		}

		/// <summary>
		/// The letters N, T and K in this description are printed as they stand, and nothing on
		/// this page fills in values for them. The switch holds no bit count of its own.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"More than N bits are required to store the value, but the expression evaluates to the T type which can only hold K bits.")]
		public bool V673
		{
			get{ return CodeIsEnabled("V673");}
			set{ChangeInErrors("V673", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Expression contains a suspicious mix of integer and real types.")]
		public bool V674
		{
			get{ return CodeIsEnabled("V674");}
			set{ChangeInErrors("V674", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Writing into read-only memory.")]
		public bool V675
		{
			get{ return CodeIsEnabled("V675");}
			set{ChangeInErrors("V675", value);}
		}

		/// <summary>
		/// BOOL and TRUE keep their upper case because the string is shown unchanged. Altering the
		/// case here would change only what the user reads, not how the switch behaves.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Incorrect comparison of BOOL type variable with TRUE.")]
		public bool V676
		{
			get{ return CodeIsEnabled("V676");}
			set{ChangeInErrors("V676", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Custom declaration of standard type. Consider using the declaration from system header files instead.")]
		public bool V677
		{
			get{ return CodeIsEnabled("V677");}
			set{ChangeInErrors("V677", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Object is used as an argument to its own method. Consider checking the first actual argument of the 'Foo' function.")]
		public bool V678
		{
			get{ return CodeIsEnabled("V678");}
			set{ChangeInErrors("V678", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'X' variable was not initialized. This variable is passed by reference to the 'Foo' function in which its value will be used.")]
		public bool V679
		{
			get{ return CodeIsEnabled("V679");}
			set{ChangeInErrors("V679", value);}
		}

		/// <summary>
		/// The apostrophes around A, B and the comma are ordinary characters within the verbatim
		/// string and are displayed exactly as typed.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The 'delete A, B' expression only destroys the 'A' object. Then the ',' operator returns a resulting value from the right side of the expression.")]
		public bool V680
		{
			get{ return CodeIsEnabled("V680");}
			set{ChangeInErrors("V680", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The language standard does not define order in which 'Foo' functions are called during evaluation of arguments.")]
		public bool V681
		{
			get{ return CodeIsEnabled("V681");}
			set{ChangeInErrors("V681", value);}
		}

		/// <summary>
		/// The verbatim string keeps the backslash in '\r' as two literal characters, so the grid
		/// shows a backslash followed by r rather than a carriage return. Removing the @ prefix
		/// would turn it into a control character and garble the description text.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Suspicious literal: '/r'. It is possible that a backslash should be used instead: '\r'.")]
		public bool V682
		{
			get{ return CodeIsEnabled("V682");}
			set{ChangeInErrors("V682", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'i' variable should probably be incremented instead of the 'n' variable. Consider inspecting the loop expression.")]
		public bool V683
		{
			get{ return CodeIsEnabled("V683");}
			set{ChangeInErrors("V683", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Value of variable is not modified. It is possible that '1' should be present instead of '0'. Consider inspecting the expression.")]
		public bool V684
		{
			get{ return CodeIsEnabled("V684");}
			set{ChangeInErrors("V684", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The expression contains a comma. Consider inspecting the return statement.")]
		public bool V685
		{
			get{ return CodeIsEnabled("V685");}
			set{ChangeInErrors("V685", value);}
		}

		/// <summary>
		/// The parentheses and the '...' in 'A || (A &amp;&amp; ...)' belong to the displayed
		/// pattern. The attribute takes a plain string with no format placeholders, so braces or
		/// dots here have no special meaning.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Pattern A || (A && ...) was detected. The expression is excessive or contains a logical error.")]
		public bool V686
		{
			get{ return CodeIsEnabled("V686");}
			set{ChangeInErrors("V686", value);}
		}

		/// <summary>
		/// The square brackets in 'sizeof(A)/sizeof(A[0])' are literal, like the rest of the
		/// description. The index shown is never evaluated.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Size of array calculated by sizeof() operator was added to a pointer. It is possible that the number of elements should be calculated by sizeof(A)/sizeof(A[0]).")]
		public bool V687
		{
			get{ return CodeIsEnabled("V687");}
			set{ChangeInErrors("V687", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'foo' local variable has the same name as one of class members. This can result in confusion.")]
		public bool V688
		{
			// The quoted 'foo' is a sample name in the help text and is printed as written. The
			// V688 property takes no name and switches the rule as a whole.
			get{ return CodeIsEnabled("V688");}
			set{ChangeInErrors("V688", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Destructor of 'Foo' class is not declared as virtual. A smart pointer may not destroy an object correctly.")]
		public bool V689
		{
			get{ return CodeIsEnabled("V689");}
			set{ChangeInErrors("V689", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The class implements a copy constructor/operator=, but lacks the operator=/copy constructor.")]
		public bool V690
		{
			get{ return CodeIsEnabled("V690");}
			set{ChangeInErrors("V690", value);}
		}

		/// <summary>
		/// "Empirical analysis." at the start of this description is ordinary text. It does not
		/// place the switch in another group, because the group comes only from the Category
		/// attribute.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Empirical analysis. Possible typo inside the string literal. The 'foo' word is suspicious.")]
		public bool V691
		{
			get{ return CodeIsEnabled("V691");}
			set{ChangeInErrors("V691", value);}
		}

		/// <summary>
		/// Long descriptions are wrapped by the grid's help pane. Adding line breaks to the literal
		/// would show up as hard breaks in that pane.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Inappropriate attempt to append a null character to a string. To determine the length of a string by 'strlen' function correctly, use a string ending with a null terminator in the first place.")]
		public bool V692
		{
			get{ return CodeIsEnabled("V692");}
			set{ChangeInErrors("V692", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is possible that 'i < X.size()' should be used instead of 'X.size()'. Consider inspecting conditional expression of the loop.")]
		public bool V693
		{
			get{ return CodeIsEnabled("V693");}
			set{ChangeInErrors("V693", value);}
		}

		/// <summary>
		/// '(ptr - const_value)' appears with its underscore and parentheses intact. Nothing in
		/// this class reads or rewrites the description text.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The condition (ptr - const_value) is only false if the value of a pointer equals a magic constant.")]
		public bool V694
		{
			get{ return CodeIsEnabled("V694");}
			set{ChangeInErrors("V694", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Range intersections are possible within conditional expressions.")]
		public bool V695
		{
			get{ return CodeIsEnabled("V695");}
			set{ChangeInErrors("V695", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'continue' operator will terminate 'do { ... } while (FALSE)' loop because the condition is always false.")]
		public bool V696
		{
			get{ return CodeIsEnabled("V696");}
			set{ChangeInErrors("V696", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Number of elements in the allocated array equals the size of a pointer in bytes.")]
		public bool V697
		{
			get{ return CodeIsEnabled("V697");}
			set{ChangeInErrors("V697", value);}
		}

		/// <summary>
		/// The values -1, 0 and 1 are part of the description text only. They are not values read
		/// or compared by this class.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Functions of strcmp() kind can return any values, not only -1, 0, or 1.")]
		public bool V698
		{
			get{ return CodeIsEnabled("V698");}
			set{ChangeInErrors("V698", value);}
		}

		/// <summary>
		/// The two expressions in this description differ only by '==' versus '='. That one
		/// character is what the help text asks the user to compare, so any edit must keep both
		/// forms exact.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"It is possible that 'foo = bar == baz ? .... : ....' should be used here instead of 'foo = bar = baz ? .... : ....'. Consider inspecting the expression.")]
		public bool V699
		{
			get{ return CodeIsEnabled("V699");}
			set{ChangeInErrors("V699", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is suspicious that variable is initialized through itself. Consider inspecting the 'T foo = foo = x;' expression.")]
		public bool V700
		{
			get{ return CodeIsEnabled("V700");}
			set{ChangeInErrors("V700", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Possible realloc() leak: when realloc() fails to allocate memory, original pointer is lost. Consider assigning realloc() to a temporary pointer.")]
		public bool V701
		{
			get{ return CodeIsEnabled("V701");}
			set{ChangeInErrors("V701", value);}
		}

		/// <summary>
		/// 'std::exception' keeps its double colon in the verbatim string. The parentheses around
		/// "and alike" are plain text as well.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Classes should always be derived from std::exception (and alike) as 'public'.")]
		public bool V702
		{
			get{ return CodeIsEnabled("V702");}
			set{ChangeInErrors("V702", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is suspicious that the 'foo' field in derived class overwrites field in base class.")]
		public bool V703
		{
			get{ return CodeIsEnabled("V703");}
			set{ChangeInErrors("V703", value);}
		}

		/// <summary>
		/// 'this == 0' is quoted C++ shown to the user. This C# class never compares 'this'; the
		/// description is only a constant passed to the attribute.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The expression is always false on newer compilers. Avoid using 'this == 0' comparison.")]
		public bool V704
		{
			get{ return CodeIsEnabled("V704");}
			set{ChangeInErrors("V704", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is possible that 'else' block was forgotten or commented out, thus altering the program's operation logics.")]
		public bool V705
		{
			get{ return CodeIsEnabled("V705");}
			set{ChangeInErrors("V705", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Suspicious division: sizeof(X) / Value. Size of every element in X array is not equal to divisor.")]
		public bool V706
		{
			get{ return CodeIsEnabled("V706");}
			set{ChangeInErrors("V706", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Giving short names to global variables is considered to be bad practice.")]
		public bool V707
		{
			get{ return CodeIsEnabled("V707");}
			set{ChangeInErrors("V707", value);}
		}

		/// <summary>
		/// The brackets, the call and the equals sign in 'm[x] = m.size()' are characters in a
		/// string, not an assignment in this code.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Dangerous construction is used: 'm[x] = m.size()', where 'm' is of 'T' class. This may lead to undefined behavior.")]
		public bool V708
		{
			get{ return CodeIsEnabled("V708");}
			set{ChangeInErrors("V708", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Suspicious comparison found: 'a == b == c'. Remember that 'a == b == c' is not equal to 'a == b && b == c'.")]
		public bool V709
		{
			get{ return CodeIsEnabled("V709");}
			set{ChangeInErrors("V709", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Suspicious declaration. There is no point to declare constant reference to a number.")]
		public bool V710
		{
			get{ return CodeIsEnabled("V710");}
			set{ChangeInErrors("V710", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is dangerous to create a local variable within a loop with a same name as a variable controlling this loop.")]
		public bool V711
		{
			get{ return CodeIsEnabled("V711");}
			set{ChangeInErrors("V711", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Compiler may optimize out this loop or make it infinite. Use volatile variable(s) or synchronization primitives to avoid this.")]
		public bool V712
		{
			get{ return CodeIsEnabled("V712");}
			set{ChangeInErrors("V712", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Pointer was used in the logical expression before its check for nullptr in the same logical expression.")]
		public bool V713
		{
			get{ return CodeIsEnabled("V713");}
			set{ChangeInErrors("V713", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Variable is not passed into foreach loop by reference, but its value is changed inside of the loop.")]
		public bool V714
		{
			get{ return CodeIsEnabled("V714");}
			set{ChangeInErrors("V714", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The 'while' operator has empty body. This pattern is suspicious.")]
		public bool V715
		{
			get{ return CodeIsEnabled("V715");}
			set{ChangeInErrors("V715", value);}
		}

		/// <summary>
		/// The arrow '-&gt;' in 'HRESULT -&gt; BOOL' is two ordinary characters, a minus sign and a
		/// greater-than sign, and the grid shows them as typed.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Suspicious type conversion: HRESULT -> BOOL (BOOL -> HRESULT).")]
		public bool V716
		{
			get{ return CodeIsEnabled("V716");}
			set{ChangeInErrors("V716", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is suspicious to cast object of base class V to derived class U.")]
		public bool V717
		{
			get{ return CodeIsEnabled("V717");}
			set{ChangeInErrors("V717", value);}
		}

		/// <summary>
		/// 'DllMain' and 'Foo' are quoted names in the help text only. The switch turns the V718
		/// rule on or off and knows nothing about which functions are involved.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The 'Foo' function should not be called from 'DllMain' function.")]
		public bool V718
		{
			get{ return CodeIsEnabled("V718");}
			set{ChangeInErrors("V718", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The switch statement does not cover all values of the enum.")]
		public bool V719
		{
			get{ return CodeIsEnabled("V719");}
			set{ChangeInErrors("V719", value);}
		}

		/// <summary>
		/// The last sentence sends the user to documentation, but this property holds no link and
		/// performs no lookup. It only reports and sets the enabled state of V720.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The 'SuspendThread' function is usually used when developing a debugger. See documentation for details.")]
		public bool V720
		{
			get{ return CodeIsEnabled("V720");}
			set{ChangeInErrors("V720", value);}
		}

		/// <summary>
		/// The -1 here is descriptive text shown to the user. The property itself is still a plain
		/// bool switch.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The VARIANT_BOOL type is used incorrectly. The true value (VARIANT_TRUE) is defined as -1.")]
		public bool V721
		{
			get{ return CodeIsEnabled("V721");}
			set{ChangeInErrors("V721", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Abnormality within similar comparisons. It is possible that a typo is present inside the expression.")]
		public bool V722
		{
			get{ return CodeIsEnabled("V722");}
			set{ChangeInErrors("V722", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Function returns a pointer to the internal string buffer of a local object, which will be destroyed.")]
		public bool V723
		{
			get{ return CodeIsEnabled("V723");}
			set{ChangeInErrors("V723", value);}
		}

		/// <summary>
		/// The quoted 'FALSE' is part of the message. The value this property returns uses C#'s
		/// true and false and has no tie to that spelling.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Converting integers or pointers to BOOL can lead to a loss of high-order bits. Non-zero value can become 'FALSE'.")]
		public bool V724
		{
			get{ return CodeIsEnabled("V724");}
			set{ChangeInErrors("V724", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Dangerous cast of 'this' to 'void*' type in the 'Base' class, as it is followed by a subsequent cast to 'Class' type.")]
		public bool V725
		{
			get{ return CodeIsEnabled("V725");}
			set{ChangeInErrors("V725", value);}
		}

		/// <summary>
		/// The array declaration and call are quoted text for the user and are not evaluated in any
		/// way.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Attempt to free memory containing the 'int A[10]' array by using the 'free(A)' function.")]
		public bool V726
		{
			get{ return CodeIsEnabled("V726");}
			set{ChangeInErrors("V726", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Return value of 'wcslen' function is not multiplied by 'sizeof(wchar_t)'.")]
		public bool V727
		{
			get{ return CodeIsEnabled("V727");}
			set{ChangeInErrors("V727", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Excessive check can be simplified. The '||' operator is surrounded by opposite expressions 'x' and '!x'.")]
		public bool V728
		{
			get{ return CodeIsEnabled("V728");}
			set{ChangeInErrors("V728", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Function body contains the 'X' label that is not used by any 'goto' statements.")]
		public bool V729
		{
			get{ return CodeIsEnabled("V729");}
			set{ChangeInErrors("V729", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Not all members of a class are initialized inside the constructor.")]
		public bool V730
		{
			// As elsewhere, the getter has no side effect beyond the call it makes. Reading V730
			// any number of times never calls ChangeInErrors.
			get{ return CodeIsEnabled("V730");}
			set{ChangeInErrors("V730", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The variable of char type is compared with pointer to string.")]
		public bool V731
		{
			get{ return CodeIsEnabled("V731");}
			set{ChangeInErrors("V731", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Unary minus operator does not modify a bool type value.")]
		public bool V732
		{
			get{ return CodeIsEnabled("V732");}
			set{ChangeInErrors("V732", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"It is possible that macro expansion resulted in incorrect evaluation order.")]
		public bool V733
		{
			get{ return CodeIsEnabled("V733");}
			set{ChangeInErrors("V733", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Excessive expression. Examine the substrings 'abc' and 'abcd'.")]
		public bool V734
		{
			get{ return CodeIsEnabled("V734");}
			set{ChangeInErrors("V734", value);}
		}

		/// <summary>
		/// Properties are listed by the grid, not called in source order. Where each switch appears
		/// comes from its name and category, not from where it sits in this file.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Possibly an incorrect HTML. The '</XX>' closing tag was encountered, while the '</YY>' tag was expected.")]
		public bool V735
		{
			// The angle brackets in '</XX>' and '</YY>' are shown as plain characters in the help
			// pane, because the description is not treated as markup.
			get{ return CodeIsEnabled("V735");}
			set{ChangeInErrors("V735", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"The behavior is undefined for arithmetic or comparisons with pointers that do not point to members of the same array.")]
		public bool V736
		{
			get{ return CodeIsEnabled("V736");}
			set{ChangeInErrors("V736", value);}
		}

		/// <summary>
		/// The comma quoted in this description lies inside the string, so it does not separate
		/// attribute arguments, and Description still receives a single string.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"It is possible that ',' comma is missing at the end of the string.")]
		public bool V737
		{
			get{ return CodeIsEnabled("V737");}
			set{ChangeInErrors("V737", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Temporary anonymous object is used.")]
		public bool V738
		{
			get{ return CodeIsEnabled("V738");}
			set{ChangeInErrors("V738", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"EOF should not be compared with a value of the 'char' type. Consider using the 'int' type.")]
		public bool V739
		{
			get{ return CodeIsEnabled("V739");}
			set{ChangeInErrors("V739", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Exception is of the 'int' type because NULL is defined as 0. Keyword 'nullptr' can be used for 'pointer' type exception.")]
		public bool V740
		{
			get{ return CodeIsEnabled("V740");}
			set{ChangeInErrors("V740", value);}
		}

		/// <summary>
		/// The semicolons in 'throw (a, b);' and 'throw MyException(a, b);.' end pieces of quoted
		/// code, not C# statements, because they sit inside the string literal.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Use of the throw (a, b); pattern. It is possible that type name was omitted: throw MyException(a, b);.")]
		public bool V741
		{
			get{ return CodeIsEnabled("V741");}
			set{ChangeInErrors("V741", value);}
		}

		[Category("1. General Analysis")]
		[Description(@"Function receives an address of a 'char' type variable instead of pointer to a buffer.")]
		public bool V742
		{
			get{ return CodeIsEnabled("V742");}
			set{ChangeInErrors("V742", value);}
		}

		/// <summary>
		/// 'memmove' is quoted text. The switch has no effect on calls to that function here; it
		/// only forwards the on or off choice for V743.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"The memory areas must not overlap. Use 'memmove' function.")]
		public bool V743
		{
			get{ return CodeIsEnabled("V743");}
			set{ChangeInErrors("V743", value);}
		}

		/// <summary>
		/// This is the last switch in the class. A new rule added after it needs the same category
		/// string, a description, and one code used in both the getter and the setter to behave
		/// like the others.
		/// </summary>
		[Category("1. General Analysis")]
		[Description(@"Temporary object is immediately destroyed after being created. Consider naming the object.")]
		public bool V744
		{
			// Codes V645 through V744 each appear in exactly one property. If two properties used
			// the same code string, both rows would read and write that one code, so toggling
			// either would affect the same setting.
			get{ return CodeIsEnabled("V744");}
			set{ChangeInErrors("V744", value);}
		}
	};
}
