/*
 * Defines the JSON shape of a user annotations file, together with the converter between attribute
 * strings and the AnnotationAttribute enum. AnnotationsRoot is the top object and holds an array
 * of Annotation entries. Each entry can have Parametrs and Returns parts, and each part has its
 * own attribute array. Converter.Settings lists the converters that decode those strings. Reading
 * and writing go through two switch statements that must stay in step with each other.
 */
using Newtonsoft.Json;
using System;

namespace BelraVex.ObmeRix.Analyzer.Core.Annotations
{
	/// <summary>
	/// Top-level object; the JsonProperty attributes fix the key names, so the C# property names
	/// can change without altering the file format.
	/// </summary>
	public class AnnotationsRoot
	{

		public AnnotationsRoot()
        {
        }

        /// <summary>
        /// Holds the annotations in file order; if the key is missing, the array stays null.
        /// </summary>
        [JsonProperty("annotations")]
        public Annotation[] Annotations { get; set; }

        [JsonProperty("language")]
        public Language Language { get; set; }

        /// <summary>
        /// Read as a 64-bit integer; nothing in this file checks its value.
        /// </summary>
        [JsonProperty("version")]
        public long Version { get; set; }
    }

    /// <summary>
    /// One annotated member. Only type_name and namespace_name lack NullValueHandling.Ignore, so
    /// they are written as null when unset, while the other properties are left out of the output
    /// when null.
    /// </summary>
    public class Annotation
	{
        public Annotation()
        {

        }

