/*
 * Holds the GUID strings that Guid attributes and other code refer to by name, along with the
 * System.Guid values parsed from some of them. Attributes need compile-time constants, so the
 * strings are consts, while the parsed values are static readonly fields.
 */
namespace BelraVex.ObmeRix
{
  internal static class GuidList
  {
    public const string guidEVBENORStudioPkgString = "0fae5799-cec7-406e-bf47-b505e6fd695d";
    public const string guidOnLoadUIContextString = "ede02736-910a-4841-a042-0d1187e200b6";
    public const string guidEVBENORStudioCmdSetString = "ced89686-dba6-4df5-abdd-4d333c69040a";
    public const string guidPageRegistrationString = "8135e83a-75f7-48cc-a6cf-4dce02faa9e6";
    public const string guidPageExcludeFromAnalysisString = "f14adc2f-692c-4d47-81b1-4942f1861484";
    public const string guidPageDontCheckFiles = "b462e735-d66f-4ab0-9be6-68f066a7a3e7";
    public const string guidPageMessageSuppressionString = "3ef67034-f4b4-4cd5-ac1e-20ae4df4523d";
    public const string guidPageCommonString = "00ec0c87-b36c-479b-8479-7d570ccae645";
    public const string guidPageDetectableErrorsString = "a314244c-5b4a-41c4-b306-12bc15ead568";
    public const string guidPageDetectableErrorsCsString = "b2c79415-bbf4-49c6-8032-cc6e7b17dfac";
    public const string guidPageAdvancedString = "dc155c46-f46b-4e4c-93fa-0974f8fb8680";
    /// <summary>
    /// These two strings keep braces, unlike the others; the System.Guid constructor accepts both
    /// forms.
    /// </summary>
    public const string guidOutputWindowFrame = "{34e76e81-ee4a-11d0-ae2e-00a0c90fffc3}";
    public const string guidReportWindowFrame = "{cf2ddc32-8cad-11d2-9302-005345000000}";

    /// <summary>
    /// Each value is parsed once, when the class is initialized.
    /// </summary>
    public static readonly System.Guid guidEVBENORStudioCmdSet = new System.Guid(guidEVBENORStudioCmdSetString);
    public static readonly System.Guid guidEVBENORStudioPkg = new System.Guid(guidEVBENORStudioPkgString);
    public static readonly System.Guid guidOnLoadUIContext = new System.Guid(guidOnLoadUIContextString);

    /// <summary>
    /// The names the ObmeRix package reads: its own Guid attribute and the command set above.
    /// </summary>
    public const string guidObmeRixPkgString = "638d6007-3e50-4e32-a6a9-c80f92211f88";
    /// <summary>
    /// This value is parsed from the package GUID string just above it.
    /// </summary>
    public static readonly System.Guid guidObmeRixPkg = new System.Guid(guidObmeRixPkgString);
    /// <summary>
    /// This is the same Guid value as guidEVBENORStudioCmdSet, so both names refer to one command
    /// set.
    /// </summary>
    public static readonly System.Guid guidObmeRixCmdSet = guidEVBENORStudioCmdSet;
  }
}
