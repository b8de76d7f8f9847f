/*
 * Exception for a project whose configuration is invalid. It carries the project name through
 * serialization under the key "projectName".
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BelraVex.ObmeRix
{
    [Serializable()]
    public class InvalidConfigurationException : Exception
    {
        private string _projectName;

        public InvalidConfigurationException(string projectName)
            : base()
        {
            _projectName = projectName;
        }

        public InvalidConfigurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _projectName = info.GetString("projectName");
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("projectName", _projectName);
        }

        public string GetProjectName()
        {
            // A null or empty name is returned as "current". For example, the message can then say
            // "current" project.
            return string.IsNullOrEmpty(_projectName) ? "current" : _projectName;
        }
    }
}
