namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// The annotations of library methods the analyzer knows: what a call of each does (returns
    /// the same value again, changes no state, never returns, synchronizes threads, disposes)
    /// and what it expects of its arguments.
    /// </summary>
    internal static partial class CSharpMethodAnnotationList
    {
        private static void Initialize()
        {
            // Pure functions of their arguments.
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn, "System", "Math", "Abs");
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn, "System", "Math", "Max");
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn, "System", "Math", "Min");
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn, "System", "String", "IsNullOrEmpty");
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn, "System", "String", "IsNullOrWhiteSpace");
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn, "System", "String", "Concat");
            Add(MethodFlags.IsReentrant | MethodFlags.UseReturn | MethodFlags.IsFormat, "System", "String", "Format",
                AddArg(ArgFlags.Format), AddArg(ArgFlags.Params));

            // Calls after which the code does not go on.
            Add(MethodFlags.ControlNotReturned | MethodFlags.IsHaltMethod, "System", "Environment", "Exit");
            Add(MethodFlags.ControlNotReturned | MethodFlags.IsHaltMethod, "System", "Environment", "FailFast");

            // Thread synchronization: what other threads change becomes visible.
            Add(MethodFlags.ThreadSync, "System.Threading", "Monitor", "Enter");
            Add(MethodFlags.ThreadSync, "System.Threading", "Monitor", "Exit");
            Add(MethodFlags.ThreadSync, "System.Threading", "Thread", "Sleep");

            Add(MethodFlags.Disposing, "System", "IDisposable", "Dispose");

            Add(MethodFlags.IsAssertTrue, "System.Diagnostics", "Debug", "Assert", AddArg(ArgFlags.AssertCondition), IgnoreNextArgs());

            // File paths.
            Add(MethodFlags.None, "System.IO", "File", "ReadAllText", AddArg(ArgFlags.FilePath));
            Add(MethodFlags.None, "System.IO", "File", "ReadAllLines", AddArg(ArgFlags.FilePath));

            // Calls that give the default value (null for a reference) when nothing matches.
            Add(AddReturn(ReturnFlags.CanReturnDefaultNullValue), MethodFlags.UseReturn, "System.Linq", "Enumerable", "FirstOrDefault");
            Add(AddReturn(ReturnFlags.CanReturnDefaultNullValue), MethodFlags.UseReturn, "System.Linq", "Enumerable", "LastOrDefault");
            Add(AddReturn(ReturnFlags.CanReturnDefaultNullValue), MethodFlags.UseReturn, "System.Linq", "Enumerable", "SingleOrDefault");

            // Calls that add data to a collection, and calls that copy what it holds at that moment.
            Add(MethodFlags.AddsDataToCaller | MethodFlags.ArgIndifferent, "System.Collections.Generic", "List", "Add");
            Add(MethodFlags.AddsDataToCaller | MethodFlags.ArgIndifferent, "System.Text", "StringBuilder", "Append");
            Add(MethodFlags.AddsDataToCaller | MethodFlags.ArgIndifferent, "System.Text", "StringBuilder", "AppendLine");
            Add(MethodFlags.CreatesInternalDataSnapshot | MethodFlags.UseReturn, "System.Collections.Generic", "List", "ToArray");
            Add(MethodFlags.CreatesInternalDataSnapshot | MethodFlags.UseReturn, "System.Text", "StringBuilder", "ToString");
            Add(MethodFlags.UseReturn, "System", "String", "Join", AddArg(ArgFlags.Skip), AddArg(ArgFlags.TargetObjectForSnapshot));

            // Calls that throw when the sequence they are called on is empty.
            Add(MethodFlags.EmptyCollectionException | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "First");
            Add(MethodFlags.EmptyCollectionException | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "Last");
            Add(MethodFlags.EmptyCollectionException | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "Single");

            // Calls that go over the sequence later, when their result is enumerated, or at once.
            Add(MethodFlags.DefferedCollectionProcessing | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "Where");
            Add(MethodFlags.DefferedCollectionProcessing | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "Select");
            Add(MethodFlags.ImmediateCollectionProcessing | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "ToList");
            Add(MethodFlags.ImmediateCollectionProcessing | MethodFlags.ArgIndifferent, "System.Linq", "Enumerable", "Any");

            // An index (or a section from it) of the list the call is made on.
            Add(MethodFlags.None, "System.Collections.Generic", "List", "RemoveAt", AddArg(ArgFlags.ShouldBeLessThanCollectionCount));
            Add(MethodFlags.None, "System.Collections.Generic", "List", "Insert", AddArg(ArgFlags.ShouldBeLessThanOrEqualCollectionCount), AddArg(ArgFlags.Skip));
            Add(MethodFlags.FormForwardSection, "System.Collections.Generic", "List", "GetRange",
                AddArg(ArgFlags.ShouldBeLessThanOrEqualCollectionCount), AddArg(ArgFlags.WorkingSectionSize));
            Add(MethodFlags.FormForwardSection, "System.Collections.Generic", "List", "RemoveRange",
                AddArg(ArgFlags.ShouldBeLessThanOrEqualCollectionCount), AddArg(ArgFlags.WorkingSectionSize));
        }
    }
}
