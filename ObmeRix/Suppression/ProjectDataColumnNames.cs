/*
 * The columns of the project data; each member's attribute gives the column type and its default
 * value.
 */
namespace BelraVex.ObmeRix.Suppression
{
	#region Types

	public enum ProjectDataColumnNames
	{
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
		FileName,
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
		ErrorCode,
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
		Message,
		[ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
		CodePrev,
		[ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
		CodeCurrent,
		[ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
		CodeNext,
		/// <summary>
		/// Projects is the only column marked optional; the six columns above it carry no such
		/// flag.
		/// </summary>
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "", OptionalColumn = true)]
		Projects		
	}
	#endregion
}
