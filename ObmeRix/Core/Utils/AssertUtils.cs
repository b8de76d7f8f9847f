/*
 * Runtime checks that throw a private exception type on failure, so callers cannot catch it by its
 * own type; every public check sends its message through one throw helper.
 */
using System.Diagnostics;
using System;

namespace BelraVex.ObmeRix.Core.Utils;

/// <summary>
/// Assertions that exist only in builds defining ASSERT_ENABLED; otherwise calls and their argument
/// evaluation are removed.
/// </summary>
public class AssertUtils
{
    /// <summary>
    /// Private, so code outside this class can catch it only as a general Exception.
    /// </summary>
    private class AssertException(string message) : Exception(message);

    private static void ThrowAssertException(string message) =>
        throw new AssertException(message);

    [Conditional("ASSERT_ENABLED")]
    public static void Fail(string message) =>
        ThrowAssertException(message);

    [Conditional("ASSERT_ENABLED")]
    public static void IsFalse(bool condition, string message)
    {
        if (condition)
            ThrowAssertException(message);
    }

    [Conditional("ASSERT_ENABLED")]
    public static void IsTrue(bool condition, string message)
    {
        if (!condition)
            ThrowAssertException(message);
    }

    /// <summary>
    /// When T is a non-nullable value type, the null check is always false and this never throws.
    /// </summary>
    [Conditional("ASSERT_ENABLED")]
    public static void IsNotNull<T>(T? value, string message = "Unexpected null reference")
    {
        if (value is null)
            ThrowAssertException(message);
    }
}
