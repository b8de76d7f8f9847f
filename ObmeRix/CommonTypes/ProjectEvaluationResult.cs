/*
 * Collects, from an evaluated MSBuild Project, what later processing needs about one project: its
 * name, path, GUID, suppression file items, multi-target flag, project type, source files,
 * incremental folder and precompiled-header entries. The Project constructor fills all of these in
 * one pass. The file extension, and for .vcxproj a configuration-type check, choose the project
 * type. A switch on that type then picks the private helpers that collect source paths and the
 * folder location, so unsupported projects end with those fields null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.Suppression;

namespace BelraVex.ObmeRix.CommonTypes
{
    public class ProjectEvaluationResult
    {
        /// <summary>
        /// Null when the project has no ProjectGuid property.
        /// </summary>
        public string Guid;

        public List<string> SuppressionPaths;

        public string Name;

        public string ProjectPath;

        public EvaluationProjectType ProjectType;

        public List<string> SourceFilePaths;


        /// <summary>
        /// Holds the expanded TargetPath for C# projects, the expanded TLogLocation for C++
        /// projects, and null for unsupported ones or when the property is absent.
        /// </summary>
        public string IncrementalFolderLocation;

        public bool IsMultiTargetProject;

        /// <summary>
        /// Null for C# and unsupported projects, and for C++ projects when
        /// DisableIncrementalPCHTracking is set in the last loaded settings.
        /// </summary>
        public List<PCHInfo> PCHData;

        /// <summary>
        /// Leaves every field at its default, so lists and strings stay null until assigned.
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

            var extension = Path.GetExtension(project.FullPath);
            // Extension matching ignores case, so ".VCXPROJ" is treated the same as ".vcxproj".
            if (extension.Equals(".vcxproj", System.StringComparison.OrdinalIgnoreCase))
                ProjectType = MSBuildUtils.IsConfigurationTypeSupported(project, out string configurationType)
                                  ? EvaluationProjectType.Vcxproj
                                  : EvaluationProjectType.Unsupported;
            else if (extension.Equals(".csproj", System.StringComparison.OrdinalIgnoreCase))
                ProjectType = EvaluationProjectType.Csproj;
            else
                ProjectType = EvaluationProjectType.Unsupported;

            switch (ProjectType)
            {
                case EvaluationProjectType.Csproj:
                    IncrementalFolderLocation = GetTargetPath(project);
                    SourceFilePaths = GetCompileItemPaths(project, project.FullPath);
                    PCHData = null;
                    break;
                case EvaluationProjectType.Vcxproj:
                    IncrementalFolderLocation = GetTlogDirectory(project);
                    SourceFilePaths = GetClCompilePaths(project);
                    // The setting is read at construction time, so later settings changes do not
                    // affect results that were already built.
                    PCHData = SettingsUtils.GetLastLoadedSettings().DisableIncrementalPCHTracking ? null : GetPchInformation(project);
                    break;
                default:
                    IncrementalFolderLocation = null;
                    SourceFilePaths = null;
                    PCHData = null;
                    break;
            }
        }

        private string GetProjectGuid(Project project)
        {
            var guidProperty = project.Properties.FirstOrDefault(p => p.Name.Equals("ProjectGuid", System.StringComparison.OrdinalIgnoreCase));
            if (guidProperty is null)
                return null;

            return MSBuildUtils.ExpandValue(guidProperty, project);
        }

        private string GetTargetPath(Project project)
        {
            var porjectProperty = project.Properties.FirstOrDefault(prop => prop.Name.Equals("TargetPath", System.StringComparison.OrdinalIgnoreCase));
            if (porjectProperty is null)
                return null;

            return MSBuildUtils.ExpandValue(porjectProperty, project);
        }


        private string GetTlogDirectory(Project project)
        {
            var tlogLocationProperty = project.Properties.FirstOrDefault(p => p.Name.Equals("TLogLocation", System.StringComparison.OrdinalIgnoreCase));
            if (tlogLocationProperty is null)
                return null;

            return MSBuildUtils.ExpandValue(tlogLocationProperty, project);
        }


        private List<string> GetCompileItemPaths(Project project, string projectPath)
        {
            // The invalid-character test runs before IsRazorFile, so because of short-circuiting
            // IsRazorFile only receives Content includes without invalid path characters; Compile
            // items skip both checks.
            var compileItems = project.Items.Where(item => 
                                                                        item.ItemType.Equals("Compile", System.StringComparison.OrdinalIgnoreCase) ||
                                                                        (item.ItemType.Equals("Content", System.StringComparison.OrdinalIgnoreCase) &&
                                                                        !System.IO.Path.GetInvalidPathChars().Any(x => item.EvaluatedInclude.Contains(x)) &&
                                                                        PathUtils.IsRazorFile(item.EvaluatedInclude)));

            var paths = new List<string>();
            foreach (var item in compileItems)
            {
                // A relative include is joined to the project's directory, e.g. project
                // C:\src\App\App.csproj with include Models\User.cs gives
                // C:\src\App\Models\User.cs before normalization.
                var fullFilePath = PathUtils.NormalizePath(Path.IsPathRooted(item.EvaluatedInclude)
                                                                                                ? item.EvaluatedInclude
                                                                                                : Path.Combine(Path.GetDirectoryName(projectPath), item.EvaluatedInclude));
                // Items whose file does not exist on disk are dropped, so the list can be shorter
                // than the matched items.
                if (File.Exists(fullFilePath))
                    paths.Add(fullFilePath);
            }
            return paths;
        }


        private List<string> GetClCompilePaths(Project project)
        {
            // Unlike the C# filter, the item type here is compared case-sensitively, and relative
            // includes go through Path.GetFullPath so segments such as ".." are resolved.
            return project.Items.Where(prjItem => prjItem.ItemType == "ClCompile" && 
                                                                         (!prjItem.HasMetadata("ExcludedFromBuild") || 
                                                                         !MSBuildUtils.ConvertParameterValue(MSBuildUtils.ExpandValue(prjItem, "ExcludedFromBuild", project))))
                                        .Select(clCompileItem => PathUtils.NormalizePath(Path.IsPathRooted(clCompileItem.EvaluatedInclude)
                                                                                                                                                         ? clCompileItem.EvaluatedInclude
                                                                                                                                                         : Path.GetFullPath(Path.Combine(clCompileItem.Project.DirectoryPath, clCompileItem.EvaluatedInclude))))
                                        .Where(f => File.Exists(f))
                                        .ToList();

        }
        /// <summary>
        /// Static and callable without an instance; it returns an empty list, never null, for a
        /// null project or one with no items.
        /// </summary>
        public static List<PCHInfo> GetPchInformation(Project project)
        {
            List<PCHInfo> pchData = new List<PCHInfo>();
            if (project == null ||
                project.Items == null ||
                project.Items.Count() == 0)
                return pchData;


            foreach (var prjItem in project.Items.Where(prjItem => prjItem.ItemType == "ClCompile" &&
                                                                                                                        (!prjItem.HasMetadata("ExcludedFromBuild") ||
                                                                                                                        !MSBuildUtils.ConvertParameterValue(MSBuildUtils.ExpandValue(prjItem, "ExcludedFromBuild", project)))))
            {
                // Because the first condition requires that no ExcludedFromBuild metadata exist at
                // all, only items without that metadata and with PrecompiledHeader metadata other
                // than "NotUsing" produce an entry.
                if(!prjItem.HasMetadata("ExcludedFromBuild") &&
                    !MSBuildUtils.ConvertParameterValue(MSBuildUtils.ExpandValue(prjItem, "ExcludedFromBuild", project)) &&
                    prjItem.HasMetadata("PrecompiledHeader") &&
                    prjItem.GetMetadata("PrecompiledHeader").EvaluatedValue != "NotUsing")
                {
                    // Each entry records the source file that carries the PCH setting, together
                    // with its usage mode, header name and output file as evaluated metadata.
                    pchData.Add(new PCHInfo
                    {
                        projectPath = project.FullPath,
                        pchCpp = prjItem.EvaluatedInclude,
                        pchUsage = prjItem.GetMetadata("PrecompiledHeader").EvaluatedValue,
                        pchHeader = prjItem.GetMetadata("PrecompiledHeaderFile").EvaluatedValue,
                        pchOutput = prjItem.GetMetadata("PrecompiledHeaderOutputFile").EvaluatedValue,
                    });
                }
            }
            return pchData;

        }
    }
}
