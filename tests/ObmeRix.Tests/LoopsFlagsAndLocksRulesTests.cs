using System;
using System.Linq;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Rules;
using Xunit;

namespace ObmeRix.Tests
{
    /// <summary>
    /// V3120, V3014, V3223, V3216 and the virtual-value rules V3171, V3180, V3182, each on a source made for it and
    /// its corrected form, through CSharpAnalysisUnit behind the licence check.
    /// </summary>
    public class LoopsFlagsAndLocksRulesTests
    {
        private static string[] Codes(string source, Type rule) =>
            RuleFamiliesTests.Analyze(source, new RulesContainer(new[] { rule })).Select(error => error.ErrorCode).ToArray();

        /// <summary>
        /// A loop on a private field nothing else writes never ends; written in another method, the
        /// field can change outside the loop, and it is not reported.
        /// </summary>
        [Fact]
        public void ALoopOnAFieldChangedNowhereIsReported()
        {
            const string source = @"
class C
{
    private bool _stop;
    void Run() { while (!_stop) { System.Threading.Thread.Sleep(1); } }
}";
            Assert.Equal(new[] { "V3120" }, Codes(source, typeof(V3120CSharpRule)));
            Assert.Empty(Codes(source.Replace("void Run()", "public void Stop() { _stop = true; } void Run()"), typeof(V3120CSharpRule)));
        }

        /// <summary>
        /// An inner loop stepping the counter of a loop further out than its own parent is
        /// reported; stepping its own counter, it is not.
        /// </summary>
        [Fact]
        public void ALoopSteppingTheCounterOfAnOuterLoopIsReported()
        {
            const string source = @"
class C
{
    int M(int[,,] a)
    {
        int s = 0;
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
                for (int k = 0; k < 3; j++)
                    s += a[i, j, k];
        return s;
    }
}";
            Assert.Equal(new[] { "V3014" }, Codes(source, typeof(V3014CSharpRule)));
            Assert.Empty(Codes(source.Replace("k < 3; j++", "k < 3; k++"), typeof(V3014CSharpRule)));
        }

        /// <summary>
        /// A field incremented under a lock and as x = x + 1 outside it is reported; a
        /// [ThreadStatic] field, of which each thread has its own, is not.
        /// </summary>
        [Fact]
        public void AFieldChangedBothUnderALockAndWithoutIsReported()
        {
            const string source = @"
class C
{
    private int _count;
    private readonly object _sync = new object();
    public void Add() { lock (_sync) { _count++; } }
    public void Reset() { _count = _count + 1; }
}";
            Assert.Equal(new[] { "V3223" }, Codes(source, typeof(V3223CSharpRule)));
            Assert.Empty(Codes(source.Replace("private int _count;", "[System.ThreadStatic] private static int _count;"), typeof(V3223CSharpRule)));
        }

        /// <summary>
        /// A Unity object field shown in the inspector checked with ?. is reported, as Unity's
        /// destroyed objects are not null; assigned in another method of the class, it is not.
        /// </summary>
        [Fact]
        public void AnInspectorFieldCheckedWithConditionalAccessIsReported()
        {
            const string source = @"
using UnityEngine;
namespace UnityEngine
{
    public class Object { }
    public class Component : Object { }
    public class MonoBehaviour : Component { }
    public class Transform : Component { public void Rotate() { } }
}
class Player : MonoBehaviour
{
    public Transform target;
    void Update() { target?.Rotate(); }
}";
            Assert.Equal(new[] { "V3216" }, Codes(source, typeof(V3216CSharpRule)));
            Assert.Empty(Codes(source.Replace("void Update()", "void Start() { target = new Transform(); } void Update()"), typeof(V3216CSharpRule)));
        }

        /// <summary>
        /// The same field only passed as a plain argument elsewhere is still reported; passed with
        /// ref, which may assign it, it is not.
        /// </summary>
        [Fact]
        public void AnInspectorFieldOnlyPassedAsAPlainArgumentIsReported()
        {
            const string source = @"
using UnityEngine;
namespace UnityEngine
{
    public class Object { }
    public class Component : Object { }
    public class MonoBehaviour : Component { }
    public class Transform : Component { public void Rotate() { } }
}
class Player : MonoBehaviour
{
    public Transform target;
    static void Use(Transform t) { }
    void Start() { Use(target); }
    void Update() { target?.Rotate(); }
}";
            Assert.Equal(new[] { "V3216" }, Codes(source, typeof(V3216CSharpRule)));
            Assert.Empty(Codes(source.Replace("(Transform t)", "(ref Transform t)").Replace("Use(target)", "Use(ref target)"), typeof(V3216CSharpRule)));
        }

        /// <summary>
        /// The virtual values the three rules read: a negative array size, HasFlag with a zero flag,
        /// and disjoint flags intersected are each reported; their corrected forms are not.
        /// </summary>
        [Fact]
        public void NegativeSizesAndZeroFlagsAreReported()
        {
            const string source = @"
using System.IO;
class C
{
    int[] A() { int n = -5; return new int[n]; }
    bool F(FileAccess access) { return access.HasFlag((FileAccess)0); }
    FileAccess G() { return FileAccess.Read & FileAccess.Write; }
}";
            Assert.Equal(new[] { "V3171" }, Codes(source, typeof(V3171CSharpRule)));
            Assert.Empty(Codes(source.Replace("-5", "5"), typeof(V3171CSharpRule)));
            Assert.Equal(new[] { "V3180" }, Codes(source, typeof(V3180CSharpRule)));
            Assert.Empty(Codes(source.Replace("(FileAccess)0", "FileAccess.Read"), typeof(V3180CSharpRule)));
            Assert.Equal(new[] { "V3182" }, Codes(source, typeof(V3182CSharpRule)));
            Assert.Empty(Codes(source.Replace("FileAccess.Read & FileAccess.Write", "FileAccess.ReadWrite & FileAccess.Write"), typeof(V3182CSharpRule)));
        }
    }
}
