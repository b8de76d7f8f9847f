/*
 * Holds one suppression entry, made either from an analyzer ErrorInfo or from a suppress-table
 * DataRow: an error code, a bare file name, a message and three uint code values. Equality and
 * hashing use all six values. The ErrorCode setter rejects codes that do not start with "V", so
 * both constructors throw on such input.
 */
using System;
using System.Data;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    public class InternalSuppressMessage : IEquatable<InternalSuppressMessage>
    {
        private string errorCode;
        public InternalSuppressMessage(ErrorInfo errorInfo)
        {
            // Strips every "|?|" marker and then keeps only the file name, so "src/|?|a.cpp"
            // becomes "a.cpp"; a null name becomes empty.
            FileName = Path.GetFileName((errorInfo.FileName ?? string.Empty).Replace("|?|", string.Empty));
            // A null message becomes empty before normalization with '_'.
            Message = (errorInfo.Message ?? string.Empty).NormalizeMessageForSuppressFile('_');
            ErrorCode = errorInfo.ErrorCode;
            CodeCurrent = errorInfo.CodeCurrent;
            CodeNext = errorInfo.CodeNext;
            CodePrev = errorInfo.CodePrev;
        }

        public InternalSuppressMessage(DataRow row)
        {
            FileName = row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.FileName)] as string;
            Message = row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.Message)] as string;
            ErrorCode = row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.ErrorCode)] as string;
            // Unboxing requires the column to hold a uint; DBNull or any other type throws
            // InvalidCastException.
            CodeCurrent = (uint)row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeCurrent)];
            CodeNext = (uint)row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodeNext)];
            CodePrev = (uint)row[Enum.GetName(typeof(ProjectDataColumnNames), ProjectDataColumnNames.CodePrev)];
        }       

        public uint CodeCurrent { get; set; }
        public uint CodeNext { get; set; }
        public uint CodePrev { get; set; }

        public string ErrorCode
        {
            get => errorCode;
            // A code such as "CWE-1" throws ArgumentException; a null code throws from StartsWith.
            set { if (value.StartsWith("V")) errorCode = value; else throw new ArgumentException("Suppress file has wrong format"); }
        }
        public string FileName { get; set; }
        public string Message { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            // The type check above guarantees that this cast succeeds.
            return Equals(obj as InternalSuppressMessage);
        }

        public bool Equals(InternalSuppressMessage msg)
        {
            if (msg == null)
            {
                return false;
            }

            // An exact type match means an instance of a derived type never equals a base
            // instance.
            if (msg.GetType() != this.GetType())
            {
                return false;
            }

            return msg.ErrorCode == ErrorCode &&
                   msg.FileName == FileName &&
                   msg.Message == Message &&
                   msg.CodeCurrent == CodeCurrent &&
                   msg.CodeNext == CodeNext &&
                   msg.CodePrev == CodePrev;
        }

        public override int GetHashCode()
        {
            // XOR over the same six values that Equals compares, so equal entries get equal
            // hashes.
            return errorCode.GetHashCode() ^
                Message.GetHashCode() ^
                FileName.GetHashCode() ^
                CodeNext.GetHashCode() ^
                CodePrev.GetHashCode() ^
                CodeCurrent.GetHashCode();
        }

        public override string ToString()
        {
            return $"{ErrorCode} {Message} {FileName} {CodePrev} {CodeCurrent} {CodeNext}";
        }
    }
}
