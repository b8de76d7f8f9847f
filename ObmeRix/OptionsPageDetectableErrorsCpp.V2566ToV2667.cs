/*
 * Exposes each diagnostic code from V2566 through V2667 as a public bool property, so that a
 * property browser can list them as on/off switches under the one category "5. MISRA", each with a
 * one-sentence description. No property stores anything itself. A read calls the inherited
 * CodeIsEnabled with the code string, and a write calls the inherited ChangeInErrors with that
 * string and the new value, so the state lives behind those two base-class methods. Every property
 * follows this same pattern, and its code number appears three times: in the property name, the
 * getter key and the setter key.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix
{

    public partial class OptionsPageDetectableErrorsCpp: OptionsPageDetectableErrors
    {

        /// <summary>
        /// Category and Description are System.ComponentModel attributes that a property browser
        /// reads to group a property and to show its help text. Every property here uses the same
        /// "5. MISRA" string, so they all fall under one heading. The leading "5." sets where that
        /// heading appears when categories are sorted alphabetically.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Constant expression evaluation should not result in an unsigned integer wrap-around.")]
        public bool V2566
        {
            // The key "V2566" must match both the property name and the setter's key. If the
            // getter read one code while the setter wrote another, ticking the box would change a
            // code that the box does not show.
            get { return this.CodeIsEnabled("V2566"); }
            // value is the bool being assigned, and both true and false go straight to
            // ChangeInErrors. Turning a code off is therefore the same call with false, not a
            // separate path.
            set { this.ChangeInErrors("V2566", value); }
        }


        /// <summary>
        /// The two literals joined by + form a constant expression, which the compiler folds into
        /// one string. This matters because attribute arguments must be compile-time constants, so
        /// a piece computed at run time would not compile here.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Cast should not remove 'const' / 'volatile' qualification from the type " +
            "that is pointed to by a pointer or a reference.")]
        public bool V2567
        {
            // Nothing is cached in this class, so each read returns whatever CodeIsEnabled gives
            // for "V2567" at that moment.
            get { return this.CodeIsEnabled("V2567"); }
            set { this.ChangeInErrors("V2567", value); }
        }


        /// <summary>
        /// No DisplayName attribute is given, so a property browser labels the row with the
        /// property name itself. The user sees "V2568" beside this description.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Both operands of an operator should be of the same type category.")]
        public bool V2568
        {
            get { return this.CodeIsEnabled("V2568"); }
            set { this.ChangeInErrors("V2568", value); }
        }


        /// <summary>
        /// The closing space in "'operator &amp;' " separates it from "should" once the literals
        /// are joined. Without it the text would read "'operator &amp;'should".
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. The 'operator &&', 'operator ||', 'operator ,' and the unary 'operator &' " +
                    "should not be overloaded.")]
        public bool V2569
        {
            // The getter is a single call with no fallback, so if CodeIsEnabled throws for a key,
            // the exception reaches whoever reads the property.
            get { return this.CodeIsEnabled("V2569"); }
            set { this.ChangeInErrors("V2569", value); }
        }


        /// <summary>
        /// Joined, this reads "...the '!' operator should have 'bool' type."; the space after
        /// "operator" keeps the two halves apart.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Operands of the logical '&&' or the '||' operators, the '!' operator " +
            "should have 'bool' type.")]
        public bool V2570
        {
            // The getter's result is typed bool, matching the property, so CodeIsEnabled must
            // return a bool or something implicitly convertible to one for this to compile.
            get { return this.CodeIsEnabled("V2570"); }
            // ChangeInErrors takes the code string first and the flag second, and every setter in
            // this class passes them in that order.
            set { this.ChangeInErrors("V2570", value); }
        }


        /// <summary>
        /// A browser that sorts by name puts these properties in numeric order, because every name
        /// is V followed by four digits. For example, "V2571" sorts before "V2572", and "V2599"
        /// before "V2600", since the digits are compared position by position.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Conversions between pointers to objects and integer types should not be performed.")]
        public bool V2571
        {
            // The bool returned here is what the browser shows as this switch's current state. A
            // bool property is offered as a True/False choice.
            get { return this.CodeIsEnabled("V2571"); }
            set { this.ChangeInErrors("V2571", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Value of the expression should not be converted to the different essential type or the narrower essential type.")]
        public bool V2572
        {
            get { return this.CodeIsEnabled("V2572"); }
            // Assigning the same value twice still calls ChangeInErrors twice, because this setter
            // does not compare against the current state first.
            set { this.ChangeInErrors("V2572", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Identifiers that start with '__' or '_[A-Z]' are reserved.")]
        public bool V2573
        {
            get { return this.CodeIsEnabled("V2573"); }
            // The setter returns no result. A caller that needs to see the effective state reads
            // the property back, which calls CodeIsEnabled("V2573").
            set { this.ChangeInErrors("V2573", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Functions should not be declared at block scope.")]
        public bool V2574
        {
            // The key is a plain string literal rather than nameof(V2574), so renaming the
            // property leaves the key unchanged. The two drift apart unless they are edited
            // together.
            get { return this.CodeIsEnabled("V2574"); }
            set { this.ChangeInErrors("V2574", value); }
        }


        /// <summary>
        /// The nested single quotes around C are ordinary characters inside a C# string literal, so
        /// they appear in the description exactly as written.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. The global namespace should only contain 'main', namespace declarations and 'extern 'C'' declarations.")]
        public bool V2575
        {
            get { return this.CodeIsEnabled("V2575"); }
            set { this.ChangeInErrors("V2575", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The identifier 'main' should not be used for a function other than the global function 'main'.")]
        public bool V2576
        {
            // These two calls are the only link between this property and any stored setting;
            // reads and writes both reach the base class through them.
            get { return this.CodeIsEnabled("V2576"); }
            set { this.ChangeInErrors("V2576", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The function argument corresponding to a parameter declared to have an array type should have an appropriate number of elements.")]
        public bool V2577
        {
            // V2577 is read under its own key only. The property does not consult neighbouring
            // codes, so each row reflects exactly one code.
            get { return this.CodeIsEnabled("V2577"); }
            set { this.ChangeInErrors("V2577", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. An identifier with array type passed as a function argument should not decay to a pointer.")]
        public bool V2578
        {
            get { return this.CodeIsEnabled("V2578"); }
            set { this.ChangeInErrors("V2578", value); }
        }


        /// <summary>
        /// These properties are not virtual, so a derived class cannot override how a code maps to
        /// CodeIsEnabled and ChangeInErrors; it could only hide a property with new.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Macro should not be defined with the same name as a keyword.")]
        public bool V2579
        {
            get { return this.CodeIsEnabled("V2579"); }
            set { this.ChangeInErrors("V2579", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The 'restrict' specifier should not be used.")]
        public bool V2580
        {
            get { return this.CodeIsEnabled("V2580"); }
            set { this.ChangeInErrors("V2580", value); }
        }


        /// <summary>
        /// Two attributes inside one pair of brackets, separated by a comma, are the same as two
        /// separately bracketed attributes, and their order has no effect.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Single-line comments should not end with a continuation token.")]
        public bool V2581
        {
            // Because the property type is bool, value cannot be null here, so ChangeInErrors
            // always receives either true or false for "V2581".
            get { return this.CodeIsEnabled("V2581"); }
            set { this.ChangeInErrors("V2581", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Block of memory should only be freed if it was allocated by a Standard Library function.")]
        public bool V2582
        {
            get { return this.CodeIsEnabled("V2582"); }
            set { this.ChangeInErrors("V2582", value); }
        }


        /// <summary>
        /// Adding a code means copying one block and changing its number in three places: the
        /// property name, the getter key and the setter key. It also needs its own Description. The
        /// Category string stays "5. MISRA" so the new switch joins this group.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Line whose first token is '#' should be a valid preprocessing directive.")]
        public bool V2583
        {
            get { return this.CodeIsEnabled("V2583"); }
            set { this.ChangeInErrors("V2583", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Expression used in condition should have essential Boolean type.")]
        public bool V2584
        {
            get { return this.CodeIsEnabled("V2584"); }
            set { this.ChangeInErrors("V2584", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Casts between a void pointer and an arithmetic type should not be performed.")]
        public bool V2585
        {
            // V2585 and V2589 describe related casts but are separate properties with separate
            // keys. Switching one does not switch the other here.
            get { return this.CodeIsEnabled("V2585"); }
            set { this.ChangeInErrors("V2585", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Flexible array members should not be declared.")]
        public bool V2586
        {
            // No lookup table in this class maps property names to codes, so the literal passed
            // here is the whole mapping for V2586.
            get { return this.CodeIsEnabled("V2586"); }
            set { this.ChangeInErrors("V2586", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The '//' and '/*' character sequences should not appear within comments.")]
        public bool V2587
        {
            get { return this.CodeIsEnabled("V2587"); }
            set { this.ChangeInErrors("V2587", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. All memory or resources allocated dynamically should be explicitly released.")]
        public bool V2588
        {
            get { return this.CodeIsEnabled("V2588"); }
            set { this.ChangeInErrors("V2588", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Casts between a pointer and a non-integer arithmetic type should not be performed.")]
        public bool V2589
        {
            get { return this.CodeIsEnabled("V2589"); }
            set { this.ChangeInErrors("V2589", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Conversions should not be performed between pointer to function and any other type.")]
        public bool V2590
        {
            get { return this.CodeIsEnabled("V2590"); }
            set { this.ChangeInErrors("V2590", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Bit fields should only be declared with explicitly signed or unsigned integer type.")]
        public bool V2591
        {
            get { return this.CodeIsEnabled("V2591"); }
            set { this.ChangeInErrors("V2591", value); }
        }


        /// <summary>
        /// For V2592 the same key "V2592" is used on read and on write. This is what lets a set
        /// followed by a get return the value just set, as long as ChangeInErrors and CodeIsEnabled
        /// agree on how they store that key.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. An identifier declared in an inner scope should not hide an identifier in an outer scope.")]
        public bool V2592
        {
            get { return this.CodeIsEnabled("V2592"); }
            set { this.ChangeInErrors("V2592", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Single-bit bit fields should not be declared as signed type.")]
        public bool V2593
        {
            get { return this.CodeIsEnabled("V2593"); }
            set { this.ChangeInErrors("V2593", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Controlling expressions should not be invariant.")]
        public bool V2594
        {
            get { return this.CodeIsEnabled("V2594"); }
            set { this.ChangeInErrors("V2594", value); }
        }


        /// <summary>
        /// Joined, the halves read "...when array declaration uses designated initialization."; the
        /// trailing space in the first literal supplies the gap.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Array size should be specified explicitly when array declaration " +
                    "uses designated initialization.")]
        public bool V2595
        {
            get { return this.CodeIsEnabled("V2595"); }
            set { this.ChangeInErrors("V2595", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The value of a composite expression should not be assigned to an object with wider essential type.")]
        public bool V2596
        {
            get { return this.CodeIsEnabled("V2596"); }
            set { this.ChangeInErrors("V2596", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Cast should not convert pointer to function to any other pointer type.")]
        public bool V2597
        {
            get { return this.CodeIsEnabled("V2597"); }
            set { this.ChangeInErrors("V2597", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Variable length array types are not allowed.")]
        public bool V2598
        {
            get { return this.CodeIsEnabled("V2598"); }
            set { this.ChangeInErrors("V2598", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The standard signal handling functions should not be used.")]
        public bool V2599
        {
            get { return this.CodeIsEnabled("V2599"); }
            set { this.ChangeInErrors("V2599", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The standard input/output functions should not be used.")]
        public bool V2600
        {
            get { return this.CodeIsEnabled("V2600"); }
            set { this.ChangeInErrors("V2600", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Functions should be declared in prototype form with named parameters.")]
        public bool V2601
        {
            get { return this.CodeIsEnabled("V2601"); }
            set { this.ChangeInErrors("V2601", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Octal and hexadecimal escape sequences should be terminated.")]
        public bool V2602
        {
            get { return this.CodeIsEnabled("V2602"); }
            set { this.ChangeInErrors("V2602", value); }
        }


        /// <summary>
        /// The [] here is part of the text; brackets inside a string literal are not attribute
        /// syntax.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. The 'static' keyword shall not be used between [] in the declaration of an array parameter.")]
        public bool V2603
        {
            get { return this.CodeIsEnabled("V2603"); }
            set { this.ChangeInErrors("V2603", value); }
        }


        /// <summary>
        /// The angle brackets in &lt;stdarg.h&gt; need no escaping, because Description takes a
        /// plain string, not markup.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Features from <stdarg.h> should not be used.")]
        public bool V2604
        {
            get { return this.CodeIsEnabled("V2604"); }
            set { this.ChangeInErrors("V2604", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Features from <tgmath.h> should not be used.")]
        public bool V2605
        {
            get { return this.CodeIsEnabled("V2605"); }
            set { this.ChangeInErrors("V2605", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. There should be no attempt to write to a stream that has been opened for reading.")]
        public bool V2606
        {
            get { return this.CodeIsEnabled("V2606"); }
            set { this.ChangeInErrors("V2606", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Inline functions should be declared with the static storage class.")]
        public bool V2607
        {
            get { return this.CodeIsEnabled("V2607"); }
            set { this.ChangeInErrors("V2607", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The 'static' storage class specifier should be used in all declarations of object and functions that have internal linkage.")]
        public bool V2608
        {
            get { return this.CodeIsEnabled("V2608"); }
            set { this.ChangeInErrors("V2608", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. There should be no occurrence of undefined or critical unspecified behaviour.")]
        public bool V2609
        {
            get { return this.CodeIsEnabled("V2609"); }
            set { this.ChangeInErrors("V2609", value); }
        }


        /// <summary>
        /// \\ is the C# escape for one backslash, so the shown description contains a single
        /// backslash after the quoted comma.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. The ', ' or \\ characters and the /* or // character sequences should not occur in a header file name.")]
        public bool V2610
        {
            get { return this.CodeIsEnabled("V2610"); }
            set { this.ChangeInErrors("V2610", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Casts between a pointer to an incomplete type and any other type shouldn't be performed.")]
        public bool V2611
        {
            get { return this.CodeIsEnabled("V2611"); }
            set { this.ChangeInErrors("V2611", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Array element should not be initialized more than once.")]
        public bool V2612
        {
            get { return this.CodeIsEnabled("V2612"); }
            set { this.ChangeInErrors("V2612", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Operand that is a composite expression has more narrow essential type than the other operand.")]
        public bool V2613
        {
            get { return this.CodeIsEnabled("V2613"); }
            set { this.ChangeInErrors("V2613", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. External identifiers should be distinct.")]
        public bool V2614
        {
            // CodeIsEnabled receives the literal "V2614" exactly as written. The key is therefore
            // kept in the same form as the property name, with the same case and no spaces.
            get { return this.CodeIsEnabled("V2614"); }
            set { this.ChangeInErrors("V2614", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. A compatible declaration should be visible when an object or function with external linkage is defined.")]
        public bool V2615
        {
            get { return this.CodeIsEnabled("V2615"); }
            set { this.ChangeInErrors("V2615", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. All conditional inclusion preprocessor directives should reside in the same file as the conditional inclusion directive to which they are related.")]
        public bool V2616
        {
            get { return this.CodeIsEnabled("V2616"); }
            set { this.ChangeInErrors("V2616", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Object should not be assigned or copied to an overlapping object.")]
        public bool V2617
        {
            get { return this.CodeIsEnabled("V2617"); }
            set { this.ChangeInErrors("V2617", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Identifiers declared in the same scope and name space should be distinct.")]
        public bool V2618
        {
            get { return this.CodeIsEnabled("V2618"); }
            set { this.ChangeInErrors("V2618", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Typedef names should be unique across all name spaces.")]
        public bool V2619
        {
            get { return this.CodeIsEnabled("V2619"); }
            set { this.ChangeInErrors("V2619", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Value of a composite expression should not be cast to a different essential type category or a wider essential type.")]
        public bool V2620
        {
            get { return this.CodeIsEnabled("V2620"); }
            set { this.ChangeInErrors("V2620", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Tag names should be unique across all name spaces.")]
        public bool V2621
        {
            get { return this.CodeIsEnabled("V2621"); }
            set { this.ChangeInErrors("V2621", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. External object or function should be declared once in one and only one file.")]
        public bool V2622
        {
            get { return this.CodeIsEnabled("V2622"); }
            set { this.ChangeInErrors("V2622", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Macro identifiers should be distinct.")]
        public bool V2623
        {
            get { return this.CodeIsEnabled("V2623"); }
            set { this.ChangeInErrors("V2623", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The initializer for an aggregate or union should be enclosed in braces.")]
        public bool V2624
        {
            get { return this.CodeIsEnabled("V2624"); }
            set { this.ChangeInErrors("V2624", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Identifiers that define objects or functions with external linkage shall be unique.")]
        public bool V2625
        {
            get { return this.CodeIsEnabled("V2625"); }
            set { this.ChangeInErrors("V2625", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The 'sizeof' operator should not have an operand which is a function parameter declared as 'array of type'.")]
        public bool V2626
        {
            get { return this.CodeIsEnabled("V2626"); }
            set { this.ChangeInErrors("V2626", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Function type should not be type qualified.")]
        public bool V2627
        {
            get { return this.CodeIsEnabled("V2627"); }
            set { this.ChangeInErrors("V2627", value); }
        }


        /// <summary>
        /// This long description stays on one source line. Splitting it with + as some entries
        /// above do would produce the same constant text.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. The pointer arguments to the Standard Library functions memcpy, memmove and memcmp should be pointers to qualified or unqualified versions of compatible types.")]
        public bool V2628
        {
            get { return this.CodeIsEnabled("V2628"); }
            set { this.ChangeInErrors("V2628", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Pointer arguments to the 'memcmp' function should point to an appropriate type.")]
        public bool V2629
        {
            get { return this.CodeIsEnabled("V2629"); }
            set { this.ChangeInErrors("V2629", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Bit field should not be declared as a member of a union.")]
        public bool V2630
        {
            get { return this.CodeIsEnabled("V2630"); }
            set { this.ChangeInErrors("V2630", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Pointers to variably-modified array types should not be used.")]
        public bool V2631
        {
            get { return this.CodeIsEnabled("V2631"); }
            set { this.ChangeInErrors("V2631", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Object with temporary lifetime should not undergo array-to-pointer conversion.")]
        public bool V2632
        {
            get { return this.CodeIsEnabled("V2632"); }
            set { this.ChangeInErrors("V2632", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Identifiers should be distinct from macro names.")]
        public bool V2633
        {
            get { return this.CodeIsEnabled("V2633"); }
            set { this.ChangeInErrors("V2633", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Features from <fenv.h> should not be used.")]
        public bool V2634
        {
            get { return this.CodeIsEnabled("V2634"); }
            set { this.ChangeInErrors("V2634", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The function with the 'system' name should not be used.")]
        public bool V2635
        {
            get { return this.CodeIsEnabled("V2635"); }
            set { this.ChangeInErrors("V2635", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The functions with the 'rand' and 'srand' name of <stdlib.h> should not be used.")]
        public bool V2636
        {
            get { return this.CodeIsEnabled("V2636"); }
            set { this.ChangeInErrors("V2636", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. A 'noreturn' function should have 'void' return type.")]
        public bool V2637
        {
            get { return this.CodeIsEnabled("V2637"); }
            set { this.ChangeInErrors("V2637", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Generic association should list an appropriate type.")]
        public bool V2638
        {
            get { return this.CodeIsEnabled("V2638"); }
            set { this.ChangeInErrors("V2638", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Default association should appear as either the first or the last association of a generic selection.")]
        public bool V2639
        {
            get { return this.CodeIsEnabled("V2639"); }
            set { this.ChangeInErrors("V2639", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Thread objects, thread synchronization objects and thread-specific storage pointers should have appropriate storage duration.")]
        public bool V2640
        {
            get { return this.CodeIsEnabled("V2640"); }
            set { this.ChangeInErrors("V2640", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Types should be explicitly specified.")]
        public bool V2641
        {
            get { return this.CodeIsEnabled("V2641"); }
            set { this.ChangeInErrors("V2641", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The '_Atomic' specifier should not be applied to the incomplete type 'void'.")]
        public bool V2642
        {
            get { return this.CodeIsEnabled("V2642"); }
            set { this.ChangeInErrors("V2642", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. All memory synchronization operation should be executed in sequentially consistent order.")]
        public bool V2643
        {
            // The getter for V2643 only calls CodeIsEnabled; nothing in it writes, so reading this
            // property makes no call to ChangeInErrors.
            get { return this.CodeIsEnabled("V2643"); }
            set { this.ChangeInErrors("V2643", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Controlling expression of generic selection must not have side effects.")]
        public bool V2644
        {
            get { return this.CodeIsEnabled("V2644"); }
            set { this.ChangeInErrors("V2644", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The language features specified in Annex K should not be used.")]
        public bool V2645
        {
            get { return this.CodeIsEnabled("V2645"); }
            set { this.ChangeInErrors("V2645", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. All arguments of any multi-argument type-generic macros from <tgmath.h> should have the same type.")]
        public bool V2646
        {
            get { return this.CodeIsEnabled("V2646"); }
            set { this.ChangeInErrors("V2646", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Structure and union members of atomic objects should not be directly accessed.")]
        public bool V2647
        {
            get { return this.CodeIsEnabled("V2647"); }
            set { this.ChangeInErrors("V2647", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Null pointer constant must be derived by expansion of the NULL macro provided by the implementation.")]
        public bool V2648
        {
            get { return this.CodeIsEnabled("V2648"); }
            set { this.ChangeInErrors("V2648", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. All arguments of any type-generic macros from <tgmath.h> should have an appropriate essential type.")]
        public bool V2649
        {
            get { return this.CodeIsEnabled("V2649"); }
            set { this.ChangeInErrors("V2649", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Controlling expression of generic selection should have essential type that matches its standard type")]
        public bool V2650
        {
            get { return this.CodeIsEnabled("V2650"); }
            set { this.ChangeInErrors("V2650", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Initializer using chained designators should not contain initializers without designators.")]
        public bool V2651
        {
            get { return this.CodeIsEnabled("V2651"); }
            set { this.ChangeInErrors("V2651", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Argument of an integer constant macro should have an appropriate form.")]
        public bool V2652
        {
            get { return this.CodeIsEnabled("V2652"); }
            set { this.ChangeInErrors("V2652", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The small integer variants of the minimum-width integer constant macros should not be used.")]
        public bool V2653
        {
            get { return this.CodeIsEnabled("V2653"); }
            set { this.ChangeInErrors("V2653", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Initializer list should not contain persistent side effects.")]
        public bool V2654
        {
            get { return this.CodeIsEnabled("V2654"); }
            set { this.ChangeInErrors("V2654", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The right operand of a logical '&&' or '||' operator should not contain persistent side effects.")]
        public bool V2655
        {
            get { return this.CodeIsEnabled("V2655"); }
            set { this.ChangeInErrors("V2655", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Standard Library function 'memcmp' should not be used to compare null-terminated strings.")]
        public bool V2656
        {
            get { return this.CodeIsEnabled("V2656"); }
            set { this.ChangeInErrors("V2656", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Obsolescent language features should not be used.")]
        public bool V2657
        {
            get { return this.CodeIsEnabled("V2657"); }
            set { this.ChangeInErrors("V2657", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Dead code should not be used in a project.")]
        public bool V2658
        {
            get { return this.CodeIsEnabled("V2658"); }
            set { this.ChangeInErrors("V2658", value); }
        }


        /// <summary>
        /// Each attribute argument is a string literal, so the text shown for a code is fixed at
        /// compile time. Changing it means editing this source.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. Switch statements should be well-formed.")]
        public bool V2659
        {
            get { return this.CodeIsEnabled("V2659"); }
            set { this.ChangeInErrors("V2659", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. A function declared with a _Noreturn specifier should not return to its caller.")]
        public bool V2660
        {
            get { return this.CodeIsEnabled("V2660"); }
            set { this.ChangeInErrors("V2660", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. A 'for' loop should be well-formed.")]
        public bool V2661
        {
            get { return this.CodeIsEnabled("V2661"); }
            set { this.ChangeInErrors("V2661", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Any value passed to a function from <ctype.h> should be representable as an unsigned character or be the value EOF.")]
        public bool V2662
        {
            get { return this.CodeIsEnabled("V2662"); }
            set { this.ChangeInErrors("V2662", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The macro EOF should only be compared with the unmodified return value of any Standard Library function capable of returning EOF.")]
        public bool V2663
        {
            get { return this.CodeIsEnabled("V2663"); }
            set { this.ChangeInErrors("V2663", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. Use of the string handling functions from <string.h> should not result in accesses beyond the bounds of the objects referenced by their pointer parameters.")]
        public bool V2664
        {
            get { return this.CodeIsEnabled("V2664"); }
            set { this.ChangeInErrors("V2664", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. The size argument passed to function from <string.h> should have an appropriate value.")]
        public bool V2665
        {
            get { return this.CodeIsEnabled("V2665"); }
            set { this.ChangeInErrors("V2665", value); }
        }


        [Category("5. MISRA"),
         Description("MISRA. All declarations of an object with an explicit alignment specification should specify the same alignment.")]
        public bool V2666
        {
            get { return this.CodeIsEnabled("V2666"); }
            // Assigning V2666 has only one effect here, the call to ChangeInErrors; the setter
            // reads nothing back.
            set { this.ChangeInErrors("V2666", value); }
        }


        /// <summary>
        /// V2667 is the highest code in this run. Name order matches numeric order only while names
        /// keep four digits: a five-digit name such as "V10000" would sort before "V2566", because
        /// '1' compares below '2' in the first digit.
        /// </summary>
        [Category("5. MISRA"),
         Description("MISRA. The value of an expression and its persistent side effects must be the same under all permitted evaluation orders and must be independent from thread interleaving.")]
        public bool V2667
        {
            get { return this.CodeIsEnabled("V2667"); }
            set { this.ChangeInErrors("V2667", value); }
        }
    }

}
