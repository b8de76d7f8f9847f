using System.Collections.Generic;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// The annotations of library constructors the analyzer knows: what each expects of its
    /// arguments. Filled once, in insertion order.
    /// </summary>
    internal static class CSharpObjectCreationAnnotationList
    {
        public static List<CSharpObjectCreationAnnotation> ObjectCreations { get; } = new List<CSharpObjectCreationAnnotation>
        {
            // A command does not dispose the connection it is given.
            new CSharpObjectCreationAnnotation(ObjectCreationFlags.None, "System.Data.SqlClient", "SqlCommand",
                new CSharpMethodArgumentAnnotation(ArgFlags.SqlInjectionTarget, null, null, -1),
                new CSharpMethodArgumentAnnotation(ArgFlags.PossibleResourceLeak, null, null, -1)),
            new CSharpObjectCreationAnnotation(ObjectCreationFlags.None, "System.IO", "StreamReader",
                new CSharpMethodArgumentAnnotation(ArgFlags.FilePath, null, null, -1), IgnoreNext()),
            new CSharpObjectCreationAnnotation(ObjectCreationFlags.None, "System.IO", "FileStream",
                new CSharpMethodArgumentAnnotation(ArgFlags.FilePath, null, null, -1), IgnoreNext()),
        };

        private static CSharpMethodArgumentAnnotation IgnoreNext() =>
            new CSharpMethodArgumentAnnotation(ArgFlags.IgnoreNext, null, null, -1);
    }
}
