/*
 * Declares a callback type for suppression errors, an internal table status, and the project data
 * columns.
 */
namespace BelraVex.ObmeRix.Suppression
{
	public delegate bool SuppressErrorCallbackHandler(object sender, SuppressMessageErrorEventArgs e);

	internal enum TableStatus
	{
		UpToDate,
		OutOfDate
	}

	/// <summary>
	/// Each column is described by a ProjectMetaData attribute that gives its data type and default
	/// value.
	/// </summary>
	public enum ProjectDataColumnNames
	{
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
		FileName,
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
		ErrorCode,
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "")]
		Message,
		/// <summary>
		/// The three code columns hold unsigned integers and default to zero.
		/// </summary>
		[ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
		CodePrev,
		[ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
		CodeCurrent,
		[ProjectMetaData(DataColumnType = typeof(uint), DefaultValue = 0)]
		CodeNext,
		/// <summary>
		/// Projects is the only column flagged as optional.
		/// </summary>
		[ProjectMetaData(DataColumnType = typeof(string), DefaultValue = "", OptionalColumn = true)]
		Projects
	}
}
