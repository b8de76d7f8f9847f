using System;
using System.Linq;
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
    }
}
