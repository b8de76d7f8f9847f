/*
 * Loads a user annotation JSON file, checks it, and turns its entries into method, object-creation
 * and property annotations for the analyzer. The constructor parses the file with
 * System.Text.Json, requires language csharp, picks a JSON schema by the version field and
 * validates against it. It then rewinds the stream, deserializes with Newtonsoft into
 * AnnotationsRoot and caches the result per path in a static dictionary. TryGetAllUserAnnotations
 * later walks that root and maps each JSON attribute through static tables to flag enums, skipping
 * malformed entries. Most errors go through LogErrorIfNeed, which reports only the first error per
 * path across all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Json.Schema;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    /// <summary>
    /// Owns the optional ErrorLogger passed to the constructor and disposes it in Dispose; the
    /// parsed data lives in static caches shared by all instances.
    /// </summary>
    public class UserAnnotationsParser : IDisposable
    {
        /// <summary>
        /// Keyed by the path string exactly as passed, so two spellings of one file are parsed
        /// separately. A failed Newtonsoft pass stores null here, and later instances for that path
        /// then see no annotations without reparsing.
        /// </summary>
        private static ConcurrentDictionary<string, AnnotationsRoot> _deserializedAnnotations = new ConcurrentDictionary<string, AnnotationsRoot>();

        /// <summary>
        /// Guards _processedAnnotationPathWithError, a plain HashSet that several instances may
        /// touch at once.
        /// </summary>
        private static object _logLocker = new object();
        /// <summary>
        /// Paths that have already produced a report; LogErrorIfNeed reads and fills it.
        /// </summary>
        private static HashSet<string> _processedAnnotationPathWithError = new HashSet<string>();
        /// <summary>
        /// Newest supported schema version. Files with an older known version are still accepted
        /// but reported, and this value also fills the version placeholders of the error messages.
        /// </summary>
        private static uint _lastSchemeVersion = 2;

        /// <summary>
        /// Each supported version maps to schema text from the resources; a version without an
        /// entry here is rejected by TryGetScheme.
        /// </summary>
        private static readonly Dictionary<int, string> _schemesСorrespondingVersion = new Dictionary<int, string>
        {
            {1, AnalyzerResources.JsonSchemaOfUserAnnotationsCS_V1},
            {2, AnalyzerResources.JsonSchemaOfUserAnnotationsCS_V2},
        };

        /// <summary>
        /// Optional; when present, schema violations are written in full to its file and only a
        /// short notice goes to the analysis results.
        /// </summary>
        private readonly ErrorLogger _errorLoggerToTempDirectory;
        /// <summary>
        /// Stays null when the path was null or any loading step failed, which makes
        /// TryGetAllUserAnnotations return false.
        /// </summary>
        private AnnotationsRoot _annotationsRoot;

        // Таблица сопоставления флагов json и значений MethodAnnotationFlags
        private static readonly Dictionary<AnnotationAttribute, MethodFlags> _mappingJsonToMethodFlags = new Dictionary<AnnotationAttribute, MethodFlags>
        {
            { AnnotationAttribute.NotApplyToChildClass, MethodFlags.NotLookToSubclass },
            { AnnotationAttribute.CallerIsXmlParser, MethodFlags.CallerIsXMLParser },
            { AnnotationAttribute.Disposing, MethodFlags.Disposing },
            { AnnotationAttribute.UseReturn, MethodFlags.UseReturn },
            { AnnotationAttribute.IsReturnsNewValue, MethodFlags.IsReturnsNewValue },
            { AnnotationAttribute.IsExternalModification, MethodFlags.IsExternalModification },
            { AnnotationAttribute.EmptyCollectionException, MethodFlags.EmptyCollectionException },
        };

        /// <summary>
        /// Only two attributes affect constructors; any other attribute on a ctor entry, such as
        /// use_return, contributes nothing.
        /// </summary>
        private static readonly Dictionary<AnnotationAttribute, ObjectCreationFlags> _mappingJsonToConstructorFlags = new Dictionary<AnnotationAttribute, ObjectCreationFlags>
        {
            { AnnotationAttribute.NotApplyToChildClass, ObjectCreationFlags.NotLookToSubclass },
            { AnnotationAttribute.CreateTaintObject, ObjectCreationFlags.TaintedDataSource }
        };
        
        /// <summary>
        /// Of the three annotation-level tables, this is the only one in which the *_target
        /// attributes take effect, since the method and constructor tables have no entries for
        /// them.
        /// </summary>
        private static readonly Dictionary<AnnotationAttribute, PropertyFlags> _mappingJsonToPropertyFlags = new Dictionary<AnnotationAttribute, PropertyFlags>
        {
            { AnnotationAttribute.NotApplyToChildClass, PropertyFlags.NotLookToSubclass },
            { AnnotationAttribute.TransferAnnotationToReturnValue, PropertyFlags.TransferAnnotationsDependsOnCaller },
            { AnnotationAttribute.TransferAnnotationToCaller, PropertyFlags.AnnotationsTransferToCallerAtAssigning },
            { AnnotationAttribute.ReturnTaint, PropertyFlags.TaintedDataSource },
            { AnnotationAttribute.SqlInjectionTarget, PropertyFlags.SqlInjectionTarget },
            { AnnotationAttribute.PathTraversalTarget, PropertyFlags.PathTraversalTarget },
            { AnnotationAttribute.XssInjectionTarget, PropertyFlags.XSSInjectionTarget },
            { AnnotationAttribute.InsecureDeserializationTarget, PropertyFlags.InsecureDeserializationTarget },
            { AnnotationAttribute.CommandInjectionTarget, PropertyFlags.CommandInjectionTarget },
            { AnnotationAttribute.SsrfTarget, PropertyFlags.SSRFTarget },
            { AnnotationAttribute.LogInjectionTarget, PropertyFlags.LogInjectionTarget },
            { AnnotationAttribute.LdapiInjectionTarget, PropertyFlags.LdapInjectionTaget },
            { AnnotationAttribute.XpathInjectionTarget, PropertyFlags.XPathInjectionTarget },
            { AnnotationAttribute.OpenRedirectTarget, PropertyFlags.OpenRedirectTaget },
            { AnnotationAttribute.ConfigurationAttackTarget, PropertyFlags.ConfigurationAttackTarget },
            { AnnotationAttribute.NosqlInjectionTarget, PropertyFlags.NoSqlInjectionTarget },
            { AnnotationAttribute.RedosTarget, PropertyFlags.ReDoSTarget },
            { AnnotationAttribute.ZipslipTarget, PropertyFlags.ZipSlipTarget },
            { AnnotationAttribute.IsCrossThreadDependent, PropertyFlags.IsCrossThreadDependent },
            { AnnotationAttribute.ReturnsPossibleSensitiveData, PropertyFlags.ReturnsPossibleSensitiveData },
            { AnnotationAttribute.FilePath, PropertyFlags.FilePath },
        };

        // Таблица сопоставления флагов json и значений ArgFlags
        private static readonly Dictionary<ParamAttribute, ArgFlags> _mappingJsonToArgFlags = new Dictionary<ParamAttribute, ArgFlags>
        {
            { ParamAttribute.IgnoreCurrentAndNext, ArgFlags.IgnoreNext },
            { ParamAttribute.TransferAnnotationToReturnValue, ArgFlags.AnnotationsTransferToReturnValue },
            { ParamAttribute.ObjectCreationInfector, ArgFlags.ObjectCreationInfector },
            { ParamAttribute.Regex, ArgFlags.Regex },
            { ParamAttribute.SqlInjectionTarget, ArgFlags.SqlInjectionTarget },
            { ParamAttribute.SqlInjectionValidation, ArgFlags.SQLIValidation },
            { ParamAttribute.PathTraversalTarget, ArgFlags.PathTraversalTarget },
            { ParamAttribute.PathTraversalValidation, ArgFlags.PathTraversalValidation },
            { ParamAttribute.XssInjectionTarget, ArgFlags.XSSInjectionTarget },
            { ParamAttribute.XssInjectionValidation, ArgFlags.XSSIValidation },
            { ParamAttribute.InsecureDeserializationTarget, ArgFlags.InsecureDeserializationTarget },
            { ParamAttribute.InsecureDeserializationValidation, ArgFlags.InsecureDeserializationValidation },
            { ParamAttribute.CommandInjectionTarget, ArgFlags.CommandInjectionTarget },
            { ParamAttribute.CommandInjectionValidation, ArgFlags.CommandInjectionValidation },
            { ParamAttribute.XmlSourceToParse, ArgFlags.XMLSourceToParse },
            { ParamAttribute.TransferXmlSettingsToReturn, ArgFlags.TransferXmlSettingsToReturnValue },
            { ParamAttribute.SsrfTarget, ArgFlags.SSRFTarget },
            { ParamAttribute.SsrfValidation, ArgFlags.SSRFValidation },
            { ParamAttribute.LogInjectionTarget, ArgFlags.LogInjectionTarget },
            { ParamAttribute.LogInjectionValidation, ArgFlags.LogInjectionValidation },
            { ParamAttribute.LdapiInjectionTarget, ArgFlags.LDAPITarget },
            { ParamAttribute.LdapiInjectionValidation, ArgFlags.LDAPIValidation },
            { ParamAttribute.XpathInjectionTarget, ArgFlags.XPathInjectionTarget },
            { ParamAttribute.XpathInjectionValidation, ArgFlags.XPathInjectionValidation },
            { ParamAttribute.OpenRedirectTarget, ArgFlags.OpenRedirectTarget },
            { ParamAttribute.OpenRedirectValidation, ArgFlags.OpenRedirectValidation },
            { ParamAttribute.ConfigurationAttackTarget, ArgFlags.ConfigurationAttackTarget },
            { ParamAttribute.ConfigurationAttackValidation, ArgFlags.ConfigurationAttackValidation },
            { ParamAttribute.NosqlInjectionTarget, ArgFlags.NoSQLInjectionTarget },
            { ParamAttribute.NosqlInjectionValidation, ArgFlags.NoSQLInjectionValidation },
            { ParamAttribute.RedosTarget, ArgFlags.ReDoSTarget },
            { ParamAttribute.RedosValidation, ArgFlags.ReDosValidation },
            { ParamAttribute.ZipslipTarget, ArgFlags.ZipSlipTarget },
            { ParamAttribute.ZipslipValidation, ArgFlags.ZipSlipValidation },
            { ParamAttribute.Format, ArgFlags.Format },
            { ParamAttribute.Params, ArgFlags.Params },
            { ParamAttribute.RefOrOut, ArgFlags.RefOrOut },
            { ParamAttribute.FilePath, ArgFlags.FilePath },
            { ParamAttribute.Positive, ArgFlags.Positive },
            { ParamAttribute.Index, ArgFlags.Index },
            { ParamAttribute.NotNull, ArgFlags.NotNull },
            { ParamAttribute.NotNullAfterMethodCall, ArgFlags.NotNullAfterMethodCall },
            { ParamAttribute.SensitiveData, ArgFlags.ExposesSensitiveData }
        };
        
        // Таблица сопоставления флагов json и значений ReturnFlags
        private static readonly Dictionary<ReturnsAttribute, ReturnFlags> _mappingJsonToReturnFlags = new Dictionary<ReturnsAttribute, ReturnFlags>
        {
            { ReturnsAttribute.NotApplyToChildClass, ReturnFlags.NotLookToSubclass },
            { ReturnsAttribute.AlwaysTaint, ReturnFlags.TaintedDataSource },
            { ReturnsAttribute.TransferAnnotationsFromCaller, ReturnFlags.AnnotationsTransferDependsOnCaller },
            { ReturnsAttribute.NotNull, ReturnFlags.NotNull },
            { ReturnsAttribute.FilePath, ReturnFlags.FilePath },
            { ReturnsAttribute.SensitiveData, ReturnFlags.MayContainSensitiveData }
        };

        /// <summary>
        /// Schema text chosen for the file's version.
        /// </summary>
        private string _schemaStr;
        /// <summary>
        /// Serves as the cache key, as the key for error deduplication and as part of message text.
        /// </summary>
        private string _pathToAnnotationFile;

        /// <summary>
        /// Runs the loading steps in order and stops at the first failure, leaving _annotationsRoot
        /// null. Parse, schema and deserialization errors are reported rather than thrown, but
        /// opening the file can throw. A null path skips everything and gives an empty parser.
        /// </summary>
        public UserAnnotationsParser(string pathToAnnotationFile, ErrorLogger errorLoggerToTempDirectory = null)
        {
            _pathToAnnotationFile = pathToAnnotationFile;
            _errorLoggerToTempDirectory = errorLoggerToTempDirectory;
            if (_pathToAnnotationFile == null)
            {
                return;
            }
            
            // Opened before the cache lookup, so the file must exist and be readable even when a
            // cached result is reused.
            using var jsonStream = new FileStream(pathToAnnotationFile, FileMode.Open, FileAccess.Read);
            // Cache hit: reuses the root built by an earlier instance, including a null one, with
            // no validation and no new reports.
            if (_deserializedAnnotations.TryGetValue(_pathToAnnotationFile, out AnnotationsRoot cachedRoot))
            {
                _annotationsRoot = cachedRoot;
                return;
            }

            // Parse failures have already been reported inside TryGetJsonNode, so the constructor
            // only stops here.
            if (!TryGetJsonNode(jsonStream, out JsonNode jsonNode))
            {
                return;
            }

            // Checks the raw node before any schema work. This report goes straight to the
            // analysis results and bypasses the one-error-per-path filter.
            if (!AreCsAnnotations(jsonNode))
            {
                AnalysisResults.AppendSolutionError(0, "V019",
                    string.Format(AnalyzerResources.UserAnnotationsUnsupportedLanguage, jsonNode["language"]),
                    "", _pathToAnnotationFile, EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.UserAnnotations);
                return;
            }

            if (!TryGetScheme(jsonNode, out string scheme))
            {
                return;
            }

            _schemaStr = scheme;

            // Deserialization runs only on schema-valid input, so Newtonsoft sees only the shapes
            // that the schema allows.
            if (!SchematicVerification(_schemaStr, jsonNode))
            {
                return;
            }

            // JsonNode.Parse has consumed the stream, so it must be rewound before the Newtonsoft
            // pass reads the same bytes again.
            jsonStream.Seek(0, SeekOrigin.Begin);
            AnnotationsRoot newItem = GetDeserializeData(jsonStream);

            // TryAdd keeps the first value stored for a path. If another instance got there first,
            // this instance still uses its own newItem while the cache holds the other.
            _deserializedAnnotations.TryAdd(_pathToAnnotationFile, newItem);
            _annotationsRoot = newItem;
        }

        /// <summary>
        /// Reads the whole stream into a JsonNode; malformed JSON and a document made of a bare
        /// null each produce one report and a false result.
        /// </summary>
        private bool TryGetJsonNode(FileStream inputJsonStream, out JsonNode jsonNode)
        {
            jsonNode = null;
            try
            {
                jsonNode = JsonNode.Parse(inputJsonStream);
            }
            catch (Exception ex)
            {
                LogErrorIfNeed(string.Format(AnalyzerResources.ErrorConvertingUserAnnotations, ex.Message, _pathToAnnotationFile), _pathToAnnotationFile);
                return false;
            }

            // JsonNode.Parse returns null, rather than throwing, for a top-level null literal.
            if (jsonNode == null)
            {
                LogErrorIfNeed(string.Format(string.Format(AnalyzerResources.ErrorConvertingUserAnnotationsWithoutErrorMess, _pathToAnnotationFile) , Array.Empty<object>()), _pathToAnnotationFile);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the language node's text with csharp exactly, so Csharp or a missing key both
        /// fail.
        /// </summary>
        private bool AreCsAnnotations(JsonNode jsonNode)
        {
            var language = jsonNode["language"];
            return language != null && language.ToString() == "csharp";
        }

        /// <summary>
        /// Reads version from the raw node and returns the matching schema text. For example,
        /// version 2 gives the V2 schema with no report, and version 1 gives V1 with a low-version
        /// report but still succeeds. Version 3 or a non-integer fails with an incorrect-version
        /// report.
        /// </summary>
        private bool TryGetScheme(JsonNode jsonNode, out string scheme)
        {
            scheme = string.Empty;
                    
            var versionNumber = jsonNode["version"];
            if (versionNumber == null)
            {
                LogErrorIfNeed(string.Format(AnalyzerResources.VersionFieldIsMissingUserAnnotations, _lastSchemeVersion, _pathToAnnotationFile), _pathToAnnotationFile);
                return false;
            }

            if (!int.TryParse(versionNumber.ToString(), out int versionInt))
            {
                LogErrorIfNeed(string.Format(AnalyzerResources.IncorrectVersionFieldUserAnnotations, versionNumber.ToString(), _lastSchemeVersion, _pathToAnnotationFile), _pathToAnnotationFile);
                return false;
            }
            
            if (!_schemesСorrespondingVersion.TryGetValue(versionInt, out scheme))
            {
                LogErrorIfNeed(string.Format(AnalyzerResources.IncorrectVersionFieldUserAnnotations, versionInt, _lastSchemeVersion, _pathToAnnotationFile), _pathToAnnotationFile);
                return false;
            }

            // This notice goes through LogErrorIfNeed and so marks the path, which means any later
            // error for a version 1 file is not reported.
            if (_lastSchemeVersion != versionInt)
            {
                LogErrorIfNeed(string.Format(AnalyzerResources.LowVersionUserAnnotations, versionInt, _lastSchemeVersion, _pathToAnnotationFile), _pathToAnnotationFile);
            }
            return true;
        }

        /// <summary>
        /// Uses the same Converter.Settings as AnnotationsRoot.FromJson. An unknown enum string or
        /// an explicit null throws inside and is turned into a report and a null result. Disposing
        /// the StreamReader also closes the FileStream it wraps.
        /// </summary>
        private AnnotationsRoot GetDeserializeData(FileStream jsonStream)
        {
            var serializer = Newtonsoft.Json.JsonSerializer.Create(Converter.Settings);
            using (var streamReader = new StreamReader(jsonStream))
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                try
                {
                    return serializer.Deserialize<AnnotationsRoot>(jsonReader);
                }
                catch (Exception ex)
                {
                    LogErrorIfNeed(string.Format(AnalyzerResources.ErrorConvertingUserAnnotations, ex.Message, _pathToAnnotationFile), _pathToAnnotationFile);
                    return null;
                }
            }
        }

        /// <summary>
        /// Evaluates the parsed node against the schema with list output, which puts every
        /// evaluated subschema as a flat entry in Details. An exception during evaluation counts as
        /// a failed check.
        /// </summary>
        private bool SchematicVerification(string schemaStr, JsonNode jsonNode)
        {
            var evaluationOptions = new EvaluationOptions()
            {
                OutputFormat = OutputFormat.List
            };
            // The schema is parsed from its text on every verification rather than kept between
            // files.
            var schema = JsonSchema.FromText(schemaStr);

            EvaluationResults results = null;
            try
            {
                results = schema.Evaluate(jsonNode, evaluationOptions);
            }
            catch (Exception ex)
            {
                LogErrorIfNeed(string.Format(AnalyzerResources.ErrorConvertingUserAnnotations, ex.Message, _pathToAnnotationFile), _pathToAnnotationFile);
                return false;
            }

            // results is set here, because a throwing evaluation has already returned false.
            if (!results.IsValid)
            {
                // Regex.Unescape is applied once here, and messageToLog uses the result as is.
                string resultError = Regex.Unescape(GetSchemaErrorsString(results));
                
                string selfLogMessage = "Json with user annotations does not match the json schema.";
                string messageToLog = ("Errors: \n" + resultError + "\nAnnotation file: '" + _pathToAnnotationFile + "'.");
                // With a temp-directory logger, the full error list goes to its file and the
                // analysis results only get the file's location. Without one, the full list goes
                // to EVBENORLogger.LogUniqueError instead of the per-path filter.
                if (_errorLoggerToTempDirectory != null)
                {
                    LogErrorIfNeed(selfLogMessage + " Errors are written to the directory: '" + _errorLoggerToTempDirectory.GetLogFilePath() + "'."
                    , _pathToAnnotationFile);
                    _errorLoggerToTempDirectory.TryLogMessageToFile(messageToLog, out string filePath);
                }
                else
                {
                    EVBENORLogger.LogUniqueError(selfLogMessage + " " + messageToLog);
                }

                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Collects the messages of failing details into a set, so a repeated message appears once,
        /// one per line. Each line is the schema location, then the error key if present, then the
        /// message. For example, location L with key type and message M gives "L. type: M", and an
        /// empty key gives "L. M".
        /// </summary>
        private static string GetSchemaErrorsString(EvaluationResults evaluationResults)
        {
            HashSet<string> printedMessagesSet = new HashSet<string>();

            foreach (var details in evaluationResults.Details)
            {
                if (details.IsValid || !details.HasErrors)
                {
                    continue;
                }

                foreach (var errorKeyValue in details.Errors!)
                {
                    // An entry with an empty message is dropped even when it has a key.
                    if (string.IsNullOrEmpty(errorKeyValue.Value))
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(errorKeyValue.Key))
                    {
                        printedMessagesSet.Add($"{details.SchemaLocation}. {errorKeyValue.Value}");
                    }
                    else
                    {
                        printedMessagesSet.Add($"{details.SchemaLocation}. {errorKeyValue.Key}: {errorKeyValue.Value}");
                    }
                }
            }

            var resultStringBuilder = new System.Text.StringBuilder();
            foreach (var printedMessage in printedMessagesSet)
            {
                resultStringBuilder.AppendLine(printedMessage);
            }

            return resultStringBuilder.ToString();
        }

        /// <summary>
        /// Builds fresh lists on every call from the loaded root, sends each entry to a builder by
        /// its type and passes project to every annotation created. Entries with no type or
        /// malformed data are skipped without a report, apart from the ignore_current_and_next
        /// check. Returns true when any list is non-empty; without a loaded root it returns false
        /// with three empty lists.
        /// </summary>
        public bool TryGetAllUserAnnotations(
            out List<CSharpUserMethodAnnotation> methodResult,
            out List<CSharpUserObjectCreationAnnotation> objectCreationResult,
            out List<CSharpUserPropertyAnnotation> propertyResult,
            Project project = null)
        {
            methodResult = new List<CSharpUserMethodAnnotation>();
            objectCreationResult = new List<CSharpUserObjectCreationAnnotation>();
            propertyResult = new List<CSharpUserPropertyAnnotation>();
            
            if (_annotationsRoot == null)
            {
                return false;
            }
            
            foreach (var annotation in _annotationsRoot.Annotations)
            {
                if (annotation.Type == TypeEnum.Method)
                {
                    if (TryCreateUserMethodAnnotation(annotation, project, out var userMethodAnnotation))
                    {
                        methodResult.Add(userMethodAnnotation);
                    }
                }
                else if (annotation.Type == TypeEnum.Ctor)
                {
                    if (TryCreateUserObjectCreationAnnotation(annotation, project, out var userObjectCreationAnnotation))
                    {
                        objectCreationResult.Add(userObjectCreationAnnotation);
                    }
                }
                else if (annotation.Type == TypeEnum.Property)
                {
                    if (TryCreateUserPropertyAnnotation(annotation, project, out var userPropertyAnnotation))
                    {
                        propertyResult.Add(userPropertyAnnotation);
                    }
                }
                
            }
            
            return methodResult.Count != 0 || objectCreationResult.Count !=0 || propertyResult.Count != 0;
        }
        
        /// <summary>
        /// Needs namespaceName, typeName and methodName, and a missing one drops the entry. Flags
        /// come from attrs and argument annotations from params; an invalid returns entry also
        /// drops the whole annotation.
        /// </summary>
        private bool TryCreateUserMethodAnnotation(Annotation annotationJson, Project project, out CSharpUserMethodAnnotation result)
        {
            result = null;
            if (annotationJson.NamespaceName == null ||
                 annotationJson.TypeName == null ||
                 annotationJson.MethodName == null)
            {
                return false;
            }
            
            MethodFlags currentMethFlags = MethodFlags.None;
            if (annotationJson.Attributes != null)
            {
                currentMethFlags = GetMethodFlags(annotationJson.Attributes);
            }

            List<CSharpMethodArgumentAnnotation> argAnnotations = null;
            // Versions 1 and 2 differ only when params is absent: version 1 leaves the argument
            // list empty, while version 2 supplies a single IgnoreNext argument at index 0.
            if (_annotationsRoot.Version == 1)
            {
                if (annotationJson.Params != null 
                    && !TryCreateMethodArgumentsAnnotations(annotationJson.Params, out argAnnotations))
                {
                    return false;
                }
            }
            else if (_annotationsRoot.Version == 2)
            {
                if (annotationJson.Params != null)
                {
                    if (!TryCreateMethodArgumentsAnnotations(annotationJson.Params, out argAnnotations))
                    {
                        return false;
                    }
                }
                else
                {
                    //Cases when method not has params should be always ignored for correct inheritance of variables 
                    argAnnotations = new List<CSharpMethodArgumentAnnotation>()
                        { new CSharpMethodArgumentAnnotation(0, ArgFlags.IgnoreNext, null, null) };
                }
            }

            CSharpMethodReturnTypeAnnotation retTypeAnnot = null;
            if (annotationJson.Returns != null)
            {
                retTypeAnnot = CreateReturnTypeAnnotation(annotationJson.Returns);
                if (retTypeAnnot == null)
                {
                    return false;
                }
            }

            // A null argument list becomes an empty array, so the annotation is never built with a
            // null argument array.
            result = new CSharpUserMethodAnnotation(
                project,
                retTypeAnnot,
                currentMethFlags,
                annotationJson.NamespaceName,
                annotationJson.TypeName,
                annotationJson.MethodName,
                argAnnotations == null ? Array.Empty<CSharpMethodArgumentAnnotation>() : argAnnotations.ToArray()
                );
            return true;
            
        }
        
        /// <summary>
        /// Follows the method steps without methodName or returns: it needs namespaceName and
        /// typeName, and params follow the same version rules.
        /// </summary>
        private bool TryCreateUserObjectCreationAnnotation(Annotation annotationJson, Project project, out CSharpUserObjectCreationAnnotation result)
        {
            result = null;
            if (annotationJson.NamespaceName == null ||
                annotationJson.TypeName == null)
            {
                return false;
            }
            
            ObjectCreationFlags currentFlags = ObjectCreationFlags.None;
            if (annotationJson.Attributes != null)
            {
                currentFlags = GetObjectCreationFlags(annotationJson.Attributes);
            }

            List<CSharpMethodArgumentAnnotation> argAnnotations = null;
            if (_annotationsRoot.Version == 1)
            {
                if (annotationJson.Params != null 
                    && !TryCreateMethodArgumentsAnnotations(annotationJson.Params, out argAnnotations))
                {
                    return false;
                }
            }
            else if (_annotationsRoot.Version == 2)
            {
                if (annotationJson.Params != null)
                {
                    if (!TryCreateMethodArgumentsAnnotations(annotationJson.Params, out argAnnotations))
                    {
                        return false;
                    }
                }
                else
                {
                    //Cases when method not has params should be always ignored for correct inheritance of variables 
                    argAnnotations = new List<CSharpMethodArgumentAnnotation>()
                        { new CSharpMethodArgumentAnnotation(0, ArgFlags.IgnoreNext, null, null) };
                }
            }

            result = new CSharpUserObjectCreationAnnotation(
                project,
                currentFlags,
                annotationJson.NamespaceName,
                annotationJson.TypeName,
                argAnnotations == null ? Array.Empty<CSharpMethodArgumentAnnotation>() : argAnnotations.ToArray()
                );
            return true;
        }
        
        /// <summary>
        /// Needs namespaceName, typeName and propertyName. The entry's params and returns are not
        /// read, and null is passed in the return-type position.
        /// </summary>
        private bool TryCreateUserPropertyAnnotation(Annotation annotationJson, Project project, out CSharpUserPropertyAnnotation result)
        {
            result = null;
            if (annotationJson.NamespaceName == null ||
                annotationJson.TypeName == null ||
                annotationJson.PropertyName == null)
            {
                return false;
            }
            
            PropertyFlags currentFlags = PropertyFlags.None;
            if (annotationJson.Attributes != null) 
            {
                currentFlags = GetPropertyFlags(annotationJson.Attributes);
            }

            result = new CSharpUserPropertyAnnotation(
                project,
                null,
                currentFlags,
                annotationJson.NamespaceName,
                annotationJson.TypeName,
                annotationJson.PropertyName);
            return true;
        }

        /// <summary>
        /// ORs together the flags of every mapped attribute; unmapped ones add nothing, and an
        /// empty array gives None.
        /// </summary>
        private ReturnFlags GetReturnFlags(ReturnsAttribute[] attributes)
        {
            var result = ReturnFlags.None;
            foreach (var attribute in attributes)
            {
                if (_mappingJsonToReturnFlags.TryGetValue(attribute, out var returnFlag))
                {
                    result |= returnFlag;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Only the seven attributes in _mappingJsonToMethodFlags count. For example, attrs
        /// [not_apply_to_child_class, use_return, sql_injection_target] gives NotLookToSubclass |
        /// UseReturn.
        /// </summary>
        private MethodFlags GetMethodFlags(AnnotationAttribute[] attributes)
        {
            var result = MethodFlags.None;
            
            foreach (var attribute in attributes)
            {
                if (_mappingJsonToMethodFlags.TryGetValue(attribute, out var methodFlags))
                {
                    result |= methodFlags;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Only not_apply_to_child_class and create_taint_object change the result.
        /// </summary>
        private ObjectCreationFlags GetObjectCreationFlags(AnnotationAttribute[] attributes)
        {
            var result = ObjectCreationFlags.None;
            
            foreach (var attribute in attributes)
            {
                if (_mappingJsonToConstructorFlags.TryGetValue(attribute, out var methodFlags))
                {
                    result |= methodFlags;
                }
            }

            return result;
        }
        
        /// <summary>
        /// Combines every mapped attribute, so one property can be both a source and a target:
        /// [internal_data_source, sql_injection_target] gives TaintedDataSource |
        /// SqlInjectionTarget.
        /// </summary>
        private PropertyFlags GetPropertyFlags(AnnotationAttribute[] attributes)
        {
            var result = PropertyFlags.None;
            
            foreach (var attribute in attributes)
            {
                if (_mappingJsonToPropertyFlags.TryGetValue(attribute, out var propertyFlags))
                {
                    result |= propertyFlags;
                }
            }

            return result;
        }
        
        /// <summary>
        /// An empty array yields Skip, the same as a parameter without attrs; otherwise the mapped
        /// flags are ORed onto None, so a non-empty list never yields Skip from this method.
        /// </summary>
        private ArgFlags GetArgFlags(ParamAttribute[] attributes)
        {
            if (attributes.Length == 0)
            {
                return ArgFlags.Skip;
            }

            var result = ArgFlags.None;
            
            foreach (var attribute in attributes)
            {
                if (_mappingJsonToArgFlags.TryGetValue(attribute, out var argFlags))
                {
                    result |= argFlags;
                }
            }

            return result;
        }

        /// <summary>
        /// Flags come from attrs, and namespaceName and className must be both present or both
        /// absent. A mismatch returns null, which makes the caller drop the whole method
        /// annotation; with both absent, the annotation carries flags only.
        /// </summary>
        private CSharpMethodReturnTypeAnnotation CreateReturnTypeAnnotation(Returns returns)
        {
            var retFlags = ReturnFlags.None;

            if (returns.Attributes != null)
            {
                retFlags = GetReturnFlags(returns.Attributes);
            }
            
            
            
            if (returns.NamespaceName == null && returns.ClassName != null ||
                returns.ClassName == null && returns.NamespaceName != null)
            {
                return null;
            }

            var retAnnot = new CSharpMethodReturnTypeAnnotation(retFlags, returns.NamespaceName, returns.ClassName);
            return retAnnot;
        }
        
        /// <summary>
        /// Builds one argument annotation per entry, using the array position as the argument
        /// index. The whole call fails when ignore_current_and_next appears on any parameter except
        /// the last, or when a parameter has only one of namespaceName and className.
        /// </summary>
        private bool TryCreateMethodArgumentsAnnotations(Parametrs[] parametrs, out List<CSharpMethodArgumentAnnotation> result)
        {
            result = null;
            var methodParams = new List<CSharpMethodArgumentAnnotation>();
            
            for (int i = 0; i < parametrs.Length; i++)
            {
                // Parameters without attrs keep Skip.
                ArgFlags currentArgFlags = ArgFlags.Skip;
                
                if (parametrs[i].Attributes != null)
                {
                    // Example: with three parameters the flag is accepted at index 2. At index 1
                    // it is reported directly, without the per-path filter, and the annotation is
                    // dropped.
                    if (parametrs[i].Attributes.Any(attribute => attribute == ParamAttribute.IgnoreCurrentAndNext))
                    {
                        if (i != parametrs.Length - 1)
                        {
                            AnalysisResults.AppendSolutionError(0, "V019",
                                string.Format(AnalyzerResources.UserAnnotationsIgnoreNextError, "ignore_current_and_next", _pathToAnnotationFile),
                                "", "", EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.UserAnnotations);
                            return false;
                        }
                    }
                    currentArgFlags = GetArgFlags(parametrs[i].Attributes);
                }

                // Same both-or-neither rule for the parameter type as for returns.
                if (parametrs[i].NamespaceName == null && parametrs[i].ClassName != null ||
                    parametrs[i].ClassName == null && parametrs[i].NamespaceName != null)
                {
                    return false;
                }
                
                methodParams.Add(new CSharpMethodArgumentAnnotation(i, currentArgFlags, parametrs[i].NamespaceName, parametrs[i].ClassName));
            }

            result = methodParams;
            return true;
        }

        /// <summary>
        /// Reports only the first error per path in the process, and later messages for the same
        /// path are dropped whatever their content. The lock serializes access to the shared
        /// HashSet across instances.
        /// </summary>
        private static void LogErrorIfNeed(string errormessage, string pathToAnnotFile)
        {
            lock (_logLocker)
            {
                if (!_processedAnnotationPathWithError.Contains(pathToAnnotFile))
                {
                    AnalysisResults.AppendSolutionError(0, "V019",
                        errormessage, "", "", EvbenorReportsLibrary.AnalyzerReport.Enums.AnalyzerType.UserAnnotations);
                    _processedAnnotationPathWithError.Add(pathToAnnotFile);
                }
            }
        }
      
        /// <summary>
        /// Disposes the logger handed to the constructor, so the caller should not keep using it
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
             _errorLoggerToTempDirectory?.Dispose();
        }
    }
}
