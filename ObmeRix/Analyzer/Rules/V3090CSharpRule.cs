/*
 * Flags expressions used as lock targets, both in lock statements and in the first argument of
 * Monitor.Enter or Monitor.TryEnter, by sorting each into one category: this, a newly created
 * object, a value or boxed value, a Type, a public or internal member of the enclosing type, or a
 * type from a fixed list. Type, listed-type, boxed and new-object targets are reported at once at
 * the expression. This and member targets go into a per-declaration list, which is pushed on a
 * stack when a class or struct is visited. They are reported in groups when that declaration's
 * visit ends. Lock visits therefore rely on an enclosing class or struct visit having set
 * errorClassNodes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using Microsoft.CodeAnalysis;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Core.Utils;

namespace BelraVex.ObmeRix.Analyzer.Rules
{
    public class V3090CSharpRule : ISingleErrorCodeRule,
        IVisitLockStatementRule,
        IVisitInvocationExpressionRule,
        IVisitClassDeclarationRule,
        IVisitStructDeclarationRule
    {
        public const string errorCode = "V3090";
        private const uint defaultLevel = 2;
        private const uint CWEIdDeadlock = 833;
        private const uint CWEIdImproperSynchronization = 662;
        /// <summary>
        /// Caps how many line numbers a grouped this or member report carries.
        /// </summary>
        private const byte MaxLinesInMessage = 5;

        /// <summary>
        /// Reported through Level. It is set to 2 before each immediate report and to 3 when
        /// grouped reports are written, so it holds whichever value was set last.
        /// </summary>
        private uint level = 2;
        /// <summary>
        /// Compared with the full name of the locked expression's static type, so only expressions
        /// typed exactly as System.Type match.
        /// </summary>
        private static readonly string TypeFullName = typeof(Type).FullName;
        private static readonly string MonitorFullName = typeof(Monitor).FullName;

        private static readonly string[] MonitorInterestMethods =
        {
            "Enter",
            "TryEnter"
        };

        /// <summary>
        /// Matched against the full name of the expression's static type by exact string
        /// comparison. An expression typed as a subclass, such as MethodInfo, has a different full
        /// name and does not match.
        /// </summary>
        private static readonly string[] WeaklyIdentityTypes =
        {
            typeof(System.Reflection.MemberInfo).FullName,
            typeof(System.Reflection.ParameterInfo).FullName,
            typeof(string).FullName,
            typeof(System.Threading.Thread).FullName
        };

        /// <summary>
        /// List of the innermost class or struct whose visit is still open. ApplyRuleV3090 appends
        /// this and member hits to it.
        /// </summary>
        private List<ErrorInfo> errorClassNodes;
        /// <summary>
        /// One list per open declaration, so a nested type's hits stay separate from its outer
        /// type's hits and the outer list can be restored when the nested visit ends.
        /// </summary>
        private readonly Stack<List<ErrorInfo>> errorClassNodesStack = new Stack<List<ErrorInfo>>();

        public AnalyzerType AnalyzerType
        {
            get
            {
                return AnalyzerType.General;
            }
        }

        public string ErrorCode
        {
            get
            {
                return errorCode;
            }
        }

        public uint Level
        {
            get
            {
                return level;
            }
        }

        public uint CWEId
        {
            get
            {
                // Always zero here; each report passes its own CWE id instead.
                return 0;
            }
        }

        public void VisitClassDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            ClassDeclarationSyntax node, AnalysisResults results)
        {
            AnalyzeClassesAndStructures(model, visitInfo);
        }

        public void VisitStructDeclaration(SemanticModelAdapter model, VisitInfo visitInfo,
            StructDeclarationSyntax node, AnalysisResults results)
        {
            AnalyzeClassesAndStructures(model, visitInfo);
        }

        public void VisitInvocationExpression(SemanticModelAdapter model, VisitInfo visitInfo,
            InvocationExpressionSyntax node, AnalysisResults results)
        {
            var invocationName = node.GetOwnerTypeSymbol(model)?.FullName();

            // A null owner name fails this comparison, so unresolved calls are skipped.
            if (!Equals(invocationName, MonitorFullName))
                return;

            // Only Enter and TryEnter name a lock object; Exit and other Monitor methods are
            // ignored.
            if (!MonitorInterestMethods.Contains(node.GetTokenName().Value.ValueText))
                return;

            // For both methods, the object being locked is the first argument.
            var lockedObject = node.ArgumentList.Arguments.First().Expression;
            ApplyRuleV3090(model, lockedObject, results);
        }

        public void VisitLockStatement(SemanticModelAdapter model, VisitInfo visitInfo, LockStatementSyntax node,
            AnalysisResults results)
        {
            var lockedObject = node.Expression;
            ApplyRuleV3090(model, lockedObject, results);
        }


        /// <summary>
        /// Gives each class or struct visit a fresh list and stores it in the visit tag keyed by
        /// this rule. The after-visit handler can then fetch the list of the declaration that just
        /// finished, independent of the stack.
        /// </summary>
        private void AnalyzeClassesAndStructures(SemanticModelAdapter model, VisitInfo visitInfo)
        {
            errorClassNodes = new List<ErrorInfo>();
            visitInfo.Tag.Set(this, errorClassNodes);
            errorClassNodesStack.Push(errorClassNodes);
            // Reports for this and members are written when the subscribed node visit ends.
            // errorClassNodes is the list of the innermost declaration still being visited, so
            // ApplyRuleV3090 adds to the list of the enclosing declaration.
            visitInfo.AfterNodeVisit += VisitInfo_AfterBlockVisit;
        }


        private void ApplyRuleV3090(SemanticModelAdapter model, ExpressionSyntax node, AnalysisResults results)
        {
            ErrorType type;
            if (!AnalyzeLockedObject(model, node, out type))
                return;

            // Resets the level that a previous grouped report may have raised to 3.
            level = defaultLevel;
            if(type == ErrorType.This || type == ErrorType.Member)
            {
                errorClassNodes.Add( new ErrorInfo() { ErrorNode = node, ErrType = type });

                return;
            }

            // Short type name, such as Int32 rather than System.Int32, used in the message text.
            var nodeType = model.GetTypeSymbol(node)?.Name;
            string message;

            uint cweId;
            switch (type)
            {
                case ErrorType.Type:
                    cweId = CWEIdDeadlock;
                    message = AnalyzerResources.V3090MessageType;
                    break;

                case ErrorType.WeaklyIdentityType:
                    if (nodeType == null)
                        return;
                    cweId = CWEIdDeadlock;
                    message = string.Format(AnalyzerResources.V3090MessageWeakIdentity, nodeType);
                    break;
                case ErrorType.BoxedValueType:
                    if (nodeType == null)
                        return;
                    cweId = CWEIdImproperSynchronization;

                    string valType;

                    // For lock(count) with an int count, nodeType is Int32 and valType is count.
                    // For lock((object)count), nodeType is Object and valType is count. Other
                    // shapes, such as a member access, produce no report.
                    if (node.IsKind(SyntaxKind.IdentifierName))
                        valType = (node as IdentifierNameSyntax).Identifier.Text;
                    else if (node.IsKind(SyntaxKind.CastExpression))
                        valType = (node as CastExpressionSyntax).Expression.ToString();

                    else
                        return;

                    message = string.Format(AnalyzerResources.V3090BoxingValObjMessage,
                        nodeType,
                        valType);
                    break;

                case ErrorType.ObjectCreation:
                    cweId = CWEIdImproperSynchronization;
                    message = AnalyzerResources.V3090ObjectCreation;
                    break;

                default:
                    return;
            }

            results.AppendError(this, node, message, cwe: cweId);
        }

        /// <summary>
        /// Categories are tested in order and the first match wins. In a struct, this has a value
        /// type, but the ThisExpression test runs first, so it is classed as This rather than
        /// BoxedValueType. A null result from IsPublicMember counts as not a member.
        /// </summary>
        private bool AnalyzeLockedObject(SemanticModelAdapter model, ExpressionSyntax node, out ErrorType errType)
        {
            errType = ErrorType.None;
            var isError = true;

            var objTypeName = model.GetTypeSymbol(node)?.FullName();

            if (node.IsKind(SyntaxKind.ThisExpression))
                errType = ErrorType.This;
            else if (IsNewObjectCreation(node))
                errType = ErrorType.ObjectCreation;
            else if (IsBoxingFound(model, node))
                errType = ErrorType.BoxedValueType;
            else if (Equals(objTypeName, TypeFullName))
                errType = ErrorType.Type;
            else if (IsPublicMember(model, node) == true)
                errType = ErrorType.Member;
            else if (WeaklyIdentityTypes.Contains(objTypeName))
                errType = ErrorType.WeaklyIdentityType;     
            else isError = false;

            // This and member hits are dropped when the enclosing type is a private nested type,
            // or when that cannot be determined (null). The method returns false outright, so a
            // public string field in a private nested class is never retried against the listed
            // types.
            if((errType == ErrorType.This || errType == ErrorType.Member) && IsInPrivateInsertedClass(model, node) != false) 
                return false;

            return isError;

        }

        /// <summary>
        /// Matches lock(new object()) directly. It also matches any assignment inside the
        /// expression whose right side is an object creation, such as lock(_sync = new object()).
        /// </summary>
        private static bool IsNewObjectCreation(ExpressionSyntax node)
        {
            if (node.IsKind(SyntaxKind.ObjectCreationExpression))
                return true;

            var hasAssignment = node.DescendantNodesAndSelf()
                            .OfType<AssignmentExpressionSyntax>()
                            .Any(assign => assign.Right.IsKind(SyntaxKind.ObjectCreationExpression));

            return hasAssignment;
        }

        /// <summary>
        /// True when the expression itself has a value type, since passing it as the lock object
        /// boxes it. Otherwise, true only for a cast whose result is a reference type and whose
        /// operand is a value type, such as (object)42.
        /// </summary>
        private static bool IsBoxingFound(SemanticModelAdapter model, ExpressionSyntax node)
        {
            var nodeTypeSumbol = model.GetTypeSymbol(node);
            if (nodeTypeSumbol != null && nodeTypeSumbol.IsValueType)
                return true;

            if (!node.IsKind(SyntaxKind.CastExpression))
                return false;

            var castedNode = (CastExpressionSyntax)node;
            if (nodeTypeSumbol != null && nodeTypeSumbol.IsReferenceType)
            {
                var castedTypeSumbol = model.GetTypeSymbol(castedNode.Expression);
                return castedTypeSumbol?.IsValueType ?? false;
            }
            return false;
        }

        /// <summary>
        /// Three-valued result. It is null when the symbol or enclosing type cannot be resolved, or
        /// when a property is not shown to be trivial. It is false for anything other than a field,
        /// property or event, and for accessibility other than plain public or internal (protected
        /// internal fails this test). It is also false for members owned by a type outside the
        /// enclosing type and its base types.
        /// </summary>
        private static bool? IsPublicMember(SemanticModelAdapter model, SyntaxNode node)
        {
            var smb = model.GetSymbol(node);

            if (smb == null)
                return null;
            if (smb.Kind != SymbolKind.Field && smb.Kind != SymbolKind.Property && smb.Kind != SymbolKind.Event)
                return false;
            if (smb.DeclaredAccessibility != Accessibility.Public && smb.DeclaredAccessibility != Accessibility.Internal)
                return false;

            var nodeTypeDeclaration = node.UpToKind(new[] { SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration }) as TypeDeclarationSyntax;
            var nodeTypeSymbol = model.GetTypeSymbol(nodeTypeDeclaration);
            if (nodeTypeSymbol == null)
                return null;

            if (smb is IPropertySymbol property)
            {
                var isTrivalProperty = TypeUtils.IsTrivialProperty(model, property, false);
                if (isTrivalProperty != true)
                    return null;
            }

            // For lock(Other.Instance.Sync), where Sync belongs to an unrelated class, neither
            // test matches and the result is false.
            if (!smb.ContainingType.EqualsSymbol(nodeTypeSymbol, false) &&
                !nodeTypeSymbol.GetAllBaseType().Any(bt => smb.ContainingType.EqualsSymbol(bt, false)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true for a private type whose declaration sits inside another class or struct
        /// declaration. Returns null when the enclosing declaration or its symbol cannot be found.
        /// </summary>
        private static bool? IsInPrivateInsertedClass(SemanticModelAdapter model, ExpressionSyntax node)
        {
            var typeDeclaration = node.UpToKind(new[] { SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration }) as TypeDeclarationSyntax;
            if (typeDeclaration == null)
                return null;

            var typeSymbol = model.GetTypeSymbol(typeDeclaration);
            if (typeSymbol == null)
                return null;

            return typeSymbol.DeclaredAccessibility == Accessibility.Private &&
                   typeDeclaration.Parent.UpToKind(new[] { SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration }) != null;
        }

        /// <summary>
        /// Runs when a subscribed class or struct visit ends. It pops that declaration's list and
        /// makes the outer one current, so later locks in the outer body are recorded against the
        /// outer type.
        /// </summary>
        private void VisitInfo_AfterBlockVisit(object sender, AfterBlockVisitEventArgs e)
        {
            level = 3;

            if (errorClassNodesStack.Count > 0)
                errorClassNodesStack.Pop();
            if (errorClassNodesStack.Count > 0)
                errorClassNodes = errorClassNodesStack.Peek();

            // Taken from the finished visit's tag rather than the stack, so the reports always use
            // the list created for that declaration.
            var errorNodes = e.VisitInfo.Tag.Get<List<ErrorInfo>>(this);

            if (errorNodes == null)
                return;

            var thisNode = errorNodes.Where(p => Equals(p.ErrType, ErrorType.This));
            if(thisNode.Any())
                WriteLockThisErrors(thisNode, e.Results);

            var memberNodes = errorNodes.Where(p => Equals(p.ErrType, ErrorType.Member));
            if (memberNodes.Any())
                WriteLockPublicMembersErrors(memberNodes, e.Results, e.Model);
        }

        /// <summary>
        /// Writes one report per declaration. The first line is the type name's line, followed by
        /// each lock(this) line, truncated to five lines in all. With six lock(this) sites, only
        /// the declaration line and the first four sites are listed.
        /// </summary>
        private void WriteLockThisErrors(IEnumerable<ErrorInfo> errors, AnalysisResults results)
        {
            var container = errors.First().ErrorNode.UpToKind(new[] { SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration })
                as TypeDeclarationSyntax;

            if (container == null)
                return;

            var errorLines = new List<int>() { (container.Identifier.GetLineNumber()) };
            errorLines.AddRange(errors.Select(p => p.ErrorNode.GetLineNumber()));
            results.AppendError(this,
                errorLines.Take(MaxLinesInMessage),
                string.Format(AnalyzerResources.V3090MessageThis, container.Identifier.ValueText),
                cwe: CWEIdDeadlock);
        }

        /// <summary>
        /// Writes one report per distinct member. Hits are grouped with ErrorInfoComparer so that
        /// two locks on the same field produce one report.
        /// </summary>
        private void WriteLockPublicMembersErrors(IEnumerable<ErrorInfo> errors, AnalysisResults resuls, SemanticModelAdapter model)
        {
            var errorLines = new List<int>();
            var errInfComp = new ErrorInfoComparer(model);
            var errorNodes = errors.Distinct(errInfComp).ToList();
            var container = errorNodes.First().ErrorNode.UpToKind(new[] { SyntaxKind.ClassDeclaration, SyntaxKind.StructDeclaration }) 
                as TypeDeclarationSyntax;

            if (container == null)
                return;

            var containerName = container.Identifier.ValueText;
            var containerType = container.IsKind(SyntaxKind.ClassDeclaration) ? "class" : "struct";

            foreach (var errInfo in errorNodes)
            {
                errorLines.Clear();

                var memberDeclaration = model.GetSymbol(errInfo.ErrorNode)?.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();

                // Skips members that cannot be resolved to syntax, or whose declaration lies in
                // another file than the lock, such as an inherited member or a partial declaration
                // elsewhere.
                if (memberDeclaration is null || !Equals(memberDeclaration.SyntaxTree.FilePath, errInfo.ErrorNode.SyntaxTree.FilePath))
                    continue;

                var memberDeclarationLine = memberDeclaration.GetLineNumber();
                errorLines.Add(memberDeclarationLine);
                errorLines.AddRange(errors.Where(p => errInfComp.Equals(p, errInfo)).Select(p=> p.ErrorNode.GetLineNumber()).Except(errorLines));
                var memberName = GetMemberName(errInfo.ErrorNode);
                resuls.AppendError(this, 
                    errorLines.Take(MaxLinesInMessage),
                    string.Format(AnalyzerResources.V3090MessagePublicMember, memberName),
                    string.Format(AnalyzerResources.V3090VerboseMessagePublicMember, memberName, containerType, containerName),
                    cwe: CWEIdDeadlock);
            }
        }

        /// <summary>
        /// Strips a leading this., so this.Sync is reported as Sync. Other expressions, such as
        /// Owner.Sync, keep their full normalized text.
        /// </summary>
        private static string GetMemberName(SyntaxNode node)
        {

            var memberName = node.GetNormalizedText();

            
            if (node.IsKind(SyntaxKind.SimpleMemberAccessExpression))
            {
                var member = node as MemberAccessExpressionSyntax;

                if(member.Expression.IsKind(SyntaxKind.ThisExpression))
                {
                    memberName = member.Name.GetNormalizedText();
                }
            }

            return memberName;

        }

        enum ErrorType
        {
            None,
            This,
            Type,
            Member,
            WeaklyIdentityType,
            BoxedValueType,
            ObjectCreation
        };

        struct ErrorInfo
        {
            public SyntaxNode ErrorNode { get; set; }
            public ErrorType ErrType { get; set; }
        };

        /// <summary>
        /// Treats two hits as equal when they share a node or refer to the same variable. Hashing
        /// goes through the resolved symbol, and an unresolved node hashes to 0, so such nodes all
        /// fall in one bucket and are compared one by one.
        /// </summary>
        class ErrorInfoComparer : IEqualityComparer<ErrorInfo>
        {
            private readonly SemanticModelAdapter m_model;

            public ErrorInfoComparer(SemanticModelAdapter model)
            {
                m_model = model;
            }

            public bool Equals(ErrorInfo x, ErrorInfo y)
            {
                if (x.ErrorNode == y.ErrorNode)
                {
                    return true;
                }
                return SyntaxNodeUtils.AreNodesTheSameVariable(m_model, x.ErrorNode, y.ErrorNode);
            }

            public int GetHashCode(ErrorInfo obj)
            {
                var symbol = m_model.GetSymbol(obj.ErrorNode);
                if (symbol == null)
                {
                    return 0;
                }

                return SymbolEqualityComparer.Default.GetHashCode(symbol);
            }
        }
    }
}
