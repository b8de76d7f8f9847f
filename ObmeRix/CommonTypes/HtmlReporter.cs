/*
 * Lists the output log formats, each carrying a file-name suffix in its Description attribute.
 * Also holds the names of the data tables for solution path metadata and for analysis messages.
 */
using System.Web;


namespace BelraVex.ObmeRix.CommonTypes
{
    public enum LogRenderType
    {
        [System.ComponentModel.Description(".html")]
        Html,
        [System.ComponentModel.Description("")]
        FullHtml,
        [System.ComponentModel.Description("_totals.txt")]
        Totals,
        [System.ComponentModel.Description(".txt")]
        Txt,
        [System.ComponentModel.Description(".csv")]
        Csv,
        [System.ComponentModel.Description(".plog")]
        Plog,
        [System.ComponentModel.Description(".tasks")]
        TaskList,
        [System.ComponentModel.Description("_TeamCity.txt")]
        TeamCity,
        [System.ComponentModel.Description(".sarif")]
        Sarif,
        /// <summary>
        /// Shares the .sarif suffix with Sarif, so the suffix alone cannot tell the two formats
        /// apart.
        /// </summary>
        [System.ComponentModel.Description(".sarif")]
        SarifVSCode,
        [System.ComponentModel.Description(".json")]
        JSON,
        [System.ComponentModel.Description(".misra-compliance.html")]
        MisraCompliance
    }

    public static class DataTableNames
    {
        public const string MetaTableName = "Solution_Path";
        public const string MessageTableName = "EVBENOR-Studio_Analysis_Log";
    }
}
