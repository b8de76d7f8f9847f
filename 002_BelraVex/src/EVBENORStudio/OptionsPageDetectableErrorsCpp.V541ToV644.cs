/*
 * Provides one on/off switch per diagnostic code from V541 to V644 as public bool properties of
 * the C++ detectable-errors options page. No property stores anything itself. Each getter asks
 * CodeIsEnabled whether its code string is on, and each setter passes that code string and the new
 * value to ChangeInErrors, so all state lives behind those two helpers. The Category and
 * Description attributes give the heading and help text that a PropertyGrid shows beside each
 * switch. Because the class is partial, these properties join the members declared in its other
 * parts to form one type.
 */
using System;
using System.Linq;

using System.ComponentModel;
using BelraVex.ObmeRix.Options;
using System.Diagnostics;

using Microsoft.VisualStudio.Shell;


namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        /// <summary>
        /// Every property in this part follows one pattern, and the rule that matters is that the
        /// code literal in the getter and in the setter must be identical. If they differed, say
        /// getter "V541" and setter "V542", ticking the box would change V542 while the box went on
        /// showing V541's state, so the change would seem not to stick.
        /// </summary>
        [Category("1. General Analysis"), Description("String is printed into itself. Consider inspecting the expression.")]
        public bool V541
        {
            // There is no backing field. Every read goes through CodeIsEnabled, so the displayed
            // value is whatever that helper reports at the moment the grid asks, including changes
            // made elsewhere.
            get { return CodeIsEnabled("V541"); }
            // value is exactly what the caller assigned, for example true when the grid's True
            // entry is picked. It is forwarded unchanged with the code, so how the state changes
            // is decided entirely by ChangeInErrors.
            set { ChangeInErrors("V541", value); }
        }

        /// <summary>
        /// The category text must be spelled identically on every property meant for this group. A
        /// PropertyGrid groups rows by exact string, so one changed character would split these
        /// switches under a second heading. The leading "1." places the heading before names
        /// starting with a letter or a higher digit when categories are sorted by text.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious type cast: 'Type1' to ' Type2'. Consider inspecting the expression.")]
        public bool V542
        {
            // The key is the string literal, not the property name. Renaming the property to
            // something else would relabel the row but still read and write V542.
            get { return CodeIsEnabled("V542"); }
            set { ChangeInErrors("V542", value); }
        }

        /// <summary>
        /// Placeholders such as 'X' and 'Y' are shown to the user literally. A Description
        /// attribute performs no substitution, so they read as generic names in the help pane.
        /// </summary>
        [Category("1. General Analysis"), Description("It is suspicious that value 'X' is assigned to the variable 'Y' of HRESULT type.")]
        public bool V543
        {
            // CodeIsEnabled returns a bool, so the grid never receives a null here and always
            // shows either True or False.
            get { return CodeIsEnabled("V543"); }
            set { ChangeInErrors("V543", value); }
        }

        /// <summary>
        /// Single quotes mark code fragments inside these descriptions, because a double quote
        /// would have to be escaped in the C# literal.
        /// </summary>
        [Category("1. General Analysis"), Description("It is suspicious that the value 'X' of HRESULT type is compared with 'Y'.")]
        public bool V544
        {
            // The getter has no side effects in this class, so the grid may call it as often as it
            // repaints without changing anything here.
            get { return CodeIsEnabled("V544"); }
            set { ChangeInErrors("V544", value); }
        }

        /// <summary>
        /// The SUCCEEDED and FAILED names in this text are only help for the reader. Nothing in the
        /// property refers to them.
        /// </summary>
        [Category("1. General Analysis"), Description("Conditional expression of 'if' statement is incorrect for the HRESULT type value 'Foo'. The SUCCEEDED or FAILED macro should be used instead.")]
        public bool V545
        {
            get { return CodeIsEnabled("V545"); }
            // Assigning the same value twice sends the same pair to ChangeInErrors twice. This
            // property does no duplicate filtering of its own.
            set { ChangeInErrors("V545", value); }
        }

        /// <summary>
        /// There is no DisplayName attribute, so the grid labels the row with the property name
        /// itself, here V546.
        /// </summary>
        [Category("1. General Analysis"), Description("The 'Foo(Foo)' class member is initialized with itself.")]
        public bool V546
        {
            get { return CodeIsEnabled("V546"); }
            set { ChangeInErrors("V546", value); }
        }

        /// <summary>
        /// Short descriptions like this one are as valid as long ones. The text has no effect on
        /// how the switch is read or written.
        /// </summary>
        [Category("1. General Analysis"), Description("Expression is always true/false.")]
        public bool V547
        {
            get { return CodeIsEnabled("V547"); }
            // Unlike the getter, the setter has an effect: each assignment reaches ChangeInErrors
            // at once, with no batching in this class.
            set { ChangeInErrors("V547", value); }
        }

        /// <summary>
        /// "TYPE X[][]" and "TYPE **X" are literal text. Brackets and asterisks need no escaping
        /// inside a C# string.
        /// </summary>
        [Category("1. General Analysis"), Description("TYPE X[][] is not equivalent to TYPE **X. Consider inspecting type casting.")]
        public bool V548
        {
            get { return CodeIsEnabled("V548"); }
            set { ChangeInErrors("V548", value); }
        }

        /// <summary>
        /// The names 'first' and 'second' are literal words in the help text, not parameters filled
        /// in by this class.
        /// </summary>
        [Category("1. General Analysis"), Description("The 'first' argument of 'Foo' function is equal to the 'second' argument.")]
        public bool V549
        {
            get { return CodeIsEnabled("V549"); }
            set { ChangeInErrors("V549", value); }
        }

        /// <summary>
        /// The fabs(A - B) &lt; Epsilon form here is advice shown to the user. No comparison is
        /// performed in this property.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious precise comparison. Consider using a comparison with defined precision: fabs(A - B) < Epsilon or fabs(A - B) > Epsilon.")]
        public bool V550
        {
            get { return CodeIsEnabled("V550"); }
            set { ChangeInErrors("V550", value); }
        }

        /// <summary>
        /// When the grid sorts rows by name, text order matches numeric order because every name is
        /// V followed by three digits, so V599 comes before V600. A four-digit name such as V1000
        /// would sort ahead of V541, because "V1" precedes "V5" as text.
        /// </summary>
        [Category("1. General Analysis"), Description("Unreachable code under a 'case' label.")]
        public bool V551
        {
            get { return CodeIsEnabled("V551"); }
            // Just like the other setters, the literal here must match the getter's literal
            // exactly. The helpers' matching rules are not defined in this class, so keep the
            // upper-case spelling.
            set { ChangeInErrors("V551", value); }
        }


        /// <summary>
        /// The blank line before this property is layout only. Attribute and property order in the
        /// source has no effect on the key.
        /// </summary>
        [Category("1. General Analysis"), Description("A bool type variable is incremented. Perhaps another variable should be incremented instead.")]
        public bool V552
        {
            get { return CodeIsEnabled("V552"); }
            set { ChangeInErrors("V552", value); }
        }

        /// <summary>
        /// The 2000-line limit exists only in this help text. Nothing here passes a threshold
        /// anywhere, so editing the number changes only what the user reads.
        /// </summary>
        [Category("1. General Analysis"), Description("Length of function body or class declaration is more than 2000 lines. Consider refactoring the code.")]
        public bool V553
        {
            get { return CodeIsEnabled("V553"); }
            set { ChangeInErrors("V553", value); }
        }

        /// <summary>
        /// The description can stay short because the grid shows it in the help pane only while
        /// this row is selected.
        /// </summary>
        [Category("1. General Analysis"), Description("Incorrect use of smart pointer.")]
        public bool V554
        {
            get { return CodeIsEnabled("V554"); }
            set { ChangeInErrors("V554", value); }
        }

        /// <summary>
        /// The expression 'A - B &gt; 0' and the phrase 'A != B' are shown verbatim, operators
        /// included.
        /// </summary>
        [Category("1. General Analysis"), Description("Expression of the 'A - B > 0' kind will work as 'A != B'.")]
        public bool V555
        {
            get { return CodeIsEnabled("V555"); }
            set { ChangeInErrors("V555", value); }
        }

        /// <summary>
        /// Each switch is independent. Turning this code off does not touch its neighbours, since
        /// every property names only its own code.
        /// </summary>
        [Category("1. General Analysis"), Description("Values of different enum types are compared.")]
        public bool V556
        {
            get { return CodeIsEnabled("V556"); }
            set { ChangeInErrors("V556", value); }
        }

        /// <summary>
        /// A description ends with a period by the convention of this file. The grid shows the text
        /// exactly as written.
        /// </summary>
        [Category("1. General Analysis"), Description("Possible array overrun.")]
        public bool V557
        {
            get { return CodeIsEnabled("V557"); }
            set { ChangeInErrors("V557", value); }
        }

        /// <summary>
        /// "pointer/reference" keeps its slash as plain text. Nothing splits the description into
        /// parts.
        /// </summary>
        [Category("1. General Analysis"), Description("Function returns pointer/reference to temporary local object.")]
        public bool V558
        {
            get { return CodeIsEnabled("V558"); }
            set { ChangeInErrors("V558", value); }
        }

        /// <summary>
        /// 'if/while/for' is one quoted fragment. The attribute treats the whole description as a
        /// single opaque string.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious assignment inside the conditional expression of 'if/while/for' statement.")]
        public bool V559
        {
            get { return CodeIsEnabled("V559"); }
            set { ChangeInErrors("V559", value); }
        }

        /// <summary>
        /// Near-duplicate descriptions, such as this one and V547's, are fine. Only the code
        /// literal distinguishes the switches.
        /// </summary>
        [Category("1. General Analysis"), Description("Part of conditional expression is always true/false.")]
        public bool V560
        {
            get { return CodeIsEnabled("V560"); }
            set { ChangeInErrors("V560", value); }
        }            

        /// <summary>
        /// The word 'foo' here is lower case while other descriptions use 'Foo'. The text is
        /// free-form and nothing compares it.
        /// </summary>
        [Category("1. General Analysis"), Description("Consider assigning value to 'foo' variable instead of declaring it anew.")]
        public bool V561
        {
            get { return CodeIsEnabled("V561"); }
            set { ChangeInErrors("V561", value); }
        }

        /// <summary>
        /// N is a literal letter in the help text. No number is inserted at display time.
        /// </summary>
        [Category("1. General Analysis"), Description("Bool type value is compared with value of N. Consider inspecting the expression.")]
        public bool V562
        {
            get { return CodeIsEnabled("V562"); }
            set { ChangeInErrors("V562", value); }
        }

        /// <summary>
        /// Adding a new switch means copying a block like this one and changing four places
        /// together: the property name, both code literals, and the description.
        /// </summary>
        [Category("1. General Analysis"), Description("An 'else' branch may apply to the previous 'if' statement.")]
        public bool V563
        {
            get { return CodeIsEnabled("V563"); }
            set { ChangeInErrors("V563", value); }
        }

        /// <summary>
        /// The operators '&amp;', '|', '&amp;&amp;' and '||' need no escaping in a C# string
        /// literal.
        /// </summary>
        [Category("1. General Analysis"), Description("The '&' or '|' operator is applied to bool type value. Check for missing parentheses or use the '&&' or '||' operator.")]
        public bool V564
        {
            get { return CodeIsEnabled("V564"); }
            set { ChangeInErrors("V564", value); }
        }
            
        /// <summary>
        /// A long two-sentence description is allowed. Both sentences appear together in the help
        /// pane.
        /// </summary>
        [Category("1. General Analysis"), Description("Empty exception handler. Silent suppression of exceptions can hide errors in source code during testing.")]
        public bool V565
        {
            get { return CodeIsEnabled("V565"); }
            set { ChangeInErrors("V565", value); }
        }

        /// <summary>
        /// Both attributes sit in one bracket list separated by a comma, which is equivalent to
        /// writing two separate attribute brackets.
        /// </summary>
        [Category("1. General Analysis"), Description("Integer constant is converted to pointer. Check for an error or bad coding style.")]
        public bool V566
        {
            get { return CodeIsEnabled("V566"); }
            set { ChangeInErrors("V566", value); }
        }

        /// <summary>
        /// This text is one of the longest in the file. Length has no effect on behaviour, only on
        /// how the pane wraps it.
        /// </summary>
        [Category("1. General Analysis"), Description("Modification of variable is unsequenced relative to another operation on the same variable. This may lead to undefined behavior.")]
        public bool V567
        {
            get { return CodeIsEnabled("V567"); }
            set { ChangeInErrors("V567", value); }
        }

        /// <summary>
        /// sizeof() appears as text with its parentheses. No formatting call touches this
        /// description.
        /// </summary>
        [Category("1. General Analysis"), Description("It is suspicious that the argument of sizeof() operator is the expression.")]
        public bool V568
        {
            get { return CodeIsEnabled("V568"); }
            set { ChangeInErrors("V568", value); }
        }

        /// <summary>
        /// Deleting a property removes its row from the page. Its code is then simply no longer
        /// read or written through this class.
        /// </summary>
        [Category("1. General Analysis"), Description("Truncation of constant value.")]
        public bool V569
        {
            get { return CodeIsEnabled("V569"); }
            set { ChangeInErrors("V569", value); }
        }

        /// <summary>
        /// Property names here must remain valid C# identifiers, which is why the V prefix precedes
        /// the digits.
        /// </summary>
        [Category("1. General Analysis"), Description("Variable is assigned to itself.")]
        public bool V570
        {
            get { return CodeIsEnabled("V570"); }
            set { ChangeInErrors("V570", value); }
        }

        /// <summary>
        /// A setter is reached only when the property is assigned, so merely viewing the page does
        /// not call ChangeInErrors.
        /// </summary>
        [Category("1. General Analysis"), Description("Recurring check. This condition was already verified in previous line.")]
        public bool V571
        {
            get { return CodeIsEnabled("V571"); }
            set { ChangeInErrors("V571", value); }
        }

        /// <summary>
        /// 'new' in quotes is text for the user and has no meaning to C# inside the literal.
        /// </summary>
        [Category("1. General Analysis"), Description("Object created using 'new' operator is immediately cast to another type. Consider inspecting the expression.")]
        public bool V572
        {
            get { return CodeIsEnabled("V572"); }
            set { ChangeInErrors("V572", value); }
        }

        /// <summary>
        /// 'Foo' stands in the help text for the user's variable name. It is displayed as is.
        /// </summary>
        [Category("1. General Analysis"), Description("Use of uninitialized variable 'Foo'. The variable was used to initialize itself.")]
        public bool V573
        {
            get { return CodeIsEnabled("V573"); }
            set { ChangeInErrors("V573", value); }
        }

        /// <summary>
        /// Because every property is public with both get and set, the grid shows each one as
        /// editable rather than read-only.
        /// </summary>
        [Category("1. General Analysis"), Description("Pointer is used both as an array and as a pointer to single object.")]
        public bool V574
        {
            get { return CodeIsEnabled("V574"); }
            set { ChangeInErrors("V574", value); }
        }

        /// <summary>
        /// Very brief descriptions like this one still satisfy the pattern. Only the two code
        /// literals carry behaviour.
        /// </summary>
        [Category("1. General Analysis"), Description("Function receives suspicious argument.")]
        public bool V575
        {
            get { return CodeIsEnabled("V575"); }
            set { ChangeInErrors("V575", value); }
        }

        /// <summary>
        /// Nth and 'Foo' are left as literal words, since the attribute cannot know the argument
        /// index.
        /// </summary>
        [Category("1. General Analysis"), Description("Incorrect format. Consider checking the Nth actual argument of the 'Foo' function.")]
        public bool V576
        {
            get { return CodeIsEnabled("V576"); }
            set { ChangeInErrors("V576", value); }
        }

        /// <summary>
        /// 'default:' keeps its colon inside the quoted fragment. C# treats it as ordinary text.
        /// </summary>
        [Category("1. General Analysis"), Description("Label is present inside switch(). Check for typos and consider using the 'default:' operator instead.")]
        public bool V577
        {
            get { return CodeIsEnabled("V577"); }
            set { ChangeInErrors("V577", value); }
        }

        /// <summary>
        /// All properties in this part share one category, so every one of them appears under the
        /// same heading.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious bitwise operation was detected. Consider inspecting it.")]
        public bool V578
        {
            get { return CodeIsEnabled("V578"); }
            set { ChangeInErrors("V578", value); }
        }

        /// <summary>
        /// This description is two sentences plus an instruction, all inside one literal.
        /// </summary>
        [Category("1. General Analysis"), Description("The 'Foo' function receives the pointer and its size as arguments. This may be a potential error. Inspect the Nth argument.")]
        public bool V579
        {
            get { return CodeIsEnabled("V579"); }
            set { ChangeInErrors("V579", value); }
        }
            
        /// <summary>
        /// The key "V580" appears twice in the property body. A search for the code finds both the
        /// read and the write.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious explicit type casting. Consider inspecting the expression.")]
        public bool V580
        {
            get { return CodeIsEnabled("V580"); }
            set { ChangeInErrors("V580", value); }
        }

        [Category("1. General Analysis"), Description("Conditional expressions of 'if' statements located next to each other are identical.")]
        public bool V581
        {
            get { return CodeIsEnabled("V581"); }
            set { ChangeInErrors("V581", value); }
        }

        /// <summary>
        /// The wording here is generic. The switch still controls only V582 through its literals.
        /// </summary>
        [Category("1. General Analysis"), Description("Consider reviewing the source code that uses the container.")]
        public bool V582
        {
            get { return CodeIsEnabled("V582"); }
            set { ChangeInErrors("V582", value); }
        }

        /// <summary>
        /// '?:' is shown literally. The question mark and colon need no escaping.
        /// </summary>
        [Category("1. General Analysis"), Description("The '?:' operator, regardless of its conditional expression, always returns the same value.")]
        public bool V583
        {
            get { return CodeIsEnabled("V583"); }
            set { ChangeInErrors("V583", value); }
        }

        [Category("1. General Analysis"), Description("Same value is present on both sides of the operator. The expression is incorrect or can be simplified.")]
        public bool V584
        {
            get { return CodeIsEnabled("V584"); }
            set { ChangeInErrors("V584", value); }
        }

        /// <summary>
        /// CodeIsEnabled and ChangeInErrors are called with the same argument style in every
        /// property, a single code string, so neither helper needs to know about properties.
        /// </summary>
        [Category("1. General Analysis"), Description("Attempt to release memory that stores the 'Foo' local variable.")]
        public bool V585
        {
            get { return CodeIsEnabled("V585"); }
            set { ChangeInErrors("V585", value); }
        }

        [Category("1. General Analysis"), Description("The 'Foo' function is called twice to deallocate the same resource.")]
        public bool V586
        {
            get { return CodeIsEnabled("V586"); }
            set { ChangeInErrors("V586", value); }
        }

        /// <summary>
        /// The text 'A = B; B = A;' contains semicolons, which are harmless inside a string
        /// literal.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious sequence of assignments: A = B; B = A;.")]
        public bool V587
        {
            get { return CodeIsEnabled("V587"); }
            set { ChangeInErrors("V587", value); }
        }

        /// <summary>
        /// '=+' and '+=' differ only in character order. Keep both exactly as written so the help
        /// text still shows the contrast.
        /// </summary>
        [Category("1. General Analysis"), Description("Expression of the 'A =+ B' kind is used. Possibly meant: 'A += B'. Consider inspecting the expression.")]
        public bool V588
        {
            get { return CodeIsEnabled("V588"); }
            set { ChangeInErrors("V588", value); }
        }

        /// <summary>
        /// This description mirrors V588 with minus signs. The two switches remain independent
        /// because their literals differ.
        /// </summary>
        [Category("1. General Analysis"), Description("Expression of the 'A =- B' kind is used. Possibly meant: 'A -= B'. Consider inspecting the expression.")]
        public bool V589
        {
            get { return CodeIsEnabled("V589"); }
            set { ChangeInErrors("V589", value); }
        }

        [Category("1. General Analysis"), Description("Possible excessive expression or typo. Consider inspecting the expression.")]
        public bool V590
        {
            get { return CodeIsEnabled("V590"); }
            set { ChangeInErrors("V590", value); }
        }

        [Category("1. General Analysis"), Description("Non-void function must return value.")]
        public bool V591
        {
            get { return CodeIsEnabled("V591"); }
            set { ChangeInErrors("V591", value); }
        }

        [Category("1. General Analysis"), Description("Expression is enclosed by parentheses twice: ((expression)). One pair of parentheses is unnecessary or typo is present.")]
        public bool V592
        {
            get { return CodeIsEnabled("V592"); }
            set { ChangeInErrors("V592", value); }
        }

        /// <summary>
        /// The parenthesised form '(B == C)' in the text is the reading being explained to the
        /// user.
        /// </summary>
        [Category("1. General Analysis"), Description("Expression 'A = B == C' is calculated as 'A = (B == C)'. Consider inspecting the expression.")]
        public bool V593
        {
            get { return CodeIsEnabled("V593"); }
            set { ChangeInErrors("V593", value); }
        }

        [Category("1. General Analysis"), Description("Pointer to array is out of array bounds.")]
        public bool V594
        {
            get { return CodeIsEnabled("V594"); }
            set { ChangeInErrors("V594", value); }
        }

        /// <summary>
        /// N1 and N2 are literal tokens in the help text, not filled-in line numbers.
        /// </summary>
        [Category("1. General Analysis"), Description("Pointer was used before its check for nullptr. Check lines: N1, N2.")]
        public bool V595
        {
            get { return CodeIsEnabled("V595"); }
            set { ChangeInErrors("V595", value); }
        }

        [Category("1. General Analysis"), Description("Object was created but is not used. Check for missing 'throw' keyword.")]
        public bool V596
        {
            get { return CodeIsEnabled("V596"); }
            set { ChangeInErrors("V596", value); }
        }

        /// <summary>
        /// RtlSecureZeroMemory() and 'memset' are named only in the text shown to the user. This
        /// class calls neither.
        /// </summary>
        [Category("1. General Analysis"), Description("Compiler may delete 'memset' function call that is used to clear 'Foo' buffer. Use the RtlSecureZeroMemory() function to erase private data.")]
        public bool V597
        {
            get { return CodeIsEnabled("V597"); }
            set { ChangeInErrors("V597", value); }
        }

        /// <summary>
        /// 'memset/memcpy' is one quoted fragment with a slash, displayed unchanged.
        /// </summary>
        [Category("1. General Analysis"), Description("The 'memset/memcpy' function is used to nullify/copy fields of 'Foo' class. Virtual table pointer will be damaged.")]
        public bool V598
        {
            get { return CodeIsEnabled("V598"); }
            set { ChangeInErrors("V598", value); }
        }

        [Category("1. General Analysis"), Description("The virtual destructor is not present, although the 'Foo' class contains virtual functions.")]
        public bool V599
        {
            get { return CodeIsEnabled("V599"); }
            set { ChangeInErrors("V599", value); }
        }

        [Category("1. General Analysis"), Description("The 'Foo' pointer is always not equal to NULL. Consider inspecting the condition.")]
        public bool V600
        {
            get { return CodeIsEnabled("V600"); }
            set { ChangeInErrors("V600", value); }
        }

        [Category("1. General Analysis"), Description("Suspicious implicit type casting.")]
        public bool V601
        {
            get { return CodeIsEnabled("V601"); }
            set { ChangeInErrors("V601", value); }
        }

        /// <summary>
        /// '&lt;' and '&lt;&lt;' appear as plain characters. A Description attribute is not parsed
        /// as markup.
        /// </summary>
        [Category("1. General Analysis"), Description("The '<' operator should probably be replaced with '<<'. Consider inspecting this expression.")]
        public bool V602
        {
            get { return CodeIsEnabled("V602"); }
            set { ChangeInErrors("V602", value); }
        }

        [Category("1. General Analysis"), Description("Object was created but not used. If you wish to call constructor, use 'this->Foo::Foo(....)'.")]
        public bool V603
        {
            get { return CodeIsEnabled("V603"); }
            set { ChangeInErrors("V603", value); }
        }

        [Category("1. General Analysis"), Description("Number of iterations in loop equals size of a pointer. Consider inspecting the expression.")]
        public bool V604
        {
            get { return CodeIsEnabled("V604"); }
            set { ChangeInErrors("V604", value); }
        }

        [Category("1. General Analysis"), Description("Unsigned value is compared to the NN number. Consider inspecting the expression.")]
        public bool V605
        {
            get { return CodeIsEnabled("V605"); }
            set { ChangeInErrors("V605", value); }
        }

        /// <summary>
        /// This and the next property have nearly identical text. They differ only in 'token' and
        /// 'expression' and in their codes.
        /// </summary>
        [Category("1. General Analysis"), Description("Ownerless token 'Foo'.")]
        public bool V606
        {
            get { return CodeIsEnabled("V606"); }
            set { ChangeInErrors("V606", value); }
        }

        [Category("1. General Analysis"), Description("Ownerless expression 'Foo'.")]
        public bool V607
        {
            get { return CodeIsEnabled("V607"); }
            set { ChangeInErrors("V607", value); }
        }

        [Category("1. General Analysis"), Description("Recurring sequence of explicit type casts.")]
        public bool V608
        {
            get { return CodeIsEnabled("V608"); }
            set { ChangeInErrors("V608", value); }
        }

        [Category("1. General Analysis"), Description("Possible division or mod by zero.")]
        public bool V609
        {
            get { return CodeIsEnabled("V609"); }
            set { ChangeInErrors("V609", value); }
        }

        /// <summary>
        /// A switch here only toggles the code's state. Whether the analyzer then reports it is
        /// outside this property.
        /// </summary>
        [Category("1. General Analysis"), Description("Undefined behavior. Check the shift operator.")]
        public bool V610
        {
            get { return CodeIsEnabled("V610"); }
            set { ChangeInErrors("V610", value); }
        }

        [Category("1. General Analysis"), Description("Memory allocation and deallocation methods are incompatible.")]
        public bool V611
        {
            get { return CodeIsEnabled("V611"); }
            set { ChangeInErrors("V611", value); }
        }

        /// <summary>
        /// The slash-separated keywords form one quoted fragment for the reader.
        /// </summary>
        [Category("1. General Analysis"), Description("Unconditional 'break/continue/return/goto' within a loop.")]
        public bool V612
        {
            get { return CodeIsEnabled("V612"); }
            set { ChangeInErrors("V612", value); }
        }

        [Category("1. General Analysis"), Description("Suspicious pointer arithmetic with 'malloc/new'.")]
        public bool V613
        {
            get { return CodeIsEnabled("V613"); }
            set { ChangeInErrors("V613", value); }
        }

        [Category("1. General Analysis"), Description("Use of 'Foo' uninitialized variable.")]
        public bool V614
        {
            get { return CodeIsEnabled("V614"); }
            set { ChangeInErrors("V614", value); }
        }

        [Category("1. General Analysis"), Description("Suspicious explicit conversion from 'float *' type to 'double *' type.")]
        public bool V615
        {
            get { return CodeIsEnabled("V615"); }
            set { ChangeInErrors("V615", value); }
        }

        [Category("1. General Analysis"), Description("Use of 'Foo' named constant with 0 value in bitwise operation.")]
        public bool V616
        {
            get { return CodeIsEnabled("V616"); }
            set { ChangeInErrors("V616", value); }
        }

        [Category("1. General Analysis"), Description("Argument of the '|' bitwise operation always contains non-zero value. Consider inspecting the condition.")]
        public bool V617
        {
            get { return CodeIsEnabled("V617"); }
            set { ChangeInErrors("V617", value); }
        }

        /// <summary>
        /// '%s' is shown verbatim because no string formatting is applied to the description.
        /// Single quotes around the format also avoid escaping double quotes.
        /// </summary>
        [Category("1. General Analysis"), Description("Dangerous call of 'Foo' function. The passed line may contain format specification. Example of safe code: printf('%s', str);")]
        public bool V618
        {
            get { return CodeIsEnabled("V618"); }
            set { ChangeInErrors("V618", value); }
        }

        [Category("1. General Analysis"), Description("Array is used as pointer to single object.")]
        public bool V619
        {
            get { return CodeIsEnabled("V619"); }
            set { ChangeInErrors("V619", value); }
        }

        [Category("1. General Analysis"), Description("Expression of sizeof(T)*N kind is summed up with pointer to T type. Consider inspecting the expression.")]
        public bool V620
        {
            get { return CodeIsEnabled("V620"); }
            set { ChangeInErrors("V620", value); }
        }

        [Category("1. General Analysis"), Description("Loop may execute incorrectly or may not execute at all. Consider inspecting the 'for' operator.")]
        public bool V621
        {
            get { return CodeIsEnabled("V621"); }
            set { ChangeInErrors("V621", value); }
        }

        [Category("1. General Analysis"), Description("First 'case' operator may be missing. Consider inspecting the 'switch' statement.")]
        public bool V622
        {
            get { return CodeIsEnabled("V622"); }
            set { ChangeInErrors("V622", value); }
        }

        [Category("1. General Analysis"), Description("Temporary object is created and then destroyed. Consider inspecting the '?:' operator.")]
        public bool V623
        {
            get { return CodeIsEnabled("V623"); }
            set { ChangeInErrors("V623", value); }
        }

        /// <summary>
        /// &lt;math.h&gt; is plain text. The angle brackets are not interpreted anywhere in this
        /// class.
        /// </summary>
        [Category("1. General Analysis"), Description("Use of constant NN. The resulting value may be inaccurate. Consider using the M_NN constant from <math.h>.")]
        public bool V624
        {
            get { return CodeIsEnabled("V624"); }
            set { ChangeInErrors("V624", value); }
        }

        [Category("1. General Analysis"), Description("Initial and final values of the iterator are the same. Consider inspecting the 'for' operator.")]
        public bool V625
        {
            get { return CodeIsEnabled("V625"); }
            set { ChangeInErrors("V625", value); }
        }

        /// <summary>
        /// The quoted ',' and ';' show the punctuation in question, and the apostrophe in "It's"
        /// sits inside the double-quoted literal without escaping.
        /// </summary>
        [Category("1. General Analysis"), Description("It's possible that ',' should be replaced by ';'. Consider checking for typos.")]
        public bool V626
        {
            get { return CodeIsEnabled("V626"); }
            set { ChangeInErrors("V626", value); }
        }

        [Category("1. General Analysis"), Description("Argument of sizeof() is a macro, which expands to a number. Consider inspecting the expression.")]
        public bool V627
        {
            get { return CodeIsEnabled("V627"); }
            set { ChangeInErrors("V627", value); }
        }

        /// <summary>
        /// "program's" carries an apostrophe, which needs no escape inside a C# double-quoted
        /// string.
        /// </summary>
        [Category("1. General Analysis"), Description("It is possible that a line was commented out improperly, thus altering the program's operation logic.")]
        public bool V628
        {
            get { return CodeIsEnabled("V628"); }
            set { ChangeInErrors("V628", value); }
        }

        /// <summary>
        /// 32-bit and 64-bit are descriptive words only. No integer sizes are checked by this
        /// property.
        /// </summary>
        [Category("1. General Analysis"), Description("Bit shifting of the 32-bit value with a subsequent expansion to the 64-bit type. Consider inspecting the expression.")]
        public bool V629
        {
            get { return CodeIsEnabled("V629"); }
            set { ChangeInErrors("V629", value); }
        }

        [Category("1. General Analysis"), Description("The 'malloc' function is used to allocate memory for an array of objects that are classes containing constructors/destructors.")]
        public bool V630
        {
            get { return CodeIsEnabled("V630"); }
            set { ChangeInErrors("V630", value); }
        }

        [Category("1. General Analysis"), Description("Defining absolute path to file or directory is considered a poor coding style. Consider inspecting the 'Foo' function call.")]
        public bool V631
        {
            get { return CodeIsEnabled("V631"); }
            set { ChangeInErrors("V631", value); }
        }

        [Category("1. General Analysis"), Description("Argument is of the 'T' type. Consider inspecting the NN argument of the 'Foo' function.")]
        public bool V632
        {
            get { return CodeIsEnabled("V632"); }
            set { ChangeInErrors("V632", value); }
        }

        [Category("1. General Analysis"), Description("The '!=' operator should probably be used here. Consider inspecting the expression.")]
        public bool V633
        {
            get { return CodeIsEnabled("V633"); }
            set { ChangeInErrors("V633", value); }
        }

        [Category("1. General Analysis"), Description("Priority of '+' operation is higher than priority of '<<' operation. Consider using parentheses in the expression.")]
        public bool V634
        {
            get { return CodeIsEnabled("V634"); }
            set { ChangeInErrors("V634", value); }
        }

        [Category("1. General Analysis"), Description("Length should be probably multiplied by sizeof(wchar_t). Consider inspecting the expression.")]
        public bool V635
        {
            get { return CodeIsEnabled("V635"); }
            set { ChangeInErrors("V635", value); }
        }

        [Category("1. General Analysis"), Description("Expression was implicitly cast from integer type to real type. Consider using an explicit type cast to avoid overflow or loss of a fractional part.")]
        public bool V636
        {
            get { return CodeIsEnabled("V636"); }
            set { ChangeInErrors("V636", value); }
        }

        [Category("1. General Analysis"), Description("Use of two opposite conditions. The second condition is always false.")]
        public bool V637
        {
            get { return CodeIsEnabled("V637"); }
            set { ChangeInErrors("V637", value); }
        }

        /// <summary>
        /// The source writes \\0xNN so the screen shows \0xNN with a single backslash. Written with
        /// one backslash, C# would read \0 as a null-character escape and display a control
        /// character followed by "xNN".
        /// </summary>
        [Category("1. General Analysis"), Description("Terminal null is present inside a string. Use of '\\0xNN' characters. Probably meant: '\\xNN'.")]
        public bool V638
        {
            get { return CodeIsEnabled("V638"); }
            set { ChangeInErrors("V638", value); }
        }

        [Category("1. General Analysis"), Description("One of closing ')' parentheses is probably positioned incorrectly. Consider inspecting the expression for function call.")]
        public bool V639
        {
            get { return CodeIsEnabled("V639"); }
            set { ChangeInErrors("V639", value); }
        }

        /// <summary>
        /// Code's operational logic is described in words only. The property itself holds no rule
        /// beyond its code string.
        /// </summary>
        [Category("1. General Analysis"), Description("Code's operational logic does not correspond with its formatting.")]
        public bool V640
        {
            get { return CodeIsEnabled("V640"); }
            set { ChangeInErrors("V640", value); }
        }

        [Category("1. General Analysis"), Description("Buffer size is not a multiple of element size.")]
        public bool V641
        {
            get { return CodeIsEnabled("V641"); }
            set { ChangeInErrors("V641", value); }
        }

        /// <summary>
        /// 'byte' is quoted as the name of a C++ type in the help text. It has nothing to do with
        /// C#'s byte here.
        /// </summary>
        [Category("1. General Analysis"), Description("Function result is saved inside the 'byte' type variable. Significant bits may be lost. This may break the program's logic.")]
        public bool V642
        {
            get { return CodeIsEnabled("V642"); }
            set { ChangeInErrors("V642", value); }
        }

        [Category("1. General Analysis"), Description("Suspicious pointer arithmetic. Value of 'char' type is added to a string pointer.")]
        public bool V643
        {
            get { return CodeIsEnabled("V643"); }
            set { ChangeInErrors("V643", value); }
        }

        /// <summary>
        /// 'T' is a placeholder letter shown to the user as is.
        /// </summary>
        [Category("1. General Analysis"), Description("Suspicious function declaration. Consider creating a 'T' type object.")]
        public bool V644
        {
            // The last property follows the same contract as the rest: the read goes to
            // CodeIsEnabled with "V644".
            get { return CodeIsEnabled("V644"); }
            // The write passes "V644" and the new value to ChangeInErrors. It closes this block of
            // codes, and the class continues in its other partial parts.
            set { ChangeInErrors("V644", value); }
        }

    }
}
