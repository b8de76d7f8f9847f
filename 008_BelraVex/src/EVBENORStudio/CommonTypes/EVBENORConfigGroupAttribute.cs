/*
 * Lets a single attribute per field tag that field with a group name, exposed through GroupName.
 */
using System;

namespace BelraVex.ObmeRix.CommonTypes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    class EVBENORConfigGroupAttribute : Attribute
    {
        public EVBENORConfigGroupAttribute(string groupName)
        {
            GroupName = groupName;
        }
        public string GroupName { get; private set; }
    }
}
