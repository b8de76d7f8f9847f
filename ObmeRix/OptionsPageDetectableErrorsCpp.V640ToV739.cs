/*
 * Exposes one boolean property for each code from V640 through V739, each tagged with a Category
 * and a Description so a property browser can group it and show its help text. No property keeps
 * its own field. Every getter returns CodeIsEnabled for the code's string literal, and every
 * setter hands the new value to ChangeInErrors with that same literal, so the value shown lives
 * wherever those methods keep it. Because the class is partial, these members join the rest of
 * OptionsPageDetectableErrorsCpp at compile time. Adding a code means copying one region and
 * changing the property name, the literal in both accessors and the attribute text together.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp : OptionsPageDetectableErrors
    {
        #region V640 Code's operational logic does not correspond with its formatting
        /// <summary>
        /// The Category string is the same on every property here, so all of them fall into one
        /// group. If a browser orders categories by name, the leading '1.' sorts this group ahead
        /// of groups with higher numbers.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Code's operational logic does not correspond with its formatting.")]
        public bool V640
        {
            // The getter keeps no cached copy, so each read calls CodeIsEnabled again, including
            // the reads a browser makes when it redraws.
            get
            {
                // This literal must stay equal to the one in the setter. If the two drifted apart,
                // setting V640 would change one code while the property kept showing another.
                return CodeIsEnabled("V640");
            }
            set
            {
                // Both true and false are forwarded unchanged. The setter does not compare against
                // the current value, so writing the same value twice calls ChangeInErrors twice.
                ChangeInErrors("V640", value);
            }
        }
        #endregion

        #region V641 Buffer size is not a multiple of element size
        /// <summary>
        /// Same pattern as V640, with the literal "V641". The accessors share no field, so the
        /// value a browser shows after a write depends entirely on what CodeIsEnabled returns next.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Buffer size is not a multiple of element size.")]
        public bool V641
        {
            get
            {
                return CodeIsEnabled("V641");
            }
            set
            {
                ChangeInErrors("V641", value);
            }
        }
        #endregion

        #region V642 Saving the function result inside a byte-type variable may interrupt the program
        /// <summary>
        /// The Description is worded differently from the region title. Only the Description
        /// reaches a property browser; the region text serves editor folding alone.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function result is saved inside the 'byte' type variable. Significant bits may be lost. This may break the program's logic.")]
        public bool V642
        {
            get
            {
                return CodeIsEnabled("V642");
            }
            set
            {
                ChangeInErrors("V642", value);
            }
        }
        #endregion

        #region V643 Suspicious pointer arithmetic. Value of 'char' type is added to a string pointer
        /// <summary>
        /// The single quotes around 'char' need no escaping, because the C# string is delimited by
        /// double quotes.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious pointer arithmetic. Value of 'char' type is added to a string pointer.")]
        public bool V643
        {
            get
            {
                return CodeIsEnabled("V643");
            }
            set
            {
                ChangeInErrors("V643", value);
            }
        }
        #endregion

        #region V644 Suspicious function declaration. Consider creating a 'T' type object
        /// <summary>
        /// The 'T' in the Description is literal text. Nothing here substitutes a type name, so the
        /// help text reads exactly as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious function declaration. Consider creating a 'T' type object.")]
        public bool V644
        {
            get
            {
                return CodeIsEnabled("V644");
            }
            set
            {
                ChangeInErrors("V644", value);
            }
        }
        #endregion

        #region V645 The function call could lead to the buffer overflow. The bounds should not contain the size of the buffer, but a number of characters it can hold
        /// <summary>
        /// Setting this property calls ChangeInErrors with "V645", and reading it calls
        /// CodeIsEnabled with the identical literal, which keeps the two accessors paired on one
        /// code.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function call may lead to buffer overflow. Bounds should not contain size of a buffer, but a number of characters it can hold.")]
        public bool V645
        {
            get
            {
                return CodeIsEnabled("V645");
            }
            set
            {
                ChangeInErrors("V645", value);
            }
        }
        #endregion

        #region V646 Consider inspecting application's logic. It's possible that 'else' keyword is missing
        /// <summary>
        /// Category and Description come from System.ComponentModel. Without them the property
        /// still reads and writes, but it loses its grouping and help text in a property browser.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'else' keyword may be missing. Consider inspecting the program's logic.")]
        public bool V646
        {
            get
            {
                return CodeIsEnabled("V646");
            }
            set
            {
                ChangeInErrors("V646", value);
            }
        }
        #endregion

        #region V647 Value of type A is assigned to a pointer of B type
        /// <summary>
        /// 'A' and 'B' in the Description are printed as they are; no string formatting is applied
        /// to attribute text.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Value of 'A' type is assigned to a pointer of 'B' type.")]
        public bool V647
        {
            get
            {
                return CodeIsEnabled("V647");
            }
            set
            {
                ChangeInErrors("V647", value);
            }
        }
        #endregion

        #region V648 Priority of '&&' operation is higher than priority of '||' operation
        /// <summary>
        /// The '&amp;&amp;' and '||' in the Description are plain characters, and the attribute
        /// string is handed to the browser unchanged.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Priority of '&&' operation is higher than priority of '||' operation.")]
        public bool V648
        {
            get
            {
                return CodeIsEnabled("V648");
            }
            set
            {
                ChangeInErrors("V648", value);
            }
        }
        #endregion

        #region V649 There are two 'if' statements with identical conditional expressions. The first 'if' statement contains function return. This means that the second 'if' statement is senseless
        /// <summary>
        /// V649 is public and read-write, which lets a property browser show it as an editable
        /// value. Without the setter it would appear read-only there.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Two 'if' statements with identical conditional expressions. The first 'if' statement contains function return. This means that the second 'if' statement is senseless.")]
        public bool V649
        {
            get
            {
                return CodeIsEnabled("V649");
            }
            set
            {
                ChangeInErrors("V649", value);
            }
        }
        #endregion

        #region V650 Type casting is used 2 times in a row. The '+' operation is executed. Probably meant: (T1)((T2)a + b)
        /// <summary>
        /// The parentheses in '(T1)((T2)a + b)' are part of the message text. The attribute takes a
        /// constant, so they need no escaping.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Type casting is used 2 times in a row. The '+' operation is executed. Probably meant: (T1)((T2)a + b).")]
        public bool V650
        {
            get
            {
                return CodeIsEnabled("V650");
            }
            set
            {
                ChangeInErrors("V650", value);
            }
        }
        #endregion

        #region V651 Suspicious operation of 'sizeof(X)/sizeof(T)' kind, where 'X' is a class
        /// <summary>
        /// The code string "V651" is written out in both accessors rather than taken from nameof.
        /// Renaming the property therefore does not rename the code it controls.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious operation of 'sizeof(X)/sizeof(T)' kind, where 'X' is of the 'class' type.")]
        public bool V651
        {
            get
            {
                return CodeIsEnabled("V651");
            }
            set
            {
                ChangeInErrors("V651", value);
            }
        }
        #endregion

        #region V652 The operation is executed 3 or more times
        /// <summary>
        /// A read returns whatever CodeIsEnabled reports for "V652". This class supplies no
        /// default, so the value shown at first depends on that method alone.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Operation is executed 3 or more times in a row.")]
        public bool V652
        {
            get
            {
                return CodeIsEnabled("V652");
            }
            set
            {
                ChangeInErrors("V652", value);
            }
        }
        #endregion

        #region V653 Suspicious string of two parts is used for initialization. It's possible a comma is missing. Consider inspecting this literal: "AB" "CD"
        /// <summary>
        /// The region title quotes the example "AB" "CD", but the Description leaves it out. Only
        /// the Description is shown to a user.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious string consisting of two parts is used for initialization. Comma may be missing.")]
        public bool V653
        {
            get
            {
                return CodeIsEnabled("V653");
            }
            set
            {
                ChangeInErrors("V653", value);
            }
        }
        #endregion

        #region V654 The condition of a loop is always true/false
        /// <summary>
        /// The slash in 'true/false' is ordinary text. The getter returns CodeIsEnabled("V654") on
        /// each read.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Condition of a loop is always true/false.")]
        public bool V654
        {
            get
            {
                return CodeIsEnabled("V654");
            }
            set
            {
                ChangeInErrors("V654", value);
            }
        }
        #endregion

        #region V655 Strings were concatenated but are not utilized. Consider inspecting the expression
        /// <summary>
        /// Writing false passes false through to ChangeInErrors exactly as writing true does. The
        /// setter has no branch, so both directions share one call.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Strings were concatenated but not used. Consider inspecting the expression.")]
        public bool V655
        {
            get
            {
                return CodeIsEnabled("V655");
            }
            set
            {
                ChangeInErrors("V655", value);
            }
        }
        #endregion

        #region V656 Variables 'a', 'b' are initialized through the call to the same function. It's probably an error or un-optimized code
        /// <summary>
        /// The Description speaks of variables in general, while the region title names 'a' and
        /// 'b'. Wording changes must go into the Description to be shown.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Variables are initialized through the call to the same function. It's probably an error or un-optimized code.")]
        public bool V656
        {
            get
            {
                return CodeIsEnabled("V656");
            }
            set
            {
                ChangeInErrors("V656", value);
            }
        }
        #endregion

        #region V657 Function always returns the same value. Consider inspecting the function
        /// <summary>
        /// 'NN' in the Description is printed as written. The attribute is fixed at compile time
        /// and cannot carry an actual returned value.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function always returns the same value of NN. Consider inspecting the function.")]
        public bool V657
        {
            get
            {
                return CodeIsEnabled("V657");
            }
            set
            {
                ChangeInErrors("V657", value);
            }
        }
        #endregion

        #region V658 Value is subtracted from unsigned variable. It can result in the overflow. In such a case the comparison operation may behave unexpectedly
        /// <summary>
        /// Both accessors use "V658". Nothing checks at compile time that the property name, the
        /// literals and the region header agree, so they must be kept in step by hand.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Value is subtracted from unsigned variable. It can result in an overflow. In such a case, the comparison operation may behave unexpectedly.")]
        public bool V658
        {
            get
            {
                return CodeIsEnabled("V658");
            }
            set
            {
                ChangeInErrors("V658", value);
            }
        }
        #endregion

        #region V659 Functions' declarations differ in 'const' keyword only, while their bodies have different composition
        /// <summary>
        /// 'Foo' in the Description is part of the fixed text. Attributes accept only constants, so
        /// no real function name could be inserted here.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Functions' declarations with 'Foo' name differ in 'const' keyword only, while these functions' bodies have different composition. It is suspicious and can possibly be an error.")]
        public bool V659
        {
            get
            {
                return CodeIsEnabled("V659");
            }
            set
            {
                ChangeInErrors("V659", value);
            }
        }
        #endregion

        #region V660 Program contains an unused label and function call
        /// <summary>
        /// The Description contrasts 'CC:AA()' with 'CC::AA()'. The single and double colons are
        /// plain characters in the C# string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Program contains an unused label and function call: 'CC:AA()'. Probably meant: 'CC::AA()'.")]
        public bool V660
        {
            get
            {
                return CodeIsEnabled("V660");
            }
            set
            {
                ChangeInErrors("V660", value);
            }
        }
        #endregion

        #region V661 Suspicious expression 'A[B < C]'. Probably meant 'A[B] < C'
        /// <summary>
        /// The '&lt;' in 'A[B &lt; C]' is just text; this code does not treat the attribute value
        /// as markup.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious expression 'A[B < C]'. Probably meant 'A[B] < C'.")]
        public bool V661
        {
            get
            {
                return CodeIsEnabled("V661");
            }
            set
            {
                ChangeInErrors("V661", value);
            }
        }
        #endregion

        #region V662 Different containers are used to set up initial and final values of iterator
        /// <summary>
        /// Setting V662 calls ChangeInErrors once, with "V662" and the new value. No other state in
        /// this class changes.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Different containers are used to set up initial and final values of iterator. Consider inspecting the loop expression.")]
        public bool V662
        {
            get
            {
                return CodeIsEnabled("V662");
            }
            set
            {
                ChangeInErrors("V662", value);
            }
        }
        #endregion

        #region V663 Infinite loop is possible. The 'cin.eof()' condition is insufficient to break from the loop
        /// <summary>
        /// The getter returns the result of CodeIsEnabled("V663") directly, with no negation, so
        /// true from that call shows as true here.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Infinite loop is possible. The 'cin.eof()' condition is insufficient to break from the loop. Consider adding the 'cin.fail()' function call to the conditional expression.")]
        public bool V663
        {
            get
            {
                return CodeIsEnabled("V663");
            }
            set
            {
                ChangeInErrors("V663", value);
            }
        }
        #endregion

        #region V664 Pointer is dereferenced in the member initializer list before it is checked for null in the body of a constructor
        /// <summary>
        /// Apart from one call per accessor, the property has no logic. What V664 reports, and what
        /// a write does, is decided by CodeIsEnabled and ChangeInErrors alone.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Pointer is dereferenced in the member initializer list before it is checked for null in the body of a constructor.")]
        public bool V664
        {
            get
            {
                return CodeIsEnabled("V664");
            }
            set
            {
                ChangeInErrors("V664", value);
            }
        }
        #endregion

        #region V665 Possible incorrect use of '#pragma warning(default: X)'
        [Category("1. General Analysis")]
        [Description("Possible incorrect use of '#pragma warning(default: X)'. The '#pragma warning(push/pop)' should be used instead.")]
        public bool V665
        {
            get
            {
                return CodeIsEnabled("V665");
            }
            set
            {
                ChangeInErrors("V665", value);
            }
        }
        #endregion

        #region V666 Value may not correspond with the length of a string passed with YY argument
        /// <summary>
        /// 'YY', 'NN' and 'Foo' in the Description are fixed letters. Nothing formats the text, so
        /// a user sees them exactly as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Value may not correspond with the length of a string passed with YY argument. Consider inspecting the NNth argument of the 'Foo' function.")]
        public bool V666
        {
            get
            {
                return CodeIsEnabled("V666");
            }
            set
            {
                ChangeInErrors("V666", value);
            }
        }
        #endregion

        #region V667 The 'throw' operator does not have any arguments and is not located within the 'catch' block
        /// <summary>
        /// The setter forwards value without validation. A bool cannot be null, so ChangeInErrors
        /// always receives "V667" together with either true or false.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'throw' operator does not have any arguments and is not located within the 'catch' block.")]
        public bool V667
        {
            get
            {
                return CodeIsEnabled("V667");
            }
            set
            {
                ChangeInErrors("V667", value);
            }
        }
        #endregion

        #region V668 Possible meaningless check for null, as memory was allocated using 'new' operator
        /// <summary>
        /// Reading V668 twice calls CodeIsEnabled twice, because the property holds nothing between
        /// calls.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possible meaningless check for null, as memory was allocated using 'new' operator. Memory allocation will lead to an exception.")]
        public bool V668
        {
            get
            {
                return CodeIsEnabled("V668");
            }
            set
            {
                ChangeInErrors("V668", value);
            }
        }
        #endregion

        #region V669 The 'beta' argument is a non-constant reference. Consider inspecting the 'strcpy' function for an error
        /// <summary>
        /// The region title mentions 'beta' and 'strcpy', but the Description is worded generally.
        /// Only the Description string appears in a browser.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Argument is a non-constant reference. The analyzer is unable to determine the position where this argument is modified. Consider checking the function for an error.")]
        public bool V669
        {
            get
            {
                return CodeIsEnabled("V669");
            }
            set
            {
                ChangeInErrors("V669", value);
            }
        }
        #endregion

        #region V670 Uninitialized class member is used to initialize another member
        /// <summary>
        /// The Category puts V670 in the same group as the rest of this file. Changing the string
        /// on one property would move only that property into a new group.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Uninitialized class member is used to initialize another member. Remember that members are initialized in the order of their declarations inside a class.")]
        public bool V670
        {
            get
            {
                return CodeIsEnabled("V670");
            }
            set
            {
                ChangeInErrors("V670", value);
            }
        }
        #endregion

        #region V671 The 'swap' function may interchange a variable with itself
        /// <summary>
        /// The getter and setter both use the literal "V671". A slip in either one would make reads
        /// and writes address different codes.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'swap' function may interchange a variable with itself.")]
        public bool V671
        {
            get
            {
                return CodeIsEnabled("V671");
            }
            set
            {
                ChangeInErrors("V671", value);
            }
        }
        #endregion

        #region V672 It is possible that creating a new variable is unnecessary. One can reuse the function argument and assign it a new value
        /// <summary>
        /// Writes go straight to ChangeInErrors with "V672". This file defines no event or
        /// notification of its own for the change.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that creating a new variable is unnecessary. One of the function's arguments has the same name and this argument is a reference.")]
        public bool V672
        {
            get
            {
                return CodeIsEnabled("V672");
            }
            set
            {
                ChangeInErrors("V672", value);
            }
        }
        #endregion

        #region V673 More than Xb bits are required to store the value, but the expression evaluates to the Yb type which can only hold Kb
        /// <summary>
        /// The region title uses 'Xb', 'Yb' and 'Kb', while the Description uses 'N', 'T' and 'K'.
        /// Both are fixed text, and only the Description is displayed.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("More than N bits are required to store the value, but the expression evaluates to the T type which can only hold K bits.")]
        public bool V673
        {
            get
            {
                return CodeIsEnabled("V673");
            }
            set
            {
                ChangeInErrors("V673", value);
            }
        }
        #endregion

        #region V674 Expression contains a suspicious mix of integer and real types
        /// <summary>
        /// Like its neighbours, V674 is a bool, so it has only two states and no third, undecided
        /// value.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Expression contains a suspicious mix of integer and real types.")]
        public bool V674
        {
            get
            {
                return CodeIsEnabled("V674");
            }
            set
            {
                ChangeInErrors("V674", value);
            }
        }
        #endregion

        #region V675 Writing into read-only memory
        /// <summary>
        /// Even a short Description like this one supplies the help text. Without the attribute,
        /// V675 would have no help text in a browser.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Writing into read-only memory.")]
        public bool V675
        {
            get
            {
                return CodeIsEnabled("V675");
            }
            set
            {
                ChangeInErrors("V675", value);
            }
        }
        #endregion

        #region V676 Incorrect use of TRUE
        /// <summary>
        /// TRUE in capitals is part of the message; C# does not treat it as a keyword inside a
        /// string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Incorrect comparison of BOOL type variable with TRUE.")]
        public bool V676
        {
            get
            {
                return CodeIsEnabled("V676");
            }
            set
            {
                ChangeInErrors("V676", value);
            }
        }
        #endregion

        #region V677 Custom declaration of standard type. Consider using the declaration from system header files instead
        /// <summary>
        /// The getter calls CodeIsEnabled("V677") on every read, so any change that method reflects
        /// shows up on the next read without extra code here.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Custom declaration of standard type. Consider using the declaration from system header files instead.")]
        public bool V677
        {
            get
            {
                return CodeIsEnabled("V677");
            }
            set
            {
                ChangeInErrors("V677", value);
            }
        }
        #endregion

        #region V678 An object is used as an argument to its own method. Consider checking the first actual argument of the 'Foo' function
        /// <summary>
        /// 'Foo' in the Description is literal. Constants in attributes cannot refer to the code
        /// being analysed.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Object is used as an argument to its own method. Consider checking the first actual argument of the 'Foo' function.")]
        public bool V678
        {
            get
            {
                return CodeIsEnabled("V678");
            }
            set
            {
                ChangeInErrors("V678", value);
            }
        }
        #endregion

        #region V679 The 'X' variable was not initialized
        /// <summary>
        /// The region title says only that 'X' was not initialized. The Description adds that it is
        /// passed by reference to 'Foo', and that fuller text is what a user reads.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'X' variable was not initialized. This variable is passed by reference to the 'Foo' function in which its value will be used.")]
        public bool V679
        {
            get
            {
                return CodeIsEnabled("V679");
            }
            set
            {
                ChangeInErrors("V679", value);
            }
        }
        #endregion

        #region V680 The 'delete a, b' expression only destroys the 'a' object. Then the ',' operator returns the resulting value from the right side of the expression
        /// <summary>
        /// 'delete A, B' and the comma in it are message text. The C# string ends only at the
        /// closing double quote.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'delete A, B' expression only destroys the 'A' object. Then the ',' operator returns a resulting value from the right side of the expression.")]
        public bool V680
        {
            get
            {
                return CodeIsEnabled("V680");
            }
            set
            {
                ChangeInErrors("V680", value);
            }
        }
        #endregion

        #region V681 The language standard does not define an order in which 'foo' functions are called during the evaluation of arguments
        /// <summary>
        /// The property name V681 matches the literal "V681". Nothing but this convention ties a
        /// property to its code.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The language standard does not define order in which 'Foo' functions are called during evaluation of arguments.")]
        public bool V681
        {
            get
            {
                return CodeIsEnabled("V681");
            }
            set
            {
                ChangeInErrors("V681", value);
            }
        }
        #endregion

        #region V682 Suspicious literal: '/r'. It's possible a backslash should be used instead: '\\r'
        /// <summary>
        /// In the C# source '\\r' is an escape that yields one backslash followed by r. The help
        /// text therefore shows '\r' beside '/r', two characters each.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious literal: '/r'. It is possible that a backslash should be used instead: '\\r'.")]
        public bool V682
        {
            get
            {
                return CodeIsEnabled("V682");
            }
            set
            {
                ChangeInErrors("V682", value);
            }
        }
        #endregion

        #region V683 The variable 'i' should be incremented instead of the 'n' variable. Consider inspecting the loop expression
        /// <summary>
        /// Writing V683 hands the value to ChangeInErrors("V683", value) with no check against the
        /// current state.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'i' variable should probably be incremented instead of the 'n' variable. Consider inspecting the loop expression.")]
        public bool V683
        {
            get
            {
                return CodeIsEnabled("V683");
            }
            set
            {
                ChangeInErrors("V683", value);
            }
        }
        #endregion

        #region V684 Value of variable is not modified. It's probably a mistake. Consider inspecting the 'a' expression. '1' should be present instead of '0'
        /// <summary>
        /// The quoted '1' and '0' in the Description are characters, not numbers; the text is never
        /// evaluated.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Value of variable is not modified. It is possible that '1' should be present instead of '0'. Consider inspecting the expression.")]
        public bool V684
        {
            get
            {
                return CodeIsEnabled("V684");
            }
            set
            {
                ChangeInErrors("V684", value);
            }
        }
        #endregion

        #region V685 The expression contains a comma
        /// <summary>
        /// The getter is a single direct return of CodeIsEnabled("V685"). Any exception on a read
        /// can only come from that method.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The expression contains a comma. Consider inspecting the return statement.")]
        public bool V685
        {
            get
            {
                return CodeIsEnabled("V685");
            }
            set
            {
                ChangeInErrors("V685", value);
            }
        }
        #endregion

        #region V686 Pattern 'A1 || (A2 && ...)' was detected. The expression is excessive or contains a logical error
        /// <summary>
        /// The region title writes 'A1 || (A2 &amp;&amp; ...)' and the Description writes 'A || (A
        /// &amp;&amp; ...)'. Only the Description appears in a browser.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Pattern A || (A && ...) was detected. The expression is excessive or contains a logical error.")]
        public bool V686
        {
            get
            {
                return CodeIsEnabled("V686");
            }
            set
            {
                ChangeInErrors("V686", value);
            }
        }
        #endregion

        #region V687 The size of an array was calculated using sizeof() operator and then this number was added to a pointer. Consider inspecting this expression
        /// <summary>
        /// 'sizeof(A)/sizeof(A[0])' in the Description is plain text; the brackets and slash have
        /// no effect on the C# string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Size of array calculated by sizeof() operator was added to a pointer. It is possible that the number of elements should be calculated by sizeof(A)/sizeof(A[0]).")]
        public bool V687
        {
            get
            {
                return CodeIsEnabled("V687");
            }
            set
            {
                ChangeInErrors("V687", value);
            }
        }
        #endregion

        #region V688 The 'foo' local variable has the same name as one of class members. This can result in confusion
        /// <summary>
        /// V688 has the same two-call shape. Any behaviour added here must go into both accessors,
        /// or reads and writes will disagree.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'foo' local variable has the same name as one of class members. This can result in confusion.")]
        public bool V688
        {
            get
            {
                return CodeIsEnabled("V688");
            }
            set
            {
                ChangeInErrors("V688", value);
            }
        }
        #endregion

        #region V689 Destructor of the 'Foo' class is not declared as virtual. Smart pointer will not destroy the object correctly
        /// <summary>
        /// The Description softens the region's 'will not' to 'may not'. The browser shows the
        /// Description's wording.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Destructor of 'Foo' class is not declared as virtual. A smart pointer may not destroy an object correctly.")]
        public bool V689
        {
            get
            {
                return CodeIsEnabled("V689");
            }
            set
            {
                ChangeInErrors("V689", value);
            }
        }
        #endregion

        #region V690 The class implements a copy constructor/operator=, but lacks the operator=/copy constructor
        /// <summary>
        /// The slashes in 'copy constructor/operator=' separate two alternatives within the
        /// message, which is shown as one string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The class implements a copy constructor/operator=, but lacks the operator=/copy constructor.")]
        public bool V690
        {
            get
            {
                return CodeIsEnabled("V690");
            }
            set
            {
                ChangeInErrors("V690", value);
            }
        }
        #endregion

        #region V691 Empirical analysis. Possible typo inside the string literal. The 'spae' word is suspicious
        /// <summary>
        /// The example word in the region title never reaches the browser; the Description's 'foo'
        /// does.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Empirical analysis. Possible typo inside the string literal. The 'foo' word is suspicious.")]
        public bool V691
        {
            get
            {
                return CodeIsEnabled("V691");
            }
            set
            {
                ChangeInErrors("V691", value);
            }
        }
        #endregion

        #region V692 Inappropriate attempt to append a null character to a string
        /// <summary>
        /// This Description holds two sentences in one constant string, passed to the attribute as
        /// a single value.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Inappropriate attempt to append a null character to a string. To determine the length of a string by 'strlen' function correctly, use a string ending with a null terminator in the first place.")]
        public bool V692
        {
            get
            {
                return CodeIsEnabled("V692");
            }
            set
            {
                ChangeInErrors("V692", value);
            }
        }
        #endregion

        #region V693 It is possible that 'i < X.size()' should be used instead of the 'X.size()'
        /// <summary>
        /// The getter and setter for V693 both use the literal "V693", keeping reads and writes on
        /// one code.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that 'i < X.size()' should be used instead of 'X.size()'. Consider inspecting conditional expression of the loop.")]
        public bool V693
        {
            get
            {
                return CodeIsEnabled("V693");
            }
            set
            {
                ChangeInErrors("V693", value);
            }
        }
        #endregion

        #region V694 The condition '(p - const_val)' is only false if 'p' value is equal to a specific constant
        /// <summary>
        /// The region title writes '(p - const_val)', while the Description writes '(ptr -
        /// const_value)'. The Description is the text a user sees.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The condition (ptr - const_value) is only false if the value of a pointer equals a magic constant.")]
        public bool V694
        {
            get
            {
                return CodeIsEnabled("V694");
            }
            set
            {
                ChangeInErrors("V694", value);
            }
        }
        #endregion

        #region V695 Range intersections are possible within conditional expressions
        /// <summary>
        /// Setting V695 to its current value still calls ChangeInErrors, because the setter does
        /// not compare old and new values.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Range intersections are possible within conditional expressions.")]
        public bool V695
        {
            get
            {
                return CodeIsEnabled("V695");
            }
            set
            {
                ChangeInErrors("V695", value);
            }
        }
        #endregion

        #region V696 The 'continue' operator will terminate 'do {...} while (FALSE)' loop because the condition is always false
        /// <summary>
        /// 'do { ... } while (FALSE)' in the Description is text. The braces are literal and do not
        /// open a C# block.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'continue' operator will terminate 'do { ... } while (FALSE)' loop because the condition is always false.")]
        public bool V696
        {
            get
            {
                return CodeIsEnabled("V696");
            }
            set
            {
                ChangeInErrors("V696", value);
            }
        }
        #endregion

        #region V697 The number of elements in an allocated array happens to be equal to the size of a pointer in bytes
        /// <summary>
        /// CodeIsEnabled("V697") alone decides what this property reads. A bool has only two
        /// states, so no other result can come back.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Number of elements in the allocated array equals the size of a pointer in bytes.")]
        public bool V697
        {
            get
            {
                return CodeIsEnabled("V697");
            }
            set
            {
                ChangeInErrors("V697", value);
            }
        }
        #endregion

        #region V698 Functions of strcmp() kind are able to return also values different from -1, 0, 1
        /// <summary>
        /// '-1, 0, or 1' lists three values as text only; nothing here compares anything against
        /// them.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Functions of strcmp() kind can return any values, not only -1, 0, or 1.")]
        public bool V698
        {
            get
            {
                return CodeIsEnabled("V698");
            }
            set
            {
                ChangeInErrors("V698", value);
            }
        }
        #endregion

        #region V699 It is possible that 'fooXXX = bar == baz ? ... : ...' should be used here instead of 'fooXXX = bar = baz ? ... : ...'
        /// <summary>
        /// The difference between the single '=' and the '==' in the two quoted expressions is the
        /// whole message. Edits to this Description must keep both forms exact.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that 'foo = bar == baz ? .... : ....' should be used here instead of 'foo = bar = baz ? .... : ....'. Consider inspecting the expression.")]
        public bool V699
        {
            get
            {
                return CodeIsEnabled("V699");
            }
            set
            {
                ChangeInErrors("V699", value);
            }
        }
        #endregion

        #region V700 It is suspicious that the 'Type A' variable is initialized through itself. Consider inspecting the 'Type A = A = foo;' expression
        /// <summary>
        /// The Description's 'T foo = foo = x;' replaces the region's 'Type A = A = foo;'. The
        /// semicolon inside the quotes is part of the string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is suspicious that variable is initialized through itself. Consider inspecting the 'T foo = foo = x;' expression.")]
        public bool V700
        {
            get
            {
                return CodeIsEnabled("V700");
            }
            set
            {
                ChangeInErrors("V700", value);
            }
        }
        #endregion

        #region V701 realloc() possible leak: when reallocable pointer is assigned to itself realloc() may fail to allocate memory and return NULL leaking the original memory block
        /// <summary>
        /// Writes for V701 reach ChangeInErrors("V701", value) unchanged. The long region title has
        /// no effect at run time.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possible realloc() leak: when realloc() fails to allocate memory, original pointer is lost. Consider assigning realloc() to a temporary pointer.")]
        public bool V701
        {
            get
            {
                return CodeIsEnabled("V701");
            }
            set
            {
                ChangeInErrors("V701", value);
            }
        }
        #endregion

        #region V702 Classes should always be derived from std::exception (and alike) as 'public'
        /// <summary>
        /// 'std::exception' and its colons are message text. The Description attribute receives
        /// this string exactly as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Classes should always be derived from std::exception (and alike) as 'public'.")]
        public bool V702
        {
            get
            {
                return CodeIsEnabled("V702");
            }
            set
            {
                ChangeInErrors("V702", value);
            }
        }
        #endregion

        #region V703 It is suspicious that 'NNNNN' field is being overwritten in derived class
        /// <summary>
        /// 'NNNNN' in the region and 'foo' in the Description are both fixed words. Neither is
        /// replaced with a real field name here.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is suspicious that the 'foo' field in derived class overwrites field in base class.")]
        public bool V703
        {
            get
            {
                return CodeIsEnabled("V703");
            }
            set
            {
                ChangeInErrors("V703", value);
            }
        }
        #endregion

        #region V704 An expression of the 'this == 0' kind is utilized. The expression will always evaluate to 'false'
        /// <summary>
        /// The Description words the message differently from the region title, speaking of newer
        /// compilers. The Description is what a user reads.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The expression is always false on newer compilers. Avoid using 'this == 0' comparison.")]
        public bool V704
        {
            get
            {
                return CodeIsEnabled("V704");
            }
            set
            {
                ChangeInErrors("V704", value);
            }
        }
        #endregion

        #region V705 It is possible that 'else' block was forgotten or commented out, thus altering the program's operation logics
        /// <summary>
        /// V705 reads and writes through the literal "V705". Renaming the property without updating
        /// both literals would leave it controlling the old code.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that 'else' block was forgotten or commented out, thus altering the program's operation logics.")]
        public bool V705
        {
            get
            {
                return CodeIsEnabled("V705");
            }
            set
            {
                ChangeInErrors("V705", value);
            }
        }
        #endregion

        #region V706 Suspicious division: sizeof(X) / N, a size of each X array element is not equal to divisor
        /// <summary>
        /// 'sizeof(X) / Value' in the Description replaces the region's 'sizeof(X) / N'. Only the
        /// Description is shown.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious division: sizeof(X) / Value. Size of every element in X array is not equal to divisor.")]
        public bool V706
        {
            get
            {
                return CodeIsEnabled("V706");
            }
            set
            {
                ChangeInErrors("V706", value);
            }
        }
        #endregion

        #region V707 Giving short names to global variables is considered to be bad practice
        /// <summary>
        /// V707's getter returns CodeIsEnabled("V707") with no conversion, so the property mirrors
        /// that call's result exactly.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Giving short names to global variables is considered to be bad practice.")]
        public bool V707
        {
            get
            {
                return CodeIsEnabled("V707");
            }
            set
            {
                ChangeInErrors("V707", value);
            }
        }
        #endregion

        #region V708 Dangerous construction is used: 'm[x] = m.size()', where 'm' is of 'T' class. This may lead to undefined behavior
        /// <summary>
        /// 'm[x] = m.size()' is quoted text. The '=' and brackets inside it mean nothing to the C#
        /// compiler.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Dangerous construction is used: 'm[x] = m.size()', where 'm' is of 'T' class. This may lead to undefined behavior.")]
        public bool V708
        {
            get
            {
                return CodeIsEnabled("V708");
            }
            set
            {
                ChangeInErrors("V708", value);
            }
        }
        #endregion

        #region V709 Suspicious comparison found: 'a == b == c'. Remember that 'a == b == c' is not equal to 'a == b && b == c'
        /// <summary>
        /// 'a == b == c' appears twice in the Description, and both occurrences are literal text.
        /// Here the Description matches the region title.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious comparison found: 'a == b == c'. Remember that 'a == b == c' is not equal to 'a == b && b == c'.")]
        public bool V709
        {
            get
            {
                return CodeIsEnabled("V709");
            }
            set
            {
                ChangeInErrors("V709", value);
            }
        }
        #endregion

        #region V710 Suspicious declaration. There is no point to declaring constant reference to number
        /// <summary>
        /// Setting V710 forwards the new bool with the literal "V710". No range check applies,
        /// since a bool holds only true or false.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious declaration. There is no point to declare constant reference to a number.")]
        public bool V710
        {
            get
            {
                return CodeIsEnabled("V710");
            }
            set
            {
                ChangeInErrors("V710", value);
            }
        }
        #endregion

        #region V711 It is dangerous to create a local variable within a loop with a same name as a variable controlling this loop
        /// <summary>
        /// Like every property here, V711 has a getter and setter with no shared field, so it
        /// cannot fall out of step with CodeIsEnabled through a stale copy.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is dangerous to create a local variable within a loop with a same name as a variable controlling this loop.")]
        public bool V711
        {
            get
            {
                return CodeIsEnabled("V711");
            }
            set
            {
                ChangeInErrors("V711", value);
            }
        }
        #endregion

        #region V712 Compiler may optimize out this loop or make it infinite. Use volatile variable(s) or synchronization primitives to avoid this
        /// <summary>
        /// 'volatile' in the Description is a C++ term written as plain text; inside a C# string
        /// the word has no effect.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Compiler may optimize out this loop or make it infinite. Use volatile variable(s) or synchronization primitives to avoid this.")]
        public bool V712
        {
            get
            {
                return CodeIsEnabled("V712");
            }
            set
            {
                ChangeInErrors("V712", value);
            }
        }
        #endregion

        #region V713 Pointer was utilized in the logical expression before it was verified against nullptr in the same logical expression
        /// <summary>
        /// 'nullptr' is written out in the Description as a word, and the string is passed to the
        /// attribute unchanged.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Pointer was used in the logical expression before its check for nullptr in the same logical expression.")]
        public bool V713
        {
            get
            {
                return CodeIsEnabled("V713");
            }
            set
            {
                ChangeInErrors("V713", value);
            }
        }
        #endregion

        #region V714 Variable is not passed into foreach loop by reference, but is changed inside of the loop
        /// <summary>
        /// The Description for V714 rewords the region title slightly. Run-time behaviour depends
        /// only on the two accessor calls.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Variable is not passed into foreach loop by reference, but its value is changed inside of the loop.")]
        public bool V714
        {
            get
            {
                return CodeIsEnabled("V714");
            }
            set
            {
                ChangeInErrors("V714", value);
            }
        }
        #endregion

        #region V715 'while' operator has empty body. Suspicious pattern
        /// <summary>
        /// Each read of V715 calls CodeIsEnabled("V715"), and each write calls
        /// ChangeInErrors("V715", value). This file has no other path to the code.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'while' operator has empty body. This pattern is suspicious.")]
        public bool V715
        {
            get
            {
                return CodeIsEnabled("V715");
            }
            set
            {
                ChangeInErrors("V715", value);
            }
        }
        #endregion

        #region V716 Suspicious type conversion: HRESULT -> BOOL (BOOL -> HRESULT)
        /// <summary>
        /// 'HRESULT -&gt; BOOL (BOOL -&gt; HRESULT)' uses '-&gt;' as arrow text. The string
        /// contains no escape sequences.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious type conversion: HRESULT -> BOOL (BOOL -> HRESULT).")]
        public bool V716
        {
            get
            {
                return CodeIsEnabled("V716");
            }
            set
            {
                ChangeInErrors("V716", value);
            }
        }
        #endregion

        #region V717 It is suspicious to cast object of base class V to derived class U
        /// <summary>
        /// 'V' and 'U' in the Description are letters naming the two classes. This V is text and
        /// has nothing to do with the property name V717.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is suspicious to cast object of base class V to derived class U.")]
        public bool V717
        {
            get
            {
                return CodeIsEnabled("V717");
            }
            set
            {
                ChangeInErrors("V717", value);
            }
        }
        #endregion

        #region V718 Function 'Foo' should not be called from 'DllMain' function
        /// <summary>
        /// 'Foo' and 'DllMain' are fixed names in the message; nothing here checks which function
        /// is meant.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'Foo' function should not be called from 'DllMain' function.")]
        public bool V718
        {
            get
            {
                return CodeIsEnabled("V718");
            }
            set
            {
                ChangeInErrors("V718", value);
            }
        }
        #endregion

        #region V719 The 'switch' statement does not cover all values of the enum
        /// <summary>
        /// The region title quotes 'switch' and the Description leaves it unquoted. Both are fixed
        /// text with no effect at run time.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The switch statement does not cover all values of the enum.")]
        public bool V719
        {
            get
            {
                return CodeIsEnabled("V719");
            }
            set
            {
                ChangeInErrors("V719", value);
            }
        }
        #endregion

        #region V720 The 'SuspendThread' function is usually used when developing a debugger
        /// <summary>
        /// The Description points to documentation in words only; this property builds no link or
        /// lookup.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'SuspendThread' function is usually used when developing a debugger. See documentation for details.")]
        public bool V720
        {
            get
            {
                return CodeIsEnabled("V720");
            }
            set
            {
                ChangeInErrors("V720", value);
            }
        }
        #endregion

        #region V721 VARIANT_BOOL type is utilized incorrectly. The true value (VARIANT_TRUE) equals to -1
        /// <summary>
        /// The '-1' in the Description is text about VARIANT_TRUE; this C# code never compares
        /// against it.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The VARIANT_BOOL type is used incorrectly. The true value (VARIANT_TRUE) is defined as -1.")]
        public bool V721
        {
            get
            {
                return CodeIsEnabled("V721");
            }
            set
            {
                ChangeInErrors("V721", value);
            }
        }
        #endregion

        #region V722 Abnormality within similar comparisons
        /// <summary>
        /// V722 reads and writes through the literal "V722", and its Category matches the rest of
        /// the file.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Abnormality within similar comparisons. It is possible that a typo is present inside the expression.")]
        public bool V722
        {
            get
            {
                return CodeIsEnabled("V722");
            }
            set
            {
                ChangeInErrors("V722", value);
            }
        }
        #endregion

        #region V723 Function returns the pointer to the internal string buffer of local CString variable
        /// <summary>
        /// The Description states the case in general terms, while the region title names CString.
        /// The Description is the displayed text.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function returns a pointer to the internal string buffer of a local object, which will be destroyed.")]
        public bool V723
        {
            get
            {
                return CodeIsEnabled("V723");
            }
            set
            {
                ChangeInErrors("V723", value);
            }
        }
        #endregion

        #region V724 Converting integers or pointers to BOOL can lead to a loss of high-order bits. Nonzero value can become FALSE
        /// <summary>
        /// 'FALSE' in quotes is part of the help text, and its casing is kept as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Converting integers or pointers to BOOL can lead to a loss of high-order bits. Non-zero value can become 'FALSE'.")]
        public bool V724
        {
            get
            {
                return CodeIsEnabled("V724");
            }
            set
            {
                ChangeInErrors("V724", value);
            }
        }
        #endregion

        #region V725 Dangerous cast of 'this' to 'void*' type in 'A' class, as it is followed by a subsequent cast to 'B' type
        /// <summary>
        /// 'void*' and the words 'Base' and 'Class' are fixed text in the Description. The '*' is
        /// an ordinary character in a C# string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Dangerous cast of 'this' to 'void*' type in the 'Base' class, as it is followed by a subsequent cast to 'Class' type.")]
        public bool V725
        {
            get
            {
                return CodeIsEnabled("V725");
            }
            set
            {
                ChangeInErrors("V725", value);
            }
        }
        #endregion

        #region V726 An attempt to free memory containing the 'Foo' array by using the 'free' function
        /// <summary>
        /// The Description gives a concrete example, 'int A[10]' with 'free(A)'. The 10 is text,
        /// not a size this code uses.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Attempt to free memory containing the 'int A[10]' array by using the 'free(A)' function.")]
        public bool V726
        {
            get
            {
                return CodeIsEnabled("V726");
            }
            set
            {
                ChangeInErrors("V726", value);
            }
        }
        #endregion

        #region V727 Return value of the 'wcslen' function is not multiplied by sizeof(wchar_t)
        /// <summary>
        /// 'sizeof(wchar_t)' is quoted in the Description but unquoted in the region title. Only
        /// the Description is shown.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Return value of 'wcslen' function is not multiplied by 'sizeof(wchar_t)'.")]
        public bool V727
        {
            get
            {
                return CodeIsEnabled("V727");
            }
            set
            {
                ChangeInErrors("V727", value);
            }
        }
        #endregion

        #region V728 An excessive check can be simplified. The '||' operator is surrounded by opposite expressions 'x' and '!x'
        /// <summary>
        /// 'x' and '!x' in the Description are literal; the '!' is an ordinary character inside the
        /// string.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Excessive check can be simplified. The '||' operator is surrounded by opposite expressions 'x' and '!x'.")]
        public bool V728
        {
            get
            {
                return CodeIsEnabled("V728");
            }
            set
            {
                ChangeInErrors("V728", value);
            }
        }
        #endregion

        #region V729 Function body contains 'X' label that is not utilized by any 'goto' statements
        /// <summary>
        /// Writing V729 calls ChangeInErrors with "V729" and the new value. The getter then reports
        /// whatever CodeIsEnabled("V729") returns.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function body contains the 'X' label that is not used by any 'goto' statements.")]
        public bool V729
        {
            get
            {
                return CodeIsEnabled("V729");
            }
            set
            {
                ChangeInErrors("V729", value);
            }
        }
        #endregion

        #region V730 Not all members of a class are initialized inside the constructor
        /// <summary>
        /// V730's Description matches its region title, but the two are separate copies, so
        /// changing one does not change the other.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Not all members of a class are initialized inside the constructor.")]
        public bool V730
        {
            get
            {
                return CodeIsEnabled("V730");
            }
            set
            {
                ChangeInErrors("V730", value);
            }
        }
        #endregion

        #region V731 The char variable is compared with the pointer to string. Probably meant: *ptrStr == ch
        /// <summary>
        /// The region title suggests '*ptrStr == ch', but the Description does not, so that
        /// suggestion never reaches a user.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The variable of char type is compared with pointer to string.")]
        public bool V731
        {
            get
            {
                return CodeIsEnabled("V731");
            }
            set
            {
                ChangeInErrors("V731", value);
            }
        }
        #endregion

        #region V732 Unary minus operator does not modify a bool type value
        /// <summary>
        /// For V732, as for the others, the getter does no work beyond the single CodeIsEnabled
        /// call.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Unary minus operator does not modify a bool type value.")]
        public bool V732
        {
            get
            {
                return CodeIsEnabled("V732");
            }
            set
            {
                ChangeInErrors("V732", value);
            }
        }
        #endregion

        #region V733 It is possible that macro expansion resulted in incorrect evaluation order
        /// <summary>
        /// The Description for V733 matches its region title word for word, though each remains a
        /// separate copy of the text.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that macro expansion resulted in incorrect evaluation order.")]
        public bool V733
        {
            get
            {
                return CodeIsEnabled("V733");
            }
            set
            {
                ChangeInErrors("V733", value);
            }
        }
        #endregion

        #region V734 An excessive check. Examine the substrings 'abc' and 'abcd'
        /// <summary>
        /// 'abc' and 'abcd' are sample substrings in the message text, used only for display.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Excessive expression. Examine the substrings 'abc' and 'abcd'.")]
        public bool V734
        {
            get
            {
                return CodeIsEnabled("V734");
            }
            set
            {
                ChangeInErrors("V734", value);
            }
        }
        #endregion

        #region V735 Possibly an incorrect HTML. The </XX> closing tag was encountered, while the </YY> tag was expected
        /// <summary>
        /// The '&lt;/XX&gt;' and '&lt;/YY&gt;' tags are written inside a C# string, and this code
        /// does not interpret them as markup.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possibly an incorrect HTML. The '</XX>' closing tag was encountered, while the '</YY>' tag was expected.")]
        public bool V735
        {
            get
            {
                return CodeIsEnabled("V735");
            }
            set
            {
                ChangeInErrors("V735", value);
            }
        }
        #endregion

        #region V736 The behavior is undefined for arithmetic or comparisons with pointers that do not point to members of the same array
        /// <summary>
        /// V736 reads and writes through the literal "V736", and no field in this file stores its
        /// state.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The behavior is undefined for arithmetic or comparisons with pointers that do not point to members of the same array.")]
        public bool V736
        {
            get
            {
                return CodeIsEnabled("V736");
            }
            set
            {
                ChangeInErrors("V736", value);
            }
        }
        #endregion

        #region V737 Comma is missed out. Consider inspecting this literal: "A" "B"
        /// <summary>
        /// The region title carries the example "A" "B", while the Description names the ',' comma
        /// instead. Only the Description is displayed.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is possible that ',' comma is missing at the end of the string.")]
        public bool V737
        {
            get
            {
                return CodeIsEnabled("V737");
            }
            set
            {
                ChangeInErrors("V737", value);
            }
        }
        #endregion

        #region V738 Temporary anonymous object is utilized
        /// <summary>
        /// Setting V738 passes the value on unchanged; the property itself offers no undo or
        /// confirmation.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Temporary anonymous object is used.")]
        public bool V738
        {
            get
            {
                return CodeIsEnabled("V738");
            }
            set
            {
                ChangeInErrors("V738", value);
            }
        }
        #endregion

        #region V739 EOF should not be compared with a value of the char type. Consider using the int type
        /// <summary>
        /// V739 closes the V640 to V739 range in this file. Its 'char' and 'int' are type names in
        /// text only, and its accessors use "V739" in the same way as the rest.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("EOF should not be compared with a value of the 'char' type. Consider using the 'int' type.")]
        public bool V739
        {
            get
            {
                return CodeIsEnabled("V739");
            }
            set
            {
                ChangeInErrors("V739", value);
            }
        }
        #endregion

    }
}
