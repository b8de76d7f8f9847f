/*
 * Turns MSVC build settings into the extra macro definitions, macro removals, include directories
 * and command-line flags needed to run Clang over Visual C++ sources. GetClangSpecificOptions
 * reads a set of MSBuild metadata items, expands each value against an optional project, and
 * appends the results to lists and a prefix string that the caller owns.
 * ConvertClArgsToMetadataItems builds such a metadata set from a raw cl.exe command line. It uses
 * the same item names and values that the first method tests for, so a command line can go through
 * the same path as project metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Evaluation;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Cpp.Helpers
{
    public static class ClangHelper
	{
		#region Public methods
		/// <summary>
		/// The lists are appended to in place and are never cleared, so a second call with the same
		/// lists duplicates entries. Only the prefix needs ref, because a string is immutable and
		/// is rebuilt by concatenation. Each lookup takes the first item whose name matches
		/// ignoring case, so later duplicates are ignored. A missing item adds nothing.
		/// </summary>
		public static void GetClangSpecificOptions(ICollection<ProjectMetadataItem> metadataItems, bool compileAsC,
			string targetPlatform, Version compilerVersion, string sourceFileFullPath, 
            string image, ref List<string> clangDefines, ref List<string> clangUndefines,
			ref List<string> clangIncludes, ref string clangCommandLinePrefix, Project parentProject = null)
		{
			clangCommandLinePrefix += "-Qunused-arguments ";
			clangDefines.AddRange(new List<string> { "WIN32", "_WINDOWS", "_WIN32"});
			clangUndefines.AddRange(new List<string> { "__GNUC__", "__GNUG__", "__GNUC_MINOR__", "__GNUC_PATCHLEVEL__", 
				"__SSE__", "__SSE2__", "__MMX__", "__clang__" });
			// The source file's own directory goes on the include path so that includes placed
			// next to the file resolve.
			clangIncludes.Add(Path.GetDirectoryName(sourceFileFullPath));

			var openMpMetadataItem = metadataItems.FirstOrDefault(i => i.Name.Equals("OpenMPSupport", StringComparison.OrdinalIgnoreCase));
			// Only an expanded value equal to "true", ignoring case, enables the define; any other
			// text leaves it off.
			if (openMpMetadataItem != null && MSBuildUtils.ExpandValue(openMpMetadataItem.EvaluatedValue, parentProject)
				.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
			{
				clangDefines.Add("_OPENMP");
			}

			var runtimeCheckMetadataItem = metadataItems.FirstOrDefault(i => i.Name.Equals("BasicRuntimeChecks", StringComparison.OrdinalIgnoreCase));
			// Unlike the flags around it, this define is added for any value other than "Default".
			// RTC1, RTCs, RTCu and RTCc from ConvertClArgsToMetadataItems all add it.
			if (runtimeCheckMetadataItem != null && !MSBuildUtils.ExpandValue(runtimeCheckMetadataItem.EvaluatedValue, parentProject).Equals("Default", StringComparison.OrdinalIgnoreCase))
			{
				clangDefines.Add("__MSVC_RUNTIME_CHECKS");
			}

			var cppCliSupportMetadataItem = metadataItems.FirstOrDefault(i => i.Name.Equals("CompileAsWinRT", StringComparison.OrdinalIgnoreCase));
			if (cppCliSupportMetadataItem != null && MSBuildUtils.ExpandValue(cppCliSupportMetadataItem.EvaluatedValue, parentProject)
				.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
			{
				clangDefines.Add("__cplusplus_winrt");
			}

			var suppressionStartupBannerMetadataItem = metadataItems.FirstOrDefault(i => i.Name.Equals("OmitDefaultLibName", StringComparison.OrdinalIgnoreCase));
			if (suppressionStartupBannerMetadataItem != null && MSBuildUtils.ExpandValue(suppressionStartupBannerMetadataItem.EvaluatedValue, parentProject)
				.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
			{
				clangDefines.Add("_VC_NODEFAULTLIB");
			}

			var languageExtensionsMetadataItem = metadataItems.FirstOrDefault(i => i.Name.Equals("DisableLanguageExtensions", StringComparison.OrdinalIgnoreCase));
			if (languageExtensionsMetadataItem != null && MSBuildUtils.ExpandValue(languageExtensionsMetadataItem.EvaluatedValue, parentProject)
				.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
			{
				clangUndefines.Add("_MSC_EXTENSIONS");

				// The C standard macro is considered only when language extensions are disabled.
				// It reads the CompileAs metadata itself, not the compileAsC argument.
				var cMetadataItem = metadataItems.FirstOrDefault(i => i.Name.Equals("CompileAs", StringComparison.OrdinalIgnoreCase));
				if (cMetadataItem != null && MSBuildUtils.ExpandValue(cMetadataItem.EvaluatedValue, parentProject)
					.Equals("CompileAsC", StringComparison.OrdinalIgnoreCase))
				{
					clangDefines.Add("__STDC__=1");
				}
			}

			// The compileAsC argument chooses between fixing the C++ version macro and removing
			// the C version macro.
			if (!compileAsC)
			{
				clangDefines.Add("__cplusplus=199711L");
			}
			else
			{
				clangUndefines.Add("__STDC_VERSION__");
			}

			// Version 19.11.25547 gives "1911" for -fmsc-version and _MSC_VER, and "191125547" for
			// _MSC_FULL_VER. D2 pads the minor part, so 16.0 gives "1600".
			clangCommandLinePrefix += $"-fmsc-version={compilerVersion.Major}{compilerVersion.Minor:D2} ";
			clangDefines.AddRange(new List<string>
			{
				$"_MSC_VER={compilerVersion.Major}{compilerVersion.Minor:D2}",
				$"_MSC_FULL_VER={compilerVersion.Major}{compilerVersion.Minor:D2}{compilerVersion.Build}"
			});
			// Only majors 16 to 19 are accepted; a lower or higher major throws
			// NotSupportedException with a different message. By then the earlier defines and the
			// prefix have already been appended to the caller's values.
			if (compilerVersion.Major == 16)
				clangDefines.AddRange(new List<string> { "_MFC_VER=0x0A00", "_ATL_VER=0x0A00" });
			else if (compilerVersion.Major == 17)
				clangDefines.AddRange(new List<string> { "_MFC_VER=0x0B00", "_ATL_VER=0x0B00" });
			else if (compilerVersion.Major == 18)
				clangDefines.AddRange(new List<string> { "_MFC_VER=0x0C00", "_ATL_VER=0x0C00" });
			else if (compilerVersion.Major == 19)
			{
				clangDefines.AddRange(new List<string> { "_MFC_VER=0x0E00", "_ATL_VER=0x0E00" });
				// Within major 19, _CRT_USE_BUILTIN_OFFSETOF is added only from minor 11 on, so
				// 19.10 gets the MFC and ATL defines without it.
				if (compilerVersion.Minor >= 11)
					clangDefines.Add("_CRT_USE_BUILTIN_OFFSETOF");
			}
			else if (compilerVersion.Major < 16)
				throw new NotSupportedException(string.Format(Resources.UnsupportedCompilerVersionOldVersions, compilerVersion));
			else
				throw new NotSupportedException(string.Format(Resources.UnsupportedCompilerVersion, compilerVersion));

			// The x64 and Itanium branches return early, so neither reaches the
			// EnableEnhancedInstructionSet handling or the closing i386 removals.
			if (targetPlatform.Equals("x64", StringComparison.OrdinalIgnoreCase))
			{
				clangUndefines.AddRange(new List<string> { "_M_IX86_FP", "__x86_64__", "__x86_64", "__LP64__", "_LP64" });
				return;
			}

			if (targetPlatform.Equals("Itanium", StringComparison.OrdinalIgnoreCase) || 
			    targetPlatform.Equals("IA64", StringComparison.OrdinalIgnoreCase))
			{
				clangDefines.AddRange(new List<string> { "_M_IA64", "_WIN64" });
				clangUndefines.AddRange(new List<string> { "_M_IX86_FP", "__i386__", "i386", "_M_IX86" });
				return;
			}

			// Reached for every platform other than x64 and Itanium/IA64. With no
			// EnableEnhancedInstructionSet item, _M_IX86_FP is neither defined nor removed here.
			var arch = metadataItems.FirstOrDefault(i => i.Name.Equals("EnableEnhancedInstructionSet", 
				StringComparison.OrdinalIgnoreCase));
			if (arch != null)
			{
				var sseVersion = MSBuildUtils.ExpandValue(arch.EvaluatedValue, parentProject);
				if (sseVersion.Equals("StreamingSIMDExtensions2", StringComparison.OrdinalIgnoreCase))
					clangDefines.Add("_M_IX86_FP=2");
				else if (sseVersion.Equals("StreamingSIMDExtensions", StringComparison.OrdinalIgnoreCase))
					clangDefines.Add("_M_IX86_FP=1");
				else if (sseVersion.Equals("NoExtensions", StringComparison.OrdinalIgnoreCase))
					clangUndefines.Add("_M_IX86_FP");
				else if (sseVersion.Equals("AdvancedVectorExtensions", StringComparison.OrdinalIgnoreCase))
					clangDefines.Add("_M_IX86_FP=2");
				else
				{
					// Any unrecognised value lands here, including the "NotSet" that
					// ConvertClArgsToMetadataItems writes when no /arch switch is found. The image
					// check is case-sensitive.
					if (image.Contains("visual studio 8") || image.Contains("visual studio 9"))
						clangUndefines.Add("_M_IX86_FP");
					else
						clangDefines.Add("_M_IX86_FP=2");
				}
			}
			clangUndefines.AddRange(new List<string> { "__i386__", "i386" });
		}

		/// <summary>
		/// Each search includes the leading space, so it matches only a switch that starts a new
		/// argument. Matching ignores case, except for /Tc and /TC, which are checked as two
		/// literal spellings. BasicRuntimeChecks and EnableEnhancedInstructionSet are always
		/// returned, with "Default" and "NotSet" when no switch is found. The other items appear
		/// only when their switch does.
		/// </summary>
		public static List<ProjectMetadataItem> ConvertClArgsToMetadataItems(string preprocessorCommandLine)
		{
			List<ProjectMetadataItem> metadataItems = new List<ProjectMetadataItem>();

			if (preprocessorCommandLine.IndexOf(" /openmp", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				metadataItems.Add(new ProjectMetadataItem("OpenMPSupport", "true"));
			}

			var runtimeCheckMetadataItem = new ProjectMetadataItem("BasicRuntimeChecks", "Default");
			// The first RTC switch in this order wins, so " /RTCs /RTC1" yields RTC1.
			if (preprocessorCommandLine.IndexOf(" /RTC1", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				runtimeCheckMetadataItem.EvaluatedValue = "RTC1";
			}
			else if (preprocessorCommandLine.IndexOf(" /RTCs", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				runtimeCheckMetadataItem.EvaluatedValue = "RTCs";
			}
			else if (preprocessorCommandLine.IndexOf(" /RTCu", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				runtimeCheckMetadataItem.EvaluatedValue = "RTCu";
			}
			else if (preprocessorCommandLine.IndexOf(" /RTCc", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				runtimeCheckMetadataItem.EvaluatedValue = "RTCc";
			}
			metadataItems.Add(runtimeCheckMetadataItem);

			if (preprocessorCommandLine.IndexOf(" /ZW", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				metadataItems.Add(new ProjectMetadataItem("CompileAsWinRT", "true"));
			}

			if (preprocessorCommandLine.IndexOf(" /Zl", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				metadataItems.Add(new ProjectMetadataItem("OmitDefaultLibName", "true"));
			}

			if (preprocessorCommandLine.IndexOf(" /Za", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				metadataItems.Add(new ProjectMetadataItem("DisableLanguageExtensions", "true"));
			}

			if (preprocessorCommandLine.Contains(" /Tc") || preprocessorCommandLine.Contains(" /TC"))
			{
				metadataItems.Add(new ProjectMetadataItem("CompileAs", "CompileAsC"));
			}

			var arch = new ProjectMetadataItem("EnableEnhancedInstructionSet", "NotSet");
			// SSE2 must be tested before SSE because " /arch:SSE" is also a prefix of "
			// /arch:SSE2". In the other order, SSE2 would map to StreamingSIMDExtensions.
			if (preprocessorCommandLine.IndexOf(" /arch:SSE2", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				arch.EvaluatedValue = "StreamingSIMDExtensions2";
			}
			else if (preprocessorCommandLine.IndexOf(" /arch:SSE", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				arch.EvaluatedValue = "StreamingSIMDExtensions";
			}
			else if (preprocessorCommandLine.IndexOf(" /arch:IA32", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				arch.EvaluatedValue = "NoExtensions";
			}
			else if (preprocessorCommandLine.IndexOf(" /arch:AVX", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				arch.EvaluatedValue = "AdvancedVectorExtensions";
			}
			metadataItems.Add(arch);

			return metadataItems;
		}
		#endregion
	}
}
