/*
 * Exception that carries a project name, saves it through serialization under the key
 * "projectName", and reports "current" when the name is null or empty.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BelraVex.ObmeRix
{
	[Serializable]
	public class InvalidConfigurationException : Exception
	{
		private string _projectName;

		public InvalidConfigurationException( string projectName )
		{
			_projectName = projectName;
		}

		public InvalidConfigurationException( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
			_projectName = info.GetString( "projectName" );
		}

		[SecurityPermission( SecurityAction.Demand, SerializationFormatter = true )]
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );
			// This key must match the one read in the serialization constructor, or the project
			// name is lost when the exception is deserialized.
			info.AddValue( "projectName", _projectName );
		}

		public string GetProjectName()
		{
			return String.IsNullOrEmpty( _projectName ) ? "current" : _projectName;
		}
	}
}
