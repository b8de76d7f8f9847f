/*
 * Exposes one on/off switch per diagnostic code as a boolean property, with System.ComponentModel
 * attributes that give each switch a category heading and a help text for a property-editing UI to
 * show. No property keeps state of its own. Each getter asks the inherited CodeIsEnabled whether
 * its code is on, and each setter passes the same code and the new value to ChangeInErrors, so the
 * real state lives wherever those two methods keep it. Codes V740 through V799 and V1001 through
 * V1004 are filed under "1. General Analysis", and V801 through V839 under "2. Optimization",
 * whatever order they are declared in.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{
    public partial class OptionsPageDetectableErrorsCpp: OptionsPageDetectableErrors
    {
        /// <summary>
        /// Category picks the heading a property is listed under, and Description is the help text
        /// shown for it; both must be compile-time constant strings. Wherever categories are sorted
        /// by their text, the leading "1. " and "2. " put General Analysis before Optimization,
        /// because '1' sorts before '2'.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Exception is of the 'int' type because NULL is defined as 0. Keyword 'nullptr' can be used for 'pointer' type exception.")]
        public bool V740
        {
            // The getter queries CodeIsEnabled again on every read instead of caching a value. A
            // change made through ChangeInErrors by any route therefore shows up on the next read
            // of V740.
            get { return CodeIsEnabled("V740"); }
            // value is passed through unchanged, so only ChangeInErrors decides how true and false
            // are recorded. This literal must match the getter's. If the setter said "V740" and
            // the getter said "V741", toggling V740 would switch one code but read back another,
            // and the change would look ignored.
            set { ChangeInErrors("V740", value); }
        }

        /// <summary>
        /// The parentheses, commas and semicolon in this help text are ordinary characters inside a
        /// C# string literal and need no escaping. The text is shown exactly as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Use of the throw (a, b); pattern. It is possible that type name was omitted: throw MyException(a, b);.")]
        public bool V741
        {
            // Trace: reading V741 evaluates CodeIsEnabled("V741") and returns that result
            // directly, for example true. Nothing else in the accessor affects the answer.
            get { return CodeIsEnabled("V741"); }
            // Assigning V741 = false becomes ChangeInErrors("V741", false). This setter does not
            // compare against the current value, so assigning the same value twice calls
            // ChangeInErrors twice.
            set { ChangeInErrors("V741", value); }
        }

        /// <summary>
        /// The quoted 'char' is plain help text. Editing any Description changes only what the user
        /// reads and never which code is switched, because the switch is chosen only by the "V742"
        /// literals in the accessors.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Function receives an address of a 'char' type variable instead of pointer to a buffer.")]
        public bool V742
        {
            get { return CodeIsEnabled("V742"); }
            set { ChangeInErrors("V742", value); }
        }

        /// <summary>
        /// Category and Description are independent pieces of metadata on the property. Either can
        /// be edited, or the two can be reordered, without touching the accessors below.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The memory areas must not overlap. Use 'memmove' function.")]
        public bool V743
        {
            // The property adds no default of its own. A code that was never set reads as whatever
            // CodeIsEnabled returns for "V743".
            get { return CodeIsEnabled("V743"); }
            set { ChangeInErrors("V743", value); }
        }

        [Category("1. General Analysis")]
        [Description("Temporary object is immediately destroyed after being created. Consider naming the object.")]
        public bool V744
        {
            // The getter and setter are expected to round-trip: after V744 = true, reading V744
            // should give true. That holds only if ChangeInErrors records the change under the
            // same key that CodeIsEnabled looks up.
            get { return CodeIsEnabled("V744"); }
            set { ChangeInErrors("V744", value); }
        }

        [Category("1. General Analysis")]
        [Description("A 'wchar_t *' type string is incorrectly converted to 'BSTR' type string.")]
        public bool V745
        {
            get { return CodeIsEnabled("V745"); }
            set { ChangeInErrors("V745", value); }
        }

        /// <summary>
        /// Like every switch here, V746 is public and has both a getter and a setter. That is what
        /// lets a property editor treat it as an editable value rather than a read-only one.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Object slicing. An exception should be caught by reference rather than by value.")]
        public bool V746
        {
            get { return CodeIsEnabled("V746"); }
            set { ChangeInErrors("V746", value); }
        }

        /// <summary>
        /// The property name and the code string are spelled identically ("V747"). Keeping them in
        /// step lets a reader find the switch for a code by its name alone.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Suspicious expression inside parentheses. A function name may be missing.")]
        public bool V747
        {
            get { return CodeIsEnabled("V747"); }
            set { ChangeInErrors("V747", value); }
        }

        /// <summary>
        /// Long help texts like this one stay a single literal. Splitting one would need string
        /// concatenation, which an attribute argument accepts only when every piece is a constant.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Memory for 'getline' function should be allocated only by 'malloc' or 'realloc' functions. Consider inspecting the first parameter of 'getline' function.")]
        public bool V748
        {
            get { return CodeIsEnabled("V748"); }
            set { ChangeInErrors("V748", value); }
        }

        /// <summary>
        /// The help text names a destructor problem, but that is only display text. The property's
        /// behaviour comes entirely from the two "V749" calls below.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Destructor of the object will be invoked a second time after leaving the object's scope.")]
        public bool V749
        {
            get { return CodeIsEnabled("V749"); }
            set { ChangeInErrors("V749", value); }
        }

        /// <summary>
        /// The quoted 'BSTR' refers to a type in the analysed code, not in this C# program. It is
        /// shown to the user as written.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("BSTR string becomes invalid. Notice that BSTR strings store their length before start of the text.")]
        public bool V750
        {
            get { return CodeIsEnabled("V750"); }
            set { ChangeInErrors("V750", value); }
        }

        /// <summary>
        /// Worked trace: a user clears this box, so V751 = false runs ChangeInErrors("V751",
        /// false). The next refresh reads CodeIsEnabled("V751"), which is expected to report false.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Parameter is not used inside function's body.")]
        public bool V751
        {
            // Reading the property has no side effect beyond calling CodeIsEnabled, so the display
            // can refresh it as often as it likes.
            get { return CodeIsEnabled("V751"); }
            set { ChangeInErrors("V751", value); }
        }

        [Category("1. General Analysis")]
        [Description("Creating an object with placement new requires a buffer of large size.")]
        public bool V752
        {
            get { return CodeIsEnabled("V752"); }
            set { ChangeInErrors("V752", value); }
        }

        /// <summary>
        /// 'Foo' in this text is a literal word. No code here substitutes a real variable name into
        /// it.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The '&=' operation always sets a value of 'Foo' variable to zero.")]
        public bool V753
        {
            get { return CodeIsEnabled("V753"); }
            set { ChangeInErrors("V753", value); }
        }

        [Category("1. General Analysis")]
        [Description("The expression of 'foo(foo(x))' pattern is excessive or contains an error.")]
        public bool V754
        {
            get { return CodeIsEnabled("V754"); }
            set { ChangeInErrors("V754", value); }
        }

        [Category("1. General Analysis")]
        [Description("Copying from potentially tainted data source. Buffer overflow is possible.")]
        public bool V755
        {
            get { return CodeIsEnabled("V755"); }
            set { ChangeInErrors("V755", value); }
        }

        /// <summary>
        /// 'X' and 'Y' are fixed letters in the help string. The attribute is a constant, so they
        /// are never filled in with real counter names.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The 'X' counter is not used inside a nested loop. Consider inspecting usage of 'Y' counter.")]
        public bool V756
        {
            get { return CodeIsEnabled("V756"); }
            set { ChangeInErrors("V756", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is possible that an incorrect variable is compared with null after type conversion using 'dynamic_cast'.")]
        public bool V757
        {
            get { return CodeIsEnabled("V757"); }
            set { ChangeInErrors("V757", value); }
        }

        /// <summary>
        /// Every switch in the General Analysis group follows this pattern unchanged: one Category,
        /// one Description, and a get/set pair that use the same key.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Reference was invalidated because of destruction of the temporary object returned by the function.")]
        public bool V758
        {
            get { return CodeIsEnabled("V758"); }
            set { ChangeInErrors("V758", value); }
        }

        [Category("1. General Analysis")]
        [Description("Violated the order of exception handlers. Exception caught handler for the base class.")]
        public bool V759
        {
            get { return CodeIsEnabled("V759"); }
            set { ChangeInErrors("V759", value); }
        }

        /// <summary>
        /// NN is literal text in a constant attribute argument. The help pane always shows the
        /// letters NN, not a line number.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Two identical text blocks were detected. The second block starts with NN string.")]
        public bool V760
        {
            get { return CodeIsEnabled("V760"); }
            set { ChangeInErrors("V760", value); }
        }

        /// <summary>
        /// V761's text also contains the placeholder NN, and it likewise stays as typed.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("NN identical blocks were found.")]
        public bool V761
        {
            get { return CodeIsEnabled("V761"); }
            set { ChangeInErrors("V761", value); }
        }

        /// <summary>
        /// Both 'Foo' and NN here are fixed text, for the same reason as in the other descriptions:
        /// attribute arguments cannot depend on runtime values.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Consider inspecting virtual function arguments. See NN argument of function 'Foo' in derived class and base class.")]
        public bool V762
        {
            get { return CodeIsEnabled("V762"); }
            set { ChangeInErrors("V762", value); }
        }

        [Category("1. General Analysis")]
        [Description("Parameter is always rewritten in function body before being used.")]
        public bool V763
        {
            get { return CodeIsEnabled("V763"); }
            set { ChangeInErrors("V763", value); }
        }

        /// <summary>
        /// Renaming this property without also changing both "V764" literals would leave the name
        /// and the switched code out of step. Callers that use the name would then toggle a code
        /// with a different label.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Possible incorrect order of arguments passed to function.")]
        public bool V764
        {
            get { return CodeIsEnabled("V764"); }
            set { ChangeInErrors("V764", value); }
        }

        [Category("1. General Analysis")]
        [Description("Compound assignment expression 'X += X + N' is suspicious. Consider inspecting it for a possible error.")]
        public bool V765
        {
            get { return CodeIsEnabled("V765"); }
            set { ChangeInErrors("V765", value); }
        }

        /// <summary>
        /// This sentence is only the help text for code V766. It is not an exception raised by this
        /// class, and nothing here throws it.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("An item with the same key has already been added.")]
        public bool V766
        {
            get { return CodeIsEnabled("V766"); }
            set { ChangeInErrors("V766", value); }
        }

        [Category("1. General Analysis")]
        [Description("Suspicious access to element by a constant index inside a loop.")]
        public bool V767
        {
            get { return CodeIsEnabled("V767"); }
            set { ChangeInErrors("V767", value); }
        }

        [Category("1. General Analysis")]
        [Description("Variable is of enum type. It is suspicious that it is used as a variable of a Boolean-type.")]
        public bool V768
        {
            get { return CodeIsEnabled("V768"); }
            set { ChangeInErrors("V768", value); }
        }

        /// <summary>
        /// Each accessor is one expression with no branching. Any special case for this code, such
        /// as a fixed default, would have to live in CodeIsEnabled or ChangeInErrors.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("The pointer in the expression equals nullptr. The resulting value is meaningless and should not be used.")]
        public bool V769
        {
            get { return CodeIsEnabled("V769"); }
            set { ChangeInErrors("V769", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible use of left shift operator instead of comparison operator.")]
        public bool V770
        {
            get { return CodeIsEnabled("V770"); }
            set { ChangeInErrors("V770", value); }
        }

        [Category("1. General Analysis")]
        [Description("The '?:' operator uses constants from different enums.")]
        public bool V771
        {
            get { return CodeIsEnabled("V771"); }
            set { ChangeInErrors("V771", value); }
        }

        /// <summary>
        /// The quoted 'delete' and "void pointer" refer to the analysed language. The C# side only
        /// stores a yes/no for V772.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Calling the 'delete' operator for a void pointer will cause undefined behavior.")]
        public bool V772
        {
            get { return CodeIsEnabled("V772"); }
            set { ChangeInErrors("V772", value); }
        }

        [Category("1. General Analysis")]
        [Description("Function exited without releasing the pointer/handle. A memory/resource leak is possible.")]
        public bool V773
        {
            get { return CodeIsEnabled("V773"); }
            set { ChangeInErrors("V773", value); }
        }

        [Category("1. General Analysis")]
        [Description("Pointer was used after the memory was released.")]
        public bool V774
        {
            get { return CodeIsEnabled("V774"); }
            set { ChangeInErrors("V774", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is suspicious that the BSTR data type is compared using a relational operator.")]
        public bool V775
        {
            get { return CodeIsEnabled("V775"); }
            set { ChangeInErrors("V775", value); }
        }

        /// <summary>
        /// A key such as "V776" is matched as an exact string by whatever CodeIsEnabled does with
        /// it. A stray space or a lowercase v would make a different key.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Potentially infinite loop. The variable in the loop exit condition does not change its value between iterations.")]
        public bool V776
        {
            get { return CodeIsEnabled("V776"); }
            set { ChangeInErrors("V776", value); }
        }

        [Category("1. General Analysis")]
        [Description("A dangerous widening type conversion from an array of derived class objects to a base class pointer.")]
        public bool V777
        {
            get { return CodeIsEnabled("V777"); }
            set { ChangeInErrors("V777", value); }
        }

        [Category("1. General Analysis")]
        [Description("Two similar code fragments. Perhaps, it is a typo and 'X' variable should be used instead of 'Y'.")]
        public bool V778
        {
            get { return CodeIsEnabled("V778"); }
            set { ChangeInErrors("V778", value); }
        }

        [Category("1. General Analysis")]
        [Description("Unreachable code was detected. It is possible that an error is present.")]
        public bool V779
        {
            get { return CodeIsEnabled("V779"); }
            set { ChangeInErrors("V779", value); }
        }

        [Category("1. General Analysis")]
        [Description("The object of non-passive (non-PDS) type cannot be used with the function.")]
        public bool V780
        {
            get { return CodeIsEnabled("V780"); }
            set { ChangeInErrors("V780", value); }
        }

        /// <summary>
        /// "N1, N2" are literal letters in the help text and are never replaced here by real line
        /// numbers.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Value of a variable is checked after it is used. Possible error in program's logic. Check lines: N1, N2.")]
        public bool V781
        {
            get { return CodeIsEnabled("V781"); }
            set { ChangeInErrors("V781", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is pointless to compute the distance between the elements of different arrays.")]
        public bool V782
        {
            get { return CodeIsEnabled("V782"); }
            set { ChangeInErrors("V782", value); }
        }

        [Category("1. General Analysis")]
        [Description("Possible dereference of invalid iterator 'X'.")]
        public bool V783
        {
            get { return CodeIsEnabled("V783"); }
            set { ChangeInErrors("V783", value); }
        }

        [Category("1. General Analysis")]
        [Description("The size of the bit mask is less than the size of the first operand. This will cause the loss of the higher bits.")]
        public bool V784
        {
            get { return CodeIsEnabled("V784"); }
            set { ChangeInErrors("V784", value); }
        }

        [Category("1. General Analysis")]
        [Description("Constant expression in switch statement.")]
        public bool V785
        {
            get { return CodeIsEnabled("V785"); }
            set { ChangeInErrors("V785", value); }
        }

        /// <summary>
        /// The brackets and commas in "[A, B]" are plain characters. C, X, A and B are fixed
        /// letters, not values computed from the analysed code.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Assigning the value C to the X variable looks suspicious. The value range of the variable: [A, B].")]
        public bool V786
        {
            get { return CodeIsEnabled("V786"); }
            set { ChangeInErrors("V786", value); }
        }

        [Category("1. General Analysis")]
        [Description("Wrong variable is probably used in the for operator as an index.")]
        public bool V787
        {
            get { return CodeIsEnabled("V787"); }
            set { ChangeInErrors("V787", value); }
        }

        [Category("1. General Analysis")]
        [Description("Consider reviewing a captured variable in lambda expression.")]
        public bool V788
        {
            get { return CodeIsEnabled("V788"); }
            set { ChangeInErrors("V788", value); }
        }

        [Category("1. General Analysis")]
        [Description("Iterators for the container, used in the range-based for loop, become invalid upon a function call.")]
        public bool V789
        {
            get { return CodeIsEnabled("V789"); }
            set { ChangeInErrors("V789", value); }
        }

        /// <summary>
        /// The setter returns nothing and raises no event of its own. Any notification that a
        /// switch changed must come from ChangeInErrors.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("It is suspicious that the assignment operator takes an object by a non-constant reference and returns this object.")]
        public bool V790
        {
            get { return CodeIsEnabled("V790"); }
            set { ChangeInErrors("V790", value); }
        }

        [Category("1. General Analysis")]
        [Description("The initial value of the index in the nested loop equals 'i'. Consider using 'i + 1' instead.")]
        public bool V791
        {
            get { return CodeIsEnabled("V791"); }
            set { ChangeInErrors("V791", value); }
        }

        [Category("1. General Analysis")]
        [Description("The function located to the right of the '|' and '&' operators will be called regardless of the value of the left operand. Consider using '||' and '&&' instead.")]
        public bool V792
        {
            get { return CodeIsEnabled("V792"); }
            set { ChangeInErrors("V792", value); }
        }

        [Category("1. General Analysis")]
        [Description("It is suspicious that the result of the statement is a part of the condition. Perhaps, this statement should have been compared with something else.")]
        public bool V793
        {
            get { return CodeIsEnabled("V793"); }
            set { ChangeInErrors("V793", value); }
        }

        [Category("1. General Analysis")]
        [Description("The assignment operator should be protected from the case of 'this == &src'.")]
        public bool V794
        {
            get { return CodeIsEnabled("V794"); }
            set { ChangeInErrors("V794", value); }
        }

        /// <summary>
        /// The help text refers to a platform limit in the analysed code. This property behaves
        /// exactly like the others: one read call and one write call keyed by "V795".
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Size of the 'time_t' type is not 64 bits. After the year 2038, the program will work incorrectly.")]
        public bool V795
        {
            get { return CodeIsEnabled("V795"); }
            set { ChangeInErrors("V795", value); }
        }

        /// <summary>
        /// The quoted 'break' and 'switch' describe the analysed source. No C# switch statement is
        /// involved in this property.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("A 'break' statement is probably missing in a 'switch' statement.")]
        public bool V796
        {
            get { return CodeIsEnabled("V796"); }
            set { ChangeInErrors("V796", value); }
        }

        [Category("1. General Analysis")]
        [Description("The function is used as if it returned a bool type. The return value of the function should probably be compared with std::string::npos.")]
        public bool V797
        {
            get { return CodeIsEnabled("V797"); }
            set { ChangeInErrors("V797", value); }
        }

        [Category("1. General Analysis")]
        [Description("The size of the dynamic array can be less than the number of elements in the initializer.")]
        public bool V798
        {
            get { return CodeIsEnabled("V798"); }
            set { ChangeInErrors("V798", value); }
        }

        /// <summary>
        /// Last switch in the 740s–790s General Analysis run. That run has 60 properties, V740
        /// through V799, so setting all of them costs 60 separate ChangeInErrors calls, one per
        /// assignment.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Variable is not used after memory is allocated for it. Consider checking the use of this variable.")]
        public bool V799
        {
            get { return CodeIsEnabled("V799"); }
            set { ChangeInErrors("V799", value); }
        }

        /// <summary>
        /// The heading changes to "2. Optimization" here, so from V801 on each switch is listed
        /// under the second category.
        /// </summary>
        [Category("2. Optimization")]
        [Description("Decreased performance. It is better to redefine the N function argument as a reference. Consider replacing 'const T' with 'const .. &T' / 'const .. *T'.")]
        public bool V801
        {
            // Grouping does not change the mechanism: the getter still only calls CodeIsEnabled
            // with its own key, "V801".
            get { return CodeIsEnabled("V801"); }
            set { ChangeInErrors("V801", value); }
        }

        /// <summary>
        /// N and K are literal letters in this help text. The attribute cannot compute real
        /// structure sizes.
        /// </summary>
        [Category("2. Optimization")]
        [Description("On 32-bit/64-bit platform, structure size can be reduced from N to K bytes by rearranging the fields according to their sizes in decreasing order.")]
        public bool V802
        {
            get { return CodeIsEnabled("V802"); }
            set { ChangeInErrors("V802", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. It is more effective to use the prefix form of ++it. Replace iterator++ with ++iterator.")]
        public bool V803
        {
            get { return CodeIsEnabled("V803"); }
            set { ChangeInErrors("V803", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. The 'Foo' function is called twice in the specified expression to calculate length of the same string.")]
        public bool V804
        {
            get { return CodeIsEnabled("V804"); }
            set { ChangeInErrors("V804", value); }
        }

        /// <summary>
        /// In a regular C# string, "\\0" is an escaped backslash followed by the digit zero. The
        /// help pane therefore shows the two characters \0, not a null character.
        /// </summary>
        [Category("2. Optimization")]
        [Description("Decreased performance. It is inefficient to identify an empty string by using 'strlen(str) > 0' construct. A more efficient way is to check: str[0] != '\\0'.")]
        public bool V805
        {
            // Reading V805 gives whatever CodeIsEnabled("V805") returns. The escaping in the
            // description has no effect on the key.
            get { return CodeIsEnabled("V805"); }
            set { ChangeInErrors("V805", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. The expression of strlen(MyStr.c_str()) kind can be rewritten as MyStr.length().")]
        public bool V806
        {
            get { return CodeIsEnabled("V806"); }
            set { ChangeInErrors("V806", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Consider creating a pointer/reference to avoid using the same expression repeatedly.")]
        public bool V807
        {
            get { return CodeIsEnabled("V807"); }
            set { ChangeInErrors("V807", value); }
        }

        [Category("2. Optimization")]
        [Description("An array/object was declared but was not utilized.")]
        public bool V808
        {
            get { return CodeIsEnabled("V808"); }
            set { ChangeInErrors("V808", value); }
        }

        [Category("2. Optimization")]
        [Description("Verifying that a pointer value is not NULL is not required. The 'if (ptr != NULL)' check can be removed.")]
        public bool V809
        {
            get { return CodeIsEnabled("V809"); }
            set { ChangeInErrors("V809", value); }
        }

        /// <summary>
        /// 'A' and 'B' stand as written in the help text. Nothing in this class links them to real
        /// function names.
        /// </summary>
        [Category("2. Optimization")]
        [Description("Decreased performance. The 'A' function was called several times with identical arguments. The result should possibly be saved to a temporary variable, which then could be used while calling the 'B' function.")]
        public bool V810
        {
            get { return CodeIsEnabled("V810"); }
            set { ChangeInErrors("V810", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Excessive type casting: string -> char * -> string.")]
        public bool V811
        {
            get { return CodeIsEnabled("V811"); }
            set { ChangeInErrors("V811", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Ineffective use of the 'count' function. It can possibly be replaced by the call to the 'find' function.")]
        public bool V812
        {
            get { return CodeIsEnabled("V812"); }
            set { ChangeInErrors("V812", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. The argument should probably be rendered as a constant pointer/reference.")]
        public bool V813
        {
            get { return CodeIsEnabled("V813"); }
            set { ChangeInErrors("V813", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. The 'strlen' function was called multiple times inside the body of a loop.")]
        public bool V814
        {
            get { return CodeIsEnabled("V814"); }
            set { ChangeInErrors("V814", value); }
        }

        /// <summary>
        /// 'AA' and 'BB' are constant text. The description never changes from one run to the next.
        /// </summary>
        [Category("2. Optimization")]
        [Description("Decreased performance. Consider replacing the expression 'AA' with 'BB'.")]
        public bool V815
        {
            get { return CodeIsEnabled("V815"); }
            set { ChangeInErrors("V815", value); }
        }

        [Category("2. Optimization")]
        [Description("It is more efficient to catch exception by reference rather than by value.")]
        public bool V816
        {
            get { return CodeIsEnabled("V816"); }
            set { ChangeInErrors("V816", value); }
        }

        [Category("2. Optimization")]
        [Description("It is more efficient to search for 'X' character rather than a string.")]
        public bool V817
        {
            get { return CodeIsEnabled("V817"); }
            set { ChangeInErrors("V817", value); }
        }

        [Category("2. Optimization")]
        [Description("It is more efficient to use an initialization list rather than an assignment operator.")]
        public bool V818
        {
            get { return CodeIsEnabled("V818"); }
            set { ChangeInErrors("V818", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Memory is allocated and released multiple times inside the loop body.")]
        public bool V819
        {
            get { return CodeIsEnabled("V819"); }
            set { ChangeInErrors("V819", value); }
        }

        /// <summary>
        /// Like its neighbours, V820 adds no validation. Any bool is passed straight to
        /// ChangeInErrors.
        /// </summary>
        [Category("2. Optimization")]
        [Description("The variable is not used after copying. Copying can be replaced with move/swap for optimization.")]
        public bool V820
        {
            get { return CodeIsEnabled("V820"); }
            set { ChangeInErrors("V820", value); }
        }

        [Category("2. Optimization")]
        [Description("The variable can be constructed in a lower level scope.")]
        public bool V821
        {
            get { return CodeIsEnabled("V821"); }
            set { ChangeInErrors("V821", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. A new object is created, while a reference to an object is expected.")]
        public bool V822
        {
            get { return CodeIsEnabled("V822"); }
            set { ChangeInErrors("V822", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Object may be created in-place in a container. Consider replacing methods: 'insert' -> 'emplace', 'push_*' -> 'emplace_*'.")]
        public bool V823
        {
            get { return CodeIsEnabled("V823"); }
            set { ChangeInErrors("V823", value); }
        }

        [Category("2. Optimization")]
        [Description("It is recommended to use the 'make_unique/make_shared' function to create smart pointers.")]
        public bool V824
        {
            get { return CodeIsEnabled("V824"); }
            set { ChangeInErrors("V824", value); }
        }

        [Category("2. Optimization")]
        [Description("Expression is equivalent to moving one unique pointer to another. Consider using 'std::move' instead.")]
        public bool V825
        {
            get { return CodeIsEnabled("V825"); }
            set { ChangeInErrors("V825", value); }
        }

        [Category("2. Optimization")]
        [Description("Consider replacing standard container with a different one.")]
        public bool V826
        {
            get { return CodeIsEnabled("V826"); }
            set { ChangeInErrors("V826", value); }
        }

        /// <summary>
        /// reserve(N) is quoted text from the analysed language. N is not filled in by this code.
        /// </summary>
        [Category("2. Optimization")]
        [Description("Maximum size of a vector is known at compile time. Consider pre-allocating it by calling reserve(N).")]
        public bool V827
        {
            get { return CodeIsEnabled("V827"); }
            set { ChangeInErrors("V827", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Moving an object in a return statement prevents copy elision.")]
        public bool V828
        {
            get { return CodeIsEnabled("V828"); }
            set { ChangeInErrors("V828", value); }
        }

        [Category("2. Optimization")]
        [Description("Lifetime of the heap-allocated variable is limited to the current function's scope. Consider allocating it on the stack instead.")]
        public bool V829
        {
            get { return CodeIsEnabled("V829"); }
            set { ChangeInErrors("V829", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Consider replacing the use of 'std::optional::value()' with either the '*' or '->' operator.")]
        public bool V830
        {
            get { return CodeIsEnabled("V830"); }
            set { ChangeInErrors("V830", value); }
        }

        [Category("2. Optimization")]
        [Description("Decreased performance. Consider replacing the call to the 'at()' method with the 'operator[]'.")]
        public bool V831
        {
            get { return CodeIsEnabled("V831"); }
            set { ChangeInErrors("V831", value); }
        }

        /// <summary>
        /// The quoted '= default;' is C++ syntax shown to the user. The semicolon inside the quotes
        /// is an ordinary character in this string literal.
        /// </summary>
        [Category("2. Optimization")]
        [Description("It's better to use '= default;' syntax instead of empty body.")]
        public bool V832
        {
            get { return CodeIsEnabled("V832"); }
            set { ChangeInErrors("V832", value); }
        }

        [Category("2. Optimization")]
        [Description("Using 'std::move' function with const object disables move semantics.")]
        public bool V833
        {
            get { return CodeIsEnabled("V833"); }
            set { ChangeInErrors("V833", value); }
        }

        [Category("2. Optimization")]
        [Description("Incorrect type of a loop variable. This leads to the variable binding to a temporary object instead of a range element.")]
        public bool V834
        {
            get { return CodeIsEnabled("V834"); }
            set { ChangeInErrors("V834", value); }
        }

        [Category("2. Optimization")]
        [Description("Passing cheap-to-copy argument by reference may lead to decreased performance.")]
        public bool V835
        {
            get { return CodeIsEnabled("V835"); }
            set { ChangeInErrors("V835", value); }
        }

        [Category("2. Optimization")]
        [Description("Expression's value is copied at the variable declaration. The variable is never modified. Consider declaring it as a reference.")]
        public bool V836
        {
            get { return CodeIsEnabled("V836"); }
            set { ChangeInErrors("V836", value); }
        }

        [Category("2. Optimization")]
        [Description("The 'emplace' / 'insert' function does not guarantee that arguments will not be copied or moved if there is no insertion. Consider using the 'try_emplace' function.")]
        public bool V837
        {
            get { return CodeIsEnabled("V837"); }
            set { ChangeInErrors("V837", value); }
        }

        [Category("2. Optimization")]
        [Description("Temporary object is constructed during lookup in ordered associative container. Consider using a container with heterogeneous lookup to avoid construction of temporary objects.")]
        public bool V838
        {
            get { return CodeIsEnabled("V838"); }
            set { ChangeInErrors("V838", value); }
        }

        /// <summary>
        /// Last Optimization switch. That group holds 39 properties, V801 through V839, all filed
        /// under the same category string.
        /// </summary>
        [Category("2. Optimization")]
        [Description("Function returns a constant value. This may interfere with move semantics.")]
        public bool V839
        {
            // As with the rest, reading V839 only forwards to CodeIsEnabled, so the result is
            // exactly that method's answer for "V839".
            get { return CodeIsEnabled("V839"); }
            set { ChangeInErrors("V839", value); }
        }

        /// <summary>
        /// Filed back under "1. General Analysis". Grouping follows the Category string, not
        /// declaration order, so V1001 is listed next to V740–V799 even though it is declared after
        /// the Optimization switches.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Variable is assigned but not used by the end of the function.")]
        public bool V1001
        {
            // Four-digit codes use the same pattern. "V1001" is a distinct key from any
            // three-digit code and must be spelled in full in both accessors.
            get { return CodeIsEnabled("V1001"); }
            set { ChangeInErrors("V1001", value); }
        }

        /// <summary>
        /// The help text is one sentence about copy semantics in the analysed code. Only the
        /// "V1002" literals below affect behaviour.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Class that contains pointers, constructor and destructor is copied by the automatically generated operator= or copy constructor.")]
        public bool V1002
        {
            get { return CodeIsEnabled("V1002"); }
            set { ChangeInErrors("V1002", value); }
        }

        /// <summary>
        /// General Analysis gains four switches in this run, V1001 through V1004, bringing that
        /// category to 64 properties.
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Macro expression is dangerous or suspicious.")]
        public bool V1003
        {
            get { return CodeIsEnabled("V1003"); }
            set { ChangeInErrors("V1003", value); }
        }

        /// <summary>
        /// Final switch in the class. Its getter and setter keep the same rule as every other one:
        /// both use the exact literal "V1004".
        /// </summary>
        [Category("1. General Analysis")]
        [Description("Pointer was used unsafely after its check for nullptr.")]
        public bool V1004
        {
            // Trace: if ChangeInErrors("V1004", true) was the last call for this code, this read
            // asks CodeIsEnabled("V1004") and is expected to return true.
            get { return CodeIsEnabled("V1004"); }
            // Assigning V1004 forwards both the key and the new value in one call, leaving
            // ChangeInErrors to own whatever the change affects.
            set { ChangeInErrors("V1004", value); }
        }
    }
}
