/*
 * Makes the Wpp build task's command-line generation callable through a public method.
 */
using Microsoft.DriverKit.Build.Tasks;

namespace BelraVex.ObmeRix.Cpp.Helpers
{
    internal class WppWrapper : Microsoft.DriverKit.Build.Tasks.Wpp
    {
        public string GenerateCommandLine()
        {
            return base.GenerateCommandLine();
        }
    }
}
