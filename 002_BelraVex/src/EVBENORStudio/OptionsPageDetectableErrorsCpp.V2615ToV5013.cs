/*
 * Exposes a fixed list of C++ diagnostic codes as boolean properties, one per code, grouped under
 * MISRA, AUTOSAR and OWASP categories with a one-line description each. No property keeps state of
 * its own. Its getter passes the code string to the inherited CodeIsEnabled, and its setter passes
 * the same string and the new value to the inherited ChangeInErrors, so all state lives behind
 * those two base-class methods. A property grid reads the Category and Description attributes from
 * System.ComponentModel to group the entries and show help text. Being partial, the class can be
 * spread over several source files.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.Linq;
using System.ComponentModel;
using Microsoft.VisualStudio.Shell.Interop;

using EnvDTE;
using EnvDTE80;
using System.Windows;

namespace BelraVex.ObmeRix {
  /// <summary>
  /// Implements the OptionsPage to store Options for EVBENOR-Studio package.
  /// </summary>
  public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors {
    /// <summary>
    /// Every property here uses one of three category strings. A property grid groups entries only
    /// when their Category text is identical, so a stray space or a missing period would split off
    /// a separate group. The leading digit fixes where each group appears, because the grid orders
    /// categories by their text.
    /// </summary>
    [Category("5. MISRA")]
    [Description("MISRA. A compatible declaration should be visible when an object or function with external linkage is defined.")]
    public bool V2615 {
      // There is no backing field. Each read asks CodeIsEnabled again, so the grid shows whatever
      // the base class currently reports for this code rather than a cached copy.
      get { return CodeIsEnabled("V2615"); }
      // The grid passes the chosen bool in as value. The code literal here must match the
      // getter's, or toggling the entry would change one code while the display keeps reading
      // another.
      set { ChangeInErrors("V2615", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. All conditional inclusion preprocessor directives should reside in the same file as the conditional inclusion directive to which they are related.")]
    public bool V2616 {
      // The string literal, not the property name, is what reaches the base class, so renaming the
      // property alone leaves the code it controls unchanged.
      get { return CodeIsEnabled("V2616"); }
      set { ChangeInErrors("V2616", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. Object should not be assigned or copied to an overlapping object.")]
    public bool V2617 {
      // Assigning the value that is already in effect still calls ChangeInErrors, because nothing
      // in this class compares the old and new values first.
      get { return CodeIsEnabled("V2617"); }
      set { ChangeInErrors("V2617", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. Identifiers declared in the same scope and name space should be distinct.")]
    public bool V2618 {
      get { return CodeIsEnabled("V2618"); }
      set { ChangeInErrors("V2618", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. Typedef names should be unique across all name spaces.")]
    public bool V2619 {
      get { return CodeIsEnabled("V2619"); }
      set { ChangeInErrors("V2619", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. Value of a composite expression should not be cast to a different essential type category or a wider essential type.")]
    public bool V2620 {
      // A property grid may query the getter each time it refreshes this row, so CodeIsEnabled can
      // run many times while the page is open, not just once.
      get { return CodeIsEnabled("V2620"); }
      set { ChangeInErrors("V2620", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. Tag names should be unique across all name spaces.")]
    public bool V2621 {
      // The code is a fixed literal, never built from the property name at run time, so each
      // property and its string must be kept in step by hand.
      get { return CodeIsEnabled("V2621"); }
      set { ChangeInErrors("V2621", value); }
    }
    [Category("5. MISRA")]
    [Description("MISRA. External object or function should be declared once in one and only one file.")]
    public bool V2622 {
      get { return CodeIsEnabled("V2622"); }
      set { ChangeInErrors("V2622", value); }
    }
    /// <summary>
    /// From here to V3555, every property uses the AUTOSAR category string. The codes run without
    /// gaps from V3501, fifty-five entries in all, each wired exactly like the MISRA ones above.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Octal constants should not be used.")]
    public bool V3501 {
      get { return CodeIsEnabled("V3501"); }
      set { ChangeInErrors("V3501", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Size of an array is not specified.")]
    public bool V3502 {
      get { return CodeIsEnabled("V3502"); }
      set { ChangeInErrors("V3502", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The 'goto' statement shouldn't jump to a label declared earlier.")]
    public bool V3503 {
      get { return CodeIsEnabled("V3503"); }
      set { ChangeInErrors("V3503", value); }
    }
    /// <summary>
    /// In a regular C# string the doubled backslash is an escape, so the help text displays a
    /// single backslash between loop and conditional.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The body of a loop\\conditional statement should be enclosed in braces.")]
    public bool V3504 {
      get { return CodeIsEnabled("V3504"); }
      set { ChangeInErrors("V3504", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The function with the 'atof/atoi/atol/atoll' name should not be used.")]
    public bool V3505 {
      get { return CodeIsEnabled("V3505"); }
      set { ChangeInErrors("V3505", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The function with the 'abort/exit/getenv/system' name should not be used.")]
    public bool V3506 {
      get { return CodeIsEnabled("V3506"); }
      set { ChangeInErrors("V3506", value); }
    }
    /// <summary>
    /// Description strings are display text only. Nothing in this class links them to the analysis
    /// a code stands for, so rewording one changes only what the grid shows.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The macro with the 'setjmp' name and the function with the 'longjmp' name should not be used.")]
    public bool V3507 {
      get { return CodeIsEnabled("V3507"); }
      set { ChangeInErrors("V3507", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Unbounded functions performing string operations should not be used.")]
    public bool V3508 {
      get { return CodeIsEnabled("V3508"); }
      set { ChangeInErrors("V3508", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Unions should not be used.")]
    public bool V3509 {
      get { return CodeIsEnabled("V3509"); }
      set { ChangeInErrors("V3509", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Declaration should contain no more than two levels of pointer nesting.")]
    public bool V3510 {
      get { return CodeIsEnabled("V3510"); }
      set { ChangeInErrors("V3510", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The 'if' ... 'else if' construct should be terminated with an 'else' statement.")]
    public bool V3511 {
      get { return CodeIsEnabled("V3511"); }
      set { ChangeInErrors("V3511", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Literal suffixes should not contain lowercase characters.")]
    public bool V3512 {
      get { return CodeIsEnabled("V3512"); }
      set { ChangeInErrors("V3512", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Every switch-clause should be terminated by an unconditional 'break' or 'throw' statement.")]
    public bool V3513 {
      get { return CodeIsEnabled("V3513"); }
      set { ChangeInErrors("V3513", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The 'switch' statement should have 'default' as the last label.")]
    public bool V3514 {
      get { return CodeIsEnabled("V3514"); }
      set { ChangeInErrors("V3514", value); }
    }
    /// <summary>
    /// Properties are declared in ascending code order. A property grid's default categorized view
    /// still sorts entries within each group by name, so the source order matters only to readers.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. All integer constants of unsigned type should have 'U' suffix.")]
    public bool V3515 {
      get { return CodeIsEnabled("V3515"); }
      set { ChangeInErrors("V3515", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. A switch-label should only appear at the top level of the compound statement forming the body of a 'switch' statement.")]
    public bool V3516 {
      get { return CodeIsEnabled("V3516"); }
      set { ChangeInErrors("V3516", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The functions from time.h/ctime should not be used.")]
    public bool V3517 {
      get { return CodeIsEnabled("V3517"); }
      set { ChangeInErrors("V3517", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. A switch-expression should not have Boolean type. Consider using of 'if-else' construct.")]
    public bool V3518 {
      get { return CodeIsEnabled("V3518"); }
      set { ChangeInErrors("V3518", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The comma operator should not be used.")]
    public bool V3519 {
      get { return CodeIsEnabled("V3519"); }
      set { ChangeInErrors("V3519", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Any label should be declared in the same block as 'goto' statement or in any block enclosing it.")]
    public bool V3520 {
      get { return CodeIsEnabled("V3520"); }
      set { ChangeInErrors("V3520", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The loop counter should not have floating-point type.")]
    public bool V3521 {
      get { return CodeIsEnabled("V3521"); }
      set { ChangeInErrors("V3521", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Unreachable code should not be present in the project.")]
    public bool V3522 {
      get { return CodeIsEnabled("V3522"); }
      set { ChangeInErrors("V3522", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Functions should not have unused parameters.")]
    public bool V3523 {
      get { return CodeIsEnabled("V3523"); }
      set { ChangeInErrors("V3523", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The value of uninitialized variable should not be used.")]
    public bool V3524 {
      get { return CodeIsEnabled("V3524"); }
      set { ChangeInErrors("V3524", value); }
    }
    /// <summary>
    /// Name sorting compares text, which gives numeric order here because every code has the same
    /// length. For example, V3509 sorts before V3510 since the first difference is 0 against 1 at
    /// the fourth character.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Function with a non-void return type should return a value from all exit paths.")]
    public bool V3525 {
      get { return CodeIsEnabled("V3525"); }
      set { ChangeInErrors("V3525", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Expression resulting from the macro expansion should be surrounded by parentheses.")]
    public bool V3526 {
      get { return CodeIsEnabled("V3526"); }
      set { ChangeInErrors("V3526", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The return value of non-void function should be used.")]
    public bool V3527 {
      get { return CodeIsEnabled("V3527"); }
      set { ChangeInErrors("V3527", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The address of an object with local scope should not be passed out of its scope.")]
    public bool V3528 {
      get { return CodeIsEnabled("V3528"); }
      set { ChangeInErrors("V3528", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Floating-point values should not be tested for equality or inequality.")]
    public bool V3529 {
      get { return CodeIsEnabled("V3529"); }
      set { ChangeInErrors("V3529", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Variable should be declared in a scope that minimizes its visibility.")]
    public bool V3530 {
      get { return CodeIsEnabled("V3530"); }
      set { ChangeInErrors("V3530", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Expressions with enum underlying type should have values corresponding to the enumerators of the enumeration.")]
    public bool V3531 {
      get { return CodeIsEnabled("V3531"); }
      set { ChangeInErrors("V3531", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Unary minus operator should not be applied to an expression of the unsigned type.")]
    public bool V3532 {
      get { return CodeIsEnabled("V3532"); }
      set { ChangeInErrors("V3532", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Expression containing increment (++) or decrement (--) should not have other side effects.")]
    public bool V3533 {
      get { return CodeIsEnabled("V3533"); }
      set { ChangeInErrors("V3533", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Incorrect shifting expression.")]
    public bool V3534 {
      get { return CodeIsEnabled("V3534"); }
      set { ChangeInErrors("V3534", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Operand of sizeof() operator should not have other side effects.")]
    public bool V3535 {
      get { return CodeIsEnabled("V3535"); }
      set { ChangeInErrors("V3535", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. A pointer/reference parameter in a function should be declared as pointer/reference to const if the corresponding object was not modified.")]
    public bool V3536 {
      get { return CodeIsEnabled("V3536"); }
      set { ChangeInErrors("V3536", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Subtraction, >, >=, <, <= should be applied only to pointers that address elements of the same array.")]
    public bool V3537 {
      get { return CodeIsEnabled("V3537"); }
      set { ChangeInErrors("V3537", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The result of an assignment expression should not be used.")]
    public bool V3538 {
      get { return CodeIsEnabled("V3538"); }
      set { ChangeInErrors("V3538", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Array indexing should be the only form of pointer arithmetic and it should be applied only to objects defined as an array type.")]
    public bool V3539 {
      get { return CodeIsEnabled("V3539"); }
      set { ChangeInErrors("V3539", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. There should be no implicit integral-floating conversion.")]
    public bool V3540 {
      get { return CodeIsEnabled("V3540"); }
      set { ChangeInErrors("V3540", value); }
    }
    /// <summary>
    /// Each property touches only its own code string, so setting this one does nothing to
    /// neighbouring codes within this class. Any link between codes would have to come from the
    /// base-class methods.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. A function should not call itself either directly or indirectly.")]
    public bool V3541 {
      get { return CodeIsEnabled("V3541"); }
      set { ChangeInErrors("V3541", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Constant expression evaluation should not result in an unsigned integer wrap-around.")]
    public bool V3542 {
      get { return CodeIsEnabled("V3542"); }
      set { ChangeInErrors("V3542", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Cast should not remove 'const' / 'volatile' qualification from the type that is pointed to by a pointer or a reference.")]
    public bool V3543 {
      get { return CodeIsEnabled("V3543"); }
      set { ChangeInErrors("V3543", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The 'operator &&', 'operator ||', 'operator ,' and the unary 'operator &' should not be overloaded.")]
    public bool V3544 {
      get { return CodeIsEnabled("V3544"); }
      set { ChangeInErrors("V3544", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Operands of the logical '&&' or the '||' operators, the '!' operator should have 'bool' type.")]
    public bool V3545 {
      get { return CodeIsEnabled("V3545"); }
      set { ChangeInErrors("V3545", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Conversions between pointers to objects and integer types should not be performed.")]
    public bool V3546 {
      get { return CodeIsEnabled("V3546"); }
      set { ChangeInErrors("V3546", value); }
    }
    /// <summary>
    /// The quotes, underscores and brackets in this description are plain text. Only backslash
    /// escapes are interpreted inside a regular C# string literal, so the grid shows these
    /// characters exactly as written.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Identifiers that start with '__' or '_[A-Z]' are reserved.")]
    public bool V3547 {
      get { return CodeIsEnabled("V3547"); }
      set { ChangeInErrors("V3547", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Functions should not be declared at block scope.")]
    public bool V3548 {
      get { return CodeIsEnabled("V3548"); }
      set { ChangeInErrors("V3548", value); }
    }
    /// <summary>
    /// The nested single quotes around C are part of the description and need no escaping inside a
    /// double-quoted C# string.
    /// </summary>
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The global namespace should only contain 'main', namespace declarations and 'extern 'C'' declarations.")]
    public bool V3549 {
      get { return CodeIsEnabled("V3549"); }
      set { ChangeInErrors("V3549", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The identifier 'main' should not be used for a function other than the global function 'main'.")]
    public bool V3550 {
      get { return CodeIsEnabled("V3550"); }
      set { ChangeInErrors("V3550", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. An identifier with array type passed as a function argument should not decay to a pointer.")]
    public bool V3551 {
      get { return CodeIsEnabled("V3551"); }
      set { ChangeInErrors("V3551", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. Cast should not convert a pointer to a function to any other pointer type, including a pointer to function type.")]
    public bool V3552 {
      get { return CodeIsEnabled("V3552"); }
      set { ChangeInErrors("V3552", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The standard signal handling functions should not be used.")]
    public bool V3553 {
      get { return CodeIsEnabled("V3553"); }
      set { ChangeInErrors("V3553", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The standard input/output functions should not be used.")]
    public bool V3554 {
      get { return CodeIsEnabled("V3554"); }
      set { ChangeInErrors("V3554", value); }
    }
    [Category("6. AUTOSAR")]
    [Description("AUTOSAR. The 'static' storage class specifier should be used in all declarations of functions that have internal linkage.")]
    public bool V3555 {
      get { return CodeIsEnabled("V3555"); }
      set { ChangeInErrors("V3555", value); }
    }
    /// <summary>
    /// From here to V5013, every property uses the OWASP category string. The thirteen consecutive
    /// codes follow the same getter and setter pattern as the other groups.
    /// </summary>
    [Category("7. OWASP")]
    [Description("OWASP. It is highly probable that the semicolon ';' is missing after 'return' keyword.")]
    public bool V5001 {
      get { return CodeIsEnabled("V5001"); }
      set { ChangeInErrors("V5001", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. An empty exception handler. Silent suppression of exceptions can hide the presence of bugs in source code during testing.")]
    public bool V5002 {
      get { return CodeIsEnabled("V5002"); }
      set { ChangeInErrors("V5002", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. The object was created but it is not being used. The 'throw' keyword could be missing.")]
    public bool V5003 {
      get { return CodeIsEnabled("V5003"); }
      set { ChangeInErrors("V5003", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. Consider inspecting the expression. Bit shifting of the 32-bit value with a subsequent expansion to the 64-bit type.")]
    public bool V5004 {
      get { return CodeIsEnabled("V5004"); }
      set { ChangeInErrors("V5004", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. A value is being subtracted from the unsigned variable. This can result in an overflow. In such a case, the comparison operation can potentially behave unexpectedly.")]
    public bool V5005 {
      get { return CodeIsEnabled("V5005"); }
      set { ChangeInErrors("V5005", value); }
    }
    /// <summary>
    /// N, T and K are literal letters in the description. Nothing in this class substitutes values
    /// into the text before the grid shows it.
    /// </summary>
    [Category("7. OWASP")]
    [Description("OWASP. More than N bits are required to store the value, but the expression evaluates to the T type which can only hold K bits.")]
    public bool V5006 {
      get { return CodeIsEnabled("V5006"); }
      set { ChangeInErrors("V5006", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. Consider inspecting the loop expression. It is possible that the 'i' variable should be incremented instead of the 'n' variable.")]
    public bool V5007 {
      get { return CodeIsEnabled("V5007"); }
      set { ChangeInErrors("V5007", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. Classes should always be derived from std::exception (and alike) as 'public'.")]
    public bool V5008 {
      get { return CodeIsEnabled("V5008"); }
      set { ChangeInErrors("V5008", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. Unchecked tainted data is used in expression.")]
    public bool V5009 {
      get { return CodeIsEnabled("V5009"); }
      set { ChangeInErrors("V5009", value); }
    }
    /// <summary>
    /// Reflection-based readers such as a property grid go through this same getter and setter, so
    /// each code has exactly one read path and one write path in this class.
    /// </summary>
    [Category("7. OWASP")]
    [Description("OWASP. The variable is incremented in the loop. Undefined behavior will occur in case of signed integer overflow.")]
    public bool V5010 {
      get { return CodeIsEnabled("V5010"); }
      set { ChangeInErrors("V5010", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. Possible overflow. Consider casting operands, not the result.")]
    public bool V5011 {
      get { return CodeIsEnabled("V5011"); }
      set { ChangeInErrors("V5011", value); }
    }
    [Category("7. OWASP")]
    [Description("OWASP. Potentially unsafe double-checked locking.")]
    public bool V5012 {
      get { return CodeIsEnabled("V5012"); }
      set { ChangeInErrors("V5012", value); }
    }
    /// <summary>
    /// This is the last property in the file. Adding a code means copying a block like this one and
    /// changing the property name, both string literals and the Description together, keeping the
    /// category text identical to its group.
    /// </summary>
    [Category("7. OWASP")]
    [Description("OWASP. Storing credentials inside source code can lead to security issues.")]
    public bool V5013 {
      // The getter does nothing in this class beyond the call, so any cost or failure when reading
      // comes from CodeIsEnabled.
      get { return CodeIsEnabled("V5013"); }
      // Any exception thrown by ChangeInErrors propagates out of the setter, since nothing here
      // catches it.
      set { ChangeInErrors("V5013", value); }
    }
  }
}
