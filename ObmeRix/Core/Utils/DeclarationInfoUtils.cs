/*
 * Computes which fields, properties and parameters an expression or declaration depends on, as
 * access chains grouped by symbol. GetAllExpressionDependenciesInfo walks the identifiers of an
 * expression and records the direct accesses. For each method or property it reaches, it pulls in
 * the info of that member's declaration and replaces callee parameters with the symbols of the
 * arguments passed. Declaration info comes from GetInfoOfDeclaration_Internal, which runs
 * DeclarationInfoCollector over one declaration and then recursively folds in the info of each
 * callee it found, rebased onto the call sites. Root-level results are stored in the adapter's
 * DependencesInfoOfDeclarationsCache and reused on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using static BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeUtils;

namespace BelraVex.ObmeRix.Core.Utils {

  public static class DeclarationInfoUtils {

    #region Adapted extensions

    /// <summary>
    /// True when any of the given owner chains equals one of the chains recorded for the symbol; a
    /// symbol with no entry yields false.
    /// </summary>
    public static bool HasVarsInDependencies(
      ISymbol varsCommonSymbol,
      List<AccessChain> ownersOfVars,
      Dictionary<ISymbol, List<AccessChain>> dependenciesInfo
    ) {
      if ( !dependenciesInfo.ContainsKey(varsCommonSymbol) )
        return false;
      return ownersOfVars.Any(dependenciesInfo[varsCommonSymbol].Contains);
    }

    public static Dictionary<ISymbol, List<AccessChain>>
      GetAllExpressionDependenciesInfo(
        ExpressionSyntax                   expression,
        BelraVex.ObmeRix.Analyzer.Core.SemanticModelAdapter model
      ) {
      var dependenciesInfo = new Dictionary<ISymbol, List<AccessChain>>();
      // Every identifier name and variable declarator nested anywhere inside each chunk is
      // inspected, not just the top node of the chunk.
      var accesses = AccessChain.Parse(expression, model, false, false).Chunks;
      foreach ( SyntaxNode access in accesses ) {
        foreach ( var node in access.DescendantNodesAndSelf() ) {
          if ( node is not IdentifierNameSyntax
            && node is not VariableDeclaratorSyntax
          ) {
            continue;
          }

          if ( !model.TryGetSymbol(node, out ISymbol symbol) ) {
            continue;
          }

          if ( !symbol.IsKindEqual(
            SymbolKind.Field,
            SymbolKind.Property,
            SymbolKind.Parameter,
            SymbolKind.Local,
            SymbolKind.Method
          ) ) {
            continue;
          }

          var exp = node as ExpressionSyntax;
          // Declarators are not expressions, so their symbols get an empty chain; identifiers get
          // the chain parsed from that identifier.
          var c = exp != null ? AccessChain.Parse(exp, model, true, true) : new AccessChain();
          // Methods are not data dependencies themselves and are only followed into below. When a
          // symbol is seen again, the merge lambda appends the new chains to its existing list, so
          // repeated chains can accumulate.
          if ( !symbol.IsKindEqual(SymbolKind.Method) ) {
            dependenciesInfo.AddOrUpdate(
              symbol,
              new List<AccessChain>(1) { c },
              (prev, current) => { prev.AddRange(current); }
            );
          }

          // Only methods and properties reached through an expression have a declaration whose own
          // dependencies are pulled in.
          if ( exp == null || !symbol.IsKindEqual(SymbolKind.Method, SymbolKind.Property) ) {
            continue;
          }

          // For a.Foo(x), the identifier Foo sits under the member access, so the call is its
          // grandparent; for Foo(x) the call is the direct parent. For a property the parent is
          // not a call, so the argument list stays null.
          var callNode = exp.Parent is MemberAccessExpressionSyntax memberAccess && memberAccess.Name == exp
            ? memberAccess.Parent
            : exp.Parent;
          var invocation =
            (callNode as InvocationExpressionSyntax)?.ArgumentList
            ?? (callNode as BaseObjectCreationExpressionSyntax)?.ArgumentList;

          var mappingSuccess = SyntaxNodeUtils.TryGetArgumentParametersMapping(
            model,
            exp,
            invocation,
            out var argumentParameterPairs,
            out _
          );

          // These are the dependencies of the callee's own declaration; the callee's locals mean
          // nothing to the caller and are skipped.
          var localDependencies = GetInfoOfExpressionDeclaration(exp, model).Dependencies;
          foreach ( var dependence in localDependencies ) {
            if ( dependence.Key.Kind == SymbolKind.Local ) {
              continue;
            }

            // A callee parameter is replaced by the symbols of the arguments bound to it. For
            // example, Foo(int p) reading p, called as Foo(field), records field instead. A params
            // parameter can bind several arguments. If the mapping failed, the parameter falls
            // through and is recorded under its own symbol.
            if ( dependence.Key is IParameterSymbol param && mappingSuccess ) {
              List<ExpressionSyntax> passedExpressions = null;
              if ( param.IsParams ) {
                passedExpressions = argumentParameterPairs.Where(pair => pair.parameter.Equals(param)).Select(pair => pair.expression).ToList();
              } else {
                var argumentExpr = argumentParameterPairs.FirstOrDefault(pair => pair.parameter.Equals(param)).expression;
                if ( argumentExpr != null ) {
                  passedExpressions = new List<ExpressionSyntax>(1) { argumentExpr };
                }
              }

              // No argument is bound to this parameter, for example an omitted optional one, so
              // there is nothing to substitute.
              if ( passedExpressions == null ) {
                continue;
              }

              // Arguments whose expression yields no symbol are skipped.
              foreach ( var passedExpr in passedExpressions.Select(model.GetSymbol) ) {
                if ( passedExpr == null ) {
                  continue;
                }

                dependenciesInfo.AddOrUpdate(
                  passedExpr,
                  dependence.Value.Select(c.ConcatWith).ToList(),
                  (prev, current) => { prev.AddRange(current); }
                );
              }

              continue;
            }

            // Each callee chain is prefixed with the chain of this call site, so the dependency is
            // expressed from the caller's side.
            dependenciesInfo.AddOrUpdate(
              dependence.Key,
              dependence.Value.Select(c.ConcatWith).ToList(),
              (prev, current) => { prev.AddRange(current); }
            );
          }
        }
      }

      return dependenciesInfo;
    }
    #endregion

    public static DeclarationInfo GetInfoOfExpressionDeclaration(
      ExpressionSyntax                                  expression,
      BelraVex.ObmeRix.Analyzer.Core.SemanticModelAdapter model
    ) {
      var declarationOfAnalyzed = SyntaxNodeUtils.GetDeclaringSyntax(expression, model);

      // A declarator is not one of the declaration kinds, so a lambda initializer is analysed in
      // its place; any other declarator ends in empty info.
      if ( declarationOfAnalyzed is VariableDeclaratorSyntax variable ) {
        if ( variable.Initializer?.Value is LambdaExpressionSyntax _ ) {
          declarationOfAnalyzed = variable.Initializer?.Value;
        }
      }

      return GetInfoOfDeclaration_Internal(declarationOfAnalyzed, model);
    }

    public static DeclarationInfo GetInfoOfContainingDeclaration(
      this SyntaxNode                                        nodeFromDeclaration,
      BelraVex.ObmeRix.Analyzer.Core.SemanticModelAdapter model
    ) {
      var containingDeclaration = nodeFromDeclaration;
      // Climbs to the nearest enclosing method, accessor, lambda, local function, constructor,
      // destructor or property; if none exists, the null yields empty info.
      while ( containingDeclaration != null && !IsDeclaration(containingDeclaration) ) {
        containingDeclaration = containingDeclaration.Parent;
      }

      return GetInfoOfDeclaration_Internal(containingDeclaration, model);
    }

    public static DeclarationInfo GetInfoOfDeclaration(
      SyntaxNode                                        declaration,
      BelraVex.ObmeRix.Analyzer.Core.SemanticModelAdapter model
    ) {
      // Applies the same lambda unwrapping as GetInfoOfExpressionDeclaration, for callers that
      // already hold the declaration node.
      if ( declaration is VariableDeclaratorSyntax variable ) {
        if ( variable.Initializer?.Value is LambdaExpressionSyntax _ ) {
          declaration = variable.Initializer?.Value;
        }
      }

      return GetInfoOfDeclaration_Internal(declaration, model);
    }

    /// <summary>
    /// recursionCache holds the symbols on the current call path from the root declaration, and
    /// recursionDepth caps its length. Cycles and paths past the cap produce empty info, which
    /// bounds recursion through methods that call each other.
    /// </summary>
    private static DeclarationInfo GetInfoOfDeclaration_Internal(
      SyntaxNode                                        declaration,
      BelraVex.ObmeRix.Analyzer.Core.SemanticModelAdapter model,
      List<ISymbol>                                     recursionCache = null,
      int                                               recursionDepth = 4
    ) {
      // Throws InsufficientExecutionStackException instead of overflowing the stack on very deep
      // call chains.
      RuntimeHelpers.EnsureSufficientExecutionStack();

      if ( declaration == null ) {
        return new();
      }

      if ( !IsDeclaration(declaration) ) {
        return new();
      }

      recursionCache ??= new();

      // With the default depth of 4, the root and three levels of callees are analysed; the next
      // level down gets empty info.
      if ( recursionCache.Count == recursionDepth ) {
        return new();
      }

      // A symbol already on the path means a recursive call, which returns empty info instead of
      // looping.
      if ( !model.TryGetSymbol(declaration, out ISymbol declSymbol)
        || recursionCache.Contains(declSymbol)
      ) {
        return new();
      }

      recursionCache.Add(declSymbol);

      if ( model.DependencesInfoOfDeclarationsCache.TryGetValue(
        declSymbol,
        out var cachedInfo
      ) ) {
        return cachedInfo;
      }

      // DeclarationsOfRecursionNodes maps each callee declaration found by the collector to the
      // call-site nodes that reach it.
      var collector = new DeclarationInfoCollector(model);
      collector.Collect(declaration);

      var result = collector.Result;

      // Decides which callee dependencies the caller inherits. Callee fields and properties are
      // always kept. For a local function or lambda, any symbol the caller already depends on is
      // also kept, such as a captured local. Other callee locals and parameters are dropped.
      bool IsActualDependence(
        ISymbol    depSymbol,
        SyntaxNode containingDeclaration
      ) {
        if ( containingDeclaration is LocalFunctionStatementSyntax or LambdaExpressionSyntax ) {
          if ( result.Dependencies.ContainsKey(depSymbol) ) {
            return true;
          }
        }

        if ( depSymbol.Kind != SymbolKind.Field
          && depSymbol.Kind != SymbolKind.Property ) {
          return false;
        }

        return true;
      }

      foreach ( var recursionNode in collector.DeclarationsOfRecursionNodes.Keys ) {
        // A copy of the path is passed so that sibling callees do not see each other's symbols. It
        // also leaves this frame's path length unchanged for the cache check at the end.
        var resultFromRecursion = GetInfoOfDeclaration_Internal(
          recursionNode,
          model,
          recursionCache.ToList(),
          recursionDepth
        );

        foreach ( var dep in resultFromRecursion.Dependencies.Keys ) {
          if ( !IsActualDependence(dep, recursionNode) ) {
            continue;
          }

          // The set removes identical chains produced by several call sites or already present in
          // the result.
          var tmpSetOfDepsInfo = new HashSet<AccessChain>();

          foreach ( var recNode in collector.DeclarationsOfRecursionNodes[recursionNode] ) {
            bool isHeapAlloc;
            if ( recNode is BaseObjectCreationExpressionSyntax or ArrayCreationExpressionSyntax ) {
              isHeapAlloc = true;
            } else {
              isHeapAlloc = false;
            }

            var c = AccessChain.Parse(recNode, model, !isHeapAlloc, true);

            for ( var infoIdx = 0; infoIdx < resultFromRecursion.Dependencies[dep].Count; infoIdx++ ) {
              tmpSetOfDepsInfo.Add(c.ConcatWith(resultFromRecursion.Dependencies[dep][infoIdx]));
            }
          }

          if ( !result.Dependencies.ContainsKey(dep) ) {
            result.Dependencies.Add(dep, tmpSetOfDepsInfo.ToList());
          } else {
            foreach ( var info in result.Dependencies[dep] ) {
              tmpSetOfDepsInfo.Add(info);
            }

            result.Dependencies[dep] = tmpSetOfDepsInfo.ToList();
          }
        }

        if ( resultFromRecursion.HasRandomMethodInvocation ) {
          result.HasRandomMethodInvocation = true;
        }

        // A callee that starts threading work makes each of its call sites a threading invocation
        // of the caller.
        if ( resultFromRecursion.ThreadingInvocationsInsideDeclaration.Any() ) {
          foreach ( var recNode in collector.DeclarationsOfRecursionNodes[recursionNode] ) {
            result.ThreadingInvocationsInsideDeclaration.Add(((SyntaxNode)recNode).GetReference());
          }
        }

        foreach ( var changePositionOfDependence in resultFromRecursion.ChangePositionsOfDependencies.Keys ) {
          if ( !IsActualDependence(changePositionOfDependence, recursionNode) ) {
            continue;
          }

          if ( !result.ChangePositionsOfDependencies.ContainsKey(changePositionOfDependence) ) {
            result.ChangePositionsOfDependencies.Add(
              changePositionOfDependence,
              new()
            );
          }

          // The callee's change flags for this symbol are OR-ed into one value. As a result, all
          // of the callee's change positions collapse into one entry per call site that carries
          // the combined flags.
          var flags = ValueChangeFlags.Default;
          foreach ( var info in resultFromRecursion.ChangePositionsOfDependencies[changePositionOfDependence] ) {
            flags |= info.potentialChange;
          }

          foreach ( var recNode in collector.DeclarationsOfRecursionNodes[recursionNode] ) {
            bool isHeapAlloc;
            if ( recNode is BaseObjectCreationExpressionSyntax or ArrayCreationExpressionSyntax ) {
              isHeapAlloc = true;
            } else {
              isHeapAlloc = false;
            }

            var set = new HashSet<AccessChain>();

            // Takes the union of the chains modified anywhere in the callee; they are then
            // prefixed with this call site's chain.
            foreach ( var accChInfo in resultFromRecursion
                       .ChangePositionsOfDependencies[changePositionOfDependence]
                       .SelectMany(info => info.modifiedDependencies)
                   )
              set.Add(accChInfo);

            var c = AccessChain.Parse(recNode, model, !isHeapAlloc, true);
            set = set.Select(c.ConcatWith).ToHashSet();

            result.ChangePositionsOfDependencies[changePositionOfDependence].Add(
              new(((SyntaxNode)recNode).GetReference(), set.ToList(), flags)
            );
          }
        }
      }

      // Only the root frame has exactly one symbol on its path. Nested results may be cut short by
      // the depth or cycle checks, so only root results are cached.
      if ( recursionCache.Count == 1 ) {
        model.DependencesInfoOfDeclarationsCache.TryAdd(
          declSymbol,
          result
        );
      }

      return result;
    }

    /// <summary>
    /// Lists the node kinds analysed as one declaration. Variable declarators are excluded, which
    /// is why lambda initializers are unwrapped by the public entry points.
    /// </summary>
    private static bool IsDeclaration(SyntaxNode node) {
      return node is MethodDeclarationSyntax
        or LambdaExpressionSyntax
        or PropertyDeclarationSyntax
        or LocalFunctionStatementSyntax
        or ConstructorDeclarationSyntax
        or DestructorDeclarationSyntax
        or AccessorDeclarationSyntax;
    }
  }
}
