/*
 * Classifies Visual Studio automation objects for C#. A project item counts as a source when it is
 * a VSLangProj item with a .cs or Razor extension and a Compile build action, or a Content build
 * action for Razor. A project matches when its type GUID equals one of two fixed GUIDs.
 * GetOutputPath builds the full path of a project's built output from its active configuration.
 */
using System;
using System.IO;
using VSLangProj;

namespace BelraVex.ObmeRix
{
	internal static class VCsProjectEngine
	{
		public static bool IsCsSourceFile(EnvDTE.ProjectItem item)
		{
			if (item.Object is VSLangProj.VSProjectItem == false)
				return false;

			// The extension is lowercased, so ".CS" is accepted too.
			var extension = System.IO.Path.GetExtension(Application.GetSourceFilename( item )).ToLower();
			var isRazorFile = PathUtils.IsRazorFile(extension);
			if (extension != ".cs" && !isRazorFile)
				return false;

			return IsCompilable(item, isRazorFile);
		}

		public static bool IsVsLangProjectItem(EnvDTE.ProjectItem item)
		{
			return item.Object is VSLangProj.VSProjectItem;
		}

		public static bool IsCsProject(EnvDTE.Project project)
		{
			Microsoft.VisualStudio.Shell.Interop.IVsSolution _flSolution = PVSStudio._IVsSolution;
			if (_flSolution == null)
				return false;

			var type = Guid.Empty;
			try
			{
				// The solution query runs through Utility.CommonUIInvoke with the error list
				// control. Any exception makes the project count as not matching.
				Utility.CommonUIInvoke(BelraVex.ObmeRix.UI.DynamicErrorList.DynamicErrorListControl.Instance , ( Action )
					(() => 
					{
						_flSolution.GetProjectTypeGuid(0, project.FileName, out type);
					}));
			}
			catch (Exception)
			{
				return false;
			}

			string str = type.ToString().ToLower();
			// Both sides are lowercased; Guid.ToString gives hyphenated digits without braces.
			return String.Equals( "FAE04EC0-301F-11D3-BF4B-00C04F79EFBC".ToLower(), str ) || String.Equals( "9A19103F-16F7-4668-BE54-9A1E7A4F7556".ToLower(), str );
		}

		public static string GetOutputPath(EnvDTE.Project project)
		{
			string outputPath = null;
			EnvDTE.Configuration configuraion = null;
			try
			{
				configuraion = project.ConfigurationManager.ActiveConfiguration;
			}
			catch (ArgumentException) { } // if configuration is not found, don't throw exception

			// Without an active configuration, or if either property is blank, the result stays
			// null.
			if (configuraion != null)
			{
				var configurationProperties = configuraion.Properties;
				var configurationOutput = Application.GetPropertyValue("OutputPath", configurationProperties, ValueMode.AsPathNoCast) as string;
			
				var projectProperties = project.Properties;
				var projectOutput = Application.GetPropertyValue("OutputFileName", projectProperties, ValueMode.AsFileNameWithCast) as string;
			
				if (!String.IsNullOrWhiteSpace(configurationOutput) && !String.IsNullOrWhiteSpace(projectOutput))
				{
					// A relative OutputPath is taken from the project file's folder. For
					// C:\p\a.csproj, "bin\Debug\" and "a.dll" give C:\p\bin\Debug\a.dll.
					outputPath = Path.IsPathRooted(configurationOutput) ?
						Path.Combine(configurationOutput, projectOutput) :
						Path.Combine( Path.GetDirectoryName( project.FullName ) , configurationOutput, projectOutput );
				}
			}
			return outputPath;
		}

		private static bool IsCompilable(EnvDTE.ProjectItem item, bool isRazorFile)
		{
			var properties = item.Properties;
			var buildAction = Application.GetPropertyValue("BuildAction", properties, ValueMode.AsIntNoCast);
			// BuildAction may arrive as a plain int or as the prjBuildAction enum, so both forms
			// are compared.
			var isCompilable = (buildAction is int &&
				((int)buildAction == ( int )prjBuildAction.prjBuildActionCompile || (isRazorFile && (int)buildAction == ( int )prjBuildAction.prjBuildActionContent)));
			if (isCompilable || (buildAction is VSLangProj.prjBuildAction &&
				(((VSLangProj.prjBuildAction)buildAction) == VSLangProj.prjBuildAction.prjBuildActionCompile ||
				(isRazorFile && ((VSLangProj.prjBuildAction)buildAction) == VSLangProj.prjBuildAction.prjBuildActionContent))))
				return true;
			return false;
		}
	}
}
