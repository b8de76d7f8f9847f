/*
 * Splits a compiler command line into arguments and rebuilds it as a command line that only runs
 * the preprocessor, for GCC, XC8, Clang, CL, clang-cl, Keil, IAR and TI compilers. The constructor
 * splits the text once into originalArgsList. CreatePreprocessorCommandLine then picks the flag
 * tables for the compiler and classifies each argument through IdentifyArguments. From that it
 * drops output, dependency and preprocessing flags and collects sources, include directories, the
 * language standard and precompiled header data. AppendCommandLineWithSourceAndPreprocessingFlags
 * is then called for each source to add the compiler's own preprocess-only flags, the output file
 * and the source path, quoting through AppendCommandLineWithArgs. The precompiledHeaderIncludes
 * dictionary passed in is shared across calls: /Yc runs store include directories under a .pch
 * path that /Yu runs return as a key.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using BelraVex.ObmeRix.CommonTypes;
using BelraVex.ObmeRix.Cpp;

namespace BelraVex.ObmeRix.CLMonitoring
{
	/// <summary>
	/// Command line arguments utlility class
	/// </summary>
	public class CommandLineArguments
	{
		#region Native methods

		/// <summary>
		/// P/Invoke to shell32 for Windows argument splitting, and to kernel32 to free the array it
		/// returns.
		/// </summary>
		private static class NativeMethods
		{
			/// <summary>
			/// Returns a block holding an array of pointers to the split strings and writes their
			/// count to pNumArgs; the block must be released with LocalFree, as SplitArgs does in
			/// its finally block.
			/// </summary>
			[DllImport("shell32.dll")]
			internal static extern IntPtr CommandLineToArgvW(
				[MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine,
				out int pNumArgs);

			[DllImport("kernel32.dll")]
			internal static extern IntPtr LocalFree(IntPtr hMem);
		}

		#endregion

		/// <summary>
		/// Characters that a backslash escapes in a response file; EscapeForResponseFile copies a
		/// backslash followed by one of them through untouched, and accepts only these as symbols
		/// to escape.
		/// </summary>
		private static readonly HashSet<char> SymbolsToEscapeInRsp = new HashSet<char>() { '\\', '\'', '"' };

		/// <summary>
		/// Null when splitting failed or gave no more than the program name; index 0 holds the
		/// program and parsing starts at index 1.
		/// </summary>
		private List<string> originalArgsList;

		/// <summary>
		/// Must be true before CreatePreprocessorCommandLine is called, since parsing reads
		/// originalArgsList and cannot run on a null list.
		/// </summary>
		public bool SplitCorrect => originalArgsList != null;

		#region Compiler flags

		/// <summary>
		/// Each string below is a flag key, matched case-sensitively as a prefix of an argument
		/// right after its separator; ParseOriginalCommandLine merges the tables of the chosen
		/// compiler into one dictionary of ArgumentIdentity values, so tables used together must
		/// not share a key, or Dictionary.Add throws.
		/// </summary>
		private readonly string[] ClangFlagsToRemove_WithParams = new string[] { "main-file-name", "dependency-file", "MT", "MF" };
		private readonly string[] ClangFlagsIncludeDirs = new string[] { "I", "isystem", "internal-isystem" };
		/// <summary>
		/// Clang's "-cc1" marks a back-end invocation; ParseOriginalCommandLine then returns with
		/// no sources.
		/// </summary>
		private readonly string ClangBackEndFlag = "cc1";
		private readonly string[] ClangFlagsLangStand = new string[] { "std=", "ansi" };
		/// <summary>
		/// For CLANG, a define whose name starts with one of these marks the whole run as ignored
		/// in IdentifyArguments.
		/// </summary>
		private readonly string[] ClangDefinesIgnoreProcess = new string[] { "__XC8", "__XC8__", "__XC__", "__XC8_VERSION" };
		/// <summary>
		/// A null exe name applies the flags to every compiler executable; GetFlagsIgnoreProcess
		/// selects entries by file name.
		/// </summary>
		private readonly (string exeName, string[] flags)[] ClangSpecificCompilerFlagsIgnoreProcess = new (string exeName, string[] flags)[] { (null, new string[] { "ccc-install-dir" }) };
		private readonly string[] ClangCLFlagsLangStand = new string[] { "std:", "std=", "ansi" };

		private readonly string[] GCCFlagSeparators = new string[] { "-" };
		/// <summary>
		/// Parameterless keys only match when the argument equals separator plus key exactly; "-MT"
		/// first hits "M", is rejected for its extra length, and is then matched by "MT" from the
		/// list with parameters.
		/// </summary>
		private readonly string[] GCCFlagsToRemove_WithoutParams = new string[] { "M", "MM", "E", "MD", "MMD", "MP", "dM", "dD", "g3", "ggdb3", "gstabs3", "gcoff3", "gxcoff3", "gvms3" };
		private readonly string[] GCCFlagsToRemove_WithParams = new string[] { "MT", "MF" };
		private readonly string[] GCCFlagsIncludeDirs = new string[] { "I", "isystem" };
		/// <summary>
		/// Key of "-Wp,..." arguments, whose comma-separated parts are classified as arguments of
		/// their own.
		/// </summary>
		private readonly string GCCFlagPassOptionToPreprocessor = "Wp";
		private readonly string GCCFlagOutput = "o";
		private readonly string GCCFlagDefines = "D";
		private readonly string[] GCCFlagsLangStand = new string[] { "std=", "ansi" };
		private readonly string[] GCCFlagsPathPrecompilerHeaders = new string[] { "include" };
		/// <summary>
		/// With separator "-" this key matches arguments starting with "--edf=", and only when the
		/// compiler file is cpp.exe.
		/// </summary>
		private readonly (string exeName, string[] flags)[] GCCSpecificCompilerFlagsIgnoreProcess = new (string exeName, string[] flags)[] { ("cpp.exe", new string[] { "-edf=" }) };

		/// <summary>
		/// Both "/" and "-" start CL flags, so "/I" and "-I" are treated alike.
		/// </summary>
		private readonly string[] CLFlagSeparators = new string[] { "/", "-" };
		private readonly string[] CLFlagsCreatePrecompiledHeaders = new string[] { "Yc" };
		private readonly string[] CLFlagsUsePrecompiledHeaders = new string[] { "Yu" };
		private readonly string[] CLFlagsPathPrecompilerHeaders = new string[] { "Fp" };
		/// <summary>
		/// Entries such as "diagnostics:classic" need an exact match like the other parameterless
		/// keys, so "/diagnostics:other" stays an unknown flag and is kept.
		/// </summary>
		private readonly string[] CLFlagsToRemove_WithoutParams = new string[] { "P", "EP", "E", "FD", "WX", "diagnostics", "diagnostics:classic", "diagnostics:column", "diagnostics:caret" };
		private readonly string[] CLFlagsToRemove_WithParams = new string[] { "Fi", "we" };
		/// <summary>
		/// "/link" stops parsing, so the link flag and every argument after it are left out of the
		/// preprocessing command line.
		/// </summary>
		private readonly string[] CLFlagsToSkipAfter = new string[] { "link" };
		private readonly string[] CLFlagsIncludeDirs = new string[] { "I", "AI" };
		/// <summary>
		/// /Tc and /Tp name a source whatever its extension; the path may be attached or be the
		/// next argument.
		/// </summary>
		private readonly string[] CLFlagsSpecifySource = new string[] { "Tc", "Tp" };
		private readonly string CLFlagDefines = "D";
		private readonly string[] CLFlagsLangStand = new string[] { "std:" };

		/// <summary>
		/// Separators are tried longest first, so "--c99" is read with "--" and key "c99".
		/// </summary>
		private readonly string[] KEIL5FlagSeparators = new string[] { "-", "--" };
		private readonly string[] KEIL5FlagsToRemove_WithoutParams = new string[] { "E", "old_style_preprocessing" };
		private readonly string[] KEIL5FlagsToRemove_WithParams = new string[] { "output_dir", "omf_browse", "depend" };
		private readonly string KEIL5FlagsFlagOutput = "o";
		private readonly string[] KEIL5FlagsIncludeDirs = new string[] { "I", "J" };
		private readonly string KEIL5FlagDefines = "D";
		private readonly string[] KEIL5FlagsLangStand = new string[] { "c90", "c99", "cpp11" };

		private readonly string[] IARFlagSeparators = new string[] { "-", "--" };
		private readonly string[] IARFlagsToRemove_WithoutParams = new string[] { "IDE2", "IDE3", "remarks", "enable_multibytes", "utf8_text_in", "warnings_are_errors", "NCG" };
		private readonly string[] IARFlagsToRemove_WithParams = new string[] { "text_out", "source_encoding" };
		/// <summary>
		/// Keys here keep no parameter from their own text; the next argument, unless it starts
		/// with the separator or is a C source, is consumed with them and removed too.
		/// </summary>
		private readonly string[] IARFlagsToRemove_WithSeparatedParams = new string[] { "preprocess" };
		private readonly string IARFlagsFlagOutput = "o";
		private readonly string[] IARFlagsIncludeDirs = new string[] { "I", "system_include_dir" };
		private readonly string IARFlagDefines = "D";

		private readonly string[] TiArmCGTFlagSeparators = new string[] { "-", "--" };
		private readonly string[] TiArmCGTFlagsToRemove_WithoutParams = new string[] { "preproc_dependency", "ppd", "preproc_includes", "ppi", "preproc_macros", "ppm", "preproc_only", "ppo", "preproc_with_comment", "ppc", "preproc_with_compile", "ppa", "preproc_with_line", "ppl", "pdew" };
		/// <summary>
		/// Keys ending in "=" take their value attached, as in "--asm_file=x.s".
		/// </summary>
		private readonly string[] TiArmCGTFlagsToRemove_WithParams = new string[] { "fa", "asm_file=", "preproc_dependency=", "ppd=", "preproc_includes=", "preproc_macros=", "eo", "obj_extension=" };
		private readonly string TiArmCGTFlagsFlagOutput = "o";
		private readonly string[] TiArmCGTFlagsIncludeDirs = new string[] { "I", "include_path=" };
		/// <summary>
		/// Keys that name a source file explicitly, like the CL /Tc and /Tp.
		/// </summary>
		private readonly string[] TiArmCGTFlagsSpecifySource = new string[] { "fc", "fp", "c_file=", "cpp_file=" };
		private readonly string TiArmCGTFlagDefines = "D";
		private readonly string[] TiArmCGTFlagsLangStand = new string[] { "c89", "c99", "c++03", "c++14" };
		/// <summary>
		/// The TI list with c11 added; only the C6000 case uses it.
		/// </summary>
		private readonly string[] C6000FlagsLangStand = new string[] { "c89", "c99", "c11", "c++03", "c++14" };

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="commandLine">command line to analyze</param>
		public CommandLineArguments(string commandLine)
		{
			// Splitting happens once here; a failed split leaves originalArgsList null and
			// SplitCorrect false.
			originalArgsList = SplitArgs(commandLine);
		}

		/// <summary>
		/// Returns the non-assembler source arguments and, through commandLine, the kept arguments
		/// quoted and joined, ready for AppendCommandLineWithSourceAndPreprocessingFlags. When
		/// isIgnoreProcess comes back true, every output list and commandLine are empty.
		/// </summary>
		public List<CompilerArgument> CreatePreprocessorCommandLine(CLMonitoringPreprocessor preprocessor, string currentDirectory, string imagePath, out string commandLine, out List<string> IncludeDirs, Dictionary<string, List<string>> precompiledHeaderIncludes, out string usePrecompiledHeaderKey, out string languageStandard, out bool isIgnoreProcess)
		{
			List<CompilerArgument> SourceArgsList;
			List<String> universalArgsList;
			ParseOriginalCommandLine(preprocessor, currentDirectory, imagePath, out universalArgsList, out SourceArgsList, out IncludeDirs, precompiledHeaderIncludes, out usePrecompiledHeaderKey, out languageStandard, out isIgnoreProcess);

			// Starts from an empty string, so the result is only the kept arguments, each followed
			// by a space.
			commandLine = AppendCommandLineWithArgs(preprocessor, string.Empty, universalArgsList.ToArray());
			return SourceArgsList;
		}

		/// <summary>
		/// Adds per-compiler preprocess-only flags, the output path and the source to a command
		/// line made by CreatePreprocessorCommandLine; compilerVersion is read only for IAR.
		/// </summary>
		public string AppendCommandLineWithSourceAndPreprocessingFlags(CLMonitoringPreprocessor preprocessor, string commandLine, CompilerArgument sourceFile, string preprocessingFileName, Version compilerVersion)
		{
			switch (preprocessor)
			{
				case CLMonitoringPreprocessor.CL:
				case CLMonitoringPreprocessor.CLANG_CL:
					if (sourceFile.Flag.Length == 0)
					{
						// A source without a flag: /P writes preprocessed output and /Fi names the
						// file; the source path goes through AppendCommandLineWithArgs so it is
						// quoted if it has a space or '='.
						return AppendCommandLineWithArgs(preprocessor, String.Format("{0} {1} ", String.Format("/P /Fi\"{0}\"", preprocessingFileName), commandLine), sourceFile.Parameter);
					}
					else
					{
						// A source given by /Tc or /Tp keeps its flag with the quoted path
						// attached, as in /Tc"C:\src\a.c"; no args are passed, so the built string
						// comes back as is.
						return AppendCommandLineWithArgs(preprocessor, String.Format("{0} {1}\"{2}\" {3}", String.Format("/P /Fi\"{0}\"", preprocessingFileName), sourceFile.Flag, sourceFile.Parameter, commandLine));
					}
				case CLMonitoringPreprocessor.CLANG:
				case CLMonitoringPreprocessor.GCC:
				case CLMonitoringPreprocessor.XC8:
					// Backslashes become forward slashes for these compilers; -w silences
					// warnings, -E stops after preprocessing and -o names the .i file.
					return AppendCommandLineWithArgs(preprocessor, commandLine, "-w", "-E", "-o", preprocessingFileName.Replace('\\', '/'), sourceFile.Parameter.Replace('\\', '/'));
				case CLMonitoringPreprocessor.KEIL5Arm:
					return AppendCommandLineWithArgs(preprocessor, commandLine, "-W", "-E", "-o", preprocessingFileName.Replace('\\', '/'), sourceFile.Parameter.Replace('\\', '/'));
				case CLMonitoringPreprocessor.IARArm:
					// Major versions 7 and below take --enable_multibytes and --preprocess=nl;
					// later ones set source and text encoding to locale and use --preprocess=n.
					if (compilerVersion.Major <= 7)
					{
						return AppendCommandLineWithArgs(preprocessor, commandLine, "--no_warnings", "--silent", "--enable_multibytes", "--preprocess=nl", preprocessingFileName.Replace('\\', '/'), sourceFile.Parameter.Replace('\\', '/'));
					}
					else
					{
						return AppendCommandLineWithArgs(preprocessor, commandLine, "--no_warnings", "--silent", "--source_encoding", "locale", "--text_out", "locale", "--preprocess=n", preprocessingFileName.Replace('\\', '/'), sourceFile.Parameter.Replace('\\', '/'));
					}
				case CLMonitoringPreprocessor.TiArmCGT:
				case CLMonitoringPreprocessor.C6000:
					// The output file is attached with '=' rather than given as a separate
					// argument.
					return AppendCommandLineWithArgs(preprocessor, commandLine, "--no_warnings", "--preproc_only", "--preproc_with_line", "--output_file=" + preprocessingFileName.Replace('\\', '/'), sourceFile.Parameter.Replace('\\', '/'));
				default:
					throw new ObmeRixException("Incorrect Preprocessor");
			}
		}

		/// <summary>
		/// Builds the preprocessed file path from the source name with its last extension replaced
		/// by ".EVBENOR-Studio.i", e.g. "src\main.cpp" gives "main.EVBENOR-Studio.i" in
		/// currentDirectory, then passes it to CppAnalysisTask.GetUniquePreprocessedFile; a name
		/// without a dot gets the suffix appended.
		/// </summary>
		public static string GetIFIleName(string sourceName, string currentDirectory)
		{
			var iFileExtension = ".EVBENOR-Studio.i";
			var lastSeparatorIndex = sourceName.LastIndexOf('.');
			var result = lastSeparatorIndex < 0 ? sourceName + iFileExtension : sourceName.Substring(0, lastSeparatorIndex) + iFileExtension;

			// Adds a separator only when missing, so "C:\build" and "C:\build\" give the same
			// path.
			if (!currentDirectory.EndsWith("\\") && !currentDirectory.EndsWith("/"))
			{
				currentDirectory = currentDirectory + Path.DirectorySeparatorChar;
			}

			result = CppAnalysisTask.GetUniquePreprocessedFile(currentDirectory + Path.GetFileName(result), sourceName, currentDirectory);

			// Lower case only where paths ignore case: elsewhere it names another folder and file.
			return EnvironmentUtils.IsWindows ? result.ToLower() : result;
		}

		/// <summary>
		/// True for names ending in ".s" or ".asm" in any case with at least one character before
		/// the dot; such sources are parsed but never returned for preprocessing.
		/// </summary>
		private bool isAsmSourceExtension(string argument)
		{
			var regex = new Regex(@"(.+?\.)((s)|(asm))$", RegexOptions.IgnoreCase);
			return regex.Match(argument).Success;
		}

		/// <summary>
		/// Matches ".c", ".cc", ".cpp" and ".cxx" in any case; used to pick up bare source paths
		/// and to stop a flag from taking a following source as its parameter.
		/// </summary>
		private bool isCSourceExtension(string argument)
		{
			var regex = new Regex(@"(.+?\.)((c)|(cc)|(cpp)|(cxx))$", RegexOptions.IgnoreCase);
			return regex.Match(argument).Success;
		}

		/// <summary>
		/// Returns the arguments with blank ones dropped, or null when the split fails or yields at
		/// most one argument, which can only be the program.
		/// </summary>
		private static List<string> SplitArgs(string unsplitArgumentLine)
		{
			int numberOfArgs;
			IntPtr ptrToSplitArgs;
			List<string> argsList = new List<string>();

			// shell32 is there on Windows only; elsewhere the same splitting rules run here.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				// Off Windows the managed splitter applies the same rules, and blank entries are
				// filtered as in the native path.
				argsList = SplitArgsLikeCommandLineToArgvW(unsplitArgumentLine).Where(arg => !string.IsNullOrEmpty(arg.Trim())).ToList();
				return argsList.Count <= 1 ? null : argsList;
			}

			ptrToSplitArgs = NativeMethods.CommandLineToArgvW(unsplitArgumentLine, out numberOfArgs);

			if (ptrToSplitArgs == IntPtr.Zero)
				return null;

			try
			{
				for (int i = 0; i < numberOfArgs; i++)
				{
					// Each array slot is a pointer to a UTF-16 string, read at offset i times the
					// pointer size.
					string arg = Marshal.PtrToStringUni(Marshal.ReadIntPtr(ptrToSplitArgs, i * IntPtr.Size));
					if (!string.IsNullOrEmpty(arg.Trim()))
					{
						argsList.Add(arg);
					}
				}
			}
			finally
			{
				// Frees the native array even if reading a string throws.
				NativeMethods.LocalFree(ptrToSplitArgs);
			}

			if (argsList.Count <= 1)
				return null;

			return argsList;
		}

		/// <summary>
		/// CommandLineToArgvW's rules: arguments end at blanks outside quotes; 2n backslashes before
		/// a quote give n backslashes and the quote toggles quoting, 2n+1 give n and a literal quote;
		/// inside quotes, "" gives a literal quote. The first argument (the program) ends at the
		/// first blank, or is the quoted text, as is.
		/// </summary>
		private static List<string> SplitArgsLikeCommandLineToArgvW(string line)
		{
			var args = new List<string>();
			int i = 0;
			var current = new StringBuilder();
			bool inQuotes = false;
			// The program name is handled apart: when quoted it runs to the next quote with no
			// escape rules, otherwise it runs to the first blank.
			if (i < line.Length && line[i] == '"')
			{
				int end = line.IndexOf('"', 1);
				// An unclosed quote makes the name run to the end of the line.
				if (end < 0) end = line.Length;
				args.Add(line.Substring(1, end - 1));
				i = end + 1;
			}
			else
			{
				while (i < line.Length && line[i] != ' ' && line[i] != '\t')
					current.Append(line[i++]);
				args.Add(current.ToString());
				current.Clear();
			}
			// Tracks whether characters were seen since the last blank, so runs of blanks give no
			// empty arguments while a bare "" still gives one.
			bool inArgument = false;
			for (; i < line.Length; i++)
			{
				char c = line[i];
				if ((c == ' ' || c == '\t') && !inQuotes)
				{
					if (inArgument)
						args.Add(current.ToString());
					current.Clear();
					inArgument = false;
					continue;
				}
				inArgument = true;
				if (c == '\\')
				{
					int backslashes = 0;
					// Counts the whole run; afterwards i points at the character after the last
					// backslash.
					while (i < line.Length && line[i] == '\\')
					{
						backslashes++;
						i++;
					}
					if (i < line.Length && line[i] == '"')
					{
						// Three backslashes then a quote give one backslash and a literal quote;
						// two give one backslash and i steps back so the next pass toggles quoting
						// on the quote.
						current.Append('\\', backslashes / 2);
						if (backslashes % 2 == 1)
							current.Append('"');
						else
							i--;
					}
					else
					{
						// Backslashes not followed by a quote are kept as they are, and i steps
						// back so the loop resumes on the next character.
						current.Append('\\', backslashes);
						i--;
					}
				}
				else if (c == '"')
				{
					// Inside quotes a doubled quote yields one literal quote and quoting stays on;
					// i skips the second quote.
					if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
					{
						current.Append('"');
						i++;
					}
					else
					{
						inQuotes = !inQuotes;
					}
				}
				else
				{
					current.Append(c);
				}
			}
			// Adds the last argument when the line ends without a trailing blank.
			if (inArgument)
				args.Add(current.ToString());
			return args;
		}

		/// <summary>
		/// Returns the text after Flag, e.g. "-Iinc" with "-I" gives "inc"; an argument equal to
		/// the flag, or not starting with it, gives an empty string.
		/// </summary>
		private string SplitCompilerFlagArgument(string FullArgument, string Flag)
		{
			if (FullArgument.StartsWith(Flag) && FullArgument.Length != Flag.Length)
			{
				return FullArgument.Substring(Flag.Length);
			}
			else
			{
				return string.Empty;
			}
		}

		// GCC and CL specifications permit shortened flags definition 
		// when flags and their parameters are defined without any delimiters. 
		// For example: 
		// - '-output filename.out' may be defined as -o filename.out
		// - '/I include' may be defined as /Iinclude
		// Therefore we should parse all flags one by one and check their identity in generic way.
		private IEnumerable<CompilerArgument> IdentifyArguments(CLMonitoringPreprocessor preprocessor, string CurrentDirectory, string[] Separators, Dictionary<string, ArgumentIdentity> FlagIdentities, List<string> originalArgsList)
		{
			// Walks the list from index 1 and adds a CompilerArgument for each argument, advancing
			// by two when a flag takes the next argument as its parameter; callers pass
			// originalArgsList, or for -Wp the comma-split parts of one argument.
			List<CompilerArgument> ParsedArgumentsList = new List<CompilerArgument>();
			// NOTE: it is supposed that first argument in CommandLineArguments.originalArgsList is a command line itself
			for (int argIndex = 1; argIndex < originalArgsList.Count;)
			{
				var argument = originalArgsList[argIndex];

				bool isFlag = false;
				bool UseNextForParameter = false;
				var usedSeparator = string.Empty;
				// Longest separator first, so "--x" is split as "--" plus "x" rather than "-" plus
				// "-x".
				foreach (string separator in Separators.OrderByDescending(x => x.Length))
				{
					if (argument.StartsWith(separator))
					{
						usedSeparator = separator;
						isFlag = true;
						break;
					}
				}
				if (isFlag)
				{
					string ParsedArgumentFlag = null;
					string ParsedArgumentParameter = null;
					bool RemoveForPreprocessing = false;
					ArgumentIdentity Identity = ArgumentIdentity.UnknownCompilerFlag;
					var isFlagFound = false;

					// Keys are tried in turn; the first accepted prefix match sets the identity
					// and ends the loop.
					foreach (var IdentityItem in FlagIdentities)
					{
						if (argument.StartsWith(usedSeparator + IdentityItem.Key))
						{
							Identity = IdentityItem.Value;
							if (Identity == ArgumentIdentity.PassOptionToPreprocessorFlag)
							{
								// Example: "-Wp,-MD,dep.d" splits into "-Wp", "-MD" and "dep.d";
								// the recursive call skips index 0, so "-MD" and "dep.d" are
								// classified on their own and added here.
								var dashoptions = new List<string>(argument.Split(','));

								ParsedArgumentsList.AddRange(this.IdentifyArguments(preprocessor, CurrentDirectory, Separators, FlagIdentities, dashoptions));
								break;
							}

							// A parameterless key must match the whole argument; otherwise the
							// identity resets to unknown and the next key is tried.
							if (Identity == ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithoutParameter &&
								argument.Length != (usedSeparator + IdentityItem.Key).Length)
							{
								Identity = ArgumentIdentity.UnknownCompilerFlag;
							}
							else
							{
								if (Identity != ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithoutParameter &&
									Identity != ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithSeparatedParameter)
								{
									// Flags other than the parameterless and separated-parameter
									// kinds take any text after the key as their parameter.
									ParsedArgumentParameter = SplitCompilerFlagArgument(argument, usedSeparator + IdentityItem.Key);
								}
								ParsedArgumentFlag = usedSeparator + IdentityItem.Key;

								isFlagFound = true;
								break;
							}
						}
					}

					// The -Wp argument itself gets no entry; only its parts were added.
					if (Identity == ArgumentIdentity.PassOptionToPreprocessorFlag)
					{
						argIndex++;
						continue;
					}

					// Ends the scan, so the flag and everything after it are dropped.
					if (Identity == ArgumentIdentity.FlagToSkipAfter)
					{
						break;
					}

					if (isFlagFound)
					{
						if (Identity == ArgumentIdentity.DefineFlag
							&& preprocessor == CLMonitoringPreprocessor.CLANG
							&& !string.IsNullOrEmpty(ParsedArgumentParameter)
							&& ClangDefinesIgnoreProcess.Any(flag => ParsedArgumentParameter.StartsWith(flag)))
						{
							Identity = ArgumentIdentity.IgnoreProcess;
						}
						else
						{
							// An empty parameter on a flag that needs one takes the next argument,
							// if there is one.
							if (String.IsNullOrEmpty(ParsedArgumentParameter) && argIndex < originalArgsList.Count - 1)
							{
								if (Identity == ArgumentIdentity.DefineFlag ||
									Identity == ArgumentIdentity.IncludeFlag ||
									Identity == ArgumentIdentity.OutputFlag ||
									Identity == ArgumentIdentity.PrecompileHeaderCreate ||
									Identity == ArgumentIdentity.PrecompileHeaderUse ||
									Identity == ArgumentIdentity.SourceFile ||
									Identity == ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithParameter ||
									Identity == ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithSeparatedParameter ||
									(Identity == ArgumentIdentity.PrecompileHeaderPath && preprocessor == CLMonitoringPreprocessor.GCC))
								{
									string NextArgument = originalArgsList[argIndex + 1];
									// Quotes are trimmed when the first and last characters match,
									// so "inc dir" wrapped in quotes becomes inc dir.
									if (NextArgument.First() == NextArgument.Last())
									{
										NextArgument = NextArgument.Trim(new char[] { '"' });
									}

									// The next argument stays separate if it starts with the same
									// separator, and a C source is taken only by a source-naming
									// flag, so with "-o main.c" the -o gets no parameter and
									// main.c is read as a source.
									if (!NextArgument.StartsWith(usedSeparator))
									{
										if (Identity == ArgumentIdentity.SourceFile || !isCSourceExtension(NextArgument))
										{
											UseNextForParameter = true;
											ParsedArgumentParameter = NextArgument;
										}
									}
								}
							}

							// These are dropped from the preprocessing command line; the source
							// and output are supplied again by
							// AppendCommandLineWithSourceAndPreprocessingFlags.
							if (Identity == ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithoutParameter ||
								Identity == ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithParameter ||
								Identity == ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithSeparatedParameter ||
								Identity == ArgumentIdentity.OutputFlag ||
								Identity == ArgumentIdentity.SourceFile)
							{
								RemoveForPreprocessing = true;
							}

							if (Identity == ArgumentIdentity.SourceFile)
							{
								var PreprocessedSourceFileName = ParsedArgumentParameter;
								// A source path that cannot be expanded or does not exist becomes
								// OtherParameter but stays removed; an expanded path replaces the
								// parameter whenever expansion succeeds.
								if (!PathUtils.ExpandRelativePath(ref PreprocessedSourceFileName, CurrentDirectory))
								{
									Identity = ArgumentIdentity.OtherParameter;
								}
								else
								{
									if (!File.Exists(PreprocessedSourceFileName))
									{
										Identity = ArgumentIdentity.OtherParameter;
									}
									ParsedArgumentParameter = PreprocessedSourceFileName;
								}
							}
						}
					}
					else
					{
						// Unknown flags are kept whole as the Flag with no parameter, so they
						// reach the preprocessing command line unchanged.
						ParsedArgumentFlag = argument;
						ParsedArgumentParameter = string.Empty;
					}

					ParsedArgumentsList.Add(new CompilerArgument(preprocessor, Identity, RemoveForPreprocessing, ParsedArgumentFlag, ParsedArgumentParameter));
				}
				else
				{
					string ParsedSourceFileName = argument;
					// A bare argument with a C or assembler extension is expanded against
					// CurrentDirectory and removed from the command line; a missing file becomes
					// OtherParameter.
					if ((isCSourceExtension(argument) || isAsmSourceExtension(argument))
						&& PathUtils.ExpandRelativePath(ref ParsedSourceFileName, CurrentDirectory))
					{
						if (File.Exists(ParsedSourceFileName))
						{
							ParsedArgumentsList.Add(new CompilerArgument(preprocessor, ArgumentIdentity.SourceFile, true, string.Empty, ParsedSourceFileName));
						}
						else
						{
							ParsedArgumentsList.Add(new CompilerArgument(preprocessor, ArgumentIdentity.OtherParameter, true, string.Empty, ParsedSourceFileName));
						}
					}
					else
					{
						// Any other bare argument is kept as is in the Flag.
						ParsedArgumentsList.Add(new CompilerArgument(preprocessor, ArgumentIdentity.OtherParameter, false, argument));
					}
				}

				// Skips the argument consumed as this flag's parameter.
				if (UseNextForParameter)
				{
					argIndex += 2;
				}
				else
				{
					argIndex += 1;
				}
			}

			return ParsedArgumentsList;
		}

		/// <summary>
		/// Collects the flags of every entry whose exe name is null or equals the compiler file
		/// name ignoring case, e.g. "bin/CPP.EXE" matches "cpp.exe".
		/// </summary>
		private string[] GetFlagsIgnoreProcess(string compilerPath, (string exeName, string[] flags)[] specificCompilerFlags)
		{
			var flagsIgnoreProcess = new List<string>();
			var exeName = Path.GetFileName(compilerPath) ?? string.Empty;

			foreach (var (exe, flags) in specificCompilerFlags)
			{
				if (exe == null ||
					exeName.Equals(exe, StringComparison.OrdinalIgnoreCase))
				{
					flagsIgnoreProcess.AddRange(flags ?? new string[0]);
				}
			}

			return flagsIgnoreProcess.ToArray();
		}

		#region Parse command line to partly-filtered command line, sources list and include directories list

		/// <summary>
		/// Chooses the flag tables for the preprocessor, builds the identity dictionary, classifies
		/// the arguments and fills the outputs; kept arguments go into universalArgsList, and a
		/// define flag for EVBENOR_STUDIO is put first at the end.
		/// </summary>
		private void ParseOriginalCommandLine(CLMonitoringPreprocessor preprocessor, string currentDirectory, string imagePath, out List<string> universalArgsList, out List<CompilerArgument> sourceArgsList, out List<string> includeDirs, Dictionary<string, List<string>> precompiledHeaderIncludes, out string usePrecompiledHeaderKey, out string languageStandard, out bool isIgnoreProcess)
		{
			isIgnoreProcess = false;
			// Use list for universal argument to simplify element manipulation
			universalArgsList = new List<string>();
			sourceArgsList = new List<CompilerArgument>();
			includeDirs = new List<string>();
			usePrecompiledHeaderKey = string.Empty;
			languageStandard = string.Empty;

			// Prepare flags to parse
			string[] FlagsToRemove_WithoutParams = new string[0];
			string[] FlagsToRemove_WithParams = new string[0];
			string[] FlagsToRemove_WithSeparatedParams = new string[0];
			string[] FlagsIncludeDirs = new string[0];
			string[] FlagsSpecifySource = new string[0];
			string[] FlagsCreatePrecompiledHeaders = new string[0];
			string[] FlagsUsePrecompiledHeaders = new string[0];
			string[] FlagsPathPrecompilerHeaders = new string[0];
			string[] FlagsToSkipAfter = new string[0];
			string[] FlagSeparators = new string[0];
			string[] FlagsLangStand = new string[0];

			string FlagPassOptionToPreprocessor = null;
			string FlagDefines = null;
			string FlagOutput = null;
			string FlagBackEnd = null;

			var flagsIgnoreProcess = new string[0];

			// Tables left empty for a compiler add no keys; IAR has no language standard keys, so
			// languageStandard stays empty for it.
			switch (preprocessor)
			{
				case CLMonitoringPreprocessor.CLANG:
					FlagsToRemove_WithoutParams = GCCFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = ClangFlagsToRemove_WithParams;
					FlagsIncludeDirs = ClangFlagsIncludeDirs;
					FlagDefines = GCCFlagDefines;
					FlagOutput = GCCFlagOutput;
					FlagSeparators = GCCFlagSeparators;
					FlagsSpecifySource = new string[0];
					FlagsToSkipAfter = new string[0];
					FlagBackEnd = ClangBackEndFlag;
					FlagsLangStand = ClangFlagsLangStand;
					// Clang and GCC also get the ignore flags that apply to the compiler file at
					// imagePath.
					flagsIgnoreProcess = GetFlagsIgnoreProcess(imagePath, ClangSpecificCompilerFlagsIgnoreProcess);
					break;
				case CLMonitoringPreprocessor.GCC:
				// XC8 uses the GCC tables unchanged, including the -Wp key that Clang lacks.
				case CLMonitoringPreprocessor.XC8:
					FlagsToRemove_WithoutParams = GCCFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = GCCFlagsToRemove_WithParams;
					FlagsIncludeDirs = GCCFlagsIncludeDirs;
					FlagPassOptionToPreprocessor = GCCFlagPassOptionToPreprocessor;
					FlagDefines = GCCFlagDefines;
					FlagOutput = GCCFlagOutput;
					FlagSeparators = GCCFlagSeparators;
					FlagsSpecifySource = new string[0];
					FlagsToSkipAfter = new string[0];
					FlagsLangStand = GCCFlagsLangStand;
					FlagsPathPrecompilerHeaders = GCCFlagsPathPrecompilerHeaders;
					flagsIgnoreProcess = GetFlagsIgnoreProcess(imagePath, GCCSpecificCompilerFlagsIgnoreProcess);
					break;
				case CLMonitoringPreprocessor.CL:
					FlagsToRemove_WithoutParams = CLFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = CLFlagsToRemove_WithParams;
					FlagsIncludeDirs = CLFlagsIncludeDirs;
					FlagDefines = CLFlagDefines;
					FlagsCreatePrecompiledHeaders = CLFlagsCreatePrecompiledHeaders;
					FlagsUsePrecompiledHeaders = CLFlagsUsePrecompiledHeaders;
					FlagsPathPrecompilerHeaders = CLFlagsPathPrecompilerHeaders;
					FlagSeparators = CLFlagSeparators;
					FlagsToSkipAfter = CLFlagsToSkipAfter;
					FlagsSpecifySource = CLFlagsSpecifySource;
					FlagsLangStand = CLFlagsLangStand;
					break;
				case CLMonitoringPreprocessor.CLANG_CL:
					FlagsToRemove_WithoutParams = CLFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = CLFlagsToRemove_WithParams;
					FlagsIncludeDirs = CLFlagsIncludeDirs;
					FlagDefines = CLFlagDefines;
					FlagsCreatePrecompiledHeaders = CLFlagsCreatePrecompiledHeaders;
					FlagsUsePrecompiledHeaders = CLFlagsUsePrecompiledHeaders;
					FlagsPathPrecompilerHeaders = CLFlagsPathPrecompilerHeaders;
					FlagSeparators = CLFlagSeparators;
					FlagsToSkipAfter = CLFlagsToSkipAfter;
					FlagsSpecifySource = CLFlagsSpecifySource;
					FlagBackEnd = ClangBackEndFlag;
					FlagsLangStand = ClangCLFlagsLangStand;
					break;
				case CLMonitoringPreprocessor.KEIL5Arm:
					FlagsToRemove_WithoutParams = KEIL5FlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = KEIL5FlagsToRemove_WithParams;
					FlagsIncludeDirs = KEIL5FlagsIncludeDirs;
					FlagDefines = KEIL5FlagDefines;
					FlagOutput = KEIL5FlagsFlagOutput;
					FlagSeparators = KEIL5FlagSeparators;
					FlagsSpecifySource = new string[0];
					FlagsToSkipAfter = new string[0];
					FlagsLangStand = KEIL5FlagsLangStand;
					break;
				case CLMonitoringPreprocessor.IARArm:
					FlagsToRemove_WithoutParams = IARFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = IARFlagsToRemove_WithParams;
					FlagsToRemove_WithSeparatedParams = IARFlagsToRemove_WithSeparatedParams;
					FlagsIncludeDirs = IARFlagsIncludeDirs;
					FlagDefines = IARFlagDefines;
					FlagOutput = IARFlagsFlagOutput;
					FlagSeparators = IARFlagSeparators;
					FlagsSpecifySource = new string[0];
					FlagsToSkipAfter = new string[0];
					break;
				case CLMonitoringPreprocessor.TiArmCGT:
					FlagsToRemove_WithoutParams = TiArmCGTFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = TiArmCGTFlagsToRemove_WithParams;
					FlagsIncludeDirs = TiArmCGTFlagsIncludeDirs;
					FlagDefines = TiArmCGTFlagDefines;
					FlagOutput = TiArmCGTFlagsFlagOutput;
					FlagSeparators = TiArmCGTFlagSeparators;
					FlagsSpecifySource = TiArmCGTFlagsSpecifySource;
					FlagsToSkipAfter = new string[0];
					FlagsLangStand = TiArmCGTFlagsLangStand;
					break;
				case CLMonitoringPreprocessor.C6000:
					FlagsToRemove_WithoutParams = TiArmCGTFlagsToRemove_WithoutParams;
					FlagsToRemove_WithParams = TiArmCGTFlagsToRemove_WithParams;
					FlagsIncludeDirs = TiArmCGTFlagsIncludeDirs;
					FlagDefines = TiArmCGTFlagDefines;
					FlagOutput = TiArmCGTFlagsFlagOutput;
					FlagSeparators = TiArmCGTFlagSeparators;
					FlagsSpecifySource = TiArmCGTFlagsSpecifySource;
					FlagsToSkipAfter = new string[0];
					FlagsLangStand = C6000FlagsLangStand;
					break;
				default:
					throw new ObmeRixException("Preprocessor is not supported!");
			}

			// Define identity of flags
			// We know about them so we should ignore not known flags and concentrate only for known ones
			Dictionary<string, ArgumentIdentity> FlagIdentities = new Dictionary<string, ArgumentIdentity>();
			foreach (string FlagToRemove_WithoutParams in FlagsToRemove_WithoutParams)
			{
				FlagIdentities.Add(FlagToRemove_WithoutParams, ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithoutParameter);
			}
			foreach (string FlagToRemove_WithParams in FlagsToRemove_WithParams)
			{
				FlagIdentities.Add(FlagToRemove_WithParams, ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithParameter);
			}
			foreach (string FlagToRemove_WithSeparatedParams in FlagsToRemove_WithSeparatedParams)
			{
				FlagIdentities.Add(FlagToRemove_WithSeparatedParams, ArgumentIdentity.OtherCompilerFlagToRemoveForPreprocessingWithSeparatedParameter);
			}
			foreach (string FlagIncludeDir in FlagsIncludeDirs)
			{
				FlagIdentities.Add(FlagIncludeDir, ArgumentIdentity.IncludeFlag);
			}
			foreach (string FlagCreatePch in FlagsCreatePrecompiledHeaders)
			{
				FlagIdentities.Add(FlagCreatePch, ArgumentIdentity.PrecompileHeaderCreate);
			}
			foreach (string FlagUsePch in FlagsUsePrecompiledHeaders)
			{
				FlagIdentities.Add(FlagUsePch, ArgumentIdentity.PrecompileHeaderUse);
			}
			foreach (string FlagPathPch in FlagsPathPrecompilerHeaders)
			{
				FlagIdentities.Add(FlagPathPch, ArgumentIdentity.PrecompileHeaderPath);
			}
			foreach (string FlagSkipAfter in FlagsToSkipAfter)
			{
				FlagIdentities.Add(FlagSkipAfter, ArgumentIdentity.FlagToSkipAfter);
			}
			foreach (string FlagSpecifySource in FlagsSpecifySource)
			{
				FlagIdentities.Add(FlagSpecifySource, ArgumentIdentity.SourceFile);
			}
			foreach (string FlagLangStand in FlagsLangStand)
			{
				FlagIdentities.Add(FlagLangStand, ArgumentIdentity.LanguageStandard);
			}
			// Single keys are added only when the compiler has them; every supported case sets a
			// define key, which the closing EVBENOR_STUDIO define relies on.
			if (!string.IsNullOrEmpty(FlagOutput))
			{
				FlagIdentities.Add(FlagOutput, ArgumentIdentity.OutputFlag);
			}
			if (!string.IsNullOrEmpty(FlagDefines))
			{
				FlagIdentities.Add(FlagDefines, ArgumentIdentity.DefineFlag);
			}
			if (!string.IsNullOrEmpty(FlagBackEnd))
			{
				FlagIdentities.Add(FlagBackEnd, ArgumentIdentity.BackEndFlag);
			}
			if (!string.IsNullOrEmpty(FlagPassOptionToPreprocessor))
			{
				FlagIdentities.Add(FlagPassOptionToPreprocessor, ArgumentIdentity.PassOptionToPreprocessorFlag);
			}
			foreach (var flag in flagsIgnoreProcess)
			{
				FlagIdentities.Add(flag, ArgumentIdentity.IgnoreProcess);
			}

			// Scan each argument from original command line and perform basic action by it:
			// - Need to remove from preprocessing command line
			// - Well-known
			// - Source file
			List<string> otherParams = new List<string>();
			CompilerArgument precompileHeaderPathArg = null;
			CompilerArgument precompileHeaderTypeArg = null;

			var argsIdentity = this.IdentifyArguments(preprocessor, currentDirectory, FlagSeparators, FlagIdentities, originalArgsList);

			// Any ignored argument ends parsing with isIgnoreProcess set and every output left
			// empty.
			if (argsIdentity.Any(arg => arg.Identify == ArgumentIdentity.IgnoreProcess))
			{
				isIgnoreProcess = true;
				return;
			}

			foreach (var parsedArgument in argsIdentity)
			{
				// Kept arguments are written as flag and parameter joined with no space, so "-I"
				// followed by "inc" becomes "-Iinc".
				if (!parsedArgument.RemoveForPreprocessing)
				{
					if (!string.IsNullOrEmpty(parsedArgument.Parameter))
					{
						var flagValue = parsedArgument.Flag;
						var parameterValue = parsedArgument.Parameter;
						if (preprocessor == CLMonitoringPreprocessor.IARArm &&
							parsedArgument.Identify == ArgumentIdentity.IncludeFlag)
						{
							parameterValue = parameterValue.Replace("//", "/");
						}
						else if (parsedArgument.Identify == ArgumentIdentity.PrecompileHeaderPath && preprocessor == CLMonitoringPreprocessor.GCC)
						{
							// A GCC -include file that does not exist is reduced to its bare name
							// without quotes.
							if (!File.Exists(parameterValue))
							{
								parameterValue = Path.GetFileName(parameterValue).Trim(new char[] { '"' });
							}
						}

						universalArgsList.Add(flagValue + parameterValue);
					}
					else
					{
						universalArgsList.Add(parsedArgument.Flag);
					}

				}

				// Every argument, kept or removed, is also sorted by identity to fill the other
				// outputs.
				switch (parsedArgument.Identify)
				{
					case ArgumentIdentity.SourceFile:
						// Assembler sources are left out of the returned sources.
						if (isAsmSourceExtension(parsedArgument.Parameter) == false)
						{
							sourceArgsList.Add(parsedArgument);
						}
						break;
					case ArgumentIdentity.OtherParameter:
						// Collects the Flag text of OtherParameter arguments;
						// GetClPrecompiledHeaderPath uses it when exactly one is present.
						otherParams.Add(parsedArgument.Flag);
						break;
					case ArgumentIdentity.IncludeFlag:
						if (!string.IsNullOrEmpty(parsedArgument.Parameter))
						{
							// Multiple include directories could be delimited by semicolon in CL
							foreach (var includeDirectory in parsedArgument.Parameter.Split(';'))
							{
								var ExpandedIncludeDirectory = includeDirectory;
								if (PathUtils.ExpandRelativePath(ref ExpandedIncludeDirectory, currentDirectory))
								{
									includeDirs.Add(ExpandedIncludeDirectory);
								}
							}
						}
						break;
					case ArgumentIdentity.PrecompileHeaderCreate:
					case ArgumentIdentity.PrecompileHeaderUse:
						// The last /Yc or /Yu seen wins; the same holds for the path argument
						// below.
						precompileHeaderTypeArg = parsedArgument;
						break;
					case ArgumentIdentity.PrecompileHeaderPath:
						precompileHeaderPathArg = parsedArgument;
						break;
					case ArgumentIdentity.LanguageStandard:
						if (string.IsNullOrWhiteSpace(parsedArgument.Parameter))
						{
							// A flag without a parameter names the standard itself, e.g. "-ansi"
							// gives "ansi" and "--c99" gives "c99".
							languageStandard = parsedArgument.Flag.Trim(new char[] { '-' });
						}
						else
						{
							// With a parameter only the value is kept, e.g. "-std=c++17" or
							// "/std:c++17" gives "c++17".
							languageStandard = parsedArgument.Parameter;
						}
						break;
					case ArgumentIdentity.BackEndFlag:
						// A back-end invocation returns at once with no sources, skipping the
						// precompiled header step and the EVBENOR_STUDIO define.
						sourceArgsList.Clear();
						return;
				}
			}

			//build path and key for precompiled header if need
			if (null != precompileHeaderTypeArg)
			{
				// Precompiled headers are tracked for CL and CLANG_CL only.
				if (preprocessor == CLMonitoringPreprocessor.CL || preprocessor == CLMonitoringPreprocessor.CLANG_CL)
				{
					IList<string> additionalIncludeDirs;
					string precompiledHeaderPath = GetClPrecompiledHeaderPath(precompileHeaderTypeArg, precompileHeaderPathArg, currentDirectory, sourceArgsList, otherParams, out additionalIncludeDirs);
					if (!string.IsNullOrWhiteSpace(precompiledHeaderPath))
					{
						if (precompileHeaderTypeArg.Identify == ArgumentIdentity.PrecompileHeaderCreate)
						{
							// For /Yc, the folders of the sources and of the single bare argument
							// become include directories stored under the .pch path, merged
							// without duplicates into any list already there.
							foreach (var sourceArg in sourceArgsList)
							{
								includeDirs.Add(Path.GetDirectoryName(sourceArg.Parameter));
							}
							includeDirs.AddRange(additionalIncludeDirs);
							if (!precompiledHeaderIncludes.ContainsKey(precompiledHeaderPath))
							{
								precompiledHeaderIncludes.Add(precompiledHeaderPath, includeDirs);
							}
							else
							{
								precompiledHeaderIncludes[precompiledHeaderPath] = precompiledHeaderIncludes[precompiledHeaderPath].Union(includeDirs).ToList();
							}
						}
						else if (precompileHeaderTypeArg.Identify == ArgumentIdentity.PrecompileHeaderUse)
						{
							// For /Yu the .pch path is returned as the key into
							// precompiledHeaderIncludes, where an entry exists only once a /Yc run
							// for that path has been parsed.
							usePrecompiledHeaderKey = precompiledHeaderPath;
						}
					}
				}
			}

			// Define the EVBENOR_STUDIO macro for preprocessing.
			universalArgsList.Insert(0, FlagSeparators[0] + FlagDefines + "EVBENOR_STUDIO");
			return;
		}

		// pchArg must be /Yu or /Yc flag.
		private static string GetClPrecompiledHeaderPath(CompilerArgument pchArg, CompilerArgument pchPathArg, string currentDirectory, IList<CompilerArgument> sourceArgs, IList<String> otherParams, out IList<string> additionalIncludeDirs)
		{
			// Works out the .pch path from /Fp, else from the /Yc or /Yu parameter, else from the
			// single bare argument or single source; the result is expanded against
			// currentDirectory.
			additionalIncludeDirs = new List<string>();
			if (!pchArg.Preprocessor.Equals(CLMonitoringPreprocessor.CL) && !pchArg.Preprocessor.Equals(CLMonitoringPreprocessor.CLANG_CL))
			{
				throw new ArgumentException("This method supports only CL-style arguments.");
			}

			string precompiledHeaderPath = string.Empty;
			if (pchPathArg != null)
			{
				// Where backslash separates folders, a /Fp naming a folder such as "Debug\" gets
				// "vcx0.pch" appended in it, and a name without extension such as "Debug\app"
				// becomes "Debug\app.pch".
				precompiledHeaderPath = string.IsNullOrWhiteSpace(Path.GetFileName(pchPathArg.Parameter)) ? pchPathArg.Parameter + Path.DirectorySeparatorChar + "vcx0.pch" : pchPathArg.Parameter;
				if (Path.GetExtension(precompiledHeaderPath).Equals(string.Empty))
				{
					precompiledHeaderPath += ".pch";
				}
				// With exactly one bare argument, its folder is added as an extra include
				// directory.
				if (otherParams.Count == 1)
				{
					string headerFilePath = otherParams.First();
					if (PathUtils.ExpandRelativePath(ref headerFilePath, currentDirectory))
					{
						additionalIncludeDirs.Add(Path.GetDirectoryName(headerFilePath));
					}
				}
			}
			else if (!string.IsNullOrWhiteSpace(pchArg.Parameter))
			{
				string extension = Path.GetExtension(pchArg.Parameter);
				// The parameter's extension is replaced, e.g. /Yc"stdafx.h" gives "stdafx.pch".
				precompiledHeaderPath = string.IsNullOrWhiteSpace(extension) ? pchArg.Parameter + ".pch" : pchArg.Parameter.Substring(0, pchArg.Parameter.Length - extension.Length) + ".pch";
			}
			else
			{
				string headerFilePath = string.Empty;
				if (otherParams.Count == 1)
				{
					headerFilePath = otherParams.First();
					if (PathUtils.ExpandRelativePath(ref headerFilePath, currentDirectory))
					{
						additionalIncludeDirs.Add(Path.GetDirectoryName(headerFilePath));
					}
				}
				else if (sourceArgs.Count == 1)
				{
					// With no header argument a single source names the file, e.g. "src\app.cpp"
					// gives "src\app.pch"; with neither, the path is just ".pch".
					headerFilePath = sourceArgs.First().Parameter;
				}
				string extension = Path.GetExtension(headerFilePath);
				precompiledHeaderPath = string.IsNullOrWhiteSpace(extension) ? headerFilePath + ".pch" : headerFilePath.Substring(0, headerFilePath.Length - extension.Length) + ".pch";
			}

			// Returns empty when expansion fails, and the caller then skips precompiled header
			// handling.
			if (PathUtils.ExpandRelativePath(ref precompiledHeaderPath, currentDirectory))
				return precompiledHeaderPath;

			return string.Empty;
		}

		/// <summary>
		/// Appends each argument and a space to oldCommandLine, quoting and escaping it for the
		/// compiler's command line or response file.
		/// </summary>
		private static string AppendCommandLineWithArgs(CLMonitoringPreprocessor preprocessor, string oldCommandLine, params string[] argsList)
		{
			string result = oldCommandLine;
			for (int i = 0; i < argsList.Length; ++i)
			{
				string arg = argsList[i];
				// Outside Windows the arguments are the compiler's own, as its process had them: gcc
				// and clang read their response file with POSIX rules.
				if ((preprocessor == CLMonitoringPreprocessor.GCC || preprocessor == CLMonitoringPreprocessor.CLANG) && !EnvironmentUtils.IsWindows)
				{
					// Off Windows, GCC and Clang arguments are quoted by POSIX rules only, with
					// none of the escaping below.
					result += CLMonitoringHelper.QueryInformationProcess.QuotePosixArgument(arg) + " ";
					continue;
				}
				/*
				 *GCC don't interpret slashes, which are not preceded by backslashes and followwed by quote,
				 *so we interpreted them
				 */
				if (preprocessor == CLMonitoringPreprocessor.GCC)
				{
					// Doubles lone backslashes and escapes single quotes, e.g. "C:\dir\a.c"
					// becomes "C:\\dir\\a.c"; pairs that are already escapes stay as they are.
					arg = EscapeForResponseFile(arg, '\\', '\'');
				}
				/* Reason: user command could already contain existing quoted arguments
				 * Due the limitation of the CreateProcess (tested) we should escape existing quotes.
				 * previous implementation doubles them but now we wrap them with backslashes for compatibility.
				 * So, for instance:
				 * -DQT_DLL -DQT_TESTLIB_LIB cl "-DQT_HAL_NAME=\"EVBENOR-Studio test\"" test_hal.c
				 * looks like it should be in scanner input:
				 * -DQT_DLL -DQT_TESTLIB_LIB cl "-DQT_HAL_NAME=""EVBENOR-Studio test""" test_hal.c
				 * because of CreateProcess escaping.
				 */
				arg = EscapeForResponseFile(arg, '"');

				// CL and GCC both supports '"' as escape magic symbol for quote inside.
				// So, back slashes to quote file flag parameter only.
				if (arg.Contains(" ") || arg.Contains("="))
				{
					// Arguments with a space or '=' are quoted; a single trailing backslash gets
					// one more so it cannot escape the closing quote, e.g. C:\my dir\ becomes
					// "C:\my dir\\".
					result += "\"" + arg + (!arg.EndsWith("\\\\") && arg.EndsWith("\\") ? "\\\" " : "\" ");
				}
				else
				{
					// Others are added unquoted.
					result += arg + " ";
				}
			}
			return result;
		}

		/// <summary>
		/// Puts a backslash before each listed symbol and copies through any backslash already
		/// followed by a backslash, quote or apostrophe, so a"b becomes a\"b but a\"b stays a\"b;
		/// throws when no symbol, or a symbol outside SymbolsToEscapeInRsp, is passed.
		/// </summary>
		private static string EscapeForResponseFile(string argument, params char[] symbolsToEscape)
		{
			if (symbolsToEscape.Length == 0)
			{
				throw new ArgumentException("Symbols to escape sequence can't be empty.");
			}

			foreach (char symbol in symbolsToEscape)
			{
				if (!SymbolsToEscapeInRsp.Contains(symbol))
				{
					throw new ArgumentException(string.Format("Incorrect symbol to escape: {0}.", symbol));
				}
			}

			// Twice the length fits the case where every character is escaped.
			StringBuilder result = new StringBuilder(argument.Length * 2);
			for (int i = 0; i < argument.Length; ++i)
			{
				// Checking i against the last index keeps argument[i + 1] in range; a final
				// backslash falls to the branch below.
				if (argument[i].Equals('\\') && i != argument.Length - 1 && SymbolsToEscapeInRsp.Contains(argument[i + 1]))
				{
					result.Append(argument[i]); // \
					result.Append(argument[++i]); // second symbol
				}
				else
				{
					if (symbolsToEscape.Contains(argument[i]))
					{
						result.Append('\\');
					}
					result.Append(argument[i]);
				}
			}

			return result.ToString();
		}

		#endregion
	}
}
