using System;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Tells whether a warning already has its TODO task: the comment the "add TODO item" command
    /// writes at the end of the warning's line ("//TODO: " followed by the diagnostic code).
    /// </summary>
    internal static class TaskEditorHelper
    {
        public static bool TaskAlreadyExists(ErrorInfo ei)
        {
            if (string.IsNullOrEmpty(ei.ErrorCode) || string.IsNullOrEmpty(ei.FileName) || ei.LineNumber <= 0)
                return false;

            string path = SettingsManager.Instance.Settings.TransformPathToAbsolute(ei.FileName,
                ProcessingEngine.PluginInstance?.GetProjectGroupDirectory());
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;

            string[] lines = File.ReadAllLines(path);
            return ei.LineNumber <= lines.Length
                && lines[ei.LineNumber - 1].IndexOf("//TODO: " + ei.ErrorCode, StringComparison.Ordinal) >= 0;
        }
    }
}
