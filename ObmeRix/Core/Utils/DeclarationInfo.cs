/*
 * Plain holder for per-declaration analysis data: dependency symbols with their access chains, a
 * random-invocation flag, threading call sites, and where each dependency changes.
 */
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;

namespace BelraVex.ObmeRix.Core.Utils;

public class DeclarationInfo
{
    public Dictionary<ISymbol, List<SyntaxNodeUtils.AccessChain>> Dependencies { get; private set; } = new();
    public bool HasRandomMethodInvocation = false;
    public List<SyntaxReference> ThreadingInvocationsInsideDeclaration = new();
    public Dictionary<ISymbol, List<(SyntaxReference syntaxRef, List<SyntaxNodeUtils.AccessChain> modifiedDependencies, ValueChangeFlags potentialChange)>> ChangePositionsOfDependencies { get; private set; } = new();
}
