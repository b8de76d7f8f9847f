using System;
using System.IO;
using System.Linq;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The dispose-function rules (on the disposable members of a class) and the rules on
    /// frequently executed code, through the analysis unit behind the licence check.
    /// </summary>
    public class DisposeAndFrequentCodeRulesTests
    {
        private static string[] Codes(string source, params Type[] rules) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(rules)).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// A class holding a stream it creates: not disposable gives V3072, disposable without
        /// releasing the stream gives V3073, a lone Dispose() gives V3074; each corrected form gives none.
        /// </summary>
        [Fact]
        public void DisposableMembersLeftUnreleasedAreReported()
        {
            const string holder = @"
using System.IO;
class Holder
{
    private MemoryStream stream = new MemoryStream();
    public void Close() { }
}";
            var rules = new[] { typeof(V3072CSharpRule), typeof(V3073CSharpRule), typeof(V3074CSharpRule) };
            Assert.Equal(new[] { "V3072" }, Codes(holder, rules));
            Assert.Empty(Codes(holder.Replace("public void Close() { }", "public void Close() { stream.Dispose(); }"), rules));

            var disposable = holder.Replace("class Holder", "class Holder : System.IDisposable")
                .Replace("public void Close() { }", "public void Dispose() { }");
            Assert.Equal(new[] { "V3073" }, Codes(disposable, rules));
            Assert.Empty(Codes(disposable.Replace("Dispose() { }", "Dispose() { stream?.Dispose(); }"), rules));

            var lone = holder.Replace("public void Close() { }", "public void Dispose() { stream.Dispose(); }");
            Assert.Equal(new[] { "V3074" }, Codes(lone, rules));
        }

        /// <summary>
        /// Update runs every frame: a string grown in a method it calls in a loop is found in the
        /// callee's body and gives V4002; grown in a StringBuilder, it gives none.
        /// </summary>
        [Fact]
        public void StringConcatenationInACalleeOfUpdateIsReported()
        {
            const string source = @"
namespace UnityEngine { public class MonoBehaviour { } }
class Player : UnityEngine.MonoBehaviour
{
    private string text = """";
    private System.Text.StringBuilder builder = new System.Text.StringBuilder();
    void Update()
    {
        for (int i = 0; i < 10; i++)
            Append();
    }
    void Append() { text += ""x""; }
}";
            Assert.Equal(new[] { "V4002" }, Codes(source, typeof(V4002CSharpRule)));
            Assert.Empty(Codes(source.Replace("text += \"x\";", "builder.Append(\"x\");"), typeof(V4002CSharpRule)));
        }

        /// <summary>
        /// A method that touches the Unity API, called between a switch to a background thread
        /// and the switch back, gives V3214 (its events found in the callee and put along the
        /// flow); called after the switch back, it gives none.
        /// </summary>
        [Fact]
        public void UnityApiUsedFromABackgroundThreadIsReported()
        {
            const string source = @"
using System.Threading.Tasks;
using UnityEngine;
namespace UnityEngine
{
    public class Transform { public void Translate(float x, float y, float z) { } }
    public class MonoBehaviour { public Transform transform => null; }
    public class Awaitable { public static Task BackgroundThreadAsync() => null; public static Task MainThreadAsync() => null; }
}
class Mover : MonoBehaviour
{
    async Task Move()
    {
        await Awaitable.BackgroundThreadAsync();
        Step();
        await Awaitable.MainThreadAsync();
    }
    void Step() { transform.Translate(0, 0, 1); }
}";
            Assert.Equal(new[] { "V3214" }, Codes(source, typeof(V3214CSharpRule)));
            Assert.Empty(Codes(source.Replace(@"        Step();
        await Awaitable.MainThreadAsync();", @"        await Awaitable.MainThreadAsync();
        Step();"), typeof(V3214CSharpRule)));
        }

        /// <summary>
        /// In Update, a string grown in nested loops on a path that runs every frame gives V4002: in the
        /// else of a key press check, after an always-false check that returns, and in the else of an
        /// always-false check.
        /// </summary>
        [Fact]
        public void ConcatenationOnAPathRunEveryFrameIsReported()
        {
            const string source = @"
namespace UnityEngine
{
    public class MonoBehaviour { }
    public enum KeyCode { Space }
    public static class Input { public static bool GetKeyDown(KeyCode key) => false; }
}
class Player : UnityEngine.MonoBehaviour
{
    private string text = """";
    void Update()
    {
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Space)) { }
        else
        {
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    text += ""x"";
        }
    }
}";
            Assert.Equal(new[] { "V4002" }, Codes(source, typeof(V4002CSharpRule)));
            const string afterFalseCheck = @"
