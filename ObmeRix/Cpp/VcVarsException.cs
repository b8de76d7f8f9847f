using System;

namespace BelraVex.ObmeRix.Cpp
{
    public class VcVarsException : Exception
    {
        public VcVarsException(string message) : base(message) { }
    }
}
