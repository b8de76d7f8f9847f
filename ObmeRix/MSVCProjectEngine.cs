/*
 * Classifies Visual Studio project items and projects as C++ headers, sources or non-built files.
 * It uses the VC project model (VCFile, VCProject) or DTE item properties to do this. It also
 * subscribes to the C++ project engine's item-removed event. When a file is removed during an
 * active run, it sets ProcessingStarted.ProjectItemsHaveBeenChanged.
 */
using System;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.VCProjectEngine;
using System.Windows;
using Config = EnvDTE.Configuration;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using BelraVex.ObmeRix.UI.DynamicErrorList;
using BelraVex.ObmeRix;
using System.Windows.Forms;

using System.IO;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace BelraVex.ObmeRix
{
    public class MSVCProjectEngine : IMSVSProjectEngine
    {
        private VCProjectEngineEvents m_ProjectItemsEvents;

        /// <summary>
        /// Determines whether given project item is a C++ file that is not built.
        /// </summary>
        /// <param name="projectItem">ProjectItem object.</param>
        /// <returns>bool</returns>
        public bool IsCppNonBuildabaleFile(ProjectItem projectItem)
        {
            if (projectItem == null) return false;

            // Items that do not belong to a C++ project have no VCFile object, so the cast gives
            // null and the result is false.
            VCFile vcFile = projectItem.Object as VCFile;
            if (vcFile == null) return false;

            // The comparison is case-sensitive, so only the exact item type "None" counts.
            return vcFile.ItemType == "None";
        }

        public bool IsCPPHeader(ProjectItem projectItem) {
            if (projectItem == null) return false;

            VCFile vcFile = projectItem.Object as VCFile;
            if (vcFile == null) return false;
            string ext = vcFile.Extension;
            // The extension checks are case-sensitive, so ".H" is listed separately and "x.HPP" is
            // not matched. The item type comparison ignores case. For example, "a.hpp" with
            // ItemType "clinclude" gives true.
            return (ext.Equals(".h") || ext.Equals(".hpp") || ext.Equals(".hxx") || ext.Equals(".hh") || ext.Equals(".h++") || ext.Equals(".H")) && String.Equals(vcFile.ItemType, "ClInclude", StringComparison.InvariantCultureIgnoreCase);
        }

        public bool IsCPPSource(ProjectItem projectItem)
        {
            try
            {
                // Both conditions are needed: the containing project file must end in ".vcxproj"
                // (case ignored) and the item must be compilable. A null ContainingProject or any
                // other exception ends in the catch block and gives false.
                if (Path.GetExtension(projectItem.ContainingProject.FileName).Equals(".vcxproj", StringComparison.OrdinalIgnoreCase) && IsCompilable(projectItem))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // no containing project, just return false;
            }

            return false;
        }
		
		private bool IsCompilable(ProjectItem item)
        {
            var properties = item.Properties;

            // Each value is read through Application.GetPropertyValue. The cast to string leaves
            // null when the property is missing or is not a string.
            var kind = Application.GetPropertyValue("Kind", properties, 7) as string;
            var itemType = Application.GetPropertyValue("ItemType", properties, 8) as string;
            var extension = Application.GetPropertyValue("Extension", properties, 7) as string;

            // Kind must be "VCFile". Then either the item type ClCompile (case ignored) or the
            // exact extension ".cpp" is enough. For example, "main.cpp" with ItemType "None" gives
            // true.
            return kind != null && kind.Equals("VCFile", StringComparison.OrdinalIgnoreCase) && //it is VCFile
                (itemType != null && extension != null && 
                    (itemType.Equals("CLCompile", StringComparison.OrdinalIgnoreCase) || extension.Equals(".cpp")));
        }
        
        public bool IsCompilerRight(ProjectItem projectItem)
        {
            Project parentProject = projectItem.ContainingProject;
            if (parentProject == null)
                return false;

            try
            {
                // The result is true only if the active configuration and the project's VC project
                // engine can be reached without an exception. For a non-C++ project, the cast to
                // VCProject gives null, the next access throws, and the result is false.
                ConfigurationManager MicrosoftConfigurationManager = parentProject.ConfigurationManager;
                Config MicrosoftConfiguration = MicrosoftConfigurationManager.ActiveConfiguration;
                
                VCProject microsoftCPPProject = parentProject.Object as VCProject;
                VCProjectEngine microsoftProjectEngine = microsoftCPPProject.VCProjectEngine as VCProjectEngine;
            }
            catch (Exception)
            {
                return false;//Unspecified error
            }

            return true;
        }

        public bool IsCppProject(Project prj) {
            try
            {
                // Only the project file's extension is checked. Any exception, such as a null
                // project, gives false.
                if (Path.GetExtension(prj.FileName).Equals(".vcxproj", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // no containing project, just return false;
            }

            return false;
        }

        public bool IsCLIncludeCppItemType(EnvDTE.ProjectItem projectItem) {
            if (projectItem == null) return false;

            VCFile vcFile = projectItem.Object as VCFile;
            if (vcFile == null) return false;
            string ext = vcFile.Extension;
            // Matches source-file extensions (".c", ".cpp" and others, case-sensitive) whose item
            // type is nevertheless ClInclude.
            return (ext.Equals(".c") || ext.Equals(".cpp") || ext.Equals(".cxx") || ext.Equals(".cc") || ext.Equals(".c++") || ext.Equals(".C")) && String.Equals(vcFile.ItemType, "ClInclude", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Subscribes to the C++ project engine's item events; the events object is kept in the
        /// field so its handlers stay alive.
        /// </summary>
        public void AssignHandlersToProjectItemEvents()
        {
            // If the object is not a VCProjectEngineEvents, the cast gives null and no handler is
            // attached.
            m_ProjectItemsEvents = ObmeRix.DTE.Events.GetObject("VCProjectEngineEventsObject") as VCProjectEngineEvents;
            if (m_ProjectItemsEvents != null)
            {
                m_ProjectItemsEvents.ItemRemoved += m_ProjectItemsEvents_ItemRemoved;
            }
        }

        public void m_ProjectItemsEvents_ItemRemoved(object item, object itemParent) 
        {
            // Removals outside a run are ignored. The flag stays set until the next
            // ProcessingStarted run resets it.
            if (ProcessingStarted.IsRunning)
            {
                ProcessingStarted.ProjectItemsHaveBeenChanged = true;
            }
        }
    }
}
