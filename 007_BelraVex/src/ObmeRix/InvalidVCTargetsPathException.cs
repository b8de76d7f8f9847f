/*
 * Exception type carrying no data; only a parameterless constructor exists, so it has the default
 * message.
 */
using System;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix;
using CommonTypes = BelraVex.ObmeRix.CommonTypes;


namespace BelraVex.ObmeRix {
    public class InvalidVCTargetsPathException : Exception {
        public InvalidVCTargetsPathException() { }
	}

}
