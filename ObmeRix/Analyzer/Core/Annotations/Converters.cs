namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Maps each ParamAttribute value to one fixed snake_case JSON string and back. ReadJson and
    /// WriteJson hold the same table in mirror form, so a string added or renamed in one switch
    /// must be changed in the other, or a written value will no longer read back.
    /// </summary>
    internal class ParamAttributeConverter : JsonConverter
    {
        /// <summary>
        /// The converter keeps no per-call state, only this static field, so one shared instance
        /// can be registered wherever ParamAttribute values are converted.
        /// </summary>
        public static readonly ParamAttributeConverter Singleton = new ParamAttributeConverter();

        /// <summary>
        /// Accepting the nullable form lets the same converter handle optional ParamAttribute
        /// members too; every other type, including plain strings and integers, is left to other
        /// converters.
        /// </summary>
        public override bool CanConvert(Type t)
        {
            return t == typeof(ParamAttribute) || t == typeof(ParamAttribute?);
        }

        /// <summary>
        /// Turns one JSON token into a boxed ParamAttribute, or into null for a JSON null; an
        /// unknown string ends in an exception rather than a default value.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // A JSON null returns before the switch, which is what a ParamAttribute? target needs;
            // without this check the null would fall through to the throw.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The token is read as a string first. The switch below compares exact text, so case
            // matters: "SQL_INJECTION_TARGET" matches no case and throws.
            var value = serializer.Deserialize<string>(reader);
            switch (value)
            {
                case "command_injection_target":
                    return ParamAttribute.CommandInjectionTarget;
                case "command_injection_validation":
                    return ParamAttribute.CommandInjectionValidation;
                case "configuration_attack_target":
                    return ParamAttribute.ConfigurationAttackTarget;
                case "configuration_attack_validation":
                    return ParamAttribute.ConfigurationAttackValidation;
                case "ignore_current_and_next":
                    return ParamAttribute.IgnoreCurrentAndNext;
                case "insecure_deserialization_target":
                    return ParamAttribute.InsecureDeserializationTarget;
                case "insecure_deserialization_validation":
                    return ParamAttribute.InsecureDeserializationValidation;
                case "ldapi_injection_target":
                    return ParamAttribute.LdapiInjectionTarget;
                case "ldapi_injection_validation":
                    return ParamAttribute.LdapiInjectionValidation;
                case "log_injection_target":
                    return ParamAttribute.LogInjectionTarget;
                case "log_injection_validation":
                    return ParamAttribute.LogInjectionValidation;
                case "nosql_injection_target":
                    return ParamAttribute.NosqlInjectionTarget;
                case "nosql_injection_validation":
                    return ParamAttribute.NosqlInjectionValidation;
                case "object_creation_infector":
                    return ParamAttribute.ObjectCreationInfector;
                case "open_redirect_target":
                    return ParamAttribute.OpenRedirectTarget;
                case "open_redirect_validation":
                    return ParamAttribute.OpenRedirectValidation;
                case "path_traversal_target":
                    return ParamAttribute.PathTraversalTarget;
                case "path_traversal_validation":
                    return ParamAttribute.PathTraversalValidation;
                case "redos_target":
                    return ParamAttribute.RedosTarget;
                case "redos_validation":
                    return ParamAttribute.RedosValidation;
                case "sql_injection_target":
                    return ParamAttribute.SqlInjectionTarget;
                case "sql_injection_validation":
                    return ParamAttribute.SqlInjectionValidation;
                case "ssrf_target":
                    return ParamAttribute.SsrfTarget;
                case "ssrf_validation":
                    return ParamAttribute.SsrfValidation;
                case "transfer_annotation_to_return_value":
                    return ParamAttribute.TransferAnnotationToReturnValue;
                case "transfer_xml_settings_to_return":
                    return ParamAttribute.TransferXmlSettingsToReturn;
                case "xml_source_to_parse":
                    return ParamAttribute.XmlSourceToParse;
                case "xpath_injection_target":
                    return ParamAttribute.XpathInjectionTarget;
                case "xpath_injection_validation":
                    return ParamAttribute.XpathInjectionValidation;
                case "xss_injection_target":
                    return ParamAttribute.XssInjectionTarget;
                case "xss_injection_validation":
                    return ParamAttribute.XssInjectionValidation;
                case "zipslip_target":
                    return ParamAttribute.ZipslipTarget;
                case "zipslip_validation":
                    return ParamAttribute.ZipslipValidation;
                case "regex":
                    return ParamAttribute.Regex;
                // Here and in a few cases below, the JSON text differs from the member name:
                // "format_string" reads to Format, so the member name is not a reliable guide to
                // the string.
                case "format_string":
                    return ParamAttribute.Format;
                case "params":
                    return ParamAttribute.Params;
                case "ref_or_out":
                    return ParamAttribute.RefOrOut;
                case "file_path":
                    return ParamAttribute.FilePath;
                // Example: "greater_than_zero" gives Positive and "greater_than_or_equal_to_zero"
                // gives Index. WriteJson emits those same strings for those members, so both
                // survive a read-then-write round trip unchanged.
                case "greater_than_zero":
                    return ParamAttribute.Positive;
                case "greater_than_or_equal_to_zero":
                    return ParamAttribute.Index;
                // "not_null", "file_path" and "sensitive_data" are also ReturnsAttribute strings;
                // which enum they become depends only on which converter handles the target type.
                case "not_null":
                    return ParamAttribute.NotNull;
                case "not_null_after_method_call":
                    return ParamAttribute.NotNullAfterMethodCall;
                case "sensitive_data":
                    return ParamAttribute.SensitiveData;
            }

            // Reached for any string with no case, including an empty string; the message does not
            // carry the text that failed to match.
            throw new Exception("Cannot unmarshal type ParamAttribute");
        }

        /// <summary>
        /// Inverse of ReadJson: writes a boxed ParamAttribute as its JSON string, or a JSON null
        /// for null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            // Null is written as JSON null, matching the null branch of ReadJson so that an absent
            // value reads back as null.
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            // CanConvert limits this converter to ParamAttribute and its nullable form, so the
            // value reaching this unboxing cast is expected to be a ParamAttribute.
            var value = (ParamAttribute)untypedValue;
            // Each case writes its string and returns at once; a value that matches no case, such
            // as an integer cast to ParamAttribute that names no member, falls through to the
            // throw below.
            switch (value)
            {
                case ParamAttribute.CommandInjectionTarget:
                    serializer.Serialize(writer, "command_injection_target");
                    return;
                case ParamAttribute.CommandInjectionValidation:
                    serializer.Serialize(writer, "command_injection_validation");
                    return;
                case ParamAttribute.ConfigurationAttackTarget:
                    serializer.Serialize(writer, "configuration_attack_target");
                    return;
                case ParamAttribute.ConfigurationAttackValidation:
                    serializer.Serialize(writer, "configuration_attack_validation");
                    return;
                case ParamAttribute.IgnoreCurrentAndNext:
                    serializer.Serialize(writer, "ignore_current_and_next");
                    return;
                case ParamAttribute.InsecureDeserializationTarget:
                    serializer.Serialize(writer, "insecure_deserialization_target");
                    return;
                case ParamAttribute.InsecureDeserializationValidation:
                    serializer.Serialize(writer, "insecure_deserialization_validation");
                    return;
                case ParamAttribute.LdapiInjectionTarget:
                    serializer.Serialize(writer, "ldapi_injection_target");
                    return;
                case ParamAttribute.LdapiInjectionValidation:
                    serializer.Serialize(writer, "ldapi_injection_validation");
                    return;
                case ParamAttribute.LogInjectionTarget:
                    serializer.Serialize(writer, "log_injection_target");
                    return;
                case ParamAttribute.LogInjectionValidation:
                    serializer.Serialize(writer, "log_injection_validation");
                    return;
                case ParamAttribute.NosqlInjectionTarget:
                    serializer.Serialize(writer, "nosql_injection_target");
                    return;
                case ParamAttribute.NosqlInjectionValidation:
                    serializer.Serialize(writer, "nosql_injection_validation");
                    return;
                case ParamAttribute.ObjectCreationInfector:
                    serializer.Serialize(writer, "object_creation_infector");
                    return;
                case ParamAttribute.OpenRedirectTarget:
                    serializer.Serialize(writer, "open_redirect_target");
                    return;
                case ParamAttribute.OpenRedirectValidation:
                    serializer.Serialize(writer, "open_redirect_validation");
                    return;
                case ParamAttribute.PathTraversalTarget:
                    serializer.Serialize(writer, "path_traversal_target");
                    return;
                case ParamAttribute.PathTraversalValidation:
                    serializer.Serialize(writer, "path_traversal_validation");
                    return;
                case ParamAttribute.RedosTarget:
                    serializer.Serialize(writer, "redos_target");
                    return;
                case ParamAttribute.RedosValidation:
                    serializer.Serialize(writer, "redos_validation");
                    return;
                case ParamAttribute.SqlInjectionTarget:
                    serializer.Serialize(writer, "sql_injection_target");
                    return;
                case ParamAttribute.SqlInjectionValidation:
                    serializer.Serialize(writer, "sql_injection_validation");
                    return;
                case ParamAttribute.SsrfTarget:
                    serializer.Serialize(writer, "ssrf_target");
                    return;
                case ParamAttribute.SsrfValidation:
                    serializer.Serialize(writer, "ssrf_validation");
                    return;
                case ParamAttribute.TransferAnnotationToReturnValue:
                    serializer.Serialize(writer, "transfer_annotation_to_return_value");
                    return;
                case ParamAttribute.TransferXmlSettingsToReturn:
                    serializer.Serialize(writer, "transfer_xml_settings_to_return");
                    return;
                case ParamAttribute.XmlSourceToParse:
                    serializer.Serialize(writer, "xml_source_to_parse");
                    return;
                case ParamAttribute.XpathInjectionTarget:
                    serializer.Serialize(writer, "xpath_injection_target");
                    return;
                case ParamAttribute.XpathInjectionValidation:
                    serializer.Serialize(writer, "xpath_injection_validation");
                    return;
                case ParamAttribute.XssInjectionTarget:
                    serializer.Serialize(writer, "xss_injection_target");
                    return;
                case ParamAttribute.XssInjectionValidation:
                    serializer.Serialize(writer, "xss_injection_validation");
                    return;
                case ParamAttribute.ZipslipTarget:
                    serializer.Serialize(writer, "zipslip_target");
                    return;
                case ParamAttribute.ZipslipValidation:
                    serializer.Serialize(writer, "zipslip_validation");
                    return;
                case ParamAttribute.Regex:
                    serializer.Serialize(writer, "regex");
                    return;
                // As in ReadJson, Format is written as "format_string", not as its member name.
                case ParamAttribute.Format:
                    serializer.Serialize(writer, "format_string");
                    return;
                case ParamAttribute.Params:
                    serializer.Serialize(writer, "params");
                    return;
                case ParamAttribute.RefOrOut:
                    serializer.Serialize(writer, "ref_or_out");
                    return;
                case ParamAttribute.FilePath:
                    serializer.Serialize(writer, "file_path");
                    return;
                // Positive and Index are written with the comparison wording "greater_than_zero"
                // and "greater_than_or_equal_to_zero", the same strings ReadJson accepts for them.
                case ParamAttribute.Positive:
                    serializer.Serialize(writer, "greater_than_zero");
                    return;
                case ParamAttribute.Index:
                    serializer.Serialize(writer, "greater_than_or_equal_to_zero");
                    return;
                case ParamAttribute.NotNull:
                    serializer.Serialize(writer, "not_null");
                    return;
                case ParamAttribute.NotNullAfterMethodCall:
                    serializer.Serialize(writer, "not_null_after_method_call");
                    return;
                case ParamAttribute.SensitiveData:
                    serializer.Serialize(writer, "sensitive_data");
                    return;
            }

            // Only reached when no case above returned, so nothing has been written to the writer
            // for this value when the exception is raised.
            throw new Exception("Cannot marshal type ParamAttribute");
        }
    }

    /// <summary>
    /// Same scheme as ParamAttributeConverter, for ReturnsAttribute: six strings, each mapped one
    /// to one in both directions.
    /// </summary>
    internal class ReturnsAttributeConverter : JsonConverter
    {
        /// <summary>
        /// Holds no state beyond this field, so one shared instance serves every registration.
        /// </summary>
        public static readonly ReturnsAttributeConverter Singleton = new ReturnsAttributeConverter();

        /// <summary>
        /// Accepts ReturnsAttribute and ReturnsAttribute? so optional return annotations go through
        /// the same mapping.
        /// </summary>
        public override bool CanConvert(Type t)
        {
            return t == typeof(ReturnsAttribute) || t == typeof(ReturnsAttribute?);
        }

        /// <summary>
        /// A JSON null gives null, each of the six known strings gives its member, and anything
        /// else throws.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Matching is exact and case-sensitive, as in the ParamAttribute converter;
            // "Always_Taint" would not match.
            var value = serializer.Deserialize<string>(reader);
            switch (value)
            {
                case "always_taint":
                    return ReturnsAttribute.AlwaysTaint;
                case "not_apply_to_child_class":
                    return ReturnsAttribute.NotApplyToChildClass;
                case "transfer_annotations_from_caller":
                    return ReturnsAttribute.TransferAnnotationsFromCaller;
                // These three strings also exist in the ParamAttribute table; here they map to the
                // ReturnsAttribute members, so the same JSON text yields a different enum type
                // depending on the member being read.
                case "not_null":
                    return ReturnsAttribute.NotNull;
                case "file_path":
                    return ReturnsAttribute.FilePath;
                case "sensitive_data":
                    return ReturnsAttribute.SensitiveData;
            }

            // Reached for any unrecognised string, empty text included; the unmatched value is not
            // part of the message.
            throw new Exception("Cannot unmarshal type ReturnsAttribute");
        }

        /// <summary>
        /// Inverse of ReadJson: writes JSON null for null, otherwise the member's string, so values
        /// round trip through the same six strings.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            // CanConvert restricts this converter to ReturnsAttribute and its nullable form, so a
            // ReturnsAttribute value is expected in the box.
            var value = (ReturnsAttribute)untypedValue;
            switch (value)
            {
                case ReturnsAttribute.AlwaysTaint:
                    serializer.Serialize(writer, "always_taint");
                    return;
                case ReturnsAttribute.NotApplyToChildClass:
                    serializer.Serialize(writer, "not_apply_to_child_class");
                    return;
                case ReturnsAttribute.TransferAnnotationsFromCaller:
                    serializer.Serialize(writer, "transfer_annotations_from_caller");
                    return;
                case ReturnsAttribute.NotNull:
                    serializer.Serialize(writer, "not_null");
                    return;
                case ReturnsAttribute.FilePath:
                    serializer.Serialize(writer, "file_path");
                    return;
                case ReturnsAttribute.SensitiveData:
                    serializer.Serialize(writer, "sensitive_data");
                    return;
            }

            // Any ReturnsAttribute value without a case above, for example an integer cast to the
            // enum that names no member, ends here with nothing written.
            throw new Exception("Cannot marshal type ReturnsAttribute");
        }
    }

    /// <summary>
    /// Maps TypeEnum to "ctor", "method" or "property" and back; the three pairs must stay
    /// identical in ReadJson and WriteJson for round trips to hold.
    /// </summary>
    internal class TypeEnumConverter : JsonConverter
    {
        /// <summary>
        /// Stateless, so this single shared instance can be reused by every serializer that needs
        /// it.
        /// </summary>
        public static readonly TypeEnumConverter Singleton = new TypeEnumConverter();

        public override bool CanConvert(Type t)
        {
            // Covers the nullable form as well, so an optional TypeEnum member can hold JSON null.
            return t == typeof(TypeEnum) || t == typeof(TypeEnum?);
        }

        /// <summary>
        /// Example: "method" reads to TypeEnum.Method, while "Method" or "constructor" throw,
        /// because only the exact three lowercase strings match.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // Returning null here lets a TypeEnum? target receive null instead of reaching the
                // exception below.
                return null;
            }

            var value = serializer.Deserialize<string>(reader);
            switch (value)
            {
                case "ctor":
                    return TypeEnum.Ctor;
                case "method":
                    return TypeEnum.Method;
                case "property":
                    return TypeEnum.Property;
            }

            // Reached for every string other than the three above, including an empty string.
            throw new Exception("Cannot unmarshal type TypeEnum");
        }

        /// <summary>
        /// Null writes JSON null; Ctor, Method and Property write their lowercase strings, the same
        /// ones ReadJson accepts.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            // CanConvert limits this converter to TypeEnum and TypeEnum?, so the box is expected
            // to hold a TypeEnum.
            var value = (TypeEnum)untypedValue;
            switch (value)
            {
                case TypeEnum.Ctor:
                    serializer.Serialize(writer, "ctor");
                    return;
                case TypeEnum.Method:
                    serializer.Serialize(writer, "method");
                    return;
                case TypeEnum.Property:
                    serializer.Serialize(writer, "property");
                    return;
            }

            // Any TypeEnum value outside the three cases reaches this throw, so no output is
            // produced for it.
            throw new Exception("Cannot marshal type TypeEnum");
        }
    }

    /// <summary>
    /// Handles a single pairing only: the JSON string "csharp" and Language.CS, in both directions.
    /// </summary>
    internal class LanguageConverter : JsonConverter
    {
        /// <summary>
        /// No fields besides this one, so the instance can be shared wherever Language values are
        /// converted.
        /// </summary>
        public static readonly LanguageConverter Singleton = new LanguageConverter();

        public override bool CanConvert(Type t)
        {
            // Also accepts Language? so an optional language member can be read as null.
            return t == typeof(Language) || t == typeof(Language?);
        }

        /// <summary>
        /// A JSON null gives null; otherwise the token must be exactly "csharp".
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The string is read and compared in one expression and not kept, so the exception
            // below cannot report what text was found.
            if (serializer.Deserialize<string>(reader) == "csharp")
            {
                return Language.CS;
            }

            // Any other language text, such as "cs" or "CSharp", ends here, since the comparison
            // is exact.
            throw new Exception("Cannot unmarshal type Language");
        }

        /// <summary>
        /// Writes JSON null for null and "csharp" for Language.CS, the inverse of ReadJson.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            var value = (Language)untypedValue;
            // Only CS has a JSON string here; every other Language value falls through to the
            // throw.
            if (value == Language.CS)
            {
                serializer.Serialize(writer, "csharp");
                return;
            }

            // Reached for any Language value other than CS, with nothing written to the output.
            throw new Exception("Cannot marshal type Language");
        }
    }
}
