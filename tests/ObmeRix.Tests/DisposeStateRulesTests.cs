using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// The rules on the dispose state the data flow records, through the analysis unit behind the
    /// licence check.
    /// </summary>
    public class DisposeStateRulesTests
    {
        private static string[] Codes(string source, params Type[] rules) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(rules)).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// A stream used after its Dispose() gives V3178 once (its second use is not reported
        /// again); used before it, none.
        /// </summary>
        [Fact]
        public void AnObjectUsedAfterDisposeIsReported()
        {
            const string source = @"
using System.IO;
class C
{
    long M()
    {
        var stream = new MemoryStream();
        stream.Dispose();
        stream.WriteByte(1);
        return stream.Length;
    }
}";
            Assert.Equal(new[] { "V3178" }, Codes(source, typeof(V3178CSharpRule)));
            Assert.Empty(Codes(source.Replace("stream.Dispose();", "").Replace("return stream.Length;", "stream.Dispose(); return 0;"), typeof(V3178CSharpRule)));
        }

        /// <summary>
        /// A generic method called with its type argument on a disposed object gives V3178 too;
        /// called before the Dispose(), none.
        /// </summary>
        [Fact]
        public void AGenericMethodCalledAfterDisposeIsReported()
        {
            const string source = @"
class R : System.IDisposable
{
    public void Dispose() { }
    public T Get<T>() { return default(T); }
}
class C
{
    int M()
    {
        var r = new R();
        r.Dispose();
        return r.Get<int>();
    }
}";
            Assert.Equal(new[] { "V3178" }, Codes(source, typeof(V3178CSharpRule)));
            Assert.Empty(Codes(source.Replace("r.Dispose();", "").Replace("return r.Get<int>();", "var n = r.Get<int>(); r.Dispose(); return n;"), typeof(V3178CSharpRule)));
        }

        /// <summary>The Unity object of the V3188 cases: its bool conversion is its destroyed-or-null check.</summary>
        private const string UnityObject = @"
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        public static implicit operator bool(Object o) => o != null;
    }
    public class GameObject : Object { }
}
";

        /// <summary>
        /// A Unity object found false by its check (destroyed or null) and then used there gives
        /// V3188; used where the check found it alive, none.
        /// </summary>
        [Fact]
        public void AUnityObjectUsedWhereItMayBeDestroyedIsReported()
        {
            const string source = UnityObject + @"
class C
{
    string M(UnityEngine.GameObject target)
    {
        if (!target)
            return target.name;
        return """";
    }
}";
            Assert.Equal(new[] { "V3188" }, Codes(source, typeof(V3188CSharpRule)));
            Assert.Empty(Codes(source.Replace("if (!target)", "if (target)"), typeof(V3188CSharpRule)));
        }

        /// <summary>
        /// A Unity object used and passed to a method while alive, then passed again where its
        /// check found it destroyed, gives V3188 for the second call.
        /// </summary>
        [Fact]
        public void AUnityObjectPassedAgainWhereItMayBeDestroyedIsReported()
        {
            const string source = UnityObject + @"
class C
{
    string Name(UnityEngine.GameObject o) { return o.name; }
    string M(UnityEngine.GameObject target)
    {
        var first = target.name + Name(target);
        if (!target)
            return Name(target);
        return first;
    }
}";
            Assert.Equal(new[] { "V3188" }, Codes(source, typeof(V3188CSharpRule)));
        }
    }
}
