/*
 * Caches each symbol's ToString text per thread, so repeated lookups such as the namespace
 * comparisons in the annotation matchers skip re-formatting.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;

// ReSharper disable once CheckNamespace
namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
  public static class SymbolNameCache
  {
    /// <summary>
    /// Keeps one dictionary per thread, so no locking is needed; entries stay until
    /// ResetCacheForCurrentThread clears the calling thread's map.
    /// </summary>
    private static readonly ThreadLocal<Dictionary<ISymbol, string>> _symbolStringCache
      = new ThreadLocal<Dictionary<ISymbol, string>>(
      () => new Dictionary<ISymbol, string>(SymbolEqualityComparer.Default));

    public static string GetCachedSymbolString(this ISymbol symbol)
    {
      if (symbol == null)
        return string.Empty;

      var cache = _symbolStringCache.Value;

      if (cache.TryGetValue(symbol, out var result))
      {
        return result;
      }

      try
      {
        result = symbol.ToString();
        cache.Add(symbol, result);

        return result;
      }
      catch (NullReferenceException)
      {
        // A ToString failure yields an empty string that is not cached, so the next call tries
        // again.
        return string.Empty;
      }
    }

    public static void ResetCacheForCurrentThread()
    {
      _symbolStringCache.Value.Clear();
    }
  }
}
