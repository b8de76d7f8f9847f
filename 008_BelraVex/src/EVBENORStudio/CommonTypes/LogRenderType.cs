/*
 * Report output formats, each tagged through a Description attribute with a suffix string, such as
 * .html, .csv or _totals.txt.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix.CommonTypes
{
	public enum LogRenderType
	{
		[Description(".html")]
		Html = 0,
		/// <summary>
		/// FullHtml carries an empty suffix string.
		/// </summary>
		[Description("")]
		FullHtml = 1,
		[Description("_totals.txt")]
		Totals = 2,
		[Description(".txt")]
		Txt = 3,
		[Description(".csv")]
		Csv = 4,
		[Description(".plog")]
		Plog = 5,
		[Description(".tasks")]
		TaskList = 6,
		[Description("_TeamCity.txt")]
		TeamCity = 7,
		[Description(".sarif")]
		Sarif = 8,
		/// <summary>
		/// Sarif and SarifVSCode share the .sarif suffix, so the suffix alone cannot tell them
		/// apart.
		/// </summary>
		[Description(".sarif")]
		SarifVSCode = 9,
		[Description(".json")]
		JSON = 10,
		[Description(".misra-compliance.html")]
		MisraCompliance = 11
	}
}