		/// <summary>
		/// Left out of the output when null; an absent key leaves the array null rather than empty.
		/// </summary>
		[JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
		public AnnotationAttribute[] Attributes { get; set; }

		[JsonProperty("type_name")]
		public string TypeName { get; set; }

		[JsonProperty("method_name", NullValueHandling = NullValueHandling.Ignore)]
		public string MethodName { get; set; }

		[JsonProperty("namespace_name")]
		public string NamespaceName { get; set; }

		[JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
		public Parametrs[] Params { get; set; }

		[JsonProperty("returns", NullValueHandling = NullValueHandling.Ignore)]
		public Returns Returns { get; set; }

		/// <summary>
		/// Nullable, so an entry without a "type" key deserializes with Type left null instead of
		/// taking the first enum value.
		/// </summary>
		[JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
		public TypeEnum? Type { get; set; }

		[JsonProperty("property_name", NullValueHandling = NullValueHandling.Ignore)]
		public string PropertyName { get; set; }
	}

	/// <summary>
	/// Describes one parameter; the JSON key type_name fills ClassName.
	/// </summary>
	public class Parametrs
	{
		public Parametrs()
        {

        }
        
		[JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
		public ParamAttribute[] Attributes { get; set; }

		[JsonProperty("type_name", NullValueHandling = NullValueHandling.Ignore)]
		public string ClassName { get; set; }

		[JsonProperty("namespace_name", NullValueHandling = NullValueHandling.Ignore)]
		public string NamespaceName { get; set; }
	}

	/// <summary>
	/// Same layout as Parametrs but for the return value, and it uses its own attribute enum.
	/// </summary>
	public class Returns
	{
        public Returns()
        {

        }

		[JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
		public ReturnsAttribute[] Attributes { get; set; }

		[JsonProperty("type_name", NullValueHandling = NullValueHandling.Ignore)]
		public string ClassName { get; set; }

		[JsonProperty("namespace_name", NullValueHandling = NullValueHandling.Ignore)]
		public string NamespaceName { get; set; }
	}

	/// <summary>
	/// Shared serializer settings that list the five converters. MetadataPropertyHandling.Ignore
	/// makes Json.NET treat keys such as $type or $id as ordinary properties instead of metadata.
	/// </summary>
	internal static class Converter
	{
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			Converters = {
				AnnotationAttributeConverter.Singleton,
				ParamAttributeConverter.Singleton,
				ReturnsAttributeConverter.Singleton,
				TypeEnumConverter.Singleton,
				LanguageConverter.Singleton,
			},
		};
	}

	/// <summary>
	/// Maps each AnnotationAttribute member to the snake_case string used in annotation files, and
	/// back again.
	/// </summary>
	internal class AnnotationAttributeConverter : JsonConverter
	{
		/// <summary>
		/// Claims both the enum and its nullable form, so arrays of either element type go through
		/// this converter.
		/// </summary>
		public override bool CanConvert(Type t) => t == typeof(AnnotationAttribute) || t == typeof(AnnotationAttribute?);

		public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
		{
			// A JSON null gives a null result rather than an exception.
			if (reader.TokenType == JsonToken.Null) return null;
			var value = serializer.Deserialize<string>(reader);
			// Matching is exact and case-sensitive: "Return_Taint" falls through to the default
			// branch and throws.
			switch (value)
			{
				case "caller_is_xml_parser":
					return AnnotationAttribute.CallerIsXmlParser;
				case "command_injection_target":
					return AnnotationAttribute.CommandInjectionTarget;
				case "configuration_attack_target":
					return AnnotationAttribute.ConfigurationAttackTarget;
				case "create_taint_object":
					return AnnotationAttribute.CreateTaintObject;
				case "insecure_deserialization_target":
					return AnnotationAttribute.InsecureDeserializationTarget;
				case "ldapi_injection_target":
					return AnnotationAttribute.LdapiInjectionTarget;
				case "log_injection_target":
					return AnnotationAttribute.LogInjectionTarget;
				case "nosql_injection_target":
					return AnnotationAttribute.NosqlInjectionTarget;
				case "not_apply_to_child_class":
					return AnnotationAttribute.NotApplyToChildClass;
				case "open_redirect_target":
					return AnnotationAttribute.OpenRedirectTarget;
				case "path_traversal_target":
					return AnnotationAttribute.PathTraversalTarget;
				case "redos_target":
					return AnnotationAttribute.RedosTarget;
				case "return_taint":
					return AnnotationAttribute.ReturnTaint;
				case "sql_injection_target":
					return AnnotationAttribute.SqlInjectionTarget;
				case "ssrf_target":
					return AnnotationAttribute.SsrfTarget;
				case "transfer_annotation_to_caller":
					return AnnotationAttribute.TransferAnnotationToCaller;
				case "transfer_annotation_to_return_value":
					return AnnotationAttribute.TransferAnnotationToReturnValue;
				case "xpath_injection_target":
					return AnnotationAttribute.XpathInjectionTarget;
				case "xss_injection_target":
					return AnnotationAttribute.XssInjectionTarget;
				case "zipslip_target":
					return AnnotationAttribute.ZipslipTarget;
				// From here on the strings do not mirror the member names: dispose_equivalent maps
				// to Disposing, returns_new_value to IsReturnsNewValue, modified_in_another_thread
				// to IsCrossThreadDependent and sensitive_data to ReturnsPossibleSensitiveData.
				case "dispose_equivalent":
					return AnnotationAttribute.Disposing;
				case "use_return":
					return AnnotationAttribute.UseReturn;
				case "returns_new_value":
					return AnnotationAttribute.IsReturnsNewValue;
				case "external_modification":
					return AnnotationAttribute.IsExternalModification;
				case "empty_collection_exception":
					return AnnotationAttribute.EmptyCollectionException;
				case "modified_in_another_thread":
					return AnnotationAttribute.IsCrossThreadDependent;
				case "sensitive_data":
					return AnnotationAttribute.ReturnsPossibleSensitiveData;
                case "file_path":
                    return AnnotationAttribute.FilePath;
                // Any string not listed stops deserialization of the whole file with this
                // exception, so a new attribute needs a case here and a case in WriteJson.
                default: throw new Exception("Cannot unmarshal type AnnotationAttribute");
			}
		}

		public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
		{
			// Writes a JSON null for a null value, so nullable attributes round-trip.
			if (untypedValue == null)
			{
				serializer.Serialize(writer, null);
				return;
			}
			// The unboxing cast throws if the object is not an AnnotationAttribute; CanConvert
			// admits only that type and its nullable form.
			var value = (AnnotationAttribute)untypedValue;
			// Each case writes the same string that ReadJson accepts for that member, so reading
			// the output back yields the same value.
			switch (value)
			{
				case AnnotationAttribute.CallerIsXmlParser:
					serializer.Serialize(writer, "caller_is_xml_parser");
					return;
				case AnnotationAttribute.CommandInjectionTarget:
					serializer.Serialize(writer, "command_injection_target");
					return;
				case AnnotationAttribute.ConfigurationAttackTarget:
					serializer.Serialize(writer, "configuration_attack_target");
					return;
				case AnnotationAttribute.CreateTaintObject:
					serializer.Serialize(writer, "create_taint_object");
					return;
				case AnnotationAttribute.InsecureDeserializationTarget:
					serializer.Serialize(writer, "insecure_deserialization_target");
					return;
				case AnnotationAttribute.LdapiInjectionTarget:
					serializer.Serialize(writer, "ldapi_injection_target");
					return;
				case AnnotationAttribute.LogInjectionTarget:
					serializer.Serialize(writer, "log_injection_target");
					return;
				case AnnotationAttribute.NosqlInjectionTarget:
					serializer.Serialize(writer, "nosql_injection_target");
					return;
				case AnnotationAttribute.NotApplyToChildClass:
					serializer.Serialize(writer, "not_apply_to_child_class");
					return;
				case AnnotationAttribute.OpenRedirectTarget:
					serializer.Serialize(writer, "open_redirect_target");
					return;
				case AnnotationAttribute.PathTraversalTarget:
					serializer.Serialize(writer, "path_traversal_target");
					return;
				case AnnotationAttribute.RedosTarget:
					serializer.Serialize(writer, "redos_target");
					return;
				case AnnotationAttribute.ReturnTaint:
					serializer.Serialize(writer, "return_taint");
					return;
				case AnnotationAttribute.SqlInjectionTarget:
					serializer.Serialize(writer, "sql_injection_target");
					return;
				case AnnotationAttribute.SsrfTarget:
					serializer.Serialize(writer, "ssrf_target");
					return;
				case AnnotationAttribute.TransferAnnotationToCaller:
					serializer.Serialize(writer, "transfer_annotation_to_caller");
					return;
				case AnnotationAttribute.TransferAnnotationToReturnValue:
					serializer.Serialize(writer, "transfer_annotation_to_return_value");
					return;
				case AnnotationAttribute.XpathInjectionTarget:
					serializer.Serialize(writer, "xpath_injection_target");
					return;
				case AnnotationAttribute.XssInjectionTarget:
					serializer.Serialize(writer, "xss_injection_target");
					return;
				case AnnotationAttribute.ZipslipTarget:
					serializer.Serialize(writer, "zipslip_target");
					return;
				case AnnotationAttribute.Disposing:
					serializer.Serialize(writer, "dispose_equivalent");
					return;
				case AnnotationAttribute.UseReturn:
					serializer.Serialize(writer, "use_return");
					return;
				case AnnotationAttribute.IsReturnsNewValue:
					serializer.Serialize(writer, "returns_new_value");
					return;
				case AnnotationAttribute.IsExternalModification:
					serializer.Serialize(writer, "external_modification");
					return;
				case AnnotationAttribute.EmptyCollectionException:
					serializer.Serialize(writer, "empty_collection_exception");
					return;
				case AnnotationAttribute.IsCrossThreadDependent:
					serializer.Serialize(writer, "modified_in_another_thread");
					return;
				case AnnotationAttribute.ReturnsPossibleSensitiveData:
					serializer.Serialize(writer, "sensitive_data");
					return;
                case AnnotationAttribute.FilePath:
                    serializer.Serialize(writer, "file_path");
                    return;
                default:
					// Reached for enum members that have no case here, including numeric values
					// outside the named members.
					throw new Exception("Cannot marshal type AnnotationAttribute");
			}
		}

		/// <summary>
		/// One shared instance; the converter keeps no state between calls.
		/// </summary>
		public static readonly AnnotationAttributeConverter Singleton = new AnnotationAttributeConverter();
	}
}
