/*
 * Base for rules that warn when events of type T occur often in frequently executed code. Events
 * are sorted by descending frequency and cut into groups of at most EventsNumberLimitInOneWarning,
 * and each group whose summed frequency reaches LowFrequencyThreshold becomes one warning leveled
 * by TryGetLevel. The interprocedural path does the same for each node carrying imported events,
 * after grouping them by enclosing declaration and scaling frequencies by the node's frequency.
 * Subclasses supply the rule info and message text, and CreateMessagePrefix helps them word it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using BelraVex.ObmeRix.Analyzer;
using BelraVex.ObmeRix.Analyzer.Core;
using BelraVex.ObmeRix.Analyzer.Core.Utils;
using BelraVex.ObmeRix.Analyzer.Core.Walkers;
using BelraVex.ObmeRix.Analyzer.Rules.Base;
using BelraVex.ObmeRix.Core.VirtualValues;
using SyntaxNodeExtensions =
  BelraVex.ObmeRix.Analyzer.Core.Utils.SyntaxNodeExtensions;

namespace BelraVex.ObmeRix.Rules.Base {
  public abstract class PerformanceDegradationWhenAccessingRuleBase<T> : FrequentlyExecutedCodeRuleBase<T>
    where T : OptimizationEvent {
    /// <summary>
    /// Shared by ApplyRule and ApplyRuleInterprocedurally and cleared by Reset. Each increment
    /// follows an equality check against the cap, so the counter stops at the cap rather than
    /// wrapping. A cap of 0 suppresses every warning.
    /// </summary>
    private byte _warningsNumber;
    
    /// <summary>
    /// With the defaults, a summed frequency below 0.25 gives no warning, [0.25, 1) gives level 3,
    /// [1, 2) gives level 2, and 2 or more gives level 1.
    /// </summary>
    protected virtual float LowFrequencyThreshold { get; } = 0.25f;

    protected virtual float MediumFrequencyThreshold { get; } = 1f;

    protected virtual float HighFrequencyThreshold { get; } = 2f;

    protected virtual byte EventsNumberLimitInOneWarning { get; } = 3;

    protected virtual byte WarningNumberLimitInOneFrequentlyMethod { get; } = 255;

    private const string _prefixForPropertyMessages = "property";

    private const string _prefixForMethodMessages = "method";

    private const string _prefixForPropertyAndMethodMessages = "method and property";

    private const string _usingPrefixForMethodMessages = "Calling such method";

    private const string _usingPrefixForPropertyMessages = "Using such property";

    private const string _usingPrefixForPropertyAndMethodMessages = "Using such member";
    
    protected abstract IRuleInfo GetRuleInfo();

    protected abstract void CreateMessages(SemanticModelAdapter model, List<T> resultEvents, out string defaultMessage,
      out string verboseMessage, out string verbMsgFormatString);

    protected abstract void CreateInterproceduralMessages(SemanticModelAdapter model, List<T> resultEvents, InterproceduralNodeEventsInfo nodeEvents,
      out string defaultMessage, out string verboseMessage, out string verbMsgFormatString);

    /// <summary>
    /// When true, an event is kept only if GetFilteredEvents accepts it. That means a static member
    /// used inside a loop, or an event paired with another event on the same variable.
    /// </summary>
    protected virtual bool FilterMatchPairEvents => false;

    protected override void Reset() {
      _warningsNumber = 0;
    }

    protected override void ApplyRule(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results) {
      // Nothing was collected for this method, so there is nothing to group.
      if (RuleIssues.Count == 0) {
        return;
      }

      if (_warningsNumber == WarningNumberLimitInOneFrequentlyMethod) {
        return;
      }

      // Sorting by span after frequency makes equal-frequency events fall into groups in source
      // order, so the output is deterministic.
      var sortedRuleIssues = (FilterMatchPairEvents ? GetFilteredEvents(model, RuleIssues) : RuleIssues)
       .OrderByDescending(ev => ev.LocalEventFrequency)
       .ThenBy(ev => ev.Site.Span);

      var significantEvents = new List<IEnumerable<T>>();

      // The sorted query is evaluated again on each Count and Skip. Example: 7 events with a limit
      // of 3 give groups of 3, 3 and 1. The int index does not wrap, so the loop ends for any
      // event count.
      for (int i = 0; i < sortedRuleIssues.Count(); i += EventsNumberLimitInOneWarning) {
        var significantEventsGroup = sortedRuleIssues.Skip(i).Take(EventsNumberLimitInOneWarning);
        significantEvents.Add(significantEventsGroup);
      }

      // Each group is a deferred Skip/Take query over the sorted sequence, re-evaluated by Sum and
      // by the OrderBy calls below.
      foreach (var significantEventsGroup in significantEvents) {
        if (_warningsNumber == WarningNumberLimitInOneFrequentlyMethod) {
          break;
        }

        // Example: local frequencies 0.5, 0.4 and 0.3 sum to 1.2, which TryGetLevel maps to level
        // 2.
        var allFrequency = significantEventsGroup.Sum(ev => ev.LocalEventFrequency);
        if (TryGetLevel(allFrequency, out var level)) {
          // Sites and the events passed to CreateMessages use the same span order, so the message
          // text lines up with the reported nodes.
          var significantEventsSites = significantEventsGroup
           .OrderBy(ev => ev.Site.Span)
           .Select(ev => ev.Site).ToList();
          CreateMessages(model, significantEventsGroup.OrderBy(ev => ev.Site.Span).ToList(), out var defaultMessage, out var verboseMessage, out var verbMsgFormatString);
          results.AppendError(GetRuleInfo(), significantEventsSites, defaultMessage, verboseMessage,
            level: level, verboseMessageTemplate: verbMsgFormatString);
          // Only emitted warnings count toward the cap; groups below the low threshold do not.
          _warningsNumber++;
        }
      }
    }

    protected override void ApplyRuleInterprocedurally(SemanticModelAdapter model, VisitInfo visitInfo, AnalysisResults results) {
      if (_warningsNumber == WarningNumberLimitInOneFrequentlyMethod) {
        return;
      }

      foreach (var nodeEvents in NodesWithInterproceduralEvents) {
        // Only events of type T count, and nodes that carry none are skipped.
        var eventsInfo = nodeEvents.Events.OfType<T>();
        if (!eventsInfo.Any()) {
          continue;
        }

        // Grouping by declaration first means pair matching only compares events from the same
        // declaration.
        var sortedRuleIssues = ProcessInterproceduralRuleIssues(model, eventsInfo)
         .OrderByDescending(ev => ev.LocalEventFrequency)
         .ThenBy(ev => ev.Site.Span);

        var significantEvents = new List<IEnumerable<T>>();

        for (int i = 0; i < sortedRuleIssues.Count(); i += EventsNumberLimitInOneWarning) {
          var significantEventsGroup = sortedRuleIssues.Skip(i).Take(EventsNumberLimitInOneWarning);
          significantEvents.Add(significantEventsGroup);
        }

        foreach (var significantEventsGroup in significantEvents) {
          if (_warningsNumber == WarningNumberLimitInOneFrequentlyMethod) {
            break;
          }

          // Unlike ApplyRule, this uses GlobalEventFrequency multiplied by the node's frequency.
          // Example: global frequencies 0.5 and 0.5 at node frequency 2 sum to 2, giving level 1.
          var allFrequency = significantEventsGroup.Sum(ev => ev.GlobalEventFrequency * nodeEvents.InterproceduralNodeFrequency);
          if (TryGetLevel(allFrequency, out var level)) {
            var significantEventsSites = significantEventsGroup
             .OrderBy(ev => ev.Site.Span)
             .Select(ev => ev.Site).ToList();

            // The interprocedural node comes first, followed by the event sites in source order.
            var list = new List<SyntaxNode>(1 + significantEventsSites.Count){nodeEvents.InterproceduralNode};
            list.AddRange(significantEventsSites);

            CreateInterproceduralMessages(model, significantEventsGroup.OrderBy(ev => ev.Site.Span).ToList(), nodeEvents, out var defaultMessage, out var verboseMessage, out var verbMsgFormatString);
            results.AppendError(GetRuleInfo(), list, defaultMessage, verboseMessage,
              level: level, verboseMessageTemplate: verbMsgFormatString);
            _warningsNumber++;
          }
        }
      }
    }

    protected override bool IsAppropriateEvent(IEvent @event, SemanticModelAdapter model) {
      return @event is T;
    }

    /// <summary>
    /// Returns false with level 0 below LowFrequencyThreshold. Otherwise higher sums get smaller
    /// level numbers. The comparisons are strict, so a sum exactly at a threshold moves to the next
    /// band: with the defaults, 1.0 gives level 2, not 3.
    /// </summary>
    private bool TryGetLevel(float allFrequency, out uint level) {
      level = 0;

      if (allFrequency < LowFrequencyThreshold) {
        return false;
      }

      if (allFrequency < MediumFrequencyThreshold) {
        level = 3;
      }
      else if (allFrequency < HighFrequencyThreshold) {
        level = 2;
      }
      else {
        level = 1;
      }

      return true;
    }

    /// <summary>
    /// The result follows dictionary enumeration order, so callers sort it afterwards.
    /// </summary>
    private List<T> ProcessInterproceduralRuleIssues(SemanticModelAdapter model, IEnumerable<T> allEvents) {
      var interproceduralEventsForOneNode = new List<T>();
      var eventsGroupedByDeclaration = GroupEventsByDeclaration(allEvents);
      foreach (var eventsInfo in eventsGroupedByDeclaration) {
        interproceduralEventsForOneNode.AddRange(FilterMatchPairEvents
          ? GetFilteredEvents(model, eventsInfo.Value)
          : eventsInfo.Value);
      }

      return interproceduralEventsForOneNode;
    }

    /// <summary>
    /// Events whose UpToDeclaration returns null are dropped and never reach a warning.
    /// </summary>
    private Dictionary<SyntaxNode, List<T>> GroupEventsByDeclaration(IEnumerable<T> allEvents) {
      var eventsByDeclaration = new Dictionary<SyntaxNode, List<T>>();

      foreach (var iEvent in allEvents) {
        var declaration = iEvent.Site.UpToDeclaration();
        if (declaration != null) {
          if (eventsByDeclaration.TryGetValue(declaration, out var eventsInfo)) {
            eventsInfo.Add(iEvent);
          }
          else {
            eventsByDeclaration.Add(declaration, new List<T> {iEvent});
          }
        }
      }

      return eventsByDeclaration;
    }

    /// <summary>
    /// A site that resolves to a static symbol inside a loop passes outright. Everything else,
    /// including a site whose model adapter or symbol is null, has to find a partner through
    /// MatchedPair.
    /// </summary>
    private List<T> GetFilteredEvents(SemanticModelAdapter model, IEnumerable<T> eventsInfo) {
      var filteredEvents = new List<T>();
      foreach (var currentEvent in eventsInfo) {
        var symbol = model.GetModelAdapter(currentEvent.Site)?.GetSymbol(currentEvent.Site);
        if (symbol != null && symbol.IsStatic && currentEvent.Site.IsInsideLoop()) {
          filteredEvents.Add(currentEvent);
        }
        else {
          if (MatchedPair(model, currentEvent, eventsInfo)) {
            filteredEvents.Add(currentEvent);
          }
        }
      }

      return filteredEvents;
    }

    /// <summary>
    /// Compares the event against every event in the set, skipping its own site. This makes the
    /// filtering quadratic in the number of events.
    /// </summary>
    private bool MatchedPair(SemanticModelAdapter model, T currentEvent, IEnumerable<T> allEvents) {
      foreach (var otherEvent in allEvents) {
        if (currentEvent.Site != otherEvent.Site &&
            IsAppropriateCase(model, currentEvent.Site, otherEvent.Site)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Rejects the pair if either node has no line number (-1) or if the two nodes are not the same
    /// variable by value. Otherwise it asks AnalyzeUsageBetween about the span from the earlier
    /// node to the later one with the WriteValue option. Only an explicit true counts as a match.
    /// </summary>
    private bool IsAppropriateCase(SemanticModelAdapter model, SyntaxNode currentNode, SyntaxNode otherNode) {
      var currentExpressionLine = currentNode.GetLineNumber();
      var otherExpressionLine = otherNode.GetLineNumber();

      if (currentExpressionLine == -1 ||
          otherExpressionLine == -1 ||
          !SyntaxNodeUtils.AreNodesTheSameVariable(model, currentNode, otherNode,
            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true)) {
        return false;
      }

      return currentNode.SpanStart < otherNode.SpanStart
        ? SyntaxNodeUtils.AnalyzeUsageBetween(model, currentNode, otherNode, SyntaxNodeUtils.UsageAnalysisOptions.WriteValue,
            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, false) == true
        : SyntaxNodeUtils.AnalyzeUsageBetween(model, otherNode, currentNode, SyntaxNodeUtils.UsageAnalysisOptions.WriteValue,
            SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, false) == true;
    }

    /// <summary>
    /// Any invocation together with any member access gives "method and property". Member accesses
    /// alone give "property", and everything else, including an empty list, gives "method". When
    /// all sites are the same variable, the verbose prefix names the member. With
    /// setVerbosePrefixAlways true, the default prefix takes that name too.
    /// </summary>
    protected static void CreateMessagePrefix(SemanticModelAdapter model, List<SyntaxNode> sites,
      out string defaultPrefix, out string verbosePrefix, out string usingPrefix, bool? setVerbosePrefixAlways = null) {
      defaultPrefix = string.Empty;
      verbosePrefix = string.Empty;
      usingPrefix = string.Empty;

      bool hasInvocation = false;
      bool hasPropertyAccess = false;

      foreach (var site in sites) {
        if (site is InvocationExpressionSyntax) {
          hasInvocation = true;
        }

        if (site is MemberAccessExpressionSyntax) {
          hasPropertyAccess = true;
        }
      }

      if (hasInvocation && hasPropertyAccess) {
        defaultPrefix = _prefixForPropertyAndMethodMessages;
        usingPrefix = _usingPrefixForPropertyAndMethodMessages;
      }
      else if (hasPropertyAccess) {
        defaultPrefix = _prefixForPropertyMessages;
        usingPrefix = _usingPrefixForPropertyMessages;
      }
      else {
        defaultPrefix = _prefixForMethodMessages;
        usingPrefix = _usingPrefixForMethodMessages;
      }
      
      // sites[0] exists here because AllNodesAreIdentical returns false for an empty list.
      if (AllNodesAreIdentical(model, sites)) {
        verbosePrefix = GetMessagePrefixForIdenticalNodes(sites[0]);
        if (setVerbosePrefixAlways == true) {
          defaultPrefix = verbosePrefix;
        }
      }
      else {
        verbosePrefix = defaultPrefix;
      }

      return;

      // An invocation is named by its method name and a member access by its normalized text. Any
      // other node falls back to the generic "method and property" wording.
      string GetMessagePrefixForIdenticalNodes(SyntaxNode site) {
        if (site is InvocationExpressionSyntax invocation) {
          return $"the '{invocation.GetMethodName()}' method";
        }

        if (site is MemberAccessExpressionSyntax memberAccess) {
          return $"the '{memberAccess.GetNormalizedText()}' property";
        }

        return _prefixForPropertyAndMethodMessages;
      }

      // An empty list returns false and a single site returns true. Otherwise every site must be
      // the same variable, by value, as the first one.
      bool AllNodesAreIdentical(SemanticModelAdapter model, List<SyntaxNode> sites) {
        if (sites.Count == 0) {
          return false;
        }

        if (sites.Count == 1) {
          return true;
        }

        return sites.All(site => SyntaxNodeUtils.AreNodesTheSameVariable(model, site, sites[0],
          SyntaxNodeUtils.NodesComparrisonOptions.CompareByValueAlways, null, null, true));
      }
    }
  }
}
