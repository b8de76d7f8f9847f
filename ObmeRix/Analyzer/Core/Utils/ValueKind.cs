/*
 * Combinable bits that classify an analyzed value; Global and Member are composite masks.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[Flags]
	public enum ValueKind {
		None = 0,
		Unknown = 1,
		Error = 1 << 1,
		This = 1 << 2,
		Local = 1 << 3,
		/// <summary>
		/// Global ORs six bits: field, parameter and return value, plus their member kinds. A test
		/// like (kind &amp; Global) != 0 accepts any of them, and Field belongs to both Global and
		/// Member.
		/// </summary>
		Global = Field | Parameter | FunctionReturnValue |
		         FieldMember | ParameterMember | FunctionReturnValueMember,
		Field = 1 << 4,
		Parameter = 1 << 5,
		FunctionReturnValue = 1 << 6,
		Member = Field | LocalMember | FieldMember |
		         ParameterMember | FunctionReturnValueMember,
		LocalMember = 1 << 7,
		FieldMember = 1 << 8,
		ParameterMember = 1 << 9,
		FunctionReturnValueMember = 1 << 10,
	}
}
