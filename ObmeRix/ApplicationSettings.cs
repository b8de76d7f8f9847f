/*
 * Holds the program's user settings as public fields with default values, plus helpers that act on
 * them. ColumnStates groups per-column values into one object that ApplicationSettings holds, and
 * EnumConverter maps between two preprocessor enums by member name. An ApplicationSettings
 * instance resolves paths against either a fixed root or a solution folder the caller passes in.
 * It also writes or deletes a two-line licence file from UserName and SerialNumber, copies chosen
 * fields from another instance by reflection in MergeFrom, and migrates values saved by an older
 * version in Upgrade. ThreadCount reads a static default when an instance is built, so
 * InitRecommendedThreadCount must run before instances are created for its value to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.IO;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
  /// <summary>
  /// Per-column integers and visibility flags kept as one object. The readonly fields are fixed
  /// when the object is built, while the others are mutable defaults that loaded settings can
  /// replace.
  /// </summary>
  public class ColumnStates
  {
    public const int MinSizeResizable = 30;
    public readonly int FavIcon = 22;
    public readonly int Level = 5;
    public readonly int FalseAlarm =26;
    public bool Project_IsVisible;
    public bool Order_IsVisible;
    public int Order = 60;
    public int ErrorCode = 65;
    public int CWE = 75;
    public int SAST = 125;
    public int Message = 300;
    public int Project = 200;
    public int ShortFile = 200;
    public int Line = 110;
    public bool File_IsFullPath;
  }

  public static class EnumConverter
  {
    /// <summary>
    /// Converts by member name, ignoring case, so the two enums must share member names. Any name
    /// missing from the target enum makes Enum.Parse throw, and the initial value set before the
    /// try is returned instead.
    /// </summary>
    public static PreprocessorEnum ToPreprocessorEnum(PreprocessorOptions initial) {
      PreprocessorEnum output = PreprocessorEnum.VisualCPP;
      try {
        output = (PreprocessorEnum)Enum.Parse(typeof(PreprocessorEnum), initial.ToString(), true);
      }
      catch (Exception) {
      }
      return output;
    }

    /// <summary>
    /// Mirror of ToPreprocessorEnum: same name-based parse, same silent fallback to the value
    /// assigned first.
    /// </summary>
    public static PreprocessorOptions ToPreprocessorOptions(PreprocessorEnum initial) {
      PreprocessorOptions output = PreprocessorOptions.VisualCPP;
      try {
        output = (PreprocessorOptions)Enum.Parse(typeof(PreprocessorOptions), initial.ToString(), true);
      }
      catch (Exception) {
      }
      return output;
    }
  }

  /// <summary>
  /// Its public instance fields are its whole state. MergeFrom finds them by reflection, so every
  /// public field added here can be selected by its name, and renaming one changes which name
  /// selects it.
  /// </summary>
  public class ApplicationSettings
  {
    public const string SourceTreeRootMarker = "|?|";

    public bool FalseAlarmsEnabled;
    public bool InsertFalseAlarmComment = false;

    /// <summary>
    ///  
    /// It is necessary that this variable have separator symbols not only at the beginning and the end,
    /// but also between V001 - V099. Look at the following example.
    /// V001 V122 V126 V022 V064
    /// If you write the variable DisableDetectableErrors.Contains( "V02" ) it  will return true.
    /// </summary>
    private const string DisableDetectableErrorsName = "DisableDetectableErrors";

    public bool EnableSuppressedMessagesInStatistics = false;
    public bool ReportDisabledRules = false;
    public bool AutoloadUnrealEngineLog = false;
    public bool IntermodularAnalysisCpp = false;
    public bool DisableGAAnalysis;
    public bool DisableOPAnalysis;
    public bool DisableGAAnalysisCs;
    public bool DisableOPAnalysisCs;
    public bool DisableIncrementalPCHTracking;
    public bool DisableTemplateInstantiationCpp;
    public bool UseOldCppParser;
    public bool SecurityRelatedIssues;
    public bool DisableSynchronizeSuppressFiles;
    public bool EnableFalseAlarmsWithHash;
    public bool ShowBestWarningsButton;
    public bool HideProgressWindow;
    public bool OfflineHelp;
    public bool MessageBudget;
    public bool TaskProvider;
    public bool PerformPreBuildStep;
    public bool PerformTFVCCheckout;
    public bool AutoSettingsImport;
    public bool NoNoise;      
    public PreprocessorOptions Preprocessor;
    public bool UseSolutionDirAsSourceTreeRoot = false;
    public SaveModifiedLogStates SaveModifiedLog;
    public bool DisplayCWE;
    public bool DisplaySAST;
    public TraceMode TraceModeEVBENOR;
    public IntegratedHelpLanguage HelpLanguage;
    public bool DontCloseAfterAnalysis;
    public string[] Filters = new string[0];
    public string[] FileMasks = new string[] { "*.tlh", "*.tli" };
    /// <summary>
    /// Path fragments written with backslash separators. Upgrade for versions below 4.51 also moves
    /// any file mask that contains a separator into this list.
    /// </summary>
    public string[] PathMasks = new string[] {
      @"\boost\", @"\zlib\", @"\png\", @"\libpng\", @"\pnglib\", @"\freetype\", 
      @"\ImageMagick\", @"\jpeglib\", @"\libxml\", @"\libxslt\", @"\tifflib\", 
      @"\wxWidgets\", @"\libtiff\", @"\mesa\", @"\cximage\", @"\bzip2-", @"\bzip2\", 
      @"\Epic Games\UE_" 
    };
    public string UncheckedButtons = "toolstrip_L3Warnings toolStripButton_OP toolStripButton_64";
    /// <summary>
    /// The list ends with a space. MergeFrom splits on single spaces, so that trailing space yields
    /// an empty token that is passed on like any code.
    /// </summary>
    public string DisableDetectableErrors = "V001 V122 V126 V201 V202 V203 V2001 V2002 V2003 V2004 V2005 V2006 " +
                                            "V2007 V2008 V2009 V2010 V2011 V2012 V2013 V2501 V2502 V2503 V2504 V2505 V2506 V2507 V2508 V2509 V2510 V2511 V2512 V2513 V2514 " +
                                            "V2515 V2516 V2517 V2518 V2519 V2520 V2521 V2522 V2523 V2524 V2525 V3163 V3164 ";
    public string UserName = string.Empty;
    public string SerialNumber = string.Empty;
    public string Version = string.Empty;
    public string InstallDir = string.Empty;
    /// <summary>
    /// MergeFrom copies this field by reference, so after a merge both instances share one
    /// dictionary.
    /// </summary>
    public SerializableDictionary<AnalyzerType, List<uint>> StatisticsFilter = new SerializableDictionary<AnalyzerType, List<uint>>();
    public bool RemoveIntermediateFiles = true;
    public bool IncrementalAnalysis = true;

    #region Settings Runtime Information
    public bool UseSolutionFolderAsInitial = true;
    #endregion

    public bool Disable64BitAnalysis = true;      
    public bool DisableCSAnalysis = true;
    public bool DisableMISRAAnalysis = true;   
    public bool DisableAUTOSARAnalysis = true;
    public bool DisableOWASPAnalysis = true;
    public bool DisableOWASPAnalysisCs = true;
    /// <summary>
    /// Math.Max keeps the value at 1 or more. For example, InitRecommendedThreadCount(0) gives 1,
    /// and a uint above int.MaxValue casts to a negative int in the default unchecked context,
    /// which also ends as 1.
    /// </summary>
    public int ThreadCount = Math.Max( 1, _recommendedThreadCount );

    /// <summary>
    /// The process-wide default of ThreadCount: the processor count, or the count the command line sets
    /// (InitRecommendedThreadCount) before any settings are made or loaded.
    /// </summary>
    private static int _recommendedThreadCount = Environment.ProcessorCount;

    /// <summary>
    /// Only changes the default for instances created afterwards; ThreadCount of existing instances
    /// keeps its value.
    /// </summary>
    public static void InitRecommendedThreadCount(uint recommendedThreadCount)
    {
      _recommendedThreadCount = (int)recommendedThreadCount;
    }
    public bool CheckForNewVersions = true;
    public string TypesForNonLargeArrays = string.Empty;
    public string SourceTreeRoot =string.Empty;
    public ColumnStates ColumnStates = new ColumnStates();
    public bool ShowEVBENORTrayIcon = true;
    public IncrementalDepthLevels IncrementalDepthLevel = IncrementalDepthLevels.Show_Level1_and_Level2;
    public string SafeTypes = string.Empty;
    public bool SaveAfterEachMarkAsFalseAlarm = true;
    public AnalysisTimeout AnalysisTimeout = AnalysisTimeout.After_10_minutes;
    public IncrementalAnalysisTimeout IncrementalAnalysisTimeout = IncrementalAnalysisTimeout.After_2_minutes;

    #region Constructors
    public ApplicationSettings() { }
    /// <summary>
    /// Version.ToString emits only the components that were set, so Version(5, 6) is stored as
    /// "5.6", and Upgrade later parses that string back.
    /// </summary>
    public ApplicationSettings( System.Version version)
      : this()
    {
      Version = version.ToString();
    }
    #endregion

    #region Path Transformation
    /// <summary>
    /// The active root comes from GetActiveSourceTreeRoot, so with UseSolutionDirAsSourceTreeRoot
    /// set and no solutionDir given, a null root is passed on.
    /// </summary>
    public string TransformPathToRelative( string absolutePath, string solutionDir = null ) {
      return PathUtils.TransformPathToRelative( absolutePath, GetActiveSourceTreeRoot( solutionDir ), true );
    }

    /// <summary>
    /// Picks the root for both path transforms. With the flag set, solutionDir is returned as
    /// given, even null or empty, and SourceTreeRoot is ignored.
    /// </summary>
    public string GetActiveSourceTreeRoot( string solutionDir ) {
      if ( UseSolutionDirAsSourceTreeRoot ) {
        return solutionDir;
      }
      else {
        return SourceTreeRoot;
      }
    }

    /// <summary>
    /// Unlike TransformPathToRelative, the default here is an empty string rather than null, and it
    /// reaches PathUtils unchanged when the solution folder is the active root.
    /// </summary>
    public string TransformPathToAbsolute( string relativePath, string solutionDir = "" ) {
      return PathUtils.TransformPathToAbsolute( relativePath, GetActiveSourceTreeRoot( solutionDir ) );
    }
    #endregion

    /// <summary>
    /// If either value is empty, the file is deleted. Otherwise it is rewritten only when its
    /// current content differs, so a matching file is left untouched.
    /// </summary>
    public void GenerateLicFile( string licenseFilePath ) {
      if ( UserName.Length == 0 || SerialNumber.Length == 0 ) {
        File.Delete( licenseFilePath );
        return;
      }

      Encoding licenseEncoding = Encoding.UTF8;
      // StreamWriter with Encoding.UTF8 writes the encoding's preamble first, which is the byte
      // prefix IsLicenseFileRelevant checks for.
      if ( !IsLicenseFileRelevant( licenseFilePath, licenseEncoding ) ) {
        // FileMode.Create truncates an existing file, so no old lines remain after the two new
        // ones.
        FileStream fs = new FileStream( licenseFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite );
        TextWriter writer = new StreamWriter( fs, licenseEncoding );
        writer.WriteLine( UserName );
        writer.WriteLine( SerialNumber );
        writer.Close();
      }
    }

    /// <summary>
    /// Returns true only for a file that starts with the encoding preamble, has content after it,
    /// and decodes to exactly two non-blank lines equal to UserName and SerialNumber, in that order
    /// and case-sensitively.
    /// </summary>
    private bool IsLicenseFileRelevant(string licenseFilePath, Encoding licenseEncoding) {
      if ( !File.Exists( licenseFilePath ) ) {
        return false;
      }
      byte[] newFileContent = File.ReadAllBytes( licenseFilePath );
      byte[] preable = licenseEncoding.GetPreamble();

      // A file holding only the preamble, or less, cannot contain the two lines.
      if ( newFileContent.Length == 0 || newFileContent.Length <= preable.Length ) {
        return false;
      }

      for ( int i = 0; i < preable.Length; i++ ) {
        if ( preable[i] != newFileContent[i] ) {
          return false;
        }
      }
      // Trimming removes the carriage return left by splitting on '\n'. For example, preamble +
      // "u\r\nk\r\n" splits into "u\r", "k\r", "" and ends as ["u", "k"].
      List<string> contentInNewFile = licenseEncoding
          .GetString( newFileContent.ToList().Skip( preable.Length ).ToArray() )
          .Split( '\n' )
          .Select( line => line.Trim() )
          .Where( line => !string.IsNullOrWhiteSpace( line ) )
          .ToList();
      // Extra or missing lines make the file count as stale, so GenerateLicFile rewrites it.
      if ( contentInNewFile.Count != 2 ) {
        return false;
      }
      string newUserName = contentInNewFile[0];
      string newSerialNumber = contentInNewFile[1];

      return UserName.Equals( newUserName ) && SerialNumber.Equals( newSerialNumber );
    }

    /// <summary>
    /// Copies only public instance fields whose names match specifiedNodes, ignoring case. Array
    /// fields are unioned, DisableDetectableErrors is combined code by code, and every other field
    /// is overwritten with the imported value.
    /// </summary>
    public void MergeFrom( ApplicationSettings settignsToMerge, IEnumerable<string> specifiedNodes ) {
      var fields =
        settignsToMerge
          .GetType()
          .GetFields( BindingFlags.Instance | BindingFlags.Public )
          .Where( field => specifiedNodes.Any( node => node.Equals( field.Name, StringComparison.InvariantCultureIgnoreCase ) ) );

      foreach ( var field in fields ) {
        // Union keeps existing entries first, then imported ones, dropping repeats. For example,
        // {"a","b"} merged with {"b","c"} gives {"a","b","c"}.
        if ( field.FieldType.IsArray && field.FieldType.HasElementType ) {
          var valuesType = field.FieldType.GetElementType();
          // The as-cast to object[] works for arrays of reference types such as string[]. Arrays
          // of value types give null, and the field is then left unchanged.
          var existingValues = field.GetValue( this ) as object[];
          var importedValues = field.GetValue( settignsToMerge ) as object[];
          if ( existingValues != null && importedValues != null && valuesType != null ) {
            var newValues = new List<object>( existingValues );
            newValues.AddRange( importedValues );
            newValues = newValues.Distinct().ToList();
            // A new array of the field's own element type is built, because SetValue needs the
            // declared array type, not a List.
            var resultArray = Array.CreateInstance( valuesType, newValues.Count );
            for ( int i = 0; i < resultArray.Length; i++ ) {
              resultArray.SetValue( newValues[i], i );
            }
            field.SetValue( this, resultArray );
          }
        }
        else if (field.Name == DisableDetectableErrorsName) {
          var existingValues = field.GetValue(this) as string;
          var importedValues = field.GetValue(settignsToMerge) as string;
          if (existingValues != null && importedValues != null) {
            var importedVals = importedValues.Split(' ');
            foreach (string val in importedVals) {
              SettingsUtils.ModifyDetactableErrors( ref existingValues, val.Trim(), false );
            }
            field.SetValue(this, existingValues);
          }
        }
        else {
          // Reference-type values are shared after this assignment, not duplicated.
          field.SetValue( this, field.GetValue( settignsToMerge ) );
        }
      }
    }

    /// <summary>
    /// Applies version-gated migrations in ascending order, so a settings object from an old
    /// version passes through every later step in turn. The stored Version is updated first, and a
    /// second call with the same version returns at once.
    /// </summary>
    public void Upgrade( Version currentEVBENORVersion ) {
      // An empty Version counts as 0.0, so every step below runs. A non-empty string that is not a
      // valid version makes the Version constructor throw.
      var oldVersion = new Version( 0, 0 );
      if ( !string.IsNullOrEmpty( Version ) )
        oldVersion = new Version( Version );
      if ( oldVersion == currentEVBENORVersion )
        return;

      Version = currentEVBENORVersion.ToString();

      // Version(4, 36) has no build component, which compares lower than 0. So a stored "4.36.0"
      // is not less than 4.36 and skips this step.
      if ( oldVersion < new Version( 4, 36 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V001", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V122", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V126", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V201", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V202", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V203", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2001", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2002", false );
      }
      if ( oldVersion < new Version( 4, 37 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2003", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2004", false );
      }
      if ( oldVersion < new Version( 4, 38 ) )
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2005", false );
      if ( oldVersion < new Version( 4, 50 ) ) {
        this.Preprocessor = PreprocessorOptions.VisualCPPAfterClang;
      }
      // Unsupported file masks are dropped. Supported ones that contain a separator are moved into
      // PathMasks. For example, "*.tlh" stays a file mask, while a mask such as "\gen\*.h" would
      // become a path mask.
      if ( oldVersion < new Version( 4, 51 ) ) {
        var pathMasks = new List<string>( this.PathMasks );
        var fileMasks = new List<string>();
        foreach ( var fileMask in this.FileMasks ) {
          if ( SettingsUtils.IsMaskPatternSupported( fileMask ) ) {
            if ( fileMask.Contains( "/" ) || fileMask.Contains( "\\" ) ) {
              pathMasks.Add( fileMask );
            }
            else {
              fileMasks.Add( fileMask );
            }
          }
        }
        // Walks backwards so RemoveAt does not shift entries not yet checked. Empty path masks are
        // kept.
        for ( int i = pathMasks.Count - 1; i >= 0; i-- ) {
          var pathMask = pathMasks[i];
          if ( !string.IsNullOrEmpty( pathMask ) && !SettingsUtils.IsMaskPatternSupported( pathMask ) ) {
            pathMasks.RemoveAt( i );
          }
        }
        this.FileMasks = fileMasks.ToArray();
        this.PathMasks = pathMasks.ToArray();
      }
      if ( oldVersion < new Version( 4, 52 ) ) {
        // Appends the entry without checking whether PathMasks already holds it.
        var tempPathMasks = new string[PathMasks.Length + 1];
        PathMasks.CopyTo( tempPathMasks, 0 );
        tempPathMasks[PathMasks.Length] = @"\wxWidgets\";
        PathMasks = tempPathMasks;
      }
      if ( oldVersion < new Version( 4, 55 ) ) {
        var tempPathMasks = new string[PathMasks.Length + 1];
        PathMasks.CopyTo( tempPathMasks, 0 );
        tempPathMasks[PathMasks.Length] = @"\libtiff\";
        PathMasks = tempPathMasks;
      }
      if ( oldVersion < new Version( 4, 60 ) ) {
        // Trimming first keeps exactly one space before the added name, and the added trailing
        // space keeps the list space-separated.
        UncheckedButtons = UncheckedButtons.TrimEnd( ' ' ) + " toolStripButton_OP ";
      }
      if ( oldVersion < new Version( 4, 70 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2006", false );
      }
      if ( oldVersion < new Version( 4, 75 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2007", false );
      }
      if ( oldVersion < new Version( 5, 0 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2008", false );
      }
      if ( oldVersion < new Version( 5, 4 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2009", false );
      }
      // Ensures a non-empty SourceTreeRoot ends with a separator; an empty root stays unset.
      if ( oldVersion < new Version( 5, 6 ) && !string.IsNullOrEmpty( SourceTreeRoot ) ) {
        if ( !SourceTreeRoot.EndsWith( Path.DirectorySeparatorChar.ToString() ) ) {
          SourceTreeRoot = SourceTreeRoot + Path.DirectorySeparatorChar;
        }
      }
      if ( oldVersion < new Version( 5, 17 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2010", false );
      }
      if ( oldVersion < new Version( 5, 18 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2011", false );
      }
      if ( oldVersion < new Version( 5, 20 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2012", false );
      }
      if ( oldVersion < new Version( 5, 23 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2013", false );
      }
      // DisableCSAnalysis is only ever switched off here, and only when the check on this instance
      // returns true.
      if ( oldVersion < new Version( 5, 28 ) && Utility.SettingsContainVisibleCSErrors( this ) )
        DisableCSAnalysis = false;
      // Uses <= so settings saved by 6.16 itself are also migrated. This call passes true where
      // the other steps pass false.
      if( oldVersion <= new Version( 6, 16 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V1006", true );
      }
      // Traced from a version below 4.50: the earlier step sets VisualCPPAfterClang, and this step
      // then resets it, so the final Preprocessor is VisualCPP.
      if ( oldVersion <= new Version( 6, 21 ) ) {
        if ( Preprocessor == PreprocessorOptions.Clang || Preprocessor == PreprocessorOptions.VisualCPPAfterClang ) {
          Preprocessor = PreprocessorOptions.VisualCPP;
        }
      }
      if ( oldVersion < new Version( 6, 27 ) ) {
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2501", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2502", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2503", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2504", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2505", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2506", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2507", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2508", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2509", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2510", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2511", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2512", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2513", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2514", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2515", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2516", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2517", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2518", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2519", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2520", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2521", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2522", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2523", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2524", false );
        SettingsUtils.ModifyDetactableErrors( ref DisableDetectableErrors, "V2525", false );
      }
      if ( oldVersion < new Version( 7, 10 ) ) {
        SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V3163", false);
        SettingsUtils.ModifyDetactableErrors(ref DisableDetectableErrors, "V3164", false);
      }
    } //Upgrade
  }
}
