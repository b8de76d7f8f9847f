using Microsoft.CodeAnalysis;

namespace BelraVex.ObmeRix.Core.VirtualValues {
  /// <summary>
  /// Represents an optimization event that throws information about an identifier occurence 
  /// and contains information related to the occurence's frequency and syntax node wrapper.
  /// </summary>
  public abstract class OptimizationEvent : IEvent {
    
    public SyntaxNode OriginatingNode { get; set; } 
    /// <summary>
    /// Gets the syntax node wrapper of this event.
    /// </summary>
    public SyntaxNode Site { get; private set; }

    /// <summary>
    /// Gets frequency of this event's existence. 
    /// This property value could change depending on that this instance of event has been added to another event, 
    /// but not on that this instance has been transmitted (imported) anywhere.
    /// </summary>
    public float LocalEventFrequency { get; private set; }
    /// <summary>
    /// Gets frequency of this event's existence. 
    /// This property value could change depending on that this instance of event has been transmitted (imported)
    /// but not on that this instance has been added to another event.
    /// </summary>
    public float GlobalEventFrequency { get; private set; }
    
    /// <summary>
    /// Creates a new optimization event instance.
    /// </summary>
    /// <param name="site">Syntax node wrapper of this event instance.</param>
    /// <param name="eventFrequency">Frequency of event's existence.</param>
    public OptimizationEvent(SyntaxNode site, float eventFrequency) {
      // With this constructor the originating node is the site itself.
      Initialize(site, site, eventFrequency);
    }
    
    public OptimizationEvent(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency) {
      Initialize(site, originatingNode, eventFrequency);
    }

    private void Initialize(SyntaxNode site, SyntaxNode originatingNode, float eventFrequency) {
      Site = site;
      OriginatingNode = originatingNode;
      // Local and global frequency start out equal and then change independently.
      LocalEventFrequency = GlobalEventFrequency = eventFrequency;
    }

    
    public abstract IEvent Clone();

    /// <summary>
    /// Returns a clone whose global frequency is multiplied by the given frequency; local frequency
    /// stays the same. Clone must return an OptimizationEvent, otherwise newEvent is null.
    /// </summary>
    public OptimizationEvent CreateEventForNewInterprocLevel(float frequency) {
      OptimizationEvent newEvent = Clone() as OptimizationEvent;
      newEvent.GlobalEventFrequency = newEvent.GlobalEventFrequency * frequency;
      return newEvent;
    }

    public void IncreaseGlobalFrequency(float additionalFrequency) {
      GlobalEventFrequency += additionalFrequency;
    }

    protected void CopyFrequencyFrom(OptimizationEvent otherEvent) {
      LocalEventFrequency = otherEvent.LocalEventFrequency;
      GlobalEventFrequency = otherEvent.GlobalEventFrequency;
    }
    
    /// <summary>
    /// Equality and hashing depend only on the site and the concrete type, so events with different
    /// frequencies at the same site count as equal.
    /// </summary>
    public override int GetHashCode() {
      return Site.GetHashCode();
    }

    public override bool Equals(object obj) {
      return 
        obj?.GetType() == this.GetType() && 
        Site.Equals((obj as OptimizationEvent).Site);
    }
  }
}
