/*
 * Maps C++ diagnostic codes to bool properties so that each code can be switched on or off from an
 * options surface. Every property from V2668 to V5014 reads its state by passing its own code
 * string to CodeIsEnabled. It writes that state by passing the same string and the new value to
 * ChangeInErrors. No field is kept in this code, so the state lives wherever those two helpers
 * keep it. The Category attributes sort the codes into three groups: MISRA, AUTOSAR and OWASP.
 * Each Description carries the help text for its code.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        #region MISRA

        /// <summary>
        /// Category and Description come from System.ComponentModel, and property browsers such as
        /// PropertyGrid read them to group a property under a heading and show help text for it.
        /// When categories are sorted by name, the leading "5." puts MISRA before "6. AUTOSAR" and
        /// "7. OWASP".
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The macro parameter immediately following a '#' operator should not immediately be followed by a '##' operator.")]
        public bool V2668
        {
            // The literal must equal the property name. Whatever reads V2668 gets the state that
            // CodeIsEnabled reports for "V2668", so a mistyped code here would make this property
            // silently report a different code's state.
            get { return CodeIsEnabled("V2668"); }
            // The setter forwards value unchanged, so both true and false go straight to
            // ChangeInErrors. The property adds no check, default or caching of its own.
            set { ChangeInErrors("V2668", value); }
        }

        /// <summary>
        /// Each MISRA property repeats the same shape: one category string, one description, and a
        /// getter and setter keyed by the same code. To add a code, copy a whole block and change
        /// all three occurrences of the code together.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Tokens that look like a preprocessing directive should not occur within a macro argument.")]
        public bool V2669
        {
            // If the literal and the property name disagree, no compiler error would flag it. For
            // example, a property V2669 passing "V2670" would report V2670's state on read and
            // change V2670 on write.
            get { return CodeIsEnabled("V2669"); }
            set { ChangeInErrors("V2669", value); }
        }

        /// <summary>
        /// This description spans thread objects, synchronization objects and thread-specific
        /// storage. It is still one string literal, and the property that carries it holds only one
        /// on or off state.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Thread objects, thread synchronization objects, and thread-specific storage pointers should only be accessed by the appropriate Standard Library functions.")]
        public bool V2670
        {
            get { return CodeIsEnabled("V2670"); }
            set { ChangeInErrors("V2670", value); }
        }

        /// <summary>
        /// The single quotes around names like 'localeconv' sit inside a double-quoted C# literal.
        /// They need no escaping and appear exactly as written.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. Pointers returned by the function 'localeconv' / 'getenv' / 'setlocale' / 'strerror' should be used as if they have pointer to const-qualified type.")]
        public bool V2671
        {
            // The getter computes nothing itself. The bool it returns is exactly what
            // CodeIsEnabled gives back for "V2671" at the moment of the read.
            get { return CodeIsEnabled("V2671"); }
            set { ChangeInErrors("V2671", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Subtraction between pointers should only be applied to pointers that address elements of the same array.")]
        public bool V2672
        {
            get { return CodeIsEnabled("V2672"); }
            set { ChangeInErrors("V2672", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. An empty throw should only occur within the compound-statement of a catch handler.")]
        public bool V2673
        {
            get { return CodeIsEnabled("V2673"); }
            set { ChangeInErrors("V2673", value); }
        }

        /// <summary>
        /// Any reader of V2674 goes through this getter, so its value is whatever CodeIsEnabled
        /// reports at that moment, not a value stored on this object.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The argument to 'std::move' should be a non-const lvalue.")]
        public bool V2674
        {
            get { return CodeIsEnabled("V2674"); }
            set { ChangeInErrors("V2674", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. Parameters in an overriding virtual function should not specify different default arguments.")]
        public bool V2675
        {
            get { return CodeIsEnabled("V2675"); }
            set { ChangeInErrors("V2675", value); }
        }

        /// <summary>
        /// The category text must match character for character across a group, here "5. MISRA". A
        /// category attribute with different spelling or spacing would form a separate heading.
        /// </summary>
        [Category("5. MISRA")]
        [Description("MISRA. The result of 'std::remove', 'std::remove_if', 'std::unique' and 'empty' should be used.")]
        public bool V2676
        {
            get { return CodeIsEnabled("V2676"); }
            set { ChangeInErrors("V2676", value); }
        }

        [Category("5. MISRA")]
        [Description("MISRA. String literals with different encoding prefixes should not be concatenated.")]
        public bool V2677
        {
            // Because setters are plain forwards, assigning the same value twice calls
            // ChangeInErrors twice with the same arguments. Whether that repeat has any effect
            // depends on that helper, not on this property.
            get { return CodeIsEnabled("V2677"); }
            set { ChangeInErrors("V2677", value); }
        }
        #endregion

        #region AUTOSAR
        /// <summary>
        /// AUTOSAR codes start a new numeric series at V3501 and run without gaps to V3555. That
        /// makes fifty-five properties sharing the "6. AUTOSAR" category.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Octal constants should not be used.")]
        public bool V3501
        {
            // As with MISRA, the getter only returns what CodeIsEnabled reports for "V3501".
            // Nothing here supplies a starting value, so the initial state of each switch comes
            // from that helper.
            get { return CodeIsEnabled("V3501"); }
            set { ChangeInErrors("V3501", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Size of an array is not specified.")]
        public bool V3502
        {
            get { return CodeIsEnabled("V3502"); }
            set { ChangeInErrors("V3502", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The 'goto' statement shouldn't jump to a label declared earlier.")]
        public bool V3503
        {
            get { return CodeIsEnabled("V3503"); }
            set { ChangeInErrors("V3503", value); }
        }

        /// <summary>
        /// In this regular C# literal, "\\" is the escape for one backslash, so the shown text
        /// reads loop\conditional. A lone backslash before c would not compile, because \c is not a
        /// valid C# escape.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The body of a loop\\conditional statement should be enclosed in braces.")]
        public bool V3504
        {
            get { return CodeIsEnabled("V3504"); }
            set { ChangeInErrors("V3504", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The function with the 'atof/atoi/atol/atoll' name should not be used.")]
        public bool V3505
        {
            get { return CodeIsEnabled("V3505"); }
            set { ChangeInErrors("V3505", value); }
        }

        /// <summary>
        /// Library names such as abort and getenv appear only as description text. This property
        /// does not inspect any code; it holds only the switch for V3506.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The function with the 'abort/exit/getenv/system' name should not be used.")]
        public bool V3506
        {
            get { return CodeIsEnabled("V3506"); }
            set { ChangeInErrors("V3506", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The macro with the 'setjmp' name and the function with the 'longjmp' name should not be used.")]
        public bool V3507
        {
            get { return CodeIsEnabled("V3507"); }
            set { ChangeInErrors("V3507", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Unbounded functions performing string operations should not be used.")]
        public bool V3508
        {
            get { return CodeIsEnabled("V3508"); }
            set { ChangeInErrors("V3508", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Unions should not be used.")]
        public bool V3509
        {
            get { return CodeIsEnabled("V3509"); }
            set { ChangeInErrors("V3509", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Declaration should contain no more than two levels of pointer nesting.")]
        public bool V3510
        {
            get { return CodeIsEnabled("V3510"); }
            set { ChangeInErrors("V3510", value); }
        }

        /// <summary>
        /// The "..." inside this description is literal text between 'if' and 'else if'. It is not
        /// a format placeholder, and the attribute passes it through as is.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The 'if' ... 'else if' construct should be terminated with an 'else' statement.")]
        public bool V3511
        {
            get { return CodeIsEnabled("V3511"); }
            set { ChangeInErrors("V3511", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Literal suffixes should not contain lowercase characters.")]
        public bool V3512
        {
            get { return CodeIsEnabled("V3512"); }
            set { ChangeInErrors("V3512", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Every switch-clause should be terminated by an unconditional 'break' or 'throw' statement.")]
        public bool V3513
        {
            get { return CodeIsEnabled("V3513"); }
            set { ChangeInErrors("V3513", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The 'switch' statement should have 'default' as the last label.")]
        public bool V3514
        {
            get { return CodeIsEnabled("V3514"); }
            set { ChangeInErrors("V3514", value); }
        }

        /// <summary>
        /// The 'U' in this text is only a quoted letter in the message. The C# code itself uses no
        /// numeric literal suffixes.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. All integer constants of unsigned type should have 'U' suffix.")]
        public bool V3515
        {
            get { return CodeIsEnabled("V3515"); }
            set { ChangeInErrors("V3515", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. A switch-label should only appear at the top level of the compound statement forming the body of a 'switch' statement.")]
        public bool V3516
        {
            get { return CodeIsEnabled("V3516"); }
            set { ChangeInErrors("V3516", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The functions from time.h/ctime should not be used.")]
        public bool V3517
        {
            get { return CodeIsEnabled("V3517"); }
            set { ChangeInErrors("V3517", value); }
        }

        /// <summary>
        /// Source order need not match display order. Within a category, PropertyGrid sorts
        /// properties by name by default. Since all names here share the V prefix and four digits,
        /// V3518 lands between V3517 and V3519.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. A switch-expression should not have Boolean type. Consider using of 'if-else' construct.")]
        public bool V3518
        {
            get { return CodeIsEnabled("V3518"); }
            set { ChangeInErrors("V3518", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The comma operator should not be used.")]
        public bool V3519
        {
            get { return CodeIsEnabled("V3519"); }
            set { ChangeInErrors("V3519", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Any label should be declared in the same block as 'goto' statement or in any block enclosing it.")]
        public bool V3520
        {
            get { return CodeIsEnabled("V3520"); }
            set { ChangeInErrors("V3520", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The loop counter should not have floating-point type.")]
        public bool V3521
        {
            get { return CodeIsEnabled("V3521"); }
            set { ChangeInErrors("V3521", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Unreachable code should not be present in the project.")]
        public bool V3522
        {
            // Getter and setter use the same literal, "V3522". Reading right after writing
            // therefore asks CodeIsEnabled about the very code that ChangeInErrors was just given.
            get { return CodeIsEnabled("V3522"); }
            set { ChangeInErrors("V3522", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Functions should not have unused parameters.")]
        public bool V3523
        {
            get { return CodeIsEnabled("V3523"); }
            set { ChangeInErrors("V3523", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The value of uninitialized variable should not be used.")]
        public bool V3524
        {
            get { return CodeIsEnabled("V3524"); }
            set { ChangeInErrors("V3524", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Function with a non-void return type should return a value from all exit paths.")]
        public bool V3525
        {
            get { return CodeIsEnabled("V3525"); }
            set { ChangeInErrors("V3525", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Expression resulting from the macro expansion should be surrounded by parentheses.")]
        public bool V3526
        {
            get { return CodeIsEnabled("V3526"); }
            set { ChangeInErrors("V3526", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The return value of non-void function should be used.")]
        public bool V3527
        {
            get { return CodeIsEnabled("V3527"); }
            set { ChangeInErrors("V3527", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The address of an object with local scope should not be passed out of its scope.")]
        public bool V3528
        {
            get { return CodeIsEnabled("V3528"); }
            set { ChangeInErrors("V3528", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Floating-point values should not be tested for equality or inequality.")]
        public bool V3529
        {
            get { return CodeIsEnabled("V3529"); }
            set { ChangeInErrors("V3529", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Variable should be declared in a scope that minimizes its visibility.")]
        public bool V3530
        {
            get { return CodeIsEnabled("V3530"); }
            set { ChangeInErrors("V3530", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Expressions with enum underlying type should have values corresponding to the enumerators of the enumeration.")]
        public bool V3531
        {
            get { return CodeIsEnabled("V3531"); }
            set { ChangeInErrors("V3531", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Unary minus operator should not be applied to an expression of the unsigned type.")]
        public bool V3532
        {
            get { return CodeIsEnabled("V3532"); }
            set { ChangeInErrors("V3532", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Expression containing increment (++) or decrement (--) should not have other side effects.")]
        public bool V3533
        {
            get { return CodeIsEnabled("V3533"); }
            set { ChangeInErrors("V3533", value); }
        }

        /// <summary>
        /// This description is a bare finding rather than a rule, but the property behaves exactly
        /// like its neighbours.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Incorrect shifting expression.")]
        public bool V3534
        {
            get { return CodeIsEnabled("V3534"); }
            set { ChangeInErrors("V3534", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Operand of sizeof() operator should not have other side effects.")]
        public bool V3535
        {
            get { return CodeIsEnabled("V3535"); }
            set { ChangeInErrors("V3535", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. A pointer/reference parameter in a function should be declared as pointer/reference to const if the corresponding object was not modified.")]
        public bool V3536
        {
            get { return CodeIsEnabled("V3536"); }
            set { ChangeInErrors("V3536", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Subtraction, >, >=, <, <= should be applied only to pointers that address elements of the same array.")]
        public bool V3537
        {
            get { return CodeIsEnabled("V3537"); }
            set { ChangeInErrors("V3537", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The result of an assignment expression should not be used.")]
        public bool V3538
        {
            get { return CodeIsEnabled("V3538"); }
            set { ChangeInErrors("V3538", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Array indexing should be the only form of pointer arithmetic and it should be applied only to objects defined as an array type.")]
        public bool V3539
        {
            get { return CodeIsEnabled("V3539"); }
            set { ChangeInErrors("V3539", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. There should be no implicit integral-floating conversion.")]
        public bool V3540
        {
            get { return CodeIsEnabled("V3540"); }
            set { ChangeInErrors("V3540", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. A function should not call itself either directly or indirectly.")]
        public bool V3541
        {
            get { return CodeIsEnabled("V3541"); }
            set { ChangeInErrors("V3541", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Constant expression evaluation should not result in an unsigned integer wrap-around.")]
        public bool V3542
        {
            get { return CodeIsEnabled("V3542"); }
            set { ChangeInErrors("V3542", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Cast should not remove 'const' / 'volatile' qualification from the type that is pointed to by a pointer or a reference.")]
        public bool V3543
        {
            get { return CodeIsEnabled("V3543"); }
            set { ChangeInErrors("V3543", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The 'operator &&', 'operator ||', 'operator ,' and the unary 'operator &' should not be overloaded.")]
        public bool V3544
        {
            get { return CodeIsEnabled("V3544"); }
            set { ChangeInErrors("V3544", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Operands of the logical '&&' or the '||' operators, the '!' operator should have 'bool' type.")]
        public bool V3545
        {
            get { return CodeIsEnabled("V3545"); }
            set { ChangeInErrors("V3545", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Conversions between pointers to objects and integer types should not be performed.")]
        public bool V3546
        {
            get { return CodeIsEnabled("V3546"); }
            set { ChangeInErrors("V3546", value); }
        }

        /// <summary>
        /// The characters '__' and '_[A-Z]' are only description text. No pattern matching happens
        /// here, and the square brackets reach the display unchanged.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Identifiers that start with '__' or '_[A-Z]' are reserved.")]
        public bool V3547
        {
            get { return CodeIsEnabled("V3547"); }
            set { ChangeInErrors("V3547", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Functions should not be declared at block scope.")]
        public bool V3548
        {
            get { return CodeIsEnabled("V3548"); }
            set { ChangeInErrors("V3548", value); }
        }

        /// <summary>
        /// The nested quotes in 'extern 'C'' are single quotes inside a double-quoted C# string.
        /// They need no escaping and appear exactly as written.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The global namespace should only contain 'main', namespace declarations and 'extern 'C'' declarations.")]
        public bool V3549
        {
            get { return CodeIsEnabled("V3549"); }
            set { ChangeInErrors("V3549", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The identifier 'main' should not be used for a function other than the global function 'main'.")]
        public bool V3550
        {
            get { return CodeIsEnabled("V3550"); }
            set { ChangeInErrors("V3550", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. An identifier with array type passed as a function argument should not decay to a pointer.")]
        public bool V3551
        {
            get { return CodeIsEnabled("V3551"); }
            set { ChangeInErrors("V3551", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. Cast should not convert a pointer to a function to any other pointer type, including a pointer to function type.")]
        public bool V3552
        {
            get { return CodeIsEnabled("V3552"); }
            set { ChangeInErrors("V3552", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The standard signal handling functions should not be used.")]
        public bool V3553
        {
            get { return CodeIsEnabled("V3553"); }
            set { ChangeInErrors("V3553", value); }
        }

        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The standard input/output functions should not be used.")]
        public bool V3554
        {
            get { return CodeIsEnabled("V3554"); }
            set { ChangeInErrors("V3554", value); }
        }

        /// <summary>
        /// V3555 ends the AUTOSAR run, and the next code jumps to V5001. The codes here are not one
        /// continuous range, so each property is written out by hand.
        /// </summary>
        [Category("6. AUTOSAR")]
        [Description("AUTOSAR. The 'static' storage class specifier should be used in all declarations of functions that have internal linkage.")]
        public bool V3555
        {
            get { return CodeIsEnabled("V3555"); }
            set { ChangeInErrors("V3555", value); }
        }
        #endregion

        #region OWASP
        /// <summary>
        /// The "7." prefix makes OWASP the last of the three headings when sorted by name. Its
        /// fourteen codes, V5001 to V5014, follow the same getter and setter pattern.
        /// </summary>
        [Category("7. OWASP")]
        [Description("OWASP. It is highly probable that the semicolon ';' is missing after 'return' keyword.")]
        public bool V5001
        {
            get { return CodeIsEnabled("V5001"); }
            set { ChangeInErrors("V5001", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. An empty exception handler. Silent suppression of exceptions can hide the presence of bugs in source code during testing.")]
        public bool V5002
        {
            // The two sentences in this description form one string. The property exposes one
            // switch for V5002 regardless of how long its text is.
            get { return CodeIsEnabled("V5002"); }
            set { ChangeInErrors("V5002", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. The object was created but it is not being used. The 'throw' keyword could be missing.")]
        public bool V5003
        {
            get { return CodeIsEnabled("V5003"); }
            set { ChangeInErrors("V5003", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. Consider inspecting the expression. Bit shifting of the 32-bit value with a subsequent expansion to the 64-bit type.")]
        public bool V5004
        {
            get { return CodeIsEnabled("V5004"); }
            set { ChangeInErrors("V5004", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. A value is being subtracted from the unsigned variable. This can result in an overflow. In such a case, the comparison operation can potentially behave unexpectedly.")]
        public bool V5005
        {
            get { return CodeIsEnabled("V5005"); }
            set { ChangeInErrors("V5005", value); }
        }

        /// <summary>
        /// The letters N, T and K appear literally in this text. Nothing in this property replaces
        /// them, so the description reads with those letters.
        /// </summary>
        [Category("7. OWASP")]
        [Description("OWASP. More than N bits are required to store the value, but the expression evaluates to the T type which can only hold K bits.")]
        public bool V5006
        {
            get { return CodeIsEnabled("V5006"); }
            set { ChangeInErrors("V5006", value); }
        }

        /// <summary>
        /// 'i' and 'n' are quoted letters inside the message text, not references to any C#
        /// variable in this class.
        /// </summary>
        [Category("7. OWASP")]
        [Description("OWASP. Consider inspecting the loop expression. It is possible that the 'i' variable should be incremented instead of the 'n' variable.")]
        public bool V5007
        {
            get { return CodeIsEnabled("V5007"); }
            set { ChangeInErrors("V5007", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. Classes should always be derived from std::exception (and alike) as 'public'.")]
        public bool V5008
        {
            get { return CodeIsEnabled("V5008"); }
            set { ChangeInErrors("V5008", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. Unchecked tainted data is used in expression.")]
        public bool V5009
        {
            // This property holds only the on or off state for V5009 and does not look at data
            // itself. The tainted-data wording belongs to the diagnostic's description.
            get { return CodeIsEnabled("V5009"); }
            set { ChangeInErrors("V5009", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. The variable is incremented in the loop. Undefined behavior will occur in case of signed integer overflow.")]
        public bool V5010
        {
            get { return CodeIsEnabled("V5010"); }
            set { ChangeInErrors("V5010", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. Possible overflow. Consider casting operands, not the result.")]
        public bool V5011
        {
            get { return CodeIsEnabled("V5011"); }
            set { ChangeInErrors("V5011", value); }
        }

        [Category("7. OWASP")]
        [Description("OWASP. Potentially unsafe double-checked locking.")]
        public bool V5012
        {
            get { return CodeIsEnabled("V5012"); }
            set { ChangeInErrors("V5012", value); }
        }

        /// <summary>
        /// The description mentions credentials, but the property stores none. It carries only the
        /// on or off state for V5013, through the same two helpers.
        /// </summary>
        [Category("7. OWASP")]
        [Description("OWASP. Storing credentials inside source code can lead to security issues.")]
        public bool V5013
        {
            get { return CodeIsEnabled("V5013"); }
            set { ChangeInErrors("V5013", value); }
        }

        /// <summary>
        /// V5014 is the last code here. A further OWASP code would need a new block with "7. OWASP"
        /// spelled identically so that it joins this heading.
        /// </summary>
        [Category("7. OWASP")]
        [Description("OWASP. Cryptographic function is deprecated. Its use can lead to security issues. Consider switching to an equivalent newer function.")]
        public bool V5014
        {
            get { return CodeIsEnabled("V5014"); }
            // As with every setter here, the new state goes only through ChangeInErrors with this
            // property's own code.
            set { ChangeInErrors("V5014", value); }
        }

        #endregion
    }
}
