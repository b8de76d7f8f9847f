/*
 * Maps a suppress file between its JSON form, with a version, a primary flag and a warnings list,
 * and a two-table DataSet. ReadSuppressJSONFile deserializes the file into a version table and a
 * warnings table holding one row per distinct message key. WriteSuppressJSONFile turns such a
 * DataSet back into this class through the DataSet constructor and writes indented JSON over the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.Suppression
{
    public class JsonSuppressFile
    {
        public const string VersionJsonPropertyName = "version";
        public const string WarningsJsonPropertyName = "warnings";
        public const string IsPrimaryPropertyName = "primary";

        [JsonProperty(VersionJsonPropertyName)]
        public int Version { get; set; }

        [JsonProperty(IsPrimaryPropertyName)]
        public bool IsPrimarySuppressFile { get; set; }

        [JsonProperty(WarningsJsonPropertyName)]
        public List<SuppressMessage> Warnings { get; set; } = new List<SuppressMessage>();

        public JsonSuppressFile()
        {

        }

        /// <summary>
        /// Expects the shape ReadSuppressJSONFile builds: table 0 row 0 holding CurrentVersion and
        /// the primary flag, and table 1 holding the message columns; DBNull values become empty
        /// strings, and an empty ErrorCode then throws ArgumentException.
        /// </summary>
        public JsonSuppressFile(DataSet projectDataSet)
        {
            var generalRow = projectDataSet.Tables[0].Rows[0];
            Version = Convert.ToInt32(generalRow["CurrentVersion"].ToString());
            IsPrimarySuppressFile = EVBENORMessageBase.SuppressFileAdditionalInfoHelper.GetIsPrimarySuppressFileValue(generalRow);
            Warnings = projectDataSet.Tables[1].AsEnumerable()
                .Select(rw => new SuppressMessage
                {
                    CodeCurrent = Convert.ToUInt32(rw["CodeCurrent"]),
                    CodeNext = Convert.ToUInt32(rw["CodeNext"]),
                    CodePrev = Convert.ToUInt32(rw["CodePrev"]),
                    ErrorCode = rw["ErrorCode"].ToString(),
                    FileName = rw["FileName"].ToString(),
                    Message = rw["Message"].ToString()
                })
                .ToList();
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
                get => errorCode;
                set
                {
                    // The check also runs during deserialization, so a warning whose code lacks
                    // the leading 'V' makes reading the file fail.
                    if (value.StartsWith("V"))
                    {
                        errorCode = value;
                    }
                    else
                    {
                        throw new ArgumentException("Suppress file has wrong format");
                    }
                }
            }

            [JsonProperty("FileName")]
            public string FileName { get; set; }

            [JsonProperty("Message")]
            public string Message { get; set; }
        }

        /// <summary>
        /// Returns copy of DataSet with selected Suppress File with JSON format.
        /// </summary>
        /// <param name="suppressProjectPath"></param>
        /// <returns></returns>
        public static DataSet ReadSuppressJSONFile(string suppressProjectPath)
        {
            var projectDataSet = new DataSet();
            var versions = new DataTable(VersionJsonPropertyName);
            var column = new DataColumn("CurrentVersion", typeof(Int32));
            versions.Columns.Add(column);
            var column2 = new DataColumn("IsPrimary", typeof(bool));
            versions.Columns.Add(column2);

            // The whole file is read and deserialized before any table is filled, so a parse error
            // produces no partial DataSet.
            var content = JsonConvert.DeserializeObject<JsonSuppressFile>(File.ReadAllText(suppressProjectPath));
            versions.Rows.Add(content.Version, content.IsPrimarySuppressFile);
            projectDataSet.Tables.Add(versions);

            var dataTable = MessageBaseExtensions.ManufactureProjectTable(WarningsJsonPropertyName, false);
            for (var i = 0; i < content.Warnings.Count; i++)
            {
                // Each warning's key values become a new row; a later warning with the same key is
                // skipped, so the first one wins.
                var primaryKey = MessageBaseExtensions.GetMessagePkValues(content.Warnings[i]);

                if (!dataTable.Rows.Contains(primaryKey))
                {
                    dataTable.Rows.Add(primaryKey);
                }
            }
                
            
            projectDataSet.Tables.Add(dataTable);

            return projectDataSet;
        }

        public static void WriteSuppressJSONFile(string suppressProjectPath, DataSet projectDataSet)
        {
            var text = JsonConvert.SerializeObject(new JsonSuppressFile(projectDataSet), Formatting.Indented);
            // WriteAllText replaces any existing file content.
            File.WriteAllText(suppressProjectPath, text);
        }
    }
}
