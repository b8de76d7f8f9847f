/*
 * A marker exception type with only a default constructor and no message of its own.
 */
using System;

namespace BelraVex.ObmeRix
{
    public class InvalidVCTargetsPathException : Exception
    {
        public InvalidVCTargetsPathException() : base() { }
    }
}
