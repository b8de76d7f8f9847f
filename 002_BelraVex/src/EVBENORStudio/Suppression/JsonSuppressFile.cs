/*
 * Converts suppress files between their JSON form and a DataSet of two tables. The 'version' table
 * holds one CurrentVersion row, and the 'warnings' table holds one row per suppressed message.
 * ReadSuppressJSONFile builds that DataSet from a file. WriteSuppressJSONFile turns such a DataSet
 * back into an instance and writes it out as indented JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;

namespace BelraVex.ObmeRix.Suppression
{
  public class JsonSuppressFile
  {
    [JsonProperty("version")]
    public int Version { get; set; }
    [JsonProperty("warnings")]
    public List<SuppressMessage> Warnings { get; set; } = new List<SuppressMessage>();
    public class SuppressMessage
    {
      private string errorCode;
      [JsonProperty("CodeCurrent")]
      public UInt32 CodeCurrent { get; set; }
      [JsonProperty("CodeNext")]
      public UInt32 CodeNext { get; set; }
      [JsonProperty("CodePrev")]
      public UInt32 CodePrev { get; set; }
      [JsonProperty("ErrorCode")]
      public string ErrorCode
      {
        get { return errorCode; }
        // A code that does not start with 'V' throws, so both reading a file and building from a
        // DataSet fail on it.
        set
        {
          if (value.StartsWith("V"))
            errorCode = value;
          else
            throw new ArgumentException("Suppress file has wrong format");
        }
      }
      [JsonProperty("FileName")]
      public string FileName { get; set; }
      [JsonProperty("Message")]
      public string Message { get; set; }
    }

    public JsonSuppressFile()
    {
    }

    /// <summary>
    /// Expects the table order that ReadSuppressJSONFile produces, with version first and warnings
    /// second; only the first version row is read.
    /// </summary>
    public JsonSuppressFile(DataSet projectDataSet)
    {
      Version = Convert.ToInt32(projectDataSet.Tables[0].Rows[0]["CurrentVersion"].ToString());
      Warnings = projectDataSet.Tables[1].AsEnumerable().Select((DataRow rw) => new SuppressMessage
      {
        CodeCurrent = Convert.ToUInt32(rw["CodeCurrent"]),
        CodeNext = Convert.ToUInt32(rw["CodeNext"]),
        CodePrev = Convert.ToUInt32(rw["CodePrev"]),
        ErrorCode = rw["ErrorCode"].ToString(),
        FileName = rw["FileName"].ToString(),
        Message = rw["Message"].ToString()
      }).ToList();
    }

    public static DataSet ReadSuppressJSONFile(string suppressProjectPath)
    {
      DataSet dataSet = new DataSet();
      JsonSuppressFile jsonSuppressFile = JsonConvert.DeserializeObject<JsonSuppressFile>(File.ReadAllText(suppressProjectPath));
      DataTable dataTable = MessageBaseExtensions.ManufactureProjectTable("warnings", false, null);
      for (int i = 0; i < jsonSuppressFile.Warnings.Count; i++)
      {
        // Values are placed by position, so this order has to match the column order of the table
        // made above.
        object[] array = new object[]
        {
          jsonSuppressFile.Warnings[i].FileName,
          jsonSuppressFile.Warnings[i].ErrorCode,
          jsonSuppressFile.Warnings[i].Message,
          jsonSuppressFile.Warnings[i].CodePrev,
          jsonSuppressFile.Warnings[i].CodeCurrent,
          jsonSuppressFile.Warnings[i].CodeNext
        };
        // Contains looks the values up by the table's primary key, so a warning repeated in the
        // file is added only once.
        if (!dataTable.Rows.Contains(array))
        {
          dataTable.Rows.Add(array);
        }
      }
      DataTable dataTable2 = new DataTable("version");
      DataColumn column = new DataColumn("CurrentVersion", typeof(int));
      dataTable2.Columns.Add(column);
      dataTable2.Rows.Add(new object[]
      {
        jsonSuppressFile.Version
      });
      // Adding version before warnings gives the table indexes that the DataSet constructor reads.
      dataSet.Tables.Add(dataTable2);
      dataSet.Tables.Add(dataTable);
      return dataSet;
    }

    public static void WriteSuppressJSONFile(string suppressProjectPath, DataSet projectDataSet)
    {
      JsonSuppressFile obj = new JsonSuppressFile(projectDataSet);
      string contents = JsonConvert.SerializeObject(obj, Formatting.Indented);
      // Replaces any existing file at that path.
      File.WriteAllText(suppressProjectPath, contents);
    }
  }
}
