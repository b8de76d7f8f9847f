/*
 * Converts a suppress file between its JSON form, a version number plus a list of warnings, and a
 * DataSet whose first table holds the version and whose second holds the warnings.
 * ReadSuppressJSONFile deserializes the file and builds that two-table DataSet.
 * WriteSuppressJSONFile goes the other way: the DataSet constructor reads the tables by the same
 * positions and column names, and the result is written as indented JSON over the file.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Formatting = Newtonsoft.Json.Formatting;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;

namespace BelraVex.ObmeRix.Suppression
{
    /// <summary>
    /// Json class for saving and reading warnings from *.suppress file.
    /// </summary>
    public class JsonSuppressFile
    {
        /// <summary>
        /// These attributes fix the JSON property names, so renaming the C# properties does not
        /// change the file format.
        /// </summary>
        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("warnings")]
        public List<SuppressMessage> Warnings { get; set; } = new List<SuppressMessage>();

        public JsonSuppressFile() { }

        public JsonSuppressFile(DataSet projectDataSet)
        {
            // The version comes from the first row of the first table, the layout
            // ReadSuppressJSONFile produces, and is converted through its string form.
            Version = System.Convert.ToInt32(projectDataSet.Tables[0].Rows[0]["CurrentVersion"].ToString());

            // Each row of the second table becomes one warning; the three code columns must
            // convert to uint, and an ErrorCode not starting with 'V' throws from its setter.
            Warnings = projectDataSet.Tables[1].AsEnumerable().Select((rw) => new SuppressMessage
            {
                CodeCurrent = System.Convert.ToUInt32(rw["CodeCurrent"]),
                CodeNext = System.Convert.ToUInt32(rw["CodeNext"]),
                CodePrev = System.Convert.ToUInt32(rw["CodePrev"]),
                ErrorCode = rw["ErrorCode"].ToString(),
                FileName = rw["FileName"].ToString(),
                Message = rw["Message"].ToString()
            }).ToList();
        }

        public class SuppressMessage
        {
            [JsonProperty("CodeCurrent")]
            public uint CodeCurrent { get; set; }

            [JsonProperty("CodeNext")]
            public uint CodeNext { get; set; }

            [JsonProperty("CodePrev")]
            public uint CodePrev { get; set; }

            private string errorCode;

            [JsonProperty("ErrorCode")]
            public string ErrorCode
            {
                get
                {
                    return errorCode;
                }
                set
                {
                    // The check also runs while JsonConvert fills the object, so a single code
                    // without the leading 'V' makes the whole read fail.
                    if (value.StartsWith("V"))
                    {
                        errorCode = value;
                    }
                    else
                    {
                        throw new System.ArgumentException("Suppress file has wrong format");
                    }
                }
            }

            [JsonProperty("FileName")]
            public string FileName { get; set; }

            [JsonProperty("Message")]
            public string Message { get; set; }
        }

        public static DataSet ReadSuppressJSONFile(string suppressProjectPath)
        {
            var result = new DataSet();

            var jsonRaw = File.ReadAllText(suppressProjectPath);
            var suppresFileRead = JsonConvert.DeserializeObject<JsonSuppressFile>(jsonRaw);

            var warningsTable = MessageBaseExtensions.ManufactureProjectTable("warnings");
            for (var i = 0; i < suppresFileRead.Warnings.Count; i++)
            {
                // The array is positional, so its order must match the column order of the table
                // made by ManufactureProjectTable.
                var row = new object[]
                {
                        suppresFileRead.Warnings[i].FileName,
                        suppresFileRead.Warnings[i].ErrorCode,
                        suppresFileRead.Warnings[i].Message,
                        suppresFileRead.Warnings[i].CodePrev,
                        suppresFileRead.Warnings[i].CodeCurrent,
                        suppresFileRead.Warnings[i].CodeNext
                };
                // A warning already found by this key lookup is not added again, so duplicates in
                // the file end up as one row.
                if (!warningsTable.Rows.Contains(row))
                    warningsTable.Rows.Add(row);
            }

            // The version gets its own single-row table, added first so Tables[0] and Tables[1]
            // line up with what the DataSet constructor reads.
            var versionTable = new DataTable("version");
            var versionRow = new DataColumn("CurrentVersion", typeof(int));
            versionTable.Columns.Add(versionRow);
            versionTable.Rows.Add(suppresFileRead.Version);

            result.Tables.Add(versionTable);
            result.Tables.Add(warningsTable);

            return result;
        }

        public static void WriteSuppressJSONFile(string suppressProjectPath, DataSet projectDataSet)
        {
            var serOptions = Formatting.Indented;

            var rawOutData = JsonConvert.SerializeObject(new JsonSuppressFile(projectDataSet), serOptions);
            // Replaces the whole file content with the serialized JSON.
            File.WriteAllText(suppressProjectPath, rawOutData);
        }
    }
}
