/*
 * Option bits that combine; None is 0 and asks for neither behaviour.
 */
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Utils {
	[Flags]
	internal enum AllExpressionsOptions {
		None,
		ReturnFirstElement = 1,
		GetElementaryNode = 1 << 1,
	}
}
