/*
 * Exception carrying a message, which for a compiler version failure is the compiler output or a
 * timeout text.
 */
using System;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix;
using CommonTypes = BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.ObmeRix {
    public class FailedToGetCompilerVersionException : Exception {
        
        public FailedToGetCompilerVersionException(string message) : base(message) {
            
        }

	}

}
