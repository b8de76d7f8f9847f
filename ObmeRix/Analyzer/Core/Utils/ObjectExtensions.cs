/*
 * Reports whether a value equals the default of its runtime type, not of T.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
  internal static class objectExtensions
  {
    public static bool IsEqualsDefault<T>(this T val)
    {
      if (val == null)
        return true;
      Type type = val.GetType();
      // Value types compare to a new default instance, such as 0 for int; references compare to
      // null.
      object obj = type.IsValueType ? Activator.CreateInstance(type) : (object) null;
      return val.Equals(obj);
    }
  }
}
