/*
 * Exception carrying the suppress file version the code expects, the version that was loaded
 * (which may be null) and the project name. All three values are written by GetObjectData and read
 * back by the private constructor, so the keys used in both places must stay identical.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BelraVex.ObmeRix.Suppression
{
	/// <summary>Exception indicating incorrect suppress file version</summary>
	[Serializable]
	public sealed class MismatchVersionException : Exception
	{
		#region Fields

		int _currentVersion;

		/// <summary>
		/// NonSerialized affects only field-based serialization; this value still travels through
		/// GetObjectData under "loadedVersion".
		/// </summary>
		[NonSerialized]
		private Int32? _loadedVersion;

		[NonSerialized]
		private string _projectName;

		#endregion

		#region Properties

		public int CurrentVersion
		{
			get { return _currentVersion; }
		}

		public Int32? LoadedVersion
		{
			get { return _loadedVersion; }
		}

		public string ProjectName
		{
			get { return _projectName; }
		}

		/// <summary>
		/// Both public constructors set all three fields here, so neither can leave one unset.
		/// </summary>
		private void InitVersions(Int32 currentVersion, Int32? loadedVersion, string projectName)
		{
			_currentVersion = currentVersion;
			_loadedVersion = loadedVersion;
			_projectName = projectName;

		}
		#endregion

		#region Constructores
		public MismatchVersionException(string message, Int32 currentVersion, Int32? loadedVersion, string projectName)
			: base(message)
		{
			InitVersions(currentVersion, loadedVersion, projectName);
		}

		public MismatchVersionException(string message, Exception innerException, Int32 currentVersion, Int32? loadedVersion, string projectName)
			: base(message, innerException)
		{
			InitVersions(currentVersion, loadedVersion, projectName);
		}

		// The following constructor is needed for serialization/deserialization.
		private MismatchVersionException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this._currentVersion = info.GetInt32("currentVersion");
			// A stored null comes back as null through the as cast, so an unknown loaded version
			// survives a round trip.
			this._loadedVersion = info.GetValue("loadedVersion", typeof(Int32?)) as Int32?;
			this._projectName = info.GetString("projectName");
		}
		#endregion

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("currentVersion", this._currentVersion);
			info.AddValue("loadedVersion", this._loadedVersion);
			info.AddValue("projectName", this._projectName);
		}
	}
}
