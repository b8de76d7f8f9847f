/*
 * Reports whether a type name is one of five listed framework types, such as MemoryStream and
 * HttpClient.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace BelraVex.ObmeRix.Rules.RulesUtils
{
	static class DisposableRulesUtils
	{
		private static string[] _notDisposableTypes = new string[]
		{
			typeof(UnmanagedMemoryAccessor).FullName,
			typeof(MemoryStream).FullName,
			typeof(StringReader).FullName,
			typeof(StringWriter).FullName,
			typeof(HttpClient).FullName,
		};
		/// <summary>
		/// Needs the exact, case-sensitive full name, so "MemoryStream" alone returns false.
		/// </summary>
		public static bool IsFictionalDisposeClass(string type) => _notDisposableTypes.Contains(type);
	}
}
