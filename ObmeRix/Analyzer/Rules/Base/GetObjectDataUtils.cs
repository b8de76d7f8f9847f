/*
 * Supports analysis of ISerializable.GetObjectData implementations with the Roslyn syntax and
 * semantic models. A method counts as GetObjectData by its name and its two parameter types. A
 * type's fields, properties and methods are gathered together with non-private members inherited
 * from bases, stopping at an ISerializable base or object, and base members that match a current
 * member are dropped. The code then follows AddValue calls on the SerializationInfo parameter, and
 * the return expressions of methods and properties, back to the member declarations they use. The
 * recursive walks share no state and add their results to lists passed by reference.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Runtime.CompilerServices;

namespace BelraVex.ObmeRix.Analyzer.Rules.Base
{
  /// <summary>
  /// Helpful methods, when working with <see cref="GetObjectData(SerializationInfo, StreamingContext)"/>
  /// </summary>
  public static class GetObjectDataUtils
  {
    /// <summary>
    /// <see cref="ISerializable.GetObjectData(SerializationInfo, StreamingContext)"/> method name
    /// </summary>
    public const string ImplicitGetObjectDataName = "GetObjectData";

    /// <summary>
    /// <see cref="ISerializable.GetObjectData(SerializationInfo, StreamingContext)"/> method with explicit interface implementation name
    /// </summary>
    static public readonly string ExplicitGetObjectDataName = $"{typeof(ISerializable)}.GetObjectData";

    /// <summary>
    /// Determines is a <paramref name="node"/> is a <see cref="GetObjectData(SerializationInfo, StreamingContext)"/> method
    /// </summary>
    /// <param name="model"></param>
    /// <param name="node"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="ArgumentOutOfRangeException"/>
    public static bool IsGetObjectDataMethod(SemanticModelAdapter model, MethodDeclarationSyntax node)
    {
      // The cheap name check runs before any semantic lookup. An explicit implementation's
      // identifier is also just GetObjectData, because its interface prefix is held separately in
      // the syntax.
      if (!node.Identifier.ValueText.Equals(ImplicitGetObjectDataName))
      {
        return false;
      }

      // Each parameter is resolved to the full name of its type, in declaration order.
      var paramTypeInfo = node.ParameterList.Parameters.Select(param => model.GetTypeSymbol(param).FullName()).ToList();

      // Parameter order is not checked, so (StreamingContext c, SerializationInfo i) is accepted.
      // With a count of two, both Contains checks passing means each type appears once.
      return paramTypeInfo.Count == 2 &&
             paramTypeInfo.Contains(SerializationUtils.StreamingContextName) &&
             paramTypeInfo.Contains(SerializationUtils.SerializationInfoName);
    }

    /// <summary>
    /// Determines does a body of given <paramref name="node"/> of it's only statement is <see cref="ThrowStatementSyntax"/>
    /// </summary>
    /// <param name="node"></param>
    public static bool IsOnlyThrowStatementAtBody(this MethodDeclarationSyntax node)
    {
      // An expression-bodied method has a null Body, so `=> throw ...` returns false here.
      if (node.Body == null)
      {
        return false;
      }
      else if (node.Body.Statements.Count == 1)
      {
        // The method qualifies only if it has exactly one statement and that statement is a throw.
        return node.Body.Statements[0].IsKind(SyntaxKind.ThrowStatement);
      }
      return false;
    }

    /// <summary>
    /// Gets all member symbols from given type (included members from it's base types).
    /// Only <see cref="IFieldSymbol"/>, <see cref="IPropertySymbol"/> and <see cref="IMethodSymbol"/>
    /// are considered in the analysis. Members from base type with the same signature as members of current type are excluded
    /// </summary>
    /// <param name="model"></param>
    /// <param name="typeMembers">Members of current type</param>
    /// <param name="typeSmb"><see cref="ITypeSymbol"/>, which members are analyzed</param>
    /// <returns>All member symbols</returns>
    public static List<ISymbol> GetAllMembers(SemanticModelAdapter model, List<ISymbol> typeMembers, ITypeSymbol typeSmb)
    {
      var filteredMembers = typeMembers.Where(IsInterestedMember);
      var baseMembers = new List<ISymbol>();
      // The walk starts at the base type, because the type's own members come in through
      // typeMembers.
      GetBaseNonSerializableTypeMembers(typeSmb.BaseType, ref baseMembers);

      return GetAllMembersExceptOverriden(model, filteredMembers, baseMembers);
    }

    private static void GetBaseNonSerializableTypeMembers(ITypeSymbol typeSmb, ref List<ISymbol> members)
    {
      // The recursion ends past the top of the hierarchy, at a base that SerializationUtils
      // reports as implementing ISerializable, or at System.Object. No members from that base or
      // any type above it are collected.
      if (typeSmb == null ||
          SerializationUtils.IsImplementInterface(typeSmb, SerializationMembersUtils.ISerializableName, true) ||
          typeSmb.FullName().Equals(SerializationMembersUtils.ObjectName))
      {
        return;
      }

      // Private base members are skipped, while protected, internal and public fields, properties
      // and methods are kept.
      members.AddRange(typeSmb.GetMembers().Where(mem => mem.DeclaredAccessibility != Accessibility.Private && IsInterestedMember(mem)));
      // The recursion moves up one level and adds to the same list.
      GetBaseNonSerializableTypeMembers(typeSmb.BaseType, ref members);
    }

    private static List<ISymbol> GetAllMembersExceptOverriden(
      SemanticModelAdapter model, IEnumerable<ISymbol> currentMembers, IEnumerable<ISymbol> baseMembers)
    {
      // The list starts with every current member followed by every base member, and matching base
      // entries are then removed.
      var membersIntersection = currentMembers.Concat(baseMembers).ToList();

      foreach (var cur in currentMembers)
      {
        foreach (var bas in baseMembers)
        {
          if (AreEqualSignatures(cur, bas))
          {
            // Current members are never removed. A base member is dropped when any current member
            // matches it, and Remove takes out only its first occurrence.
            membersIntersection.Remove(bas);
          }
        }
      }

      return membersIntersection;
    }

    private static bool AreEqualSignatures(ISymbol lhs, ISymbol rhs)
    {
      // A base field Count and a current property Count differ in kind, so both are kept.
      if (lhs.Kind != rhs.Kind || !lhs.Name.Equals(rhs.Name))
      {
        return false;
      }

      if (lhs.Kind == SymbolKind.Method)
      {
        var lhsMethodSmb = (IMethodSymbol)lhs;
        var rhsMethodSmb = (IMethodSymbol)rhs;
        // Parameter types are not compared. A base Foo(int) can therefore match a current
        // Foo(string), because both have one parameter, as long as the TypeParameters check also
        // passes.
        return lhsMethodSmb.Parameters.Length == rhsMethodSmb.Parameters.Length &&
               lhsMethodSmb.TypeParameters.Equals(rhsMethodSmb.TypeParameters);
      }

      // Fields and properties match on kind and name alone.
      return true;
    }

    private static bool IsInterestedMember(ISymbol smb)
    {
      // The null check covers symbols that the model could not resolve, such as results of
      // GetSymbol.
      if (smb == null)
      {
        return false;
      }

      var kind = smb.Kind;
      return kind == SymbolKind.Field ||
             kind == SymbolKind.Property ||
             kind == SymbolKind.Method;
    }

    /// <summary>
    /// Gets all <paramref name="memSymbols"/> members, used at given <paramref name="methodDecl"/>,
    /// and all declarations of nodes, using <see cref="IFieldSymbol"/>s
    /// </summary>
    /// <exception cref="ArgumentException"/>
    /// <exception cref="InvalidOperationException"/>
    /// <exception cref="ArgumentNullException"/>
    /// <exception cref="ArgumentOutOfRangeException"/>
    /// <exception cref="KeyNotFoundException"/>
    public static List<SyntaxNode> GetDecsUsedAtGetObjectData(
      SemanticModelAdapter model, MethodDeclarationSyntax methodDecl, IEnumerable<ISymbol> memSymbols)
    {
      // Single throws unless exactly one parameter is a SerializationInfo, so callers should pass
      // only methods accepted by IsGetObjectDataMethod. The method also needs a block Body.
      var serInfoParamSmb = model.GetSymbol(methodDecl.ParameterList.Parameters
        .Single(param => SerializationUtils.SerializationInfoName.Equals(model.GetTypeSymbol(param).FullName())));

      // Every AddValue call nested anywhere in the body is taken, including calls inside lambdas.
      var invocations = methodDecl.Body
        .DescendantNodes().OfType<InvocationExpressionSyntax>()
        .Where(inv => IsAddValueMethod(model, inv, serInfoParamSmb));
      var usedMembers = new List<SyntaxNode>();

      foreach (var inv in invocations)
      {
        // The second argument is the stored value, with casts removed, so AddValue("n",
        // (object)_x) yields _x. The call must have at least two arguments.
        var expression = inv.ArgumentList.Arguments[1].Expression.RetrieveExpression(
          WrappingExpressions.Cast | WrappingExpressions.CastAs);
        // A member access such as this._a.B is searched only through member-access nodes. Any
        // other expression is searched for all members.
        var (findMemberOptions, predicate) = expression.IsKind(SyntaxKind.SimpleMemberAccessExpression)
          ? (SyntaxNodeUtils.FindMemberOptions.Self, (Func<SyntaxNode, bool>)(node => node.IsKind(SyntaxKind.SimpleMemberAccessExpression)))
          : (SyntaxNodeUtils.FindMemberOptions.AllMembers, null);
        var memberNodes = SyntaxNodeUtils.GetMemberNodes(model, expression, findMemberOptions, predicate);
        var usedMembersNodes = new List<SyntaxNode>(memberNodes.Length);
        foreach (var node in memberNodes)
        {
          if (node.IsKind(SyntaxKind.InvocationExpression))
          {
            var memberNode = (InvocationExpressionSyntax)node;

            // Each call argument that resolves to a field, property or method adds that member's
            // declaration.
            usedMembersNodes.AddRange(
              memberNode.ArgumentList.Arguments.Select(argSyntax => model.GetSymbol(argSyntax.Expression))
                .Where(IsInterestedMember).Select(SerializationUtils.GetNodeDeclaration));

            ExpressionSyntax memberExpression = memberNode.Expression;
            // For a.M(), the declaration of the receiver a is added when a is a member. For a bare
            // M(), the declaration of the called method itself is added.
            if (memberExpression is MemberAccessExpressionSyntax accessExpression)
            {
              var refMemberSymbol = model.GetSymbol(accessExpression.Expression);

              if (IsInterestedMember(refMemberSymbol))
              {
                usedMembersNodes.Add(SerializationUtils.GetNodeDeclaration(refMemberSymbol));
              }
            }
            else
            {
              usedMembersNodes.Add(SerializationUtils.GetNodeDeclaration(model.GetSymbol(memberNode)));
            }
          }
          else
          {
            // Nodes other than calls are traced through their assignments to the fields and
            // properties they read.
            var varInfo = model.GetVariableValueInfo(node);
            GetUsedMembers(model, varInfo, ref usedMembersNodes, SymbolKind.Field, SymbolKind.Property);
          }
        }

        usedMembers.AddRange(usedMembersNodes);
      }

      return usedMembers.ToList();
    }

    private static bool IsAddValueMethod(SemanticModelAdapter model, InvocationExpressionSyntax node, ISymbol serInfoParamSmb)
    {
      // Only calls of the form x.AddValue are accepted, where x resolves to the same
      // SerializationInfo parameter. Calls on other instances are ignored, and any AddValue
      // overload counts.
      if (!(node.Expression is MemberAccessExpressionSyntax exprMem) || !model.GetSymbol(exprMem.Expression).EqualsSymbol(serInfoParamSmb))
      {
        return false;
      }

      return exprMem.Name.Identifier.ValueText.Equals(AddValueMethodName);
    }

    /// <summary>
    /// <see cref="SerializationInfo.AddValue(string, object)"/> method name
    /// </summary>
    public const string AddValueMethodName = "AddValue";

    /// <summary>
    /// Gets all <see cref="VariableDeclaratorSyntax"/>s of associated fields
    /// </summary>
    public static List<VariableDeclaratorSyntax> GetAssociatedFields(SemanticModelAdapter model, SyntaxNode node)
    {
      var usedFields = new List<VariableDeclaratorSyntax>();
      // Each returned expression is traced through its variable assignments to the fields it
      // reads.
      foreach (var varInfo in GetReturnedExpressions(model, node).Select(expr => model.GetVariableValueInfo(expr)))
      {
        usedFields.AddRange(GetUsedFields(model, varInfo));
      }
      return usedFields;
    }

    private static List<ExpressionSyntax> GetReturnedExpressions(SemanticModelAdapter model, SyntaxNode node)
    {

      var returnExprs = new List<ExpressionSyntax>();

      if (node.IsKind(SyntaxKind.MethodDeclaration))
      {
        var methodSyntax = (MethodDeclarationSyntax)node;
        // An expression-bodied method has a null Body, which produces no expressions.
        returnExprs.AddRange(GetReturnedSubExprs(model, methodSyntax.Body));
      }

      else if (node.IsKind(SyntaxKind.PropertyDeclaration))
      {
        var prop = node as PropertyDeclarationSyntax;
        // With no accessor list the property is expression-bodied. Only identifiers directly in
        // the expression or inside simple member accesses are taken, so `=> Foo(_x)` does not
        // yield _x.
        if (prop.AccessorList == null)
        {
          returnExprs.AddRange(prop.ExpressionBody
            .DescendantNodes(dn => dn == prop.ExpressionBody || dn.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            .OfType<IdentifierNameSyntax>());
        }
        else
        {
          // Single throws if the property has no get accessor. An auto-property getter has no body
          // and yields nothing.
          var getAccessor = prop.AccessorList.Accessors.Single(ads => ads.IsKind(SyntaxKind.GetAccessorDeclaration));
          returnExprs.AddRange(GetReturnedSubExprs(model, getAccessor));
        }
      }

      return returnExprs;
    }

    /// <summary>
    /// Return statements in nested lambdas and local functions are also included, because
    /// DescendantNodes visits every descendant.
    /// </summary>
    private static IEnumerable<ExpressionSyntax> GetReturnedSubExprs(SemanticModelAdapter model, SyntaxNode node)
      => node == null
      ? Enumerable.Empty<ExpressionSyntax>()
      : node.DescendantNodes().OfType<ReturnStatementSyntax>()
        .SelectMany(rss => (IEnumerable<ExpressionSyntax>)SyntaxNodeUtils.GetMemberNodes(
          model, rss, SyntaxNodeUtils.FindMemberOptions.AllMembers, null));

    private static List<VariableDeclaratorSyntax> GetUsedFields(SemanticModelAdapter model, VariableValueInfo varInfo)
    {
      var usedFields = new List<SyntaxNode>();
      GetUsedMembers(model, varInfo, ref usedFields, SymbolKind.Field);
      // Field declarations are expected to be VariableDeclaratorSyntax nodes, and Cast throws for
      // any other node type.
      return usedFields.Cast<VariableDeclaratorSyntax>().ToList();
    }

    private static void GetUsedMembers(
      SemanticModelAdapter model,
      VariableValueInfo varInfo,
      ref List<SyntaxNode> usedMembers,
      params SymbolKind[] memberKinds)
    {
      // Deep assignment chains raise InsufficientExecutionStackException here instead of
      // overflowing the stack.
      RuntimeHelpers.EnsureSufficientExecutionStack();
      if (varInfo.IsKind(ValueKind.Member))
      {
        // A member with no recorded assignments is resolved by collecting each identifier in its
        // environment node whose symbol has one of the requested kinds.
        if (varInfo.LastAssignments.Length == 0)
        {
          usedMembers.AddRange(
            varInfo.EnvironmentNode.DescendantNodesAndSelf()
            .OfType<IdentifierNameSyntax>()
            .Select(identifier => model.GetSymbol(identifier))
            .Where(smb => memberKinds.Any(mk => smb?.Kind == mk))
            .Select(SerializationUtils.GetNodeDeclaration));
          return;
        }
      }

      // A value listed as its own last assignment would recurse forever, so the walk stops there.
      // Longer cycles are left to the stack check.
      if (varInfo.LastAssignments.Any(la => (object)la == varInfo))
      {
        return;
      }

      foreach (var lastAssign in varInfo.LastAssignments)
      {
        // Each earlier assignment is followed the same way, adding to the same list.
        GetUsedMembers(model, lastAssign, ref usedMembers, memberKinds);
      }
    }
  }
}

#pragma warning restore 1591
