using Microsoft.Build.CPPTasks;
using Microsoft.Build.Framework;

namespace BelraVex.ObmeRix.Cpp.Helpers {
    /// <summary>
    ///     Обертка Для CL.h, чтобы открыть доступ к C++ ключам
    /// </summary>
    internal class CLWrapper : CL {
        /// <summary>
        /// Exposes the protected base builder, with build-log format and default escaping.
        /// </summary>
        public string GenerateCommandLine() {
            return base.GenerateCommandLine(CommandLineFormat.ForBuildLog, EscapeFormat.Default);
        }
    }
}
