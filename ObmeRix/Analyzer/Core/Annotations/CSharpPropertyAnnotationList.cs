/*
 * Builds one fixed table of property annotations, each pairing an owner namespace, class and
 * property name, and optionally a required declared type, with PropertyFlags and optional MinValue
 * and MaxValue bounds. The static constructor calls Initialize, which calls the private Add
 * overloads in sequence; each overload builds one CSharpPropertyAnnotation and appends it to
 * Properties. AddPropertyType builds the CSharpPropertyTypeAnnotation that the typed Add overloads
 * take. Each entry is later tested against a property symbol by its own EqualsOwnerProperty and
 * EqualsAnnotationProperty, where a null namespace, class or property name widens the match.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
  /// <summary>
  /// The static constructor fills the table once, in insertion order. Entries are not deduplicated,
  /// so one property can match several entries.
  /// </summary>
  internal static class CSharpPropertyAnnotationList
  {
    /// <summary>
    /// The getter returns the list itself, not a copy. Entries sit in the order Initialize appends
    /// them, so a front-to-back scan meets them in that order.
    /// </summary>
    public static List<CSharpPropertyAnnotation> Properties { get; } = new List<CSharpPropertyAnnotation>();

    /// <summary>
    /// The runtime runs a static constructor once, before the first access to any static member, so
    /// Properties is already full when it is first read.
    /// </summary>
    static CSharpPropertyAnnotationList()
    {
      Initialize();
    }

    /// <summary>
    /// The plain overload sets no type constraint and leaves both bounds null. An omitted name
    /// stays null and matches anything, so Add(flags, "System", "Lazy") covers every property of
    /// Lazy and of its subclasses.
    /// </summary>
    private static void Add(PropertyFlags propertyFlags, string ownerNamespaceName = null, string ownerClassName = null, string propertyName = null)
    {
      Properties.Add(new CSharpPropertyAnnotation(null, propertyFlags, ownerNamespaceName, ownerClassName, propertyName, null, null));
    }
    
    /// <summary>
    /// Every overload with a minimum and no maximum leaves MaxValue null. minValuePrecision
    /// defaults to false and is stored as Item2.
    /// </summary>
    private static void Add(PropertyFlags propertyFlags, long minValue, string ownerNamespaceName = null, string ownerClassName = null, string propertyName = null, bool minValuePrecision = false)
    {
      // Overload choice rests on the second argument. In Add(PropertyFlags.None, 0, "System",
      // "String", "Length") the int 0 converts to long and binds here, giving MinValue (0, false).
      Properties.Add(new CSharpPropertyAnnotation(null, propertyFlags, ownerNamespaceName, ownerClassName, propertyName, new Tuple<long, bool>(minValue, minValuePrecision), null));
    }

    /// <summary>
    /// The typed variant of the minimum-only overload. The type annotation narrows the property's
    /// declared type, and the owner names still apply.
    /// </summary>
    private static void Add(CSharpPropertyTypeAnnotation typeProperty, PropertyFlags propertyFlags, long minValue, string ownerNamespaceName = null, string ownerClassName = null, string propertyName = null, bool minValuePrecision = false)
    {
      Properties.Add(new CSharpPropertyAnnotation(typeProperty, propertyFlags, ownerNamespaceName, ownerClassName, propertyName, new Tuple<long, bool>(minValue, minValuePrecision), null));
    }

    /// <summary>
    /// A second integer binds this overload instead of the minimum-only one.
    /// Add(PropertyFlags.None, -59, 59, "System", "TimeSpan", "Seconds") gives MinValue (-59,
    /// false) and MaxValue (59, false).
    /// </summary>
    private static void Add(PropertyFlags propertyFlags, long minValue, long maxValue, string ownerNamespaceName = null, string ownerClassName = null, string propertyName = null, bool minValuePrecision = false, bool maxValuePrecision = false)
    {
      Properties.Add(new CSharpPropertyAnnotation(null, propertyFlags, ownerNamespaceName, ownerClassName, propertyName, new Tuple<long, bool>(minValue, minValuePrecision), new Tuple<long, bool>(maxValue, maxValuePrecision)));
    }

    /// <summary>
    /// Typed variant that also records both bounds, each with its own precision flag defaulting to
    /// false.
    /// </summary>
    private static void Add(CSharpPropertyTypeAnnotation typeProperty, PropertyFlags propertyFlags, long minValue, long maxValue, string ownerNamespaceName = null, string ownerClassName = null, string propertyName = null, bool minValuePrecision = false, bool maxValuePrecision = false)
    {
      Properties.Add(new CSharpPropertyAnnotation(typeProperty, propertyFlags, ownerNamespaceName, ownerClassName, propertyName, new Tuple<long, bool>(minValue, minValuePrecision), new Tuple<long, bool>(maxValue, maxValuePrecision)));
    }

    /// <summary>
    /// Typed overload without bounds. The Cursor entries call it with no owner names, so only the
    /// declared type limits which properties match.
    /// </summary>
    private static void Add(CSharpPropertyTypeAnnotation typeProperty, PropertyFlags propertyFlags, string ownerNamespaceName = null, string ownerClassName = null, string propertyName = null)
    {
      Properties.Add(new CSharpPropertyAnnotation(typeProperty, propertyFlags, ownerNamespaceName, ownerClassName, propertyName, null, null));
    }

    /// <summary>
    /// With both names null the type test always passes. Under NotLookToSubclass each name check is
    /// skipped because its name is null, and otherwise the subclass branch needs at least one name.
    /// </summary>
    private static CSharpPropertyTypeAnnotation AddPropertyType(PropertyTypeFlags annotation)
    {
      return new CSharpPropertyTypeAnnotation(annotation, null, null);
    }

    /// <summary>
    /// Type.Name keeps the generic arity suffix, e.g. "List`1". The string entries instead use
    /// Roslyn's Name, which has no suffix ("List").
    /// </summary>
    private static CSharpPropertyTypeAnnotation AddPropertyType(PropertyTypeFlags annotation, Type type)
    {
      // For a type in the global namespace, Type.Namespace is null, which leaves the namespace
      // unconstrained.
      return new CSharpPropertyTypeAnnotation(annotation, type.Namespace, type.Name);
    }

    private static CSharpPropertyTypeAnnotation AddPropertyType(PropertyTypeFlags annotation, string namespaceName, string className)
    {
      return new CSharpPropertyTypeAnnotation(annotation, namespaceName, className);
    }

    /// <summary>
    /// Entries with fewer of class, namespace and property name set get a lower
    /// InfoFullnessComparer weight, so an entry's breadth also sets its rank.
    /// </summary>
    private static void Initialize()
    {
      // A minimum of 0 with no maximum, so only a lower bound is recorded.
      Add(PropertyFlags.None, 0, "System", "String", "Length");

      // Roslyn's Name drops the arity, so "IEnumerator" in System.Collections.Generic names the
      // generic interface. The next entry covers the non-generic one in System.Collections.
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Collections.Generic", "IEnumerator", "Current");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Collections", "IEnumerator", "Current");

      // List, Dictionary and both Stack types get only the lower bound 0 for Count, the same bound
      // as String.Length.
      Add(PropertyFlags.None, 0, "System.Collections.Generic", "List", "Count");
      Add(PropertyFlags.None, 0, "System.Collections.Generic", "List", "Capacity");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Collections.Generic", "List", "this[]");

      Add(PropertyFlags.None, 0, "System.Collections.Generic", "Dictionary", "Count");

      Add(PropertyFlags.None, 0, "System", "Array", "Length");
      // The only entry here that passes minValuePrecision as true.
      Add(PropertyFlags.None, 1, "System", "Array", "Rank", minValuePrecision: true);

      Add(PropertyFlags.None, 0, "System.Collections", "Stack", "Count");

      Add(PropertyFlags.None, 0, "System.Collections.Generic", "Stack", "Count");

      Add(PropertyFlags.None, 0, "System.Collections.Immutable", "ImmutableArray", "Length");

      Add(PropertyFlags.None, 0, "System.Text", "StringBuilder", "Capacity");
      Add(PropertyFlags.None, 0, "System.Text", "StringBuilder", "Length");
      Add(PropertyFlags.None, 0, "System.Text", "StringBuilder", "MaxCapacity");
      
      // Both Value and IsValueCreated fall under this entry, because no property name is given.
      Add(PropertyFlags.IsGetterNonImmutableState, "System", "Lazy");

      // No property name, so every property of FrameworkElement and of its subclasses matches.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows", "FrameworkElement");
      // Without a property name this matches every property declared on this Cursor or a subclass.
      // The next entry covers properties whose type is Cursor.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "Cursor");
      // No owner is given, so this matches any property, on any type, whose declared type is
      // exactly this Cursor. Subclasses of Cursor are excluded.
      Add(AddPropertyType(PropertyTypeFlags.NotLookToSubclass, "System.Windows.Forms", "Cursor"), PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial);
      // The same pair of owner and declared-type entries, repeated for the WPF Cursor in
      // System.Windows.Input.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Input", "Cursor");
      Add(AddPropertyType(PropertyTypeFlags.NotLookToSubclass, "System.Windows.Input", "Cursor"), PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial);
      // NotifyIcon, Timer and ToolStripMenuItem get single named properties, unlike the owner-wide
      // FrameworkElement and Control entries.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "NotifyIcon", "Visible");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "NotifyIcon", "Icon");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "NotifyIcon", "Text");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "Timer", "Enabled");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "Timer", "Interval");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "ToolStripMenuItem", "Enabled");
      // No property name, so every property of Control and of its subclasses matches.
      // TextBoxBase.Text, added below, therefore matches this entry as well as its own.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsNotTrivial, "System.Windows.Forms", "Control");
      
      // Only IsCancellationRequested is named here. The namespace-only System.Threading entry
      // below also gives it IsCrossThreadDependent.
      Add(PropertyFlags.IsNotTrivial | PropertyFlags.IsCrossThreadDependent, "System.Threading", "CancellationToken", "IsCancellationRequested");

      // The bounds are symmetric because a negative TimeSpan has negative components. For example,
      // -1.5 s gives Seconds -1 and Milliseconds -500.
      Add(PropertyFlags.None, -999, 999, "System", "TimeSpan", "Milliseconds");
      Add(PropertyFlags.None, -59, 59, "System", "TimeSpan", "Seconds");
      Add(PropertyFlags.None, -59, 59, "System", "TimeSpan", "Minutes");
      // No Days entry exists, since TimeSpan.Days has no fixed range.
      Add(PropertyFlags.None, -23, 23, "System", "TimeSpan", "Hours");

      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Threading.Tasks", "Task", "Result");

      // The owner test reads ContainingType, so static properties such as Now match the same way
      // as instance properties.
      Add(PropertyFlags.IsNotTrivial, "System", "DateTime", "Now");
      Add(PropertyFlags.IsNotTrivial, "System", "DateTime", "UtcNow");
      Add(PropertyFlags.IsNotTrivial, "System", "DateTime", "Today");

      // Only lower bounds are given for the DateTime parts. Day starts at 1 and Hour at 0; no
      // upper bounds are recorded.
      Add(PropertyFlags.None, 1, "System", "DateTime", "Day");
      Add(PropertyFlags.None, 1, "System", "DateTime", "DayOfYear");
      // Hour, Minute, Second and Millisecond start at 0, while Month and Year start at 1 like Day.
      Add(PropertyFlags.None, 0, "System", "DateTime", "Hour");
      Add(PropertyFlags.None, 0, "System", "DateTime", "Millisecond");
      Add(PropertyFlags.None, 0, "System", "DateTime", "Minute");
      Add(PropertyFlags.None, 1, "System", "DateTime", "Month");
      Add(PropertyFlags.None, 0, "System", "DateTime", "Second");
      Add(PropertyFlags.None, 0, "System", "DateTime", "Ticks");
      Add(PropertyFlags.None, 1, "System", "DateTime", "Year");

      // Namespace-only entries. The owner test passes a null class to IsSubclassOf, and any
      // property name matches.
      Add(PropertyFlags.IsCrossThreadDependent, "System.Threading");
      Add(PropertyFlags.IsCrossThreadDependent, "System.Threading.Tasks");
      Add(PropertyFlags.IsCrossThreadDependent, "System.Collections.Concurrent");
      // HasExited carries IsCrossThreadDependent itself, because System.Diagnostics has no
      // namespace-only entry.
      Add(PropertyFlags.IsNotTrivial | PropertyFlags.IsCrossThreadDependent, "System.Diagnostics", "Process", "HasExited");

      // Only the StartInfo property as a whole is the command target. FileName and Arguments
      // instead carry PropertyToObjectTaintRelation.
      Add(PropertyFlags.CommandInjectionTarget, "System.Diagnostics", "Process", "StartInfo");
      // WorkingDirectory is marked as a path target on its own, separately from the FileName and
      // Arguments entries.
      Add(PropertyFlags.PathTraversalTarget, "System.Diagnostics", "ProcessStartInfo", "WorkingDirectory");
      Add(PropertyFlags.PropertyToObjectTaintRelation, "System.Diagnostics", "ProcessStartInfo", "FileName");
      Add(PropertyFlags.PropertyToObjectTaintRelation, "System.Diagnostics", "ProcessStartInfo", "Arguments");

      // Each provider's command class gets its own CommandText entry with the same three flags.
      // DbCommand, the Odbc, OleDb, MySql, Npgsql and Oracle commands, and the
      // Microsoft.Data.SqlClient command follow.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "System.Data.SqlClient", "SqlCommand", "CommandText");
      // The SqlDataReader indexer is marked as a source, so values read from a query result are
      // treated as tainted input.
      Add(PropertyFlags.TaintedDataSource, "System.Data.SqlClient", "SqlDataReader", "this[]");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "System.Data.Common", "DbCommand", "CommandText");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "MySql.Data.MySqlClient", "MySqlCommand", "CommandText");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "Npgsql", "NpgsqlCommand", "CommandText");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "Oracle.ManagedDataAccess.Client", "OracleCommand", "CommandText");

      // The System.Web request members are sources. The cookie members that follow carry
      // ObjectDependentTaintedStatus instead of TaintedDataSource.
      Add(PropertyFlags.TaintedDataSource, "System.Web", "HttpRequest", "QueryString");
      Add(PropertyFlags.TaintedDataSource, "System.Web", "HttpRequest", "Form");
      Add(PropertyFlags.TaintedDataSource, "System.Web", "HttpRequest", "Params");
      Add(PropertyFlags.TaintedDataSource, "System.Web", "HttpRequest", "this[]");
      Add(PropertyFlags.TaintedDataSource, "System.Web", "HttpRequest", "InputStream");
      Add(PropertyFlags.TaintedDataSource, "System.Web", "HttpRequest", "Cookies");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Web", "HttpCookie", "Value");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Web", "HttpCookie", "Values");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Web", "HttpCookie", "this[]");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Web", "HttpCookieCollection", "this[]");
      Add(PropertyFlags.XSSInjectionTarget, "System.Web.UI.WebControls", "Literal", "Text");
      Add(PropertyFlags.TaintedDataSource, "System.Web.UI.WebControls", "TextBox", "Text");

      // The ASP.NET Core request members mirror the System.Web ones. ControllerBase.Request is
      // also marked as a source.
      Add(PropertyFlags.TaintedDataSource, "Microsoft.AspNetCore.Http", "HttpRequest", "Query");
      Add(PropertyFlags.TaintedDataSource, "Microsoft.AspNetCore.Http", "HttpRequest", "Body");
      Add(PropertyFlags.TaintedDataSource, "Microsoft.AspNetCore.Http", "HttpRequest", "Cookies");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "Microsoft.AspNetCore.Http", "IRequestCookieCollection", "this[]");
      Add(PropertyFlags.TaintedDataSource, "Microsoft.AspNetCore.Mvc", "ControllerBase", "Request");
      // The ActionResult members that carry response content are flagged ExposesSensitiveData, not
      // as injection targets.
      Add(PropertyFlags.ExposesSensitiveData, "Microsoft.AspNetCore.Mvc", "JsonResult", "Value");
      Add(PropertyFlags.ExposesSensitiveData, "Microsoft.AspNetCore.Mvc", "ObjectResult", "Value");
      Add(PropertyFlags.ExposesSensitiveData, "Microsoft.AspNetCore.Mvc", "ContentResult", "Content");

      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.Collections.Specialized", "NameValueCollection", "this[]");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "Microsoft.Data.SqlClient", "SqlCommand", "CommandText");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "System.Data.Odbc", "OdbcCommand", "CommandText");
      // Connection strings are flagged as ConfigurationAttackTarget, both on connections and on
      // the builders' ConnectionString and indexer.
      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.Odbc", "OdbcConnection", "ConnectionString");

      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.Common", "DbConnectionStringBuilder", "ConnectionString");
      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.Common", "DbConnectionStringBuilder", "this[]");

      Add(PropertyFlags.AllowReassignment | PropertyFlags.IsCrossThreadDependent | PropertyFlags.SqlInjectionTarget, "System.Data.OleDb", "OleDbCommand", "CommandText");
      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.OleDb", "OleDbConnection", "ConnectionString");
      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.OleDb", "OleDbConnectionStringBuilder", "this[]");

      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.SqlClient", "SqlConnection", "ConnectionString");
      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.SqlClient", "SqlConnectionStringBuilder", "this[]");
      Add(PropertyFlags.ConfigurationAttackTarget, "System.Data.SqlClient", "SqlConnectionStringBuilder", "ConnectionString");

      // TextBox.Text already has an entry above with TaintedDataSource alone. This entry adds
      // AllowReassignment, and both entries stay in the list.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.TaintedDataSource, "System.Web.UI.WebControls", "TextBox", "Text");
      // Input text across web forms, HTML controls, WinForms and WPF is both reassignable and a
      // tainted source.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.TaintedDataSource, "System.Web.UI.HtmlControls", "HtmlInputText", "Value");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.TaintedDataSource, "System.Windows.Forms", "TextBoxBase", "Text");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.TaintedDataSource, "System.Windows.Forms", "TextBoxBase", "SelectedText");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.TaintedDataSource, "System.Windows.Controls", "TextBox", "Text");
      Add(PropertyFlags.AllowReassignment | PropertyFlags.TaintedDataSource, "System.Windows.Controls", "TextBox", "SelectedText");

      // The ConnectionString read from configuration carries both object-dependent taint and the
      // configuration target flag.
      Add(PropertyFlags.ObjectDependentTaintedStatus | PropertyFlags.ConfigurationAttackTarget, "System.Configuration", "ConnectionStringSettings", "ConnectionString");

      Add(PropertyFlags.ObjectDependentTaintedStatus, "System", "UriBuilder", "Uri");
      // Query carries three flags at once: reassignable, object-dependent taint, and
      // property-to-object taint.
      Add(PropertyFlags.AllowReassignment | PropertyFlags.ObjectDependentTaintedStatus | PropertyFlags.PropertyToObjectTaintRelation, "System", "UriBuilder", "Query");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System", "Uri", "OriginalString");

      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.IO", "BinaryReader", "BaseStream");
      Add(PropertyFlags.ObjectDependentTaintedStatus, "System.IO", "StreamReader", "BaseStream");

      // SecurityProtocol is a static property, so the entry matches reads and writes made through
      // the type name.
      Add(PropertyFlags.WeakTLSTarget, "System.Net", "ServicePointManager", "SecurityProtocol");

      Add(PropertyFlags.LdapInjectionTaget, "System.DirectoryServices", "DirectorySearcher", "Filter");

      Add(PropertyFlags.LdapInjectionTaget, "System.DirectoryServices.Protocols", "SearchRequest", "Filter");

      // Timeout is flagged only for its use as a session expiry, with no bounds recorded.
      Add(PropertyFlags.UsedAsSessionExpirationTime, "System.Web.SessionState", "HttpSessionState", "Timeout");

      // Exception is named once, and these entries also match its subclasses.
      const string exceptionName = "Exception";
      Add(PropertyFlags.ReturnsPossibleSensitiveData, "System", exceptionName, "Message");
      Add(PropertyFlags.ReturnsPossibleSensitiveData, "System", exceptionName, "StackTrace");
      Add(PropertyFlags.ReturnsPossibleSensitiveData, "System", exceptionName, "Data");
    }
  }
}
