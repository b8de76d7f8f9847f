/*
 * Gives transformers a base with empty Transform overloads for environment, project-evaluation,
 * C++ preprocessing-begin and generic backend events, so a subclass overrides only the events it
 * handles.
 */
using LoggingSystem;
using BaseInputProcessor = System.Collections.Generic.IDictionary<string, string>;
using System.Collections.Generic;
using System.Management;
using System.Security.AccessControl;
using BelraVex.ObmeRix.Analyzer;

namespace BelraVex.ObmeRix
{
    public abstract class BackendTransformerBase : LoggingSystem.TransformerBase
    {
        public virtual void Transform(EnvironmentEvent e) {}
        public virtual void Transform(ProjectEvaluationContextEvent e) {}
        public virtual void Transform(CppPreprocessingBeginEvent e) {}
        public virtual void Transform(IBackendEvent e) {}
    }
}
