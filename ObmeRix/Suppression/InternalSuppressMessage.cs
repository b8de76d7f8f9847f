/*
 * Represents one suppressed warning, built either from a reported ErrorInfo or from a
 * message-table row, and compares by value so that equal warnings from either source match. Its
 * identity is the error code, the bare file name, the normalized message and the three code
 * values.
 */
using System;
using System.Data;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    public class InternalSuppressMessage : IEquatable<InternalSuppressMessage>
    {
        public InternalSuppressMessage(ErrorInfo errorInfo)
        {
            // The '|?|' marker is stripped and directories dropped, so 'dir/|?|a.cpp' becomes
            // 'a.cpp'; a null file name or message becomes empty instead of throwing.
            FileName = Path.GetFileName((errorInfo.FileName ?? string.Empty).Replace("|?|", string.Empty));
            Message = MessageBaseExtensions.NormalizeMessageForSuppressFile(errorInfo.Message ?? string.Empty, '_');
            ErrorCode = errorInfo.ErrorCode;
            CodeCurrent = errorInfo.CodeCurrent;
            CodeNext = errorInfo.CodeNext;
            CodePrev = errorInfo.CodePrev;
        }

        /// <summary>
        /// Code columns are unboxed to uint, so any other stored type throws InvalidCastException;
        /// a DBNull error code becomes null, and the ErrorCode setter then throws.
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
        public string ErrorCode
        {
            get => errorCode;
            set
            {
                // Codes must start with 'V', or both constructors fail with ArgumentException; a
                // null code throws NullReferenceException from StartsWith.
                if (value.StartsWith("V"))
                {
                    errorCode = value;
                }
                else
                {
                    throw new ArgumentException("Suppress file has wrong format");
                }
            }
        }

        public string FileName { get; set; }

        public string Message { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived instance never equals a base one.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            return Equals(obj as InternalSuppressMessage);
        }

        public bool Equals(InternalSuppressMessage msg)
        {
            return
                msg != null
                && msg.GetType() == GetType()
                && msg.ErrorCode == ErrorCode
                && msg.FileName == FileName
                && msg.Message == Message
                && msg.CodeCurrent == CodeCurrent
                && msg.CodeNext == CodeNext
                && msg.CodePrev == CodePrev;
        }

        /// <summary>
        /// XOR over the same six fields that Equals compares keeps equal objects hashing equal.
        /// </summary>
        public override int GetHashCode()
        {
            return errorCode.GetHashCode()
                ^ Message.GetHashCode()
                ^ FileName.GetHashCode()
                ^ CodeNext.GetHashCode()
                ^ CodePrev.GetHashCode()
                ^ CodeCurrent.GetHashCode();
        }

        public override string ToString()
        {
            return $"{ErrorCode} {Message} {FileName} {CodePrev} {CodeCurrent} {CodeNext}";
        }
    }
}