namespace UnityEngine { public class MonoBehaviour { } }
class Player : UnityEngine.MonoBehaviour
{
    private string text = """";
    void Update()
    {
        bool off = false;
        if (off) return;
        for (int i = 0; i < 10; i++)
            text += ""x"";
    }
}";
            Assert.Equal(new[] { "V4002" }, Codes(afterFalseCheck, typeof(V4002CSharpRule)));
            Assert.Equal(new[] { "V4002" }, Codes(afterFalseCheck.Replace("if (off) return;", "if (off) { } else {").Replace("\"x\";", "\"x\"; }"), typeof(V4002CSharpRule)));
        }

        /// <summary>
        /// Update reading an array property 260 times in a loop (more events than a byte counts): the
        /// analysis ends, with V4004 three times (the rule's limit in one method).
        /// </summary>
        [Fact]
        public void ManyArrayAccessesInUpdateEndInWarnings()
        {
            string source = @"
namespace UnityEngine
{
    public class MonoBehaviour { }
    public static class Input { public static int[] touches => null; }
}
class Player : UnityEngine.MonoBehaviour
{
    int n;
    void Update()
    {
        for (int i = 0; i < 10; i++)
        {
" + string.Concat(Enumerable.Repeat("            n += UnityEngine.Input.touches.Length;\n", 260)) + @"        }
    }
}";
            var analysis = System.Threading.Tasks.Task.Run(() => Codes(source, typeof(V4004CSharpRule)));
            Assert.True(analysis.Wait(TimeSpan.FromMinutes(1)), "the analysis did not end");
            Assert.Equal(new[] { "V4004", "V4004", "V4004" }, analysis.Result);
        }

        /// <summary>
        /// Camera.main read in a loop of Update, which runs every frame, gives V4005, a rule of the
        /// optimization group: a rules config turning that group off (//-V::OP) leaves none.
        /// </summary>
        [Fact]
        public void AHeavyMemberReadInUpdateIsReportedInTheOptimizationGroup()
        {
            const string source = @"
namespace UnityEngine
{
    public class MonoBehaviour { }
    public class Camera { public static Camera main => null; public float depth; }
}
class Player : UnityEngine.MonoBehaviour
{
    float depth;
    void Update()
    {
        for (int i = 0; i < 10; i++)
            depth += UnityEngine.Camera.main.depth;
    }
}";
            var dir = Path.Combine(Path.GetTempPath(), "NoOptimizationGroup" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var config = Path.Combine(dir, "App.evbenorconfig");
                File.WriteAllText(config, "//-V::OP\n");
                var options = new AnalyzerOptionsFactory().Get(null, null, Path.Combine(dir, "App.csproj"), false, false, new ApplicationSettings(),
                    null, null, false, false, false, analyzerArguments: new AnalyzerArguments { EVBENORRulesConfigPath = config });

                Assert.Equal(new[] { "V4005" }, Codes(source, typeof(V4005CSharpRule)));
                Assert.Empty(RuleFamiliesTests.Analyze(source, new RulesContainer(new[] { typeof(V4005CSharpRule) }), options: options));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
