/*
 * Wraps one object value in a mutable field for sharing by reference.
 */
namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
  public class IntegerVariableWrapper
  {
    public object Value;
    public IntegerVariableWrapper(object value) => this.Value = value;
  }
}
