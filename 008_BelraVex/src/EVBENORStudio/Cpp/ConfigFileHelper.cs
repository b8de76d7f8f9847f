using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;

namespace PVSCMD
{
    /// <summary>
    /// What the command line's C++ analysis reads of a .vcxproj's settings for the preprocessor.
    /// </summary>
    internal static class ConfigFileHelper
    {
        /// <summary>
        /// The include folders of a source file: its own AdditionalIncludeDirectories, then the
        /// project's VC++ IncludePath, each expanded, relative ones taken from the project folder.
        /// </summary>
        public static List<string> GetAllIncludes(MSBuildAnalysisTask task)
        {
            var project = task.ParentProject.EvalProject;
            var itemIncludes = task.ParentItem != null && task.ParentItem.HasMetadata("AdditionalIncludeDirectories")
                ? MSBuildUtils.ExpandValue(task.ParentItem, "AdditionalIncludeDirectories", project)
                : string.Empty;
            var projectIncludes = MSBuildUtils.ExpandValue(project.GetPropertyValue("IncludePath"), project);

            return (itemIncludes + ";" + projectIncludes)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(include => include.Trim())
                .Where(include => include.Length > 0 && !include.StartsWith("%("))
                .Select(include => Path.IsPathRooted(include) ? include : Path.Combine(project.DirectoryPath, include))
                .Distinct(EnvironmentUtils.OSDependentPathComparer)
                .ToList();
        }

        /// <summary>
        /// The folder of the compiler whose system headers the dependencies leave out (VCInstallDir).
        /// </summary>
        public static string GetPreprocessorInstallDir(ICollection<ProjectProperty> projectProperties)
        {
            var property = projectProperties?.FirstOrDefault(prop => string.Equals(prop.Name, "VCInstallDir", StringComparison.OrdinalIgnoreCase));
            return property == null ? string.Empty : MSBuildUtils.ExpandValue(property, property.Project);
        }
    }

    internal static partial class EntryPoint
    {
        /// <summary>
        /// The system console's encoding, which the child processes (vcvars) write their output in.
        /// </summary>
        public static Encoding DefaultSystemConsoleEncoding { get; } = EnvironmentUtils.GetSystemConsoleEncoding();
    }
}
