/*
 * Holds the six values that identify a suppressed warning: error code, bare file name, normalized
 * message, and the hashes of the previous, current and next lines. It can be built from an
 * ErrorInfo or from a suppression DataRow. Equality and hashing cover all six fields, so both
 * sources can be matched against each other.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;

using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    public class InternalSuppressMessage : IEquatable<InternalSuppressMessage>
    {
        public InternalSuppressMessage(ErrorInfo errorInfo)
        {
            // Only the file name is kept, with no directory and with "|?|" markers removed; a null
            // name becomes empty.
            FileName = Path.GetFileName((errorInfo.FileName ?? string.Empty).Replace("|?|", string.Empty));
            Message = (errorInfo.Message ?? string.Empty).NormalizeMessageForSuppressFile('_');
            ErrorCode = errorInfo.ErrorCode;
            CodeCurrent = errorInfo.CodeCurrent;
            CodeNext = errorInfo.CodeNext;
            CodePrev = errorInfo.CodePrev;
        }

        /// <summary>
        /// Columns are looked up by the enum member names. The hash columns must hold boxed uint
        /// values, because unboxing any other type, or DBNull, throws.
        /// </summary>
        public InternalSuppressMessage(DataRow row)
        {
            FileName = row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName)] as string;
            Message = row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message)] as string;
            ErrorCode = row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.ErrorCode)] as string;
            CodeCurrent = (uint)row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeCurrent)];
            CodeNext = (uint)row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeNext)];
            CodePrev = (uint)row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodePrev)];
        }

        public uint CodeCurrent { get; set; }
        public uint CodeNext { get; set; }
        public uint CodePrev { get; set; }

        private string errorCode;
        /// <summary>
        /// The setter throws ArgumentException unless the code starts with an uppercase "V", so
        /// either constructor fails on such a code.
        /// </summary>
        public string ErrorCode
        {
            get { return errorCode; }
            set
            {
                if (value.StartsWith("V"))
                    errorCode = value;
                else
                    throw new ArgumentException("Suppress file has wrong format");
            }
        }
        public string FileName { get; set; }
        public string Message { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (GetType() != obj.GetType())
                return false;

            return Equals(obj as InternalSuppressMessage);
        }

        /// <summary>
        /// Strings are compared with ==, which is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(InternalSuppressMessage msg)
        {
            if (msg == null)
                return false;

            if (msg.GetType() != GetType())
                return false;

            return    (msg.ErrorCode == ErrorCode)
                && (msg.FileName == FileName)
                && (msg.Message == Message)
                && (msg.CodeCurrent == CodeCurrent)
                && (msg.CodeNext == CodeNext)
                && (msg.CodePrev == CodePrev);
        }

        public override int GetHashCode()
        {
            return useHashFunction();
        }

        /// <summary>
        /// XOR of all six field hashes, so equal objects get equal hashes. FileName and Message
        /// must not be null here.
        /// </summary>
        private int useHashFunction()
        {
            return (errorCode.GetHashCode())
                ^ (Message.GetHashCode())
                ^ (FileName.GetHashCode())
                ^ (CodeNext.GetHashCode())
                ^ (CodePrev.GetHashCode())
                ^ (CodeCurrent.GetHashCode());
        }

        public override string ToString()
        {
            // The line hashes are printed in previous, current, next order.
            return string.Format("{0} {1} {2} {3} {4} {5}", ErrorCode, Message, FileName, CodePrev, CodeCurrent, CodeNext);
        }
    }
}
