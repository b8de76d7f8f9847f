/*
 * Describes the JSON shape of a user annotation file and converts it to and from the
 * AnnotationsRoot object tree with Newtonsoft.Json. AnnotationsRoot holds a version, a language
 * and an array of Annotation entries. Each entry may carry attribute lists, per-parameter entries
 * and a return entry. FromJson and ToJson both go through the shared Converter.Settings, whose
 * TypeEnumConverter maps the snake_case strings of the file onto the enum types below and back.
 * Only strings listed in the converter's tables can be read or written; any other value raises
 * JsonSerializationException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    public partial class AnnotationsRoot
    {
        /// <summary>
        /// Required.DisallowNull lets a property be absent but makes an explicit null in the JSON
        /// fail deserialization, and NullValueHandling.Ignore leaves null properties out when
        /// serializing; every property of these classes uses the same pair.
        /// </summary>
        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public long Version { get; set; }

        /// <summary>
        /// Language is a non-nullable enum, so a document without a language key deserializes as
        /// Language.Csharp, the enum's default member.
        /// </summary>
        [JsonProperty("language", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Language Language { get; set; }

        /// <summary>
        /// Stays null when the key is absent, since there is no initializer.
        /// </summary>
        [JsonProperty("annotations", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Annotation[] Annotations { get; set; }
    }

    public partial class Annotation
    {
        /// <summary>
        /// Nullable, so an entry without a type key keeps null and matches none of the Ctor, Method
        /// or Property branches that UserAnnotationsParser tests, which makes the entry be skipped.
        /// </summary>
        [JsonProperty("type", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public TypeEnum? Type { get; set; }

        [JsonProperty("namespaceName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string NamespaceName { get; set; }

        [JsonProperty("typeName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string TypeName { get; set; }

        /// <summary>
        /// Read only for method entries; property entries use PropertyName and constructor entries
        /// need neither.
        /// </summary>
        [JsonProperty("methodName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string MethodName { get; set; }

        [JsonProperty("propertyName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string PropertyName { get; set; }

        /// <summary>
        /// Serialized under the key attrs; each string element is mapped to AnnotationAttribute by
        /// TypeEnumConverter, which Newtonsoft applies to every array item whose type the converter
        /// accepts.
        /// </summary>
        [JsonProperty("attrs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public AnnotationAttribute[] Attributes { get; set; }

        /// <summary>
        /// One entry per method parameter; the position in this array becomes the argument index
        /// when the parser builds argument annotations.
        /// </summary>
        [JsonProperty("params", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Parametrs[] Params { get; set; }

        [JsonProperty("returns", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Returns Returns { get; set; }
    }

    public partial class Returns
    {
        /// <summary>
        /// Return attributes use their own enum and table, so a string that is valid in the attrs
        /// of an Annotation, such as use_return, is rejected here.
        /// </summary>
        [JsonProperty("attrs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ReturnsAttribute[] Attributes { get; set; }

        [JsonProperty("namespaceName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string NamespaceName { get; set; }

        /// <summary>
        /// className and namespaceName are expected together; a return entry with only one of them
        /// makes the parser drop the whole method annotation.
        /// </summary>
        [JsonProperty("className", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ClassName { get; set; }
    }

    public partial class Parametrs
    {
        /// <summary>
        /// Uses ParamAttribute and its own table, so strings such as sql_injection_validation are
        /// valid here but not in the attrs of an Annotation.
        /// </summary>
        [JsonProperty("attrs", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public ParamAttribute[] Attributes { get; set; }

        [JsonProperty("namespaceName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string NamespaceName { get; set; }

        [JsonProperty("className", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ClassName { get; set; }
    }

    // Таблица значений атрибутов аннотации
    public enum AnnotationAttribute { AlwaysTaint, CallerIsXmlParser, CommandInjectionTarget, CommandInjectionValidation, ConfigurationAttackTarget, ConfigurationAttackValidation, Disposing, EmptyCollectionException, FilePath, InsecureDeserializationTarget, InsecureDeserializationValidation, IsCrossThreadDependent, IsExternalModification, IsReturnsNewValue, LdapiInjectionTarget, LdapiInjectionValidation, LogInjectionTarget, LogInjectionValidation, NotApplyToChildClass, NosqlInjectionTarget, NosqlInjectionValidation, OpenRedirectTarget, OpenRedirectValidation, PathTraversalTarget, PathTraversalValidation, RedosTarget, RedosValidation, ReturnTaint, ReturnsPossibleSensitiveData, SqlInjectionTarget, SqlInjectionValidation, SsrfTarget, SsrfValidation, TransferAnnotationToCaller, TransferAnnotationToReturnValue, TransferXmlSettingsToReturn, UseReturn, XmlSourceToParse, XpathInjectionTarget, XpathInjectionValidation, XssInjectionTarget, XssInjectionValidation, ZipslipTarget, ZipslipValidation, CreateTaintObject };
    // Таблица значений атрибутов аргумента метода в аннотации
    public enum ParamAttribute { IgnoreCurrentAndNext, TransferAnnotationToReturnValue, ObjectCreationInfector, Regex, SqlInjectionTarget, SqlInjectionValidation, PathTraversalTarget, PathTraversalValidation, XssInjectionTarget, XssInjectionValidation, InsecureDeserializationTarget, InsecureDeserializationValidation, CommandInjectionTarget, CommandInjectionValidation, XmlSourceToParse, TransferXmlSettingsToReturn, SsrfTarget, SsrfValidation, LogInjectionTarget, LogInjectionValidation, LdapiInjectionTarget, LdapiInjectionValidation, XpathInjectionTarget, XpathInjectionValidation, OpenRedirectTarget, OpenRedirectValidation, ConfigurationAttackTarget, ConfigurationAttackValidation, NosqlInjectionTarget, NosqlInjectionValidation, RedosTarget, RedosValidation, ZipslipTarget, ZipslipValidation, Format, Params, RefOrOut, FilePath, Positive, Index, NotNull, NotNullAfterMethodCall, SensitiveData};
    // Таблица значений атрибутов возвращаемого значения в аннотации
    public enum ReturnsAttribute { AlwaysTaint, NotApplyToChildClass, TransferAnnotationsFromCaller, NotNull, FilePath, SensitiveData };

    public enum Language { Csharp };

    /// <summary>
    /// Read from the strings ctor, method and property through _typeNameValues.
    /// </summary>
    public enum TypeEnum { Ctor, Method, Property };
    
    public partial class AnnotationsRoot
    {
        /// <summary>
        /// Parses a whole annotation document with the shared settings; an unknown enum string or
        /// an explicit null in any property throws instead of giving a partial result.
        /// </summary>
        public static AnnotationsRoot FromJson(string json) => JsonConvert.DeserializeObject<AnnotationsRoot>(json, BelraVex.ObmeRix.Analyzer.Core.Annotations.Converter.Settings);
    }
    
    public static class Serialize
    {
        /// <summary>
        /// Inverse of FromJson as an extension method: enums are written back as their snake_case
        /// strings, and an enum member without a key in its table makes it throw.
        /// </summary>
        public static string ToJson(this AnnotationsRoot self) => JsonConvert.SerializeObject(self, BelraVex.ObmeRix.Analyzer.Core.Annotations.Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// MetadataPropertyHandling.Ignore treats keys such as $type as ordinary properties, and
        /// DateParseHandling.None keeps date-like strings as plain strings, so text values reach
        /// the enum converter and string properties unchanged. The same instance is used by
        /// FromJson, ToJson and UserAnnotationsParser.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                TypeEnumConverter.Singleton,
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }

    /// <summary>
    /// Handles all five enum types of the document, not only TypeEnum: it picks a string table by
    /// the requested type when reading and by the runtime type of the value when writing. Singleton
    /// is the only instance created here.
    /// </summary>
    internal class TypeEnumConverter : JsonConverter
    {
        // Таблица значений типа аннотации
        private Dictionary<string, TypeEnum> _typeNameValues = new Dictionary<string, TypeEnum>()
        {
            { "method", TypeEnum.Method },
            { "ctor", TypeEnum.Ctor },
            { "property", TypeEnum.Property }
        };
        
        /// <summary>
        /// Only csharp is recognized; UserAnnotationsParser also checks the raw language string
        /// before deserializing.
        /// </summary>
        private Dictionary<string, Language> _languageNameValues = new Dictionary<string, Language>()
        {
            { "csharp", Language.Csharp }
        };
        
        /// <summary>
        /// Some keys differ from the member they yield, such as internal_data_source giving
        /// ReturnTaint and ldap_injection_target giving LdapiInjectionTarget. AnnotationAttribute
        /// members without a key here, such as SqlInjectionValidation or
        /// TransferXmlSettingsToReturn, can be neither read from nor written to JSON.
        /// </summary>
        private Dictionary<string, AnnotationAttribute> _annotationAttributeTable = new Dictionary<string, AnnotationAttribute>()
        {
            { "not_apply_to_child_class", AnnotationAttribute.NotApplyToChildClass },
            { "caller_is_xml_parser", AnnotationAttribute.CallerIsXmlParser },
            { "disposing", AnnotationAttribute.Disposing },
            { "use_return", AnnotationAttribute.UseReturn },
            { "is_returns_new_value", AnnotationAttribute.IsReturnsNewValue },
            { "is_external_modification", AnnotationAttribute.IsExternalModification },
            { "empty_collection_exception", AnnotationAttribute.EmptyCollectionException },
            { "always_taint", AnnotationAttribute.AlwaysTaint },
            { "transfer_annotation_to_return_value", AnnotationAttribute.TransferAnnotationToReturnValue },
            { "transfer_annotation_to_caller", AnnotationAttribute.TransferAnnotationToCaller },
            { "internal_data_source", AnnotationAttribute.ReturnTaint },
            { "returns_possible_sensitive_data", AnnotationAttribute.ReturnsPossibleSensitiveData },
            { "sql_injection_target", AnnotationAttribute.SqlInjectionTarget },
            { "path_traversal_target", AnnotationAttribute.PathTraversalTarget },
            { "xss_injection_target", AnnotationAttribute.XssInjectionTarget },
            { "insecure_deserialization_target", AnnotationAttribute.InsecureDeserializationTarget },
            { "command_injection_target", AnnotationAttribute.CommandInjectionTarget },
            { "ssrf_target", AnnotationAttribute.SsrfTarget },
            { "xpath_injection_target", AnnotationAttribute.XpathInjectionTarget },
            { "log_injection_target", AnnotationAttribute.LogInjectionTarget },
            { "ldap_injection_target", AnnotationAttribute.LdapiInjectionTarget },
            { "open_redirect_target", AnnotationAttribute.OpenRedirectTarget },
            { "configuration_attack_target", AnnotationAttribute.ConfigurationAttackTarget },
            { "nosql_injection_target", AnnotationAttribute.NosqlInjectionTarget },
            { "redos_target", AnnotationAttribute.RedosTarget },
            { "zipslip_target", AnnotationAttribute.ZipslipTarget },
            { "is_cross_thread_dependent", AnnotationAttribute.IsCrossThreadDependent },
            { "xml_source_to_parse", AnnotationAttribute.XmlSourceToParse },
            { "file_path", AnnotationAttribute.FilePath },
            { "create_taint_object", AnnotationAttribute.CreateTaintObject}
        };
        
        /// <summary>
        /// Keys shared with other tables, like not_null or file_path, map to different enums; the
        /// table is chosen by target type, so the same string yields a different value in each
        /// context.
        /// </summary>
        private Dictionary<string, ReturnsAttribute> _annotationReturnsAttributeTable = new Dictionary<string, ReturnsAttribute>()
        {
            { "not_apply_to_child_class", ReturnsAttribute.NotApplyToChildClass },
            { "always_taint", ReturnsAttribute.AlwaysTaint },
            { "transfer_annotation_from_caller", ReturnsAttribute.TransferAnnotationsFromCaller },
            { "not_null", ReturnsAttribute.NotNull },
            { "file_path", ReturnsAttribute.FilePath },
            { "sensitive_data", ReturnsAttribute.SensitiveData }
        };
        
        /// <summary>
        /// Holds one key for each ParamAttribute member, including the validation variants that the
        /// annotation-level table lacks.
        /// </summary>
        private Dictionary<string, ParamAttribute> _annotationMethodArgumentAttributeTable = new Dictionary<string, ParamAttribute>()
        {
            { "ignore_current_and_next", ParamAttribute.IgnoreCurrentAndNext },
            { "transfer_annotation_to_return_value", ParamAttribute.TransferAnnotationToReturnValue },
            { "object_creation_infector", ParamAttribute.ObjectCreationInfector },
            { "regex", ParamAttribute.Regex },
            { "sql_injection_target", ParamAttribute.SqlInjectionTarget },
            { "sql_injection_validation", ParamAttribute.SqlInjectionValidation },
            { "path_traversal_target", ParamAttribute.PathTraversalTarget },
            { "path_traversal_validation", ParamAttribute.PathTraversalValidation },
            { "xss_injection_target", ParamAttribute.XssInjectionTarget },
            { "xss_injection_validation", ParamAttribute.XssInjectionValidation },
            { "insecure_deserialization_target", ParamAttribute.InsecureDeserializationTarget },
            { "insecure_deserialization_validation", ParamAttribute.InsecureDeserializationValidation },
            { "command_injection_target", ParamAttribute.CommandInjectionTarget },
            { "command_injection_validation", ParamAttribute.CommandInjectionValidation },
            { "xml_source_to_parse", ParamAttribute.XmlSourceToParse },
            { "transfer_xml_settings_to_return", ParamAttribute.TransferXmlSettingsToReturn },
            { "ssrf_target", ParamAttribute.SsrfTarget },
            { "ssrf_validation", ParamAttribute.SsrfValidation },
            { "log_injection_target", ParamAttribute.LogInjectionTarget },
            { "log_injection_validation", ParamAttribute.LogInjectionValidation },
            { "ldap_injection_target", ParamAttribute.LdapiInjectionTarget },
            { "ldap_injection_validation", ParamAttribute.LdapiInjectionValidation },
            { "xpath_injection_target", ParamAttribute.XpathInjectionTarget },
            { "xpath_injection_validation", ParamAttribute.XpathInjectionValidation },
            { "open_redirect_target", ParamAttribute.OpenRedirectTarget },
            { "open_redirect_validation", ParamAttribute.OpenRedirectValidation },
            { "configuration_attack_target", ParamAttribute.ConfigurationAttackTarget },
            { "configuration_attack_validation", ParamAttribute.ConfigurationAttackValidation },
            { "nosql_injection_target", ParamAttribute.NosqlInjectionTarget },
            { "nosql_injection_validation", ParamAttribute.NosqlInjectionValidation },
            { "redos_target", ParamAttribute.RedosTarget },
            { "redos_validation", ParamAttribute.RedosValidation },
            { "zipslip_target", ParamAttribute.ZipslipTarget },
            { "zipslip_validation", ParamAttribute.ZipslipValidation },
            { "format", ParamAttribute.Format },
            { "params", ParamAttribute.Params },
            { "ref_or_out", ParamAttribute.RefOrOut },
            { "file_path", ParamAttribute.FilePath },
            { "positive", ParamAttribute.Positive },
            { "index", ParamAttribute.Index },
            { "not_null", ParamAttribute.NotNull },
            { "not_null_after_method_call", ParamAttribute.NotNullAfterMethodCall },
            { "sensitive_data", ParamAttribute.SensitiveData }
        };
        
        /// <summary>
        /// Strips double-quote characters from both ends of the token text and looks the rest up in
        /// the given table. For example, both "ctor" with quotes and ctor give TypeEnum.Ctor. A
        /// miss throws JsonSerializationException carrying the original text, which aborts the
        /// whole deserialization.
        /// </summary>
        public static TEnumType RegisterConvertEvbenorEnumToString<TEnumType>(Dictionary<string, TEnumType> dictionaryWithEnums, string value, JsonSerializer serializer) where TEnumType : Enum
        {
            if (value is null)
            {
                EVBENORLogger.LogError("Error on EVBENOR annotation auto generation. Given value is null!");
            }

            // Trim removes quote characters only at the ends, so quotes inside the text stay part
            // of the key and make the lookup miss.
            var key = value.Trim('\"');
            if (dictionaryWithEnums.TryGetValue(key, out TEnumType typeValue))
            {
                return typeValue;
            }

            throw new Newtonsoft.Json.JsonSerializationException("Unknown val type: " + value);
        }

        /// <summary>
        /// Reverse lookup for writing. It succeeds only when the boxed value is exactly TEnumType.
        /// It then scans the table for a key whose value equals it and writes that key as a JSON
        /// string. A false result lets WriteJson try the next table.
        /// </summary>
        private static bool TryWriteEnumName<TEnumType>(Dictionary<string, TEnumType> dictionaryWithEnums, object value, JsonWriter writer) where TEnumType : Enum
        {
            // A boxed nullable enum arrives as its underlying enum value, so this one check covers
            // both the plain and the nullable property types.
            if (!(value is TEnumType enumValue))
            {
                return false;
            }

            foreach (var pair in dictionaryWithEnums)
            {
                if (EqualityComparer<TEnumType>.Default.Equals(pair.Value, enumValue))
                {
                    writer.WriteValue(pair.Key);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts each enum and its nullable form, so Newtonsoft routes every property and array
        /// element of these types through this converter rather than its default enum handling.
        /// </summary>
        public override bool CanConvert(Type t)
        {
            return t == typeof(TypeEnum) ||
                t == typeof(TypeEnum?) ||
                t == typeof(Language) ||
                t == typeof(Language?) ||
                t == typeof(AnnotationAttribute) ||
                t == typeof(AnnotationAttribute?) ||
                t == typeof(ParamAttribute) ||
                t == typeof(ParamAttribute?) ||
                t == typeof(ReturnsAttribute) ||
                t == typeof(ReturnsAttribute?);
        }

        /// <summary>
        /// A JSON null comes back as null, which fits the nullable forms. Any other token's text is
        /// matched against the table for the requested type. A number token such as 1 is therefore
        /// looked up as "1" and fails instead of being read as an enum index.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            if (t == typeof(TypeEnum) || t == typeof(TypeEnum?))
            {
                return RegisterConvertEvbenorEnumToString(_typeNameValues, reader.Value.ToString(), serializer);
            }
            else if (t == typeof(Language) || t == typeof(Language?))
            {
                return RegisterConvertEvbenorEnumToString(_languageNameValues, reader.Value.ToString(), serializer);
            }
            else if (t == typeof(AnnotationAttribute) || t == typeof(AnnotationAttribute?))
            {
                return RegisterConvertEvbenorEnumToString(_annotationAttributeTable, reader.Value.ToString(), serializer);
            }
            else if (t == typeof(ParamAttribute) || t == typeof(ParamAttribute?))
            {
                return RegisterConvertEvbenorEnumToString(_annotationMethodArgumentAttributeTable, reader.Value.ToString(), serializer);
            }
            else if (t == typeof(ReturnsAttribute) || t == typeof(ReturnsAttribute?))
            {
                return RegisterConvertEvbenorEnumToString(_annotationReturnsAttributeTable, reader.Value.ToString(), serializer);
            }
            
            // Reached only when called for a type outside the five handled enums.
            throw new Newtonsoft.Json.JsonSerializationException("Unknown val type: " + t);
        }

        /// <summary>
        /// Writes null for a null value, and otherwise tries each table in turn until one whose
        /// enum type matches writes its key. Each enum type has its own table, so at most one
        /// attempt can succeed.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                writer.WriteNull();
                return;
            }

            if (TryWriteEnumName(_typeNameValues, untypedValue, writer) ||
                TryWriteEnumName(_languageNameValues, untypedValue, writer) ||
                TryWriteEnumName(_annotationAttributeTable, untypedValue, writer) ||
                TryWriteEnumName(_annotationMethodArgumentAttributeTable, untypedValue, writer) ||
                TryWriteEnumName(_annotationReturnsAttributeTable, untypedValue, writer))
            {
                return;
            }

            // Reached for a value of another type, or for an enum member without a key in its
            // table.
            throw new Newtonsoft.Json.JsonSerializationException("Unknown val type: " + untypedValue.GetType());
        }

        /// <summary>
        /// Shared instance placed in Converter.Settings; the class never modifies its tables after
        /// construction.
        /// </summary>
        public static readonly TypeEnumConverter Singleton = new TypeEnumConverter();
    }
}
