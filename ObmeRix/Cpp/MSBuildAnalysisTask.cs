/*
 * Carries the MSBuild context of one C++ source file being analyzed: its project item, evaluated
 * properties, metadata and owning project box. ParentItem, ParentProject and FinalPreprocessor are
 * declared new, so code using a base-class reference sees the base members rather than these, and
 * the constructor copies the project into Project as well.
 */
using System;
using System.Collections.Generic;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.Cpp;
using BelraVex.ObmeRix.Cpp.Helpers;
using BelraVex.ObmeRix.CommonTypes;
using PVSCMD;

namespace BelraVex.ObmeRix.Cpp
{
    public class MSBuildAnalysisTask : CppAnalysisTask
    {
        public string ProjectFilePath { get; }
        public new ProjectItem ParentItem { get; private set; }
        public ICollection<ProjectProperty> ProjectProperties { get; set; }
        public new CppProjectBox ParentProject { get; set; }
        public new PreprocessorEnum FinalPreprocessor { get; set; }
        public ICollection<ProjectMetadataItem> MetadataItems { get; set; } = new List<ProjectMetadataItem>();

        private readonly Lazy<List<string>> _allIncludes;
        public List<string> AllIncludes => _allIncludes.Value;


        private string _preprocesedFile;
        public override string PreprocessedFile
        {
            get { return _preprocesedFile; }
            // Every assignment, including the constructor's, stores the result of
            // GetUniquePreprocessedFile for this source file and working directory, not the raw
            // value.
            set { _preprocesedFile = GetUniquePreprocessedFile(value, SourceFilePath, CompilerWorkingDirectory); }
        }

        public MSBuildAnalysisTask(string sourceFile, string compilerWorkingDirectory, string projectFilePath, ApplicationSettings settings, ProjectItem parentItem, CppProjectBox parentProject)
            : base(sourceFile, compilerWorkingDirectory, settings)
        {
            ParentProject = parentProject;
            Project = ParentProject;
            ParentItem = parentItem;
            ProjectFilePath = projectFilePath;
            PreprocessedFile = PathUtils.NormalizePath(GetIFilePath(CompilerWorkingDirectory, SourceFilePath));
            FinalPreprocessor = PreprocessorEnum.Unknown;
            // PublicationOnly lets concurrent first readers each run GetAllIncludes, but only one
            // resulting list is kept and returned to all of them.
            _allIncludes = new Lazy<List<string>>(()=> ConfigFileHelper.GetAllIncludes(this), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        }

        protected override string GetPreprocessorInstallDir()
        {
            return ConfigFileHelper.GetPreprocessorInstallDir(ProjectProperties);
        }
    }
}
