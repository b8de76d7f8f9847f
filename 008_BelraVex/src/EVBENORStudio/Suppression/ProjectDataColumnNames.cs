/*
 * Column names for project suppression data, each tagged with a ProjectMetaData attribute that
 * gives the column's data type and its default value.
 */
namespace BelraVex.ObmeRix.Suppression
{
    public enum ProjectDataColumnNames
    {
        [ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
        FileName,

        [ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
        ErrorCode,

        [ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
        Message,

        /// <summary>
        /// The three Code columns are typed uint with default 0; the other columns are strings that
        /// default to empty.
        /// </summary>
        [ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
        CodePrev,

        [ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
        CodeCurrent,

        [ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
        CodeNext,

        /// <summary>
        /// Projects is the only member marked as an optional column.
        /// </summary>
        [ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "", OptionalColumn = true)]
        Projects
    }
}
