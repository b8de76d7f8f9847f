/*
 * Exposes the rule codes V2512 through V2614 as bool properties of the options page, each grouped
 * under the "5. MISRA" category with a Description text. Every getter asks the base page through
 * CodeIsEnabled whether its code is on. Every setter passes the new value to ChangeInErrors under
 * the same code string, so the base page keeps the on or off state and this part of the class
 * declares no fields. The Category and Description attributes come from System.ComponentModel, the
 * only namespace imported here, and a property grid reads them to group rows and show help text.
 * The properties never call one another, so each row reads and writes its own code alone.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
	public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
	{
		/// <summary>
		/// Each public bool property here becomes one on/off row of the options page. The property
		/// name is the row label, the Category string groups rows and the Description string fills
		/// the help text under the grid. Adding a check means copying this block with a new name
		/// and new strings.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The macro with the 'setjmp' name and the function with the 'longjmp' name should not be used.")]
		public bool V2512
		{
			// The getter reports no state of its own. It reads whatever CodeIsEnabled returns for
			// the literal code, so the row shows the same value as the base page's store for
			// "V2512".
			get { return CodeIsEnabled("V2512"); }
			// The setter passes the new value straight to the base page under the same literal
			// code. If the string here differed from the getter's, toggling the row would change
			// one entry while the grid kept reading another, and the checkbox would appear to jump
			// back.
			set { ChangeInErrors("V2512", value); }
		}
		/// <summary>
		/// All rows on this page share the category text "5. MISRA" exactly. A grid sorted by
		/// category puts the numeric prefix first, which keeps this group in its place among other
		/// numbered groups. A typo or different spacing in one attribute would split that row into
		/// a group of its own.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Unbounded functions performing string operations should not be used.")]
		public bool V2513
		{
			// The code literal repeats the property name by hand rather than taking it from the
			// name, so renaming the property does not rename the code it reads.
			get { return CodeIsEnabled("V2513"); }
			// A rename must change both literals together with the property name, or the row would
			// read and write a code that no longer matches its label.
			set { ChangeInErrors("V2513", value); }
		}
		/// <summary>
		/// The properties run in ascending numeric order only by convention. The grid sorts rows by
		/// name within a category, so reordering the source does not reorder the page.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Unions should not be used.")]
		public bool V2514
		{
			// No default value is declared on these properties, so the shown state comes only from
			// CodeIsEnabled each time the grid asks.
			get { return CodeIsEnabled("V2514"); }
			// The setter does no validation and no change check. Writing the current value again
			// still calls ChangeInErrors.
			set { ChangeInErrors("V2514", value); }
		}
		/// <summary>
		/// V2515 carries the same text as the AUTOSAR row V3510 in the other part of this class,
		/// yet the two rows use different code strings, so setting this one calls ChangeInErrors
		/// with "V2515" only. Attribute arguments must be compile-time constants, which is why each
		/// Description is written out in full here rather than built at run time.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Declaration should contain no more than two levels of pointer nesting.")]
		public bool V2515
		{
			// CodeIsEnabled gets the code as an ordinary string, so the compiler cannot compare it
			// with the property name. A typo such as "V2155" would still build, and the row would
			// then read a code other than its label.
			get { return CodeIsEnabled("V2515"); }
			// value is the setter's implicit parameter, true or false as chosen in the row, and it
			// reaches ChangeInErrors as is, with no conversion on the way.
			set { ChangeInErrors("V2515", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. The 'if' ... 'else if' construct should be terminated with an 'else' statement.")]
		public bool V2516
		{
			// The getter adds no error handling, so anything CodeIsEnabled throws for this code
			// goes straight to whoever read the property.
			get { return CodeIsEnabled("V2516"); }
			set { ChangeInErrors("V2516", value); }
		}
		/// <summary>
		/// V2517 asks for uppercase literal suffixes in general, while V2523 asks for a suffix on
		/// unsigned constants and accepts 'u' too. They are independent codes, so as far as this
		/// class is concerned one can be on while the other is off.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Literal suffixes should not contain lowercase characters.")]
		public bool V2517
		{
			get { return CodeIsEnabled("V2517"); }
			set { ChangeInErrors("V2517", value); }
		}
		/// <summary>
		/// This row and V2522 both deal with where 'default' sits in a switch. V2518 accepts first
		/// or last, while V2522 accepts only last. They stay separate codes, so this setter passes
		/// "V2518" and never passes "V2522".
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The 'default' label should be either the first or the last label of a 'switch' statement.")]
		public bool V2518
		{
			get { return CodeIsEnabled("V2518"); }
			set { ChangeInErrors("V2518", value); }
		}
		/// <summary>
		/// V2519 and V2525 both deal with switch clauses, V2519 with the 'default' label and V2525
		/// with empty clauses. Like every row here, each reads and writes only its own code.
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
			// Each read calls CodeIsEnabled afresh, since nothing here caches the result, so
			// reading the same row twice costs two calls.
			get { return CodeIsEnabled("V2520"); }
			// The setter returns nothing and does not read the value back, so whether the change
			// took hold is seen only on the next read through the getter.
			set { ChangeInErrors("V2520", value); }
		}
		/// <summary>
		/// Every Description string begins with "MISRA." as well as sitting under the MISRA
		/// category, so the help text still names the standard when the grid is sorted
		/// alphabetically with categories hidden.
		/// </summary>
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
		/// V2523 accepts a 'u' or 'U' suffix, while the AUTOSAR row V3515 names only 'U'. The two
		/// texts are separate constants, so editing one leaves the other as it stands.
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
			// Searching this part for "V2529" finds three hits: the property name and the two
			// literals in the getter and setter. Any other count in a copied block points to a
			// literal left over from another row.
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
		/// The quoted words 'foo' and 'bar' are shown to the user as written. This text is not
		/// formatted with real type names anywhere on this page.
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
		[Category("5. MISRA")]
		[Description("MISRA. Unreachable code should not be present in the project.")]
		public bool V2535
		{
			get { return CodeIsEnabled("V2535"); }
			set { ChangeInErrors("V2535", value); }
		}
		/// <summary>
		/// V2529 above and V2536 here both concern goto labels, the first their placement and this
		/// one unused labels, and the AUTOSAR row V3503 adds a third. Each still toggles only its
		/// own code.
		/// </summary>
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
			// Worked example: choosing False for this row calls ChangeInErrors("V2538", false).
			// The next time the property is read, the getter calls CodeIsEnabled("V2538") and
			// returns whatever the base page now reports for that code.
			get { return CodeIsEnabled("V2538"); }
			set { ChangeInErrors("V2538", value); }
		}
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
			// The getter holds nothing but one call with a constant argument, so its cost and any
			// side effects are exactly those of CodeIsEnabled.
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
		/// <summary>
		/// V2545 and V2571 both concern pointer conversions but cover different targets: object
		/// pointers to other object pointers here, and to integers there. This setter sends only
		/// "V2545".
		/// </summary>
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
		/// <summary>
		/// The '(++)' and '(--)' in the text are plain characters. Neither a C# string nor the
		/// Description attribute treats parentheses or plus and minus signs specially.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Expression containing increment (++) or decrement (--) should not have other side effects.")]
		public bool V2554
		{
			get { return CodeIsEnabled("V2554"); }
			set { ChangeInErrors("V2554", value); }
		}
		/// <summary>
		/// This Description is the shortest in the group and matches the AUTOSAR row V3534 apart
		/// from its prefix. The two rows differ only by their code strings.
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
		/// <summary>
		/// The slash in 'pointer/reference' is a plain character. Only backslashes start escape
		/// sequences in a regular C# string.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. A pointer/reference parameter in a function should be declared as pointer/reference to const if the corresponding object was not modified.")]
		public bool V2558
		{
			get { return CodeIsEnabled("V2558"); }
			set { ChangeInErrors("V2558", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Subtraction, >, >=, <, <= should be applied only to pointers that address elements of the same array.")]
		public bool V2559
		{
			get { return CodeIsEnabled("V2559"); }
			set { ChangeInErrors("V2559", value); }
		}
		/// <summary>
		/// V2560 covers user-defined variadic functions, and V2604 further down covers features
		/// from &lt;stdarg.h&gt;. The rows are independent, so setting one never passes the other's
		/// code to ChangeInErrors.
		/// </summary>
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
		[Category("5. MISRA")]
		[Description("MISRA. Expressions with pointer type should not be used in the '+', '-', '+=' and '-=' operations.")]
		public bool V2562
		{
			get { return CodeIsEnabled("V2562"); }
			set { ChangeInErrors("V2562", value); }
		}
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
		[Category("5. MISRA")]
		[Description("MISRA. A function should not call itself either directly or indirectly.")]
		public bool V2565
		{
			get { return CodeIsEnabled("V2565"); }
			set { ChangeInErrors("V2565", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Constant expression evaluation should not result in an unsigned integer wrap-around.")]
		public bool V2566
		{
			get { return CodeIsEnabled("V2566"); }
			set { ChangeInErrors("V2566", value); }
		}
		/// <summary>
		/// The spaced slash in 'const' / 'volatile' is display text only. Spacing inside a
		/// Description changes only what is shown, unlike spacing inside the Category string.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Cast should not remove 'const' / 'volatile' qualification from the type that is pointed to by a pointer or a reference.")]
		public bool V2567
		{
			get { return CodeIsEnabled("V2567"); }
			set { ChangeInErrors("V2567", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Both operands of an operator should be of the same type category.")]
		public bool V2568
		{
			get { return CodeIsEnabled("V2568"); }
			set { ChangeInErrors("V2568", value); }
		}
		/// <summary>
		/// The ampersands, commas and quotes in this text need no escaping in a C# string literal.
		/// Only an XML doc comment would need &amp; written as an entity.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The 'operator &&', 'operator ||', 'operator ,' and the unary 'operator &' should not be overloaded.")]
		public bool V2569
		{
			get { return CodeIsEnabled("V2569"); }
			set { ChangeInErrors("V2569", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Operands of the logical '&&' or the '||' operators, the '!' operator should have 'bool' type.")]
		public bool V2570
		{
			get { return CodeIsEnabled("V2570"); }
			set { ChangeInErrors("V2570", value); }
		}
		/// <summary>
		/// V2571 deals with casts between object pointers and integers, while V2585 and V2589 below
		/// deal with void pointers and non-integer arithmetic types. Each is a separate row with
		/// its own code.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Conversions between pointers to objects and integer types should not be performed.")]
		public bool V2571
		{
			get { return CodeIsEnabled("V2571"); }
			set { ChangeInErrors("V2571", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Value of the expression should not be converted to the different essential type or the narrower essential type.")]
		public bool V2572
		{
			get { return CodeIsEnabled("V2572"); }
			set { ChangeInErrors("V2572", value); }
		}
		/// <summary>
		/// Quotes and brackets inside Description strings are literal text for the help pane. Only
		/// C# escape rules apply to them, for example the doubled backslash further down shows as a
		/// single backslash.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Identifiers that start with '__' or '_[A-Z]' are reserved.")]
		public bool V2573
		{
			// '__' and '_[A-Z]' are text for the reader, not a pattern. Nothing in this class
			// matches identifiers against them, and the getter only passes the code.
			get { return CodeIsEnabled("V2573"); }
			set { ChangeInErrors("V2573", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Functions should not be declared at block scope.")]
		public bool V2574
		{
			get { return CodeIsEnabled("V2574"); }
			set { ChangeInErrors("V2574", value); }
		}
		/// <summary>
		/// Single quotes need no escaping inside a C# double-quoted string, so the nested quotes in
		/// 'extern 'C'' reach the help text exactly as typed.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The global namespace should only contain 'main', namespace declarations and 'extern 'C'' declarations.")]
		public bool V2575
		{
			get { return CodeIsEnabled("V2575"); }
			set { ChangeInErrors("V2575", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. The identifier 'main' should not be used for a function other than the global function 'main'.")]
		public bool V2576
		{
			get { return CodeIsEnabled("V2576"); }
			set { ChangeInErrors("V2576", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. The function argument corresponding to a parameter declared to have an array type should have an appropriate number of elements.")]
		public bool V2577
		{
			get { return CodeIsEnabled("V2577"); }
			set { ChangeInErrors("V2577", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. An identifier with array type passed as a function argument should not decay to a pointer.")]
		public bool V2578
		{
			get { return CodeIsEnabled("V2578"); }
			set { ChangeInErrors("V2578", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Macro should not be defined with the same name as a keyword.")]
		public bool V2579
		{
			get { return CodeIsEnabled("V2579"); }
			set { ChangeInErrors("V2579", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. The 'restrict' specifier should not be used.")]
		public bool V2580
		{
			get { return CodeIsEnabled("V2580"); }
			set { ChangeInErrors("V2580", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Single-line comments should not end with a continuation token.")]
		public bool V2581
		{
			get { return CodeIsEnabled("V2581"); }
			set { ChangeInErrors("V2581", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Block of memory should only be freed if it was allocated by a Standard Library function.")]
		public bool V2582
		{
			get { return CodeIsEnabled("V2582"); }
			set { ChangeInErrors("V2582", value); }
		}
		/// <summary>
		/// The '#' is an ordinary character inside a C# string. It does not begin a C# preprocessor
		/// directive there.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Line whose first token is '#' should be a valid preprocessing directive.")]
		public bool V2583
		{
			get { return CodeIsEnabled("V2583"); }
			set { ChangeInErrors("V2583", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Expression used in condition should have essential Boolean type.")]
		public bool V2584
		{
			get { return CodeIsEnabled("V2584"); }
			set { ChangeInErrors("V2584", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Casts between a void pointer and an arithmetic type should not be performed.")]
		public bool V2585
		{
			get { return CodeIsEnabled("V2585"); }
			set { ChangeInErrors("V2585", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Flexible array members should not be declared.")]
		public bool V2586
		{
			get { return CodeIsEnabled("V2586"); }
			set { ChangeInErrors("V2586", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. The '//' and '/*' character sequences should not appear within comments.")]
		public bool V2587
		{
			get { return CodeIsEnabled("V2587"); }
			set { ChangeInErrors("V2587", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. All memory or resources allocated dynamically should be explicitly released.")]
		public bool V2588
		{
			get { return CodeIsEnabled("V2588"); }
			set { ChangeInErrors("V2588", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Casts between a pointer and a non-integer arithmetic type should not be performed.")]
		public bool V2589
		{
			get { return CodeIsEnabled("V2589"); }
			set { ChangeInErrors("V2589", value); }
		}
		/// <summary>
		/// V2590 and V2597 both concern conversions of pointers to functions, and V2597 limits
		/// itself to casts to other pointer types. Each has its own code, so toggling one row sends
		/// only that row's code to ChangeInErrors.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Conversions should not be performed between pointer to function and any other type.")]
		public bool V2590
		{
			get { return CodeIsEnabled("V2590"); }
			set { ChangeInErrors("V2590", value); }
		}
		/// <summary>
		/// This Description has no closing full stop, unlike the others. The text is shown as
		/// written, so punctuation here is purely cosmetic.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Bit fields should only be declared with explicitly signed or unsigned integer type")]
		public bool V2591
		{
			get { return CodeIsEnabled("V2591"); }
			set { ChangeInErrors("V2591", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. An identifier declared in an inner scope should not hide an identifier in an outer scope.")]
		public bool V2592
		{
			// Reading this property calls CodeIsEnabled("V2592") and returns its bool unchanged,
			// with no negation, so a true from the base page is what the row shows as True.
			get { return CodeIsEnabled("V2592"); }
			set { ChangeInErrors("V2592", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Single-bit bit fields should not be declared as signed type.")]
		public bool V2593
		{
			get { return CodeIsEnabled("V2593"); }
			set { ChangeInErrors("V2593", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Controlling expressions should not be invariant.")]
		public bool V2594
		{
			get { return CodeIsEnabled("V2594"); }
			set { ChangeInErrors("V2594", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Array size should be specified explicitly when array declaration uses designated initialization.")]
		public bool V2595
		{
			get { return CodeIsEnabled("V2595"); }
			set { ChangeInErrors("V2595", value); }
		}
		/// <summary>
		/// V2596, V2613 and V2620 in the other part all concern composite expressions and essential
		/// types. They are three independent rows keyed by three different codes.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The value of a composite expression should not be assigned to an object with wider essential type.")]
		public bool V2596
		{
			get { return CodeIsEnabled("V2596"); }
			set { ChangeInErrors("V2596", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Cast should not convert pointer to function to any other pointer type.")]
		public bool V2597
		{
			get { return CodeIsEnabled("V2597"); }
			set { ChangeInErrors("V2597", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Variable length array types are not allowed.")]
		public bool V2598
		{
			get { return CodeIsEnabled("V2598"); }
			set { ChangeInErrors("V2598", value); }
		}
		/// <summary>
		/// V2599 and V2600 match the AUTOSAR rows V3553 and V3554 word for word apart from the
		/// prefix, yet the four rows still use four distinct code strings.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The standard signal handling functions should not be used.")]
		public bool V2599
		{
			get { return CodeIsEnabled("V2599"); }
			set { ChangeInErrors("V2599", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. The standard input/output functions should not be used.")]
		public bool V2600
		{
			get { return CodeIsEnabled("V2600"); }
			set { ChangeInErrors("V2600", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Functions should be declared in prototype form with named parameters.")]
		public bool V2601
		{
			get { return CodeIsEnabled("V2601"); }
			set { ChangeInErrors("V2601", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Octal and hexadecimal escape sequences should be terminated.")]
		public bool V2602
		{
			get { return CodeIsEnabled("V2602"); }
			set { ChangeInErrors("V2602", value); }
		}
		/// <summary>
		/// V2603's text says 'shall' where the rows around it say 'should'. The wording is display
		/// text only and does not affect which code the row reads.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The 'static' keyword shall not be used between [] in the declaration of an array parameter.")]
		public bool V2603
		{
			get { return CodeIsEnabled("V2603"); }
			set { ChangeInErrors("V2603", value); }
		}
		/// <summary>
		/// The angle brackets in &lt;stdarg.h&gt;, and in &lt;tgmath.h&gt; below, are plain
		/// characters in the string, and the Description attribute does not treat them as markup.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Features from <stdarg.h> should not be used.")]
		public bool V2604
		{
			get { return CodeIsEnabled("V2604"); }
			set { ChangeInErrors("V2604", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Features from <tgmath.h> should not be used.")]
		public bool V2605
		{
			get { return CodeIsEnabled("V2605"); }
			// A breakpoint on this setter stops only on writes to V2605, which shows when a row
			// value is written back.
			set { ChangeInErrors("V2605", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. There should be no attempt to write to a stream that has been opened for reading.")]
		public bool V2606
		{
			get { return CodeIsEnabled("V2606"); }
			// Setters in this part differ only in their code literal. A change to the parameter
			// list of ChangeInErrors would need the same edit in every setter here, or this part
			// stops compiling.
			set { ChangeInErrors("V2606", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Inline functions should be declared with the static storage class.")]
		public bool V2607
		{
			get { return CodeIsEnabled("V2607"); }
			set { ChangeInErrors("V2607", value); }
		}
		/// <summary>
		/// This text covers objects and functions, while the AUTOSAR row V3555 mentions functions
		/// only. The two rows are separate codes with separate constant texts.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The 'static' storage class specifier should be used in all declarations of object and functions that have internal linkage.")]
		public bool V2608
		{
			get { return CodeIsEnabled("V2608"); }
			set { ChangeInErrors("V2608", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. There should be no occurrence of undefined or critical unspecified behaviour.")]
		public bool V2609
		{
			get { return CodeIsEnabled("V2609"); }
			set { ChangeInErrors("V2609", value); }
		}
		/// <summary>
		/// "\\" in this literal produces one backslash character in the displayed text. A single
		/// backslash here would start an escape sequence and change or break the string.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. The ', ' or \\ characters and the /* or // character sequences should not occur in a header file name.")]
		public bool V2610
		{
			get { return CodeIsEnabled("V2610"); }
			set { ChangeInErrors("V2610", value); }
		}
		/// <summary>
		/// The apostrophe in shouldn't is a plain character inside the double-quoted string and
		/// needs no escape, unlike the backslash in the row above.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. Casts between a pointer to an incomplete type and any other type shouldn't be performed.")]
		public bool V2611
		{
			get { return CodeIsEnabled("V2611"); }
			set { ChangeInErrors("V2611", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Array element should not be initialized more than once.")]
		public bool V2612
		{
			get { return CodeIsEnabled("V2612"); }
			set { ChangeInErrors("V2612", value); }
		}
		[Category("5. MISRA")]
		[Description("MISRA. Operand that is a composite expression has more narrow essential type than the other operand.")]
		public bool V2613
		{
			get { return CodeIsEnabled("V2613"); }
			set { ChangeInErrors("V2613", value); }
		}
		/// <summary>
		/// V2614 ends the run in this part. V2615 onward continue in the other part of this partial
		/// class under the identical "5. MISRA" string, so both parts fill one category rather than
		/// two.
		/// </summary>
		[Category("5. MISRA")]
		[Description("MISRA. External identifiers should be distinct.")]
		public bool V2614
		{
			// This is the last property on this page. The class is partial and derives from
			// OptionsPageDetectableErrors, so further rows may come from other parts of the same
			// class. A new code must not repeat a property name already used in any part, or the
			// class will not compile.
			get { return CodeIsEnabled("V2614"); }
			// V2615 through V2622 are already declared in the other part of this class, so adding
			// any of them here would duplicate a property name. Check any new code past V2614
			// against that list first.
			set { ChangeInErrors("V2614", value); }
		}
	}
}
