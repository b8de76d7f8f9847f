/*
 * Classifies managed project items and projects and works out a project's output file path. Values
 * are read through DTE and VSLangProj objects and through Application.GetPropertyValue. A .cs file
 * is treated as a compilable source only when its item is a VSProjectItem, its extension is ".cs"
 * and its build action is compile.
 */
using System;
using System.IO;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using VSLangProj;
using BelraVex.ObmeRix;

namespace BelraVex.ObmeRix
{
    internal static class VCsProjectEngine
    {
        /// <summary>
        /// Determines whether given project item is .cs source file.
        /// </summary>
        /// <param name="item">ProjectItem object.</param>
        /// <returns></returns>
        public static bool IsCsSourceFile(ProjectItem item)
        {
            // Items that are not VSProjectItem objects are rejected before the file name is read.
            if (!(item.Object is VSProjectItem))
                return false;

            // The extension is compared in lower case, so "Form1.CS" passes.
            bool extensionCond = System.IO.Path.GetExtension(Application.GetSourceFilename(item)).ToLower() == ".cs";
            if (!extensionCond)
                return false;

            bool CsCond = IsCompilable(item);

            return CsCond;
        }

        public static bool IsVsLangProjectItem(ProjectItem item)
        {
            return item.Object is VSProjectItem;
        }

        public static bool IsCsProject(Project project){

            IVsSolution solution = ObmeRix._IVsSolution;
            if (solution != null)
            {
                Guid projectType = Guid.Empty;
                // The type GUID is read through Utility.CommonUIInvoke using the error list
                // control. projectType stays Guid.Empty if the call does not set it.
                Utility.CommonUIInvoke(DynamicErrorListControl.Instance, new Action(() =>
                {
                    solution.GetProjectTypeGuid(0, project.FileName, out projectType);
                }));
                string str = projectType.ToString().ToLower();
                // The lower-case string form of the GUID is compared with two fixed project-type
                // GUIDs, which are also lowered first.
                return str == "FAE04EC0-301F-11D3-BF4B-00C04F79EFBC".ToLower() ||
                       str == "9A19103F-16F7-4668-BE54-9A1E7A4F7556".ToLower();
            }
            return false;
        }

        public static string GetOutputPath(Project project)
        {
            string path = null;
            Configuration config = null;
            // An ArgumentException from ActiveConfiguration leaves config null, and the method
            // then returns null.
            try
            {
                config = project.ConfigurationManager.ActiveConfiguration;
            }
            catch (ArgumentException) { }

            if (config != null)
            {
                Properties projectPropertiesForConfiguration = config.Properties;
                var outputPath = Application.GetPropertyValue("OutputPath", projectPropertiesForConfiguration, 14) as string;

                Properties properties = project.Properties;
                var outputFileName = Application.GetPropertyValue("OutputFileName", properties, 34) as string;


                // Both values are needed; if either is missing or blank, the result is null.
                if (!String.IsNullOrWhiteSpace(outputPath) && !String.IsNullOrWhiteSpace(outputFileName))
                {
                    // A relative OutputPath is resolved against the project folder. For example,
                    // "bin\Debug\" with "App.dll" for project C:\src\App.csproj gives
                    // C:\src\bin\Debug\App.dll. A rooted OutputPath is used as it stands.
                    path = Path.IsPathRooted(outputPath) ? Path.Combine(outputPath, outputFileName) : Path.Combine(Path.GetDirectoryName(project.FullName), outputPath, outputFileName);
                }
            }

            return path;
        }

        private static bool IsCompilable(ProjectItem item)
        {
            var properties = item.Properties;

            var buildAction = Application.GetPropertyValue("BuildAction", properties, 6);

            // BuildAction can come back as an int or as the prjBuildAction enum. The value 1 and
            // prjBuildActionCompile are both accepted.
            if ((buildAction is int && (int)buildAction == 1) ||
                (buildAction is prjBuildAction && (prjBuildAction)buildAction == prjBuildAction.prjBuildActionCompile))
            {
                return true;
            }

            return false;
        }
    }
}
