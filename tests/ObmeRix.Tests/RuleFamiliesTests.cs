using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.CommonTypes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The rule families of the library's rules, behind the licence check: a source is analysed by a
    /// CSharpAnalysisUnit (as the command line joins it once the licence is checked) with the
    /// rules of the family in its container.
    /// </summary>
    public class RuleFamiliesTests
    {
        private static readonly string FrameworkDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);

        private static List<ErrorInfo> Analyze(string source, params Type[] rules) => Analyze(source, new RulesContainer(rules));

        internal static List<ErrorInfo> Analyze(string source, RulesContainer rules, ApplicationSettings settings = null, AnalyzerOptions options = null)
        {
            // The caches and the unit read the document's file from disk.
            var path = Path.Combine(Path.GetTempPath(), "RuleFamilySample" + Guid.NewGuid().ToString("N") + ".cs");
            File.WriteAllText(path, source);
            try
            {
                var project = new AdhocWorkspace().AddProject("Sample", LanguageNames.CSharp)
                    .WithCompilationOptions(new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary))
                    .WithMetadataReferences(new[] { "mscorlib.dll", "System.dll", "System.Core.dll", "System.Xml.dll", "System.Data.dll", "System.Web.dll" }
                        .Select(name => MetadataReference.CreateFromFile(Path.Combine(FrameworkDirectory, name))));
                var document = project.AddDocument("Sample.cs", SourceText.From(source), filePath: path);
                var compilation = document.Project.GetCompilationAsync().Result;
                var caches = new SemanticModelCachesContainer(compilation, new[] { document }, CancellationToken.None);
                var unit = new CSharpAnalysisUnit(options ?? new AnalyzerOptions(), new DotNetProjectBox(document.Project, null, null, null),
                    compilation, document, settings ?? new ApplicationSettings(), caches, rules, new LicenseInfo());
                unit.Execute(CancellationToken.None, false);
                Assert.True(unit.Successed);
                return unit.AnalysisResults.ListErrorInfo;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string[] Codes(string source, Type rule) =>
            Analyze(source, rule).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// FirstOrDefault is annotated as a call that may give the default null: its result
        /// dereferenced is reported once; checked against null first, it is not.
        /// </summary>
        [Fact]
        public void ADefaultNullValueDereferencedIsReported()
        {
            const string notChecked = @"
using System.Collections.Generic;
using System.Linq;
class C
{
    int M(List<string> list)
    {
        var s = list.FirstOrDefault();
        return s.Length;
    }
}";
            Assert.Equal(new[] { "V3146" }, Codes(notChecked, typeof(V3146CSharpRule)));
            Assert.Empty(Codes(notChecked.Replace("return s.Length;", "if (s == null) return 0; return s.Length;"), typeof(V3146CSharpRule)));
        }

        private const string Serializable = @"
using System;
using System.Runtime.Serialization;
[Serializable]
sealed class C : ISerializable
{
    int a;
    int b;
    C(SerializationInfo info, StreamingContext context) { a = info.GetInt32(""a""); b = info.GetInt32(""b""); }
    public void GetObjectData(SerializationInfo info, StreamingContext context) { info.AddValue(""a"", a); }
}";

        /// <summary>
        /// The members GetObjectData reads are followed back to the fields: a field it leaves out
        /// is named in the report; with every field written, also through an expression-bodied
        /// property, nothing is reported.
        /// </summary>
        [Fact]
        public void AFieldLeftOutOfGetObjectDataIsReported()
        {
            var errors = Analyze(Serializable, typeof(V3099CSharpRule));
            Assert.Equal("V3099", Assert.Single(errors).ErrorCode);
            Assert.EndsWith(": b.", errors[0].Message);
            Assert.Empty(Analyze(Serializable.Replace(@"info.AddValue(""a"", a); }", @"info.AddValue(""a"", a); info.AddValue(""b"", b); }"),
                typeof(V3099CSharpRule)));
            Assert.Empty(Analyze(Serializable.Replace("int b;", "int b;\n    int B => b;")
                .Replace(@"info.AddValue(""a"", a); }", @"info.AddValue(""a"", a); info.AddValue(""b"", B); }"), typeof(V3099CSharpRule)));
        }

        /// <summary>
        /// A copied line that keeps X on its left while its right side moved on to Y is reported;
        /// with Y on both sides, it is not.
        /// </summary>
        [Fact]
        public void ACopiedAssignmentKeepingThePairedNameIsReported()
        {
            const string source = @"
class P { public int X; public int Y; }
class C
{
    void M(P a, P b)
    {
        a.X = b.X;
        a.X = b.Y;
    }
}";
            Assert.Equal(new[] { "V3056" }, Codes(source, typeof(V3056CSharpRule)));
            Assert.Empty(Codes(source.Replace("a.X = b.Y;", "a.Y = b.Y;"), typeof(V3056CSharpRule)));
        }

        /// <summary>
        /// The fields a setter writes are those its value reaches: a setter writing another field
        /// than the getter reads is reported; writing the same one, it is not.
        /// </summary>
        [Fact]
        public void ASetterWritingAnotherFieldThanTheGetterReadsIsReported()
        {
            const string source = @"
class C
{
    int _a;
    int _b;
    public int P { get { return _a; } set { _b = value; } }
}";
            Assert.Equal(new[] { "V3140" }, Codes(source, typeof(V3140CSharpRule)));
            Assert.Empty(Codes(source.Replace("_b = value;", "_a = value;"), typeof(V3140CSharpRule)));
        }

        /// <summary>
        /// Double-checked locking on a field that is not volatile is reported; volatile, it is not.
        /// </summary>
        [Fact]
        public void DoubleCheckedLockingWithoutVolatileIsReported()
        {
            const string source = @"
class C
{
    static C _instance;
    static readonly object _lock = new object();
    public static C Instance
    {
        get
        {
            if (_instance == null)
                lock (_lock)
                    if (_instance == null)
                        _instance = new C();
            return _instance;
        }
    }
}";
            Assert.Equal(new[] { "V3054" }, Codes(source, typeof(V3054CSharpRule)));
            Assert.Empty(Codes(source.Replace("static C _instance;", "static volatile C _instance;"), typeof(V3054CSharpRule)));
        }

        /// <summary>
        /// Byte operands are promoted to int before they are added, so `a + b &lt; a` never holds;
        /// on int operands the check is a real one.
        /// </summary>
        [Fact]
        public void AnOverflowCheckOnPromotedOperandsIsReported()
        {
            const string source = "class C { bool M(byte a, byte b) { return a + b < a; } }";
            Assert.Equal(new[] { "V3204" }, Codes(source, typeof(V3204CSharpRule)));
            Assert.Empty(Codes(source.Replace("byte", "int"), typeof(V3204CSharpRule)));
        }

        /// <summary>
        /// A list that a process's output handler fills (List.Add is annotated as adding to its
        /// caller) is copied (ToArray, a snapshot) while the handler may still run: after a wait
        /// with a timeout it is reported; after a wait without one, the handlers have finished.
        /// </summary>
        [Fact]
        public void OutputCollectedByAHandlerReadBeforeItEndsIsReported()
        {
            const string source = @"
using System.Collections.Generic;
using System.Diagnostics;
class C
{
    string[] M()
    {
        var output = new List<string>();
        var process = new Process();
        process.OutputDataReceived += (s, e) => output.Add(e.Data);
        process.Start();
        process.BeginOutputReadLine();
        process.WaitForExit(1000);
        return output.ToArray();
    }
}";
            Assert.Equal(new[] { "V3193" }, Codes(source, typeof(V3193CSharpRule)));
            Assert.Empty(Codes(source.Replace("process.WaitForExit(1000);", "process.WaitForExit();"), typeof(V3193CSharpRule)));
        }
    }
}
