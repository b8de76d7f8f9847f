/*
 * Enumerates assembly names from a native assembly enumerator and returns them as AssemblyName
 * objects. ReadCache can build a name object to filter the enumeration, then creates the
 * enumerator and walks it until it reports the end. Each entry becomes a display-name string
 * through GetDisplayName. Native calls return HRESULTs, which are turned into exceptions, and any
 * exception stops the walk while keeping the names already collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

// ReSharper disable once CheckNamespace
namespace BelraVex.ObmeRix.Analyzer.Core.Utils
{
  internal static class FusionApiWrapper
  {
    [SecurityCritical]
    public static IList<AssemblyName> ReadCache(string name, uint nFlag = 2)
    {
      var assemblyNames = new List<AssemblyName>();
      IAssemblyEnum assemblyEnum = null;
      IAssemblyName nextName = null;
      IAssemblyName targetName = null;
      IApplicationContext applicationContext = null;

      try
      {
        var num = 0;
        // With a null name no filter object is built, and targetName stays null when it is passed
        // to the enumerator.
        if (name != null)
        {
          num = NativeMethods.CreateAssemblyNameObject(out targetName, name, 1U, IntPtr.Zero);
          if (num != 0)
          {
            Marshal.ThrowExceptionForHR(num);
          }
        }

        num = NativeMethods.CreateAssemblyEnum(out assemblyEnum, applicationContext, targetName, nFlag, IntPtr.Zero);
        if (num != 0)
        {
          Marshal.ThrowExceptionForHR(num);
        }

        while (true)
        {
          // A zero result yields another entry. A positive code ends the loop normally, and a
          // negative one throws, which the catch below turns into returning the partial list.
          int retVal = assemblyEnum.GetNextAssembly(out applicationContext, out nextName, 0U);
          if (retVal != 0)
          {
            if (retVal < 0)
            {
              Marshal.ThrowExceptionForHR(retVal);
            }
            break;
          }

          // Entries whose display name cannot be read come back null and are skipped rather than
          // ending the walk.
          var displayName = GetDisplayName(nextName, 167);

          if (displayName == null)
            continue;

          assemblyNames.Add(new AssemblyName(displayName));
        }
      }
      catch (Exception)
      {
      }

      // Reached both on success and after any exception, so callers get an empty or partial list
      // and never an exception.
      return assemblyNames;
    }

    [SecuritySafeCritical]
    private static unsafe string GetDisplayName(IAssemblyName aName, uint dwDisplayFlags)
    {
      var cchBuffer = 0u;
      string str = null;
      // The first call passes no buffer, only to learn the required length in characters, which
      // lands in cchBuffer.
      aName.GetDisplayName(IntPtr.Zero, ref cchBuffer, dwDisplayFlags);
      if (cchBuffer > 0U)
      {
        // Allocates two bytes per UTF-16 character plus one extra character for the terminator; a
        // length of 40 allocates 82 bytes. fixed pins the array so the native call can write
        // through the pointer.
        fixed (byte* pDisplayName = new byte[((int)cchBuffer + 1) * 2])
        {
          var num = (IntPtr)pDisplayName;
          aName.GetDisplayName(num, ref cchBuffer, dwDisplayFlags);
          str = Marshal.PtrToStringUni(num);
        }

      }
      return str;
    }

    [SecuritySafeCritical]
    private static unsafe string GetProperty(IAssemblyName aName, uint asm_name_flags)
    {
      var pcbBuffer = 0u;
      string str = null;
      aName.GetProperty(asm_name_flags, IntPtr.Zero, ref pcbBuffer);
      if (pcbBuffer > 0U)
      {
        fixed (byte* propValue = new byte[((int)pcbBuffer + 1) * 2])
        {
          var num = (IntPtr)propValue;
          aName.GetProperty(asm_name_flags, num, ref pcbBuffer);
          str = Marshal.PtrToStringUni(num);
        }
      }
      return str;
    }

    private static string PtrToStringUni(IntPtr pointer, int size)
    {
      if (pointer == IntPtr.Zero)
        return string.Empty;

      var unicodeName = Marshal.PtrToStringUni(pointer);
      if (string.IsNullOrEmpty(unicodeName))
        return string.Empty;

      return unicodeName.Length > size
        ? unicodeName.Substring(0, size)
        : unicodeName;
    }

    private static bool CulturesEqual(CultureInfo refCI, CultureInfo defCI)
    {
      var defaultIsInvariant = defCI.Equals(CultureInfo.InvariantCulture);

      if (refCI == null || refCI.Equals(CultureInfo.InvariantCulture))
        return defaultIsInvariant;

      if (defaultIsInvariant || !defCI.Equals(refCI))
        return false;

      return true;
    }
  }
}
