using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// The rules as the command line runs them behind the licence check: every rule class of the
    /// library in one RulesContainer (as the project parser builds it), a CSharpAnalysisUnit per
    /// source file, executed.
    /// </summary>
    public class RulesTests
    {
        private static readonly Lazy<RulesContainer> AllRules = new Lazy<RulesContainer>(() =>
        {
            Type[] types;
            try { types = typeof(IRule).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            // Under Mono the few types that stand on WPF cannot be loaded; no rule is among them.
            return new RulesContainer(types.Where(t =>
            {
                try { return t.IsClass && typeof(IRule).IsAssignableFrom(t); }
                catch (TypeLoadException) { return false; }
            }).ToList(), false, true);
        });

        private static List<ErrorInfo> Analyze(string source) => RuleFamiliesTests.Analyze(source, AllRules.Value);

        private static string[] Codes(string source) => Analyze(source).Select(error => error.ErrorCode).Distinct().ToArray();

        private const string Clean = @"
enum Color { Red, Green, Blue }

class C
{
    int M(int a, int b, Color color)
    {
        int x = a;
        if (a == b)
            x = b + 1;
        switch (color)
        {
            case Color.Red: x++; break;
            case Color.Green: x--; break;
            case Color.Blue: x = 0; break;
        }
        return x;
    }
}";

        [Fact]
        public void EveryRuleRunsOnACleanSourceAndReportsNothing()
        {
            Assert.Empty(Analyze(Clean));
        }

        [Fact]
        public void IdenticalOperandsAreReported()
        {
            Assert.Contains("V3001", Codes(Clean.Replace("a == b", "a == a")));
        }

        [Fact]
        public void AMessageNamesWhatTheRuleFound()
        {
            var errors = Analyze(@"
class D
{
    int f;
    D(int used, int count) { f = used; }
    bool M(int a) { return a == 1 && a != 2; }
}");
            Assert.Contains(errors, error => error.ErrorCode == "V3117" && error.Message.Contains("'count'"));
            var v3023 = Assert.Single(errors, error => error.ErrorCode == "V3023");
            Assert.Contains("a == 1 && a != 2", v3023.Message);
            Assert.DoesNotContain("&amp;", v3023.Message);
        }

        [Fact]
        public void AnAssignmentOverwrittenBeforeUseIsReported()
        {
            Assert.Contains("V3008", Codes(Clean.Replace("int x = a;", "int x; x = a; x = b;")));
        }

        [Fact]
        public void ASwitchOverAnEnumMissingACaseIsReported()
        {
            Assert.Contains("V3002", Codes(Clean.Replace("case Color.Blue: x = 0; break;", "")));
        }

        private const string Iteration = @"
using System.Collections.Generic;
using System.Linq;

class C
{
    int M(List<int> items, List<int> other, List<object> objects)
    {
        foreach (var item in items)
            if (item > 0)
                other.Remove(item);
        return objects.OfType<string>().Count();
    }
}";

        /// <summary>
        /// A collection changed by a call on it while a foreach walks it; a collection filtered by
        /// a type its items can never have.
        /// </summary>
        [Fact]
        public void CollectionsMisusedWhileIteratedOrFilteredAreReported()
        {
            Assert.Empty(Analyze(Iteration));
            Assert.Contains("V3221", Codes(Iteration.Replace("other.Remove(item)", "items.Remove(item)")));
            Assert.Contains("V3194", Codes(Iteration.Replace("objects.OfType<string>()", "items.OfType<string>()")));
        }

        /// <summary>
        /// The body of an if set apart from its condition by blank lines reads as unrelated to it.
        /// </summary>
        [Fact]
        public void AnIfBodySetApartFromItsConditionIsReported()
        {
            Assert.Contains("V3183", Codes(Clean.Replace("if (a == b)", "if (a == b)\n\n")));
        }
    }
}
