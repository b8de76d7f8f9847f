/*
 * Defines a BackgroundWorker whose running work can be stopped by aborting its thread, and checks
 * that classify Visual C++ items and projects through VCFile, VCProject and DTE properties. Most
 * checks return false instead of throwing when an object is missing or a call fails. Removing a
 * project item during an active run sets ProcessingStarted.ProjectItemsHaveBeenChanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.VCProjectEngine;
using StringComparison = System.StringComparison;

namespace BelraVex.ObmeRix
{
	[ComVisible(false)]
	public class InterruptibleWorker : System.ComponentModel.BackgroundWorker
	{
		private System.Threading.Thread workerThread;

		protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
		{
			// The thread is held only while DoWork runs, and the finally clears it, so Abort after
			// completion does nothing.
			this.workerThread = System.Threading.Thread.CurrentThread;
			try
			{
				base.OnDoWork(e);
			}
			catch (System.Threading.ThreadAbortException)
			{
				e.Cancel = true;
				// ResetAbort stops the abort from being rethrown after the catch, so an aborted
				// run ends as cancelled.
				System.Threading.Thread.ResetAbort();
			}
			catch (Exception exception)
			{
				Utility.ProcessInternalError(exception);
				e.Cancel = true;
			}
			finally
			{
				this.workerThread = null;
			}
		}

		public void Abort()
		{
			if (this.workerThread != null)
			{
				try
				{
					this.workerThread.Abort();
				}
				catch (System.Threading.ThreadAbortException)
				{ }
				this.workerThread = null;
			}
		}

		private delegate void WorkerCompletedInternalHandler(System.ComponentModel.RunWorkerCompletedEventArgs e);
	}


	public class MSVCProjectEngine : IMSVSProjectEngine
	{
		private VCProjectEngineEvents m_ProjectItemsEvents;

		public bool IsCppNonBuildabaleFile(ProjectItem projectItem)
		{
			if (projectItem == null)
				return false;

			// An item that is not a VCFile gives null, which is not "None", so it returns false.
			return (projectItem.Object as VCFile)?.ItemType == "None";
		}

		public bool IsCPPHeader( ProjectItem projectItem )
		{
			if ( projectItem == null )
				return false;

			var projectItemObject = projectItem.Object as VCFile;
			if ( projectItemObject == null )
				return false;

			var ext = projectItemObject.Extension;
			// Extensions match case-sensitively, hence ".H" listed apart from ".h". The item type
			// match ignores case.
			return ( ext.Equals( ".h" ) || ext.Equals( ".hpp" ) || ext.Equals( ".hxx" ) || ext.Equals( ".hh" ) || 
				ext.Equals( ".h++" ) || ext.Equals( ".H" ) ) && string.Equals( projectItemObject.ItemType, "ClInclude", StringComparison.InvariantCultureIgnoreCase );
		}

		public bool IsCPPSource( ProjectItem projectItem )
		{
			try
			{
				return Path.GetExtension( projectItem.ContainingProject.FileName ).Equals( ".vcxproj", StringComparison.OrdinalIgnoreCase )
					&& IsCompilable( projectItem );
			}
			catch( Exception )
			{
				return false;
			}
		}

		private bool IsCompilable(ProjectItem item)
		{
			var properties = item.Properties;
			var kind = Application.GetPropertyValue( "Kind", properties, ValueMode.AsStringNoCast ) as string;
			var itemType = Application.GetPropertyValue( "ItemType", properties, ValueMode.AsStringWithCast ) as string;
			var extension = Application.GetPropertyValue( "Extension", properties, ValueMode.AsStringNoCast ) as string;

			// Requires Kind VCFile plus non-null item type and extension. It then accepts a
			// CLCompile item type in any case, or an extension exactly ".cpp".
			return kind != null && kind.Equals("VCFile", StringComparison.OrdinalIgnoreCase) &&
				itemType != null && extension != null && (itemType.Equals("CLCompile", StringComparison.OrdinalIgnoreCase) || extension.Equals(".cpp"));
		}

		public bool IsCompilerRight( ProjectItem projectItem )
		{
			var pr = projectItem.ContainingProject;
			if ( pr == null )
				return false;

			try
			{
				// in MSVC project C-project .c can be only if all projects is not VC7-10, or one of this project is C-type project
				// to avoid exceptions check it here
				var ActiveConfiguration = pr.ConfigurationManager.ActiveConfiguration;
				// If Object is not a VCProject, the cast gives null and this line throws, so the
				// method returns false.
				var VCProject = ( pr.Object as Microsoft.VisualStudio.VCProjectEngine.VCProject ).VCProjectEngine;
				return true;
			}
			catch( Exception )
			{ return false; }
		}

		public bool IsCppProject( Project prj )
		{
			try
			{
				return Path.GetExtension( prj.FileName ).Equals( ".vcxproj", StringComparison.OrdinalIgnoreCase );
			}
			catch (Exception)
			{ return false; }
		}

		public bool IsCLIncludeCppItemType(ProjectItem projectItem)
		{
			if (projectItem == null)
				return false;

			var projectItemObject = projectItem.Object as VCFile;
			if (projectItemObject == null)
				return false;

			var ext = projectItemObject.Extension;
			// Same case-sensitive match as IsCPPHeader, but for source extensions filed under the
			// ClInclude item type.
			return (ext.Equals(".c") || ext.Equals(".cpp") || ext.Equals(".cxx") || ext.Equals(".cc") ||
				ext.Equals(".c++") || ext.Equals(".C")) && string.Equals(projectItemObject.ItemType, "ClInclude", StringComparison.InvariantCultureIgnoreCase);
		}

		public void m_ProjectItemsEvents_ItemRemoved( object item, object itemParent )
		{
			if(ProcessingStarted.IsRunning)
				ProcessingStarted.ProjectItemsHaveBeenChanged = true;
		}
	}
}
