using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;

using BelraVex.ObmeRix.Core.VirtualValues;

namespace BelraVex.ObmeRix.Analyzer.Core.Walkers
{
    /// <summary>
    /// What the walker knows about one node while the node and its children are walked: the model,
    /// the results, the tags rules leave on it, the variables visible in it and the virtual values
    /// that hold there. It lives in the walker's VisitInfoContainer from the moment the node is
    /// entered until its AfterNodeVisit handlers have run.
    /// </summary>
    public class VisitInfo
    {
        public VisitInfoContainer ParentContainer { get; }

        public SemanticModelAdapter Model { get; }

        public SyntaxNode Node { get; }

        public AnalysisResults Results => ParentContainer.Walker?.Result;

        /// <summary>
        /// Values the rules keep on this node, one per key (a rule or any other key object).
        /// </summary>
        public VisitInfoTag Tag { get; } = new VisitInfoTag();

        /// <summary>
        /// The variables declared by this node (null when it declares none).
        /// </summary>
        public VisibleVariablesContainer VisibleVariablesContainer { get; }

        /// <summary>
        /// The variables declared by this node and by every node around it, innermost first.
        /// </summary>
        public IEnumerable<SyntaxNode> VisibleVariables =>
            ParentContainer.SkipWhile(visitInfo => !ReferenceEquals(visitInfo, this))
                           .Where(visitInfo => visitInfo.VisibleVariablesContainer != null)
                           .SelectMany(visitInfo => visitInfo.VisibleVariablesContainer.Variables);

        /// <summary>
        /// Set on the visit infos that a dummy walker (a data-flow evaluator) builds: no rule sees them.
        /// </summary>
        public bool IsDummy { get; }

        public VirtualValuesContainer VirtualValues { get; set; }

        /// <summary>
        /// The values of the else branch of an if statement.
        /// </summary>
        public VirtualValuesContainer WhenFalseVirtualValues { get; set; }

        /// <summary>
        /// The values of each section of a switch statement.
        /// </summary>
        public Dictionary<SyntaxNode, VirtualValuesContainer> CaseContainers { get; set; }

        /// <summary>
        /// Raised once the node and all its children have been walked.
        /// </summary>
        public event AfterBlockVisitHandler AfterNodeVisit;

        public VisitInfo(
            VisitInfoContainer parentContainer,
            SemanticModelAdapter model,
            SyntaxNode node,
            VisibleVariablesContainer visibleVariablesContainer,
            bool isDummy)
        {
            ParentContainer = parentContainer;
            Model = model;
            Node = node;
            VisibleVariablesContainer = visibleVariablesContainer;
            IsDummy = isDummy;
        }

        internal void RaiseAfterNodeVisit()
        {
            AfterNodeVisit?.Invoke(this, new AfterBlockVisitEventArgs(this));
        }
    }

    /// <summary>
    /// The tags of one visit info. A key may be set to null: the node then hides the tags of the
    /// nodes around it for that key (see VisitInfoContainer.GetLastTag).
    /// </summary>
    public class VisitInfoTag
    {
        private Dictionary<object, object> _values;

        public void Set(object key, object value)
        {
            if (_values == null)
                _values = new Dictionary<object, object>();
            _values[key] = value;
        }

        public TType Get<TType>(object key) where TType : class
        {
            object value = null;
            _values?.TryGetValue(key, out value);
            return value as TType;
        }

        public bool Contains(object key)
        {
            return _values != null && _values.ContainsKey(key);
        }
    }

    /// <summary>
    /// The variables a node declares (parameters, loop, catch and using variables, members), which
    /// stay visible to the rules inside it.
    /// </summary>
    public class VisibleVariablesContainer
    {
        public SyntaxNode Node { get; }

        public IReadOnlyList<SyntaxNode> Variables { get; }

        public VisibleVariablesContainer(SyntaxNode node, IEnumerable<SyntaxNode> variables)
        {
            Node = node;
            Variables = variables.ToList();
        }

        public VisibleVariablesContainer(SyntaxNode node, params SyntaxNode[] variables)
            : this(node, (IEnumerable<SyntaxNode>)variables)
        {
        }
    }
}
