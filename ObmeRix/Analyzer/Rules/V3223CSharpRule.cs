/*
 * Reports integer fields that are changed by non-atomic writes (compound assignments, `x = x op
 * ...`, increments and decrements) both inside and outside `lock` statements. Invocation and lock
 * visits fill the exclusion sets, while each class, struct or record declaration registers
 * `ProcessTypeDeclaration` to run after its node visit. That handler collects each field's write
 * sites and classifies each one as locked, unlocked or unknown. A write that is not directly
 * inside a lock is classified by walking its method's callers to a limited depth. When a
 * compilation unit finishes, the per-file sets and the cached call map are reset.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Rules.RulesUtils;
using System.Collections.Generic;
using System.Linq;

using EvbenorReportsLibrary.AnalyzerReport.Enums;
namespace BelraVex.ObmeRix.Analyzer.Rules
{
    /// <summary>
    /// Reports: V3223
    /// </summary>
    public partial class V3223CSharpRule : ISingleErrorCodeRule,
                                   IVisitClassDeclarationRule,
                                   IVisitStructDeclarationRule,
                                   IVisitRecordDeclarationRule,
                                   IVisitCompilationUnitRule,
                                   IVisitInvocationExpressionRule,
                                   IVisitLockStatementRule
    {
        /// <summary>
        /// Classified write sites per field symbol; filled by `PreparingLockStateInfo` and cleared
        /// at the end of each `ProcessTypeDeclaration`, so it only holds one type's results at a
        /// time.
        /// </summary>
        Dictionary<ISymbol, List<LockStateInfo>> _lockStatesInfo = new Dictionary<ISymbol, List<LockStateInfo>>();
        /// <summary>
        /// Fields already collected in the current compilation unit, so a later type declaration
        /// that yields the same field again does not add its writes twice.
        /// </summary>
        HashSet<ISymbol> _processedMembers = new HashSet<ISymbol>();
        /// <summary>
        /// Enclosing methods (constructors included) of any invocation that is not one of
        /// `_synchronizationMethods`; writes in these methods, or reached through them as callers,
        /// are classified as unknown rather than unlocked.
        /// </summary>
        HashSet<IMethodSymbol> _excludedMethods = new HashSet<IMethodSymbol>();
        /// <summary>
        /// Lock statements whose body refers to the same variable as the lock expression; writes
        /// inside them count as unknown, not as locked.
        /// </summary>
        HashSet<LockStatementSyntax> _excludedLocks = new HashSet<LockStatementSyntax>();
        /// <summary>
        /// Calls matched by containing type full name and method name; invoking one of these does
        /// not put the enclosing method into `_excludedMethods`.
        /// </summary>
        readonly Dictionary<string, List<string>> _synchronizationMethods = new Dictionary<string, List<string>>
        {
            {
                "System.Threading.Monitor", new List<string> { "Enter", "Exit", "TryEnter" }
            },
            {
                "System.Threading.Mutex", new List<string> { "WaitOne", "ReleaseMutex" }
            },
            {
                "System.Threading.SpinLock", new List<string> { "Enter", "Exit" }
            },
            {
                "System.Threading.Semaphore", new List<string> { "WaitOne", "Release" }
            }
        };
        /// <summary>
        /// Methods treated as running on one thread, matched by name when the declaring type or any
        /// of its base types or interfaces has the key's full name; writes in them, and callers
        /// reached through them, are ignored.
        /// </summary>
        readonly Dictionary<string, List<string>> _methodsExecutedInSingleThread = new Dictionary<string, List<string>>
        {
            {
                "UnityEngine.MonoBehaviour", new List<string>
                {
                    "Update", "LateUpdate", "FixedUpdate", "OnPreCull", "OnPreRender",
                    "OnPostRender", "OnRenderObject", "OnRenderImage", "OnWillRenderObject",
                    "OnGUI", "OnCollisionStay", "OnTriggerStay", "OnDrawGizmos"
                }
            }
        };
        /// <summary>
        /// Recursion limit for `LockedInCallingCode`: calls with depth 0 through 3 are examined and
        /// depth 4 returns null, so up to four levels of methods are inspected.
        /// </summary>
        uint _searchDepth = 3;
        /// <summary>
        /// Map from method symbol to its call sites, built on first need in `InsideLock` and
        /// dropped when the compilation unit ends.
        /// </summary>
        Dictionary<ISymbol, List<SyntaxReference>> _methodCalls;

        #region IRuleInfo impl

        public string ErrorCode => "V3223";

        public uint Level => 2;

        public uint CWEId => 821u;

        public AnalyzerType AnalyzerType => AnalyzerType.General;
        #endregion

        public V3223CSharpRule() { }

        /// <summary>
        /// Struct and record visits below do the same; the real work waits until the node visit
        /// ends, after the invocation and lock visits have filled the exclusion sets.
        /// </summary>
        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, ClassDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessTypeDeclaration;
        }

        public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, StructDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessTypeDeclaration;
        }

        public void VisitRecordDeclaration(SemanticModelAdapter model, VisitInfo visitInfo, RecordDeclarationSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += ProcessTypeDeclaration;
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo, InvocationExpressionSyntax node, AnalysisResults results)
        {
            if (!model.TryGetSymbol(node, out IMethodSymbol methodSymbol))
                return;

            // A synchronization call alone does not mark the surrounding method as excluded.
            if (_synchronizationMethods.Any(x => x.Key == methodSymbol.ContainingType?.FullName() &&
                                                 x.Value.Contains(methodSymbol.Name)))
                return;

            // Constructors are allowed here (`excludeConstructor` is false), so a constructor with
            // such a call is excluded too.
            if (TryGetDeclarationSymbol(model, node, false, out IMethodSymbol ms))
                _excludedMethods.Add(ms);
        }

        /// <summary>
        /// `_lockStatesInfo` is not reset here because `ProcessTypeDeclaration` clears it itself.
        /// </summary>
        public void VisitCompilationUnit(SemanticModelAdapter model, VisitInfo visitInfo, CompilationUnitSyntax node, AnalysisResults results)
        {
            visitInfo.AfterNodeVisit += (sender, e) =>
            {
                _processedMembers.Clear();
                _excludedMethods.Clear();
                _excludedLocks.Clear();
                _methodCalls = null;
            };
        }

        public void VisitLockStatement(SemanticModelAdapter model, VisitInfo visitInfo, LockStatementSyntax node, AnalysisResults results)
        {
            // Example: in `lock (obj) { obj = ...; }` the body names the locked variable, so this
            // lock gives no locked evidence.
            if (node.Statement.DescendantNodes()
                             .Any(x => SyntaxNodeUtils.AreNodesTheSameVariable(model, x, node.Expression,
                                                                               SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways,
                                                                               null, null, true)))
                _excludedLocks.Add(node);
        }

        #region Impl

        /// <summary>
        /// Counts locked, unlocked and credible writes per field and reports a field that has at
        /// least one locked write and at least one unlocked write.
        /// </summary>
        void ProcessTypeDeclaration(object sender, AfterBlockVisitEventArgs e)
        {
            if (!(e.Node is TypeDeclarationSyntax node))
                return;

            SemanticModelAdapter model = e.Model;
            AnalysisResults results = e.Results;

            // Types in files whose path ends with `razor.cs` are not analyzed.
            if (node.SyntaxTree.FilePath.EndsWith("razor.cs"))
                return;

            // Keeps fields that have at least one reference and were not collected earlier in this
            // compilation unit.
            var fieldsInfo = CallersFindingUtils.GetFilteredCallers(model, SymbolKind.Field, node)
                                               .Where(x => x.Value.Any() && !_processedMembers.Contains(x.Key))
                                               .Select(x => new KeyValuePair<ISymbol, List<SyntaxReference>>(x.Key, x.Value));

            PreparingLockStateInfo(model, fieldsInfo);

            foreach (var lockStateInfo in _lockStatesInfo)
            {
                var listLockStateInfo = lockStateInfo.Value;
                int lockCounter = 0;
                int unlockCounter = 0;
                int credibilityCounter = 0;
                // A write with `Locked == null` (unknown) adds to neither the locked nor the
                // unlocked count.
                foreach (var lockState in listLockStateInfo)
                {
                    if (lockState.Locked == true)
                        lockCounter++;

                    if (lockState.Locked == false)
                        unlockCounter++;

                    if (lockState.Credibility)
                        credibilityCounter++;
                }

                // A field never written under a lock has no inconsistency to report.
                if (lockCounter == 0)
                    continue;

                uint level;
                // Example: 2 locked and 1 unlocked with no credible lock gives level 3; 1 locked
                // and 3 unlocked gives level 2 if some lock is credible and is skipped otherwise.
                if (lockCounter >= unlockCounter)
                {
                    if (credibilityCounter == 0)
                        level = 3;
                    else
                        level = 2;
                }
                else
                {
                    if (credibilityCounter == 0)
                        continue;

                    level = 2;
                }

                // The earliest unlocked write in source order is the primary location and appears
                // in the verbose message.
                var firstNodesForWarning = listLockStateInfo.Where(x => x.Locked == false)
                                                            .Select(x => x.Node)
                                                            .OrderBy(x => x.SpanStart)
                                                            .FirstOrDefault();
                if (firstNodesForWarning == null)
                    continue;
                // At most three earliest locked writes; the unlocked write is appended after them
                // as the last location.
                var secondaryNodesForWarning = listLockStateInfo.Where(x => x.Locked == true)
                                                                .Select(x => x.Node)
                                                                .OrderBy(x => x.SpanStart)
                                                                .Take(3)
                                                                .ToList();
                secondaryNodesForWarning.Add(firstNodesForWarning);

                results.AppendError(this, secondaryNodesForWarning, AnalyzerResources.V3223Message,
                    string.Format(AnalyzerResources.V3223MessageVerbose, firstNodesForWarning.GetNormalizedText()),
                    level, cwe: default, AnalyzerResources.V3223MessageVerbose,
                    new[] { "SEC-SYNCHRONIZATION" });
            }

            _lockStatesInfo.Clear();
        }

        /// <summary>
        /// Marks each field as processed and adds its classified writes to an existing entry or a
        /// new list.
        /// </summary>
        void PreparingLockStateInfo(SemanticModelAdapter model, IEnumerable<KeyValuePair<ISymbol, List<SyntaxReference>>> fieldsInfo)
        {
            foreach (var fieldInfo in fieldsInfo)
            {
                _processedMembers.Add(fieldInfo.Key);
                if (_lockStatesInfo.TryGetValue(fieldInfo.Key, out var lockStatesInfo))
                {
                    FillLockStateInfo(model, lockStatesInfo, fieldInfo.Value);
                    continue;
                }

                var newLockStatesInfo = new List<LockStateInfo>();
                FillLockStateInfo(model, newLockStatesInfo, fieldInfo.Value);
                _lockStatesInfo.Add(fieldInfo.Key, newLockStatesInfo);
            }
        }

        /// <summary>
        /// Returns true inside a non-excluded lock, null when the write cannot be judged (excluded
        /// lock, no enclosing method, excluded or single-thread method), and otherwise the result
        /// of the caller search. `isCredibility` is set only when a lock is found.
        /// </summary>
        bool? InsideLock(SemanticModelAdapter model, SyntaxNode node, IFieldSymbol fieldSymbol, bool excludeConstructor, out bool isCredibility)
        {
            isCredibility = false;

            var lockStatement = node.UpTo<LockStatementSyntax>();
            if (lockStatement != null)
            {
                if (_excludedLocks.Contains(lockStatement))
                    return null;

                isCredibility = IsCredibility(model, lockStatement, fieldSymbol);

                return true;
            }

            if (!TryGetDeclarationSymbol(model, node, excludeConstructor, out IMethodSymbol methodSymbol))
                return null;

            if (_excludedMethods.Contains(methodSymbol) || IsMethodsExecutedInSingleThread(methodSymbol))
                return null;

            if (_methodCalls == null)
                _methodCalls = CallersFindingUtils.GetFilteredCallers(model, SymbolKind.Method);

            return LockedInCallingCode(model, methodSymbol, fieldSymbol, _methodCalls,
                                       new List<ISymbol>(), excludeConstructor, ref isCredibility);
        }

        void FillLockStateInfo(SemanticModelAdapter model, List<LockStateInfo> lockStatesInfo, List<SyntaxReference> syntaxReferences)
        {
            foreach (var syntaxReference in syntaxReferences)
            {
                // Skips references that are not an integer-typed field, belong to a
                // `[ThreadStatic]` field, or are not a non-atomic write.
                var node = syntaxReference.GetSyntax();
                if (node == null)
                    continue;

                if (!TypeUtils.IsIntegerType(model.GetTypeSymbol(node)?.SpecialType))
                    continue;

                if (!model.TryGetSymbol(node, out IFieldSymbol fieldSymbol) || ContainsThreadStatic(fieldSymbol))
                    continue;

                // For instance fields, writes inside constructors are skipped, and constructors
                // are not used as the enclosing method; static fields keep constructors in scope.
                bool excludeConstructor = !fieldSymbol.IsStatic;
                if (node.UpTo<ConstructorDeclarationSyntax>() != null && excludeConstructor)
                    continue;

                if (!IsNonAtomicOperation(model, node))
                    continue;

                lockStatesInfo.Add(new LockStateInfo(node, InsideLock(model, node, fieldSymbol,
                                                                       excludeConstructor, out var isCredibility),
                                                     isCredibility));
            }
        }

        /// <summary>
        /// True when the lock body mentions no method, no property and no field other than the
        /// checked one. Example: `lock (o) { count++; }` is credible, `lock (o) { count++; Log();
        /// }` is not.
        /// </summary>
        bool IsCredibility(SemanticModelAdapter model, LockStatementSyntax lockStatement, IFieldSymbol currentFieldSymbol)
            => !lockStatement.Statement
                .DescendantNodes()
                .OfType<IdentifierNameSyntax>()
                .Any((IdentifierNameSyntax node) =>
                {
                    if (model.GetSymbol(node) is IMethodSymbol || model.GetSymbol(node) is IPropertySymbol)
                        return true;

                    return model.GetSymbol(node) is IFieldSymbol fieldSymbol &&
                           !fieldSymbol.Equals(currentFieldSymbol, SymbolEqualityComparer.Default);
                });

        /// <summary>
        /// Non-atomic means the field is the assignment target of a compound assignment or of `x =
        /// &lt;binary using x&gt;`, or the operand of `++`/`--`. Example: `x += 1` and `x = x + 1`
        /// qualify; `x = 5` and `y = x` do not.
        /// </summary>
        bool IsNonAtomicOperation(SemanticModelAdapter model, SyntaxNode node)
        {
            if (node.Parent is AssignmentExpressionSyntax assignment)
            {
                // `assignment.Left == node` rules out reads, such as the field on the right side
                // of another assignment.
                if ((assignment.Kind() != SyntaxKind.SimpleAssignmentExpression ||
                     IsBinaryCase(model, assignment, node)) &&
                    (assignment.Left == node))
                {
                    return true;
                }
            }

            // Other prefix operators such as `-x` or `!x` pass this check but fail the kind test
            // below.
            if (!(node.Parent is PostfixUnaryExpressionSyntax || node.Parent is PrefixUnaryExpressionSyntax))
                return false;

            var kind = node.Parent.Kind();
            bool isSpecificOperator = kind == SyntaxKind.PostIncrementExpression ||
                                      kind == SyntaxKind.PreIncrementExpression ||
                                      kind == SyntaxKind.PostDecrementExpression ||
                                      kind == SyntaxKind.PreDecrementExpression;

            return isSpecificOperator;
        }

        bool IsBinaryCase(SemanticModelAdapter model, AssignmentExpressionSyntax assignment, SyntaxNode node)
        {
            // Outer parentheses are stripped, so `x = (x + 1)` still counts; a right side that is
            // not binary, such as a call, does not.
            if (!(assignment.Right.SkipParenthesize() is BinaryExpressionSyntax binary))
                return false;

            return ExpandBinaryExpression(binary)
                         .Any(x => SyntaxNodeUtils.AreNodesTheSameVariable(model, x, node,
                                                                           SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways,
                                                                           null, null, true));
        }

        bool IsMethodsExecutedInSingleThread(IMethodSymbol methodSymbol)
        {
            // Matches on the method name only, so any overload or override with a listed name on a
            // matching type counts.
            return _methodsExecutedInSingleThread
                .Any(x => methodSymbol?.ContainingType?.GetAllBaseTypesInterfacesAndSelf()?.Any(type => type.FullName() == x.Key) == true &&
                          x.Value.Contains(methodSymbol.Name));
        }

        /// <summary>
        /// Returns false when the method has no recorded callers or a caller chain ends without a
        /// lock, true when some call sits in a non-excluded lock, and null when nothing is decided
        /// (depth limit, revisited method, or every call skipped). `processedSymbols` is shared
        /// across the whole search, so each method is visited at most once.
        /// </summary>
        bool? LockedInCallingCode(SemanticModelAdapter model, IMethodSymbol methodSymbol, IFieldSymbol fieldSymbol,
                                  Dictionary<ISymbol, List<SyntaxReference>> allMethodCalls, List<ISymbol> processedSymbols,
                                  bool excludeConstructor, ref bool isCredibility, uint currentDepth = 0)
        {
            if (methodSymbol == null)
                return null;

            if (currentDepth > _searchDepth)
                return null;

            if (processedSymbols.Contains(methodSymbol))
                return null;

            ++currentDepth;
            processedSymbols.Add(methodSymbol);
            var calls = allMethodCalls.FirstOrDefault(x => x.Key == methodSymbol).Value;
            // No callers means no lock can be proven, so the write counts as unlocked.
            if (calls?.Count is null or 0)
                return false;

            bool? result = null;
            foreach (var call in calls)
            {
                if (call.GetSyntax() is not InvocationExpressionSyntax callNode)
                    continue;

                var lock_stmt = callNode.UpTo<LockStatementSyntax>();
                if (lock_stmt is not null)
                {
                    if (!_excludedLocks.Contains(lock_stmt))
                    {
                        // `??=` keeps an earlier non-null result; `isCredibility` is overwritten
                        // by each lock found, so the last one wins.
                        result ??= true;
                        isCredibility = IsCredibility(model, lock_stmt, fieldSymbol);
                    }
                }
                else {
                    // Callers in excluded or single-thread methods, callers without a resolvable
                    // declaration, and direct self-calls add no evidence.
                    if (!TryGetDeclarationSymbol(model, callNode, excludeConstructor, out IMethodSymbol ms) ||
                        _excludedMethods.Contains(ms) ||
                        IsMethodsExecutedInSingleThread(ms) ||
                        // check for recursion
                        methodSymbol.Equals(ms, SymbolEqualityComparer.Default))
                    {
                        continue;
                    }

                    // Each recursive result replaces `result`, so a later null can replace an
                    // earlier true; a false ends the whole search at once.
                    result = LockedInCallingCode(model, ms, fieldSymbol, allMethodCalls,
                                                 processedSymbols, excludeConstructor,
                                                 ref isCredibility, currentDepth);

                    if (result == false)
                        return false;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the nearest enclosing method, or the nearest constructor when no method encloses
        /// the node and constructors are allowed; local functions and accessors are not matched.
        /// </summary>
        bool TryGetDeclarationSymbol(SemanticModelAdapter model, SyntaxNode node, bool excludeConstructor, out IMethodSymbol methodSymbol)
        {
            methodSymbol = null;
            SyntaxNode declarationNode = node.UpTo<MethodDeclarationSyntax>();
            if (!excludeConstructor && declarationNode == null)
                declarationNode = node.UpTo<ConstructorDeclarationSyntax>();

            if (declarationNode == null)
                return false;

            return model.TryGetSymbol(declarationNode, out methodSymbol);
        }

        #endregion
    }
}
