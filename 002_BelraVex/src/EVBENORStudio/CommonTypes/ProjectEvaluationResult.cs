/*
 * Turns an evaluated MSBuild Project into a flat record whose public fields and parameterless
 * constructor let XmlSerializer rebuild it from the helper's XML. The project type comes from the
 * file extension: .vcxproj is supported only if its configuration type passes the check, .csproj
 * always is, and anything else is Unsupported. Source paths and the incremental folder are filled
 * only for the two supported types and stay null otherwise.
 */
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.Suppression;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class ProjectEvaluationResult
    {
        public string Guid;
        public List<string> SuppressionPaths;
        public string Name;
        public string ProjectPath;
        public EvaluationProjectType ProjectType;
        public List<string> SourceFilePaths;
        public string IncrementalFolderLocation;
        public bool IsMultiTargetProject;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances from the
        /// helper's output.
        /// </summary>
        public ProjectEvaluationResult()
        {
        }

        public ProjectEvaluationResult(Project project)
        {
            Name = MSBuildUtils.GetProjectName(project);
            ProjectPath = project.FullPath;
            Guid = GetProjectGuid(project);
            SuppressionPaths = SuppressionUtils.GetSuppressFilesItems(project.FullPath, project).ToList();
            IsMultiTargetProject = MSBuildUtils.IsMultiTargetProject(project);

            // Extensions compare case-insensitively, so Foo.CSPROJ is treated as Csproj.
            switch (Path.GetExtension(project.FullPath))
            {
                case var ext when ext.Equals(".vcxproj", System.StringComparison.OrdinalIgnoreCase):
                    ProjectType = MSBuildUtils.IsConfigurationTypeSupported(project, out string _)
                        ? EvaluationProjectType.Vcxproj
                        : EvaluationProjectType.Unsupported;
                    break;
                case var ext when ext.Equals(".csproj", System.StringComparison.OrdinalIgnoreCase):
                    ProjectType = EvaluationProjectType.Csproj;
                    break;
                default:
                    ProjectType = EvaluationProjectType.Unsupported;
                    break;
            }

            switch (ProjectType)
            {
                case EvaluationProjectType.Csproj:
                    // For C# projects the incremental folder is the expanded TargetPath property;
                    // for C++ it is TLogLocation.
                    IncrementalFolderLocation = GetTargetPath(project);
                    SourceFilePaths = GetCompileItemPaths(project, project.FullPath);
                    break;
                case EvaluationProjectType.Vcxproj:
                    IncrementalFolderLocation = GetTlogDirectory(project);
                    SourceFilePaths = GetClCompilePaths(project);
                    break;
                default:
                    IncrementalFolderLocation = null;
                    SourceFilePaths = null;
                    break;
            }
        }

        /// <summary>
        /// Property names match case-insensitively; the result is null when ProjectGuid is not
        /// defined.
        /// </summary>
        private string GetProjectGuid(Project project)
        {
            var projectGuidProperty = project.Properties
                .FirstOrDefault(p => p.Name.Equals("ProjectGuid", System.StringComparison.OrdinalIgnoreCase));
            return projectGuidProperty == null
                ? null
                : MSBuildUtils.ExpandValue(projectGuidProperty, project);
        }

        private string GetTargetPath(Project project)
        {
            var targetPathProperty = project.Properties
                .FirstOrDefault(prop => prop.Name.Equals("TargetPath", System.StringComparison.OrdinalIgnoreCase));
            return targetPathProperty == null
                ? null
                : MSBuildUtils.ExpandValue(targetPathProperty, project);
        }

        private string GetTlogDirectory(Project project)
        {
            var tLogDirectoryProperty = project.Properties
                .FirstOrDefault(p => p.Name.Equals("TLogLocation", System.StringComparison.OrdinalIgnoreCase));
            var value = tLogDirectoryProperty != null
                ? MSBuildUtils.ExpandValue(tLogDirectoryProperty, project)
                : null;

            return value;
        }

        /// <summary>
        /// Relative includes are resolved against the project file's directory, and files missing
        /// on disk are dropped. For example, src\A.cs in C:\p\p.csproj becomes C:\p\src\A.cs and is
        /// kept only if that file exists.
        /// </summary>
        private List<string> GetCompileItemPaths(Project project, string projectPath)
        {
            var compileItems = project.Items
                .Where(item => item.ItemType.Equals("Compile", System.StringComparison.OrdinalIgnoreCase));
            var compileItemPaths = new List<string>();
            foreach (var item in compileItems)
            {
                var resultingPath = PathUtils.NormalizePath(Path.IsPathRooted(item.EvaluatedInclude) 
                    ? item.EvaluatedInclude 
                    : Path.Combine(Path.GetDirectoryName(projectPath), item.EvaluatedInclude));
                if (File.Exists(resultingPath))
                    compileItemPaths.Add(resultingPath);
            }

            return compileItemPaths;
        }

        /// <summary>
        /// Unlike Compile, the ClCompile item type is matched case-sensitively here. Items whose
        /// ExcludedFromBuild metadata expands to a value that converts to true are skipped.
        /// Relative paths are resolved against the item's own project directory, GetFullPath
        /// collapses segments such as "..", and files that do not exist are dropped.
        /// </summary>
        private List<string> GetClCompilePaths(Project project)
        {
            var clCompileItems =
                from prjItem in project.Items
                where prjItem.ItemType == "ClCompile" && !(prjItem.HasMetadata("ExcludedFromBuild") &&
                                                           MSBuildUtils.ConvertParameterValue(
                                                               MSBuildUtils.ExpandValue(prjItem, "ExcludedFromBuild", project)))
                select prjItem;

            var clCompilePaths = clCompileItems
                .Select(clCompileItem => PathUtils.NormalizePath(Path.IsPathRooted(clCompileItem.EvaluatedInclude) ? 
                    clCompileItem.EvaluatedInclude : Path.GetFullPath(Path.Combine(clCompileItem.Project.DirectoryPath, clCompileItem.EvaluatedInclude))))
                .Where(File.Exists).ToList();

            return clCompilePaths;
        }
    }
}
