/*
 * Lists the output formats an analysis log can be rendered to, each tagged with a Description
 * attribute that holds its file name suffix.
 */
using System.ComponentModel;

namespace BelraVex.ObmeRix.CommonTypes
{
    public enum LogRenderType
    {
        [Description(".html")]
        Html,

        /// <summary>
        /// FullHtml carries an empty suffix, unlike Html.
        /// </summary>
        [Description("")]
        FullHtml,

        [Description("_totals.txt")]
        Totals,

        [Description(".txt")]
        Txt,

        [Description(".csv")]
        Csv,

        [Description(".plog")]
        Plog,

        [Description(".tasks")]
        TaskList,

		[Description("_TeamCity.txt")]
		TeamCity,

        [Description(".sarif")]
        Sarif,

        /// <summary>
        /// Shares the .sarif suffix with Sarif, so the suffix alone cannot tell these two formats
        /// apart.
        /// </summary>
        [Description(".sarif")]
        SarifVSCode,

        [Description(".json")]
        JSON,

        [Description(".misra-compliance.html")]
        MisraCompliance,
	}
}
