using System;
using System.Text.RegularExpressions;

namespace BelraVex.ObmeRix.Analyzer
{
    /// <summary>
    /// Tells the evaluation failures of a .NET SDK that the MSBuild in use does not support
    /// ("Version X of the .NET SDK requires at least version Y of MSBuild ...").
    /// </summary>
    internal static class NETCoreEvaluationEnvironment
    {
        private static readonly Regex UnsupportedSDKMessage =
            new Regex(@"Version (?<sdk>\S+) of the \.NET SDK requires at least version \S+ of MSBuild", RegexOptions.Compiled);

        public static bool IsUnsupportedSDKEvaluationException(Exception exception) =>
            IsUnsupportedSDKEvaluationException(exception, out _);

        public static bool IsUnsupportedSDKEvaluationException(Exception exception, out string sdkVersion)
        {
            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                var match = UnsupportedSDKMessage.Match(ex.Message ?? string.Empty);
                if (match.Success)
                {
                    sdkVersion = match.Groups["sdk"].Value;
                    return true;
                }
            }

            sdkVersion = null;
            return false;
        }
    }
}
