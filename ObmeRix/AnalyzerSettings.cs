/*
 * Declares analyzer setting enums whose Description attributes supply the text shown for each
 * option: timeouts for a full or incremental analysis, how a modified log is saved, and which
 * incremental result levels to show. It also declares the analysis stages and a parameterless
 * Action delegate.
 */
using System;
using System.Runtime.Versioning;
using System.Security.Policy;
using BelraVex.ObmeRix.CommonTypes;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace BelraVex.ObmeRix
{
    #region delegates

    /// <summary>
    /// Inside BelraVex.ObmeRix, this Action takes precedence over System.Action even when System is
    /// imported.
    /// </summary>
    public delegate void Action();

    #endregion

    // Cpp and Csharp: the language of the analysis stage, as the progress dialog labels it.
    public enum AnalysisStage { Intermodular, Analysis, Cpp, Csharp, Licensing }

    /// <summary>
    /// Values are seconds, so After_30_minutes is 30 * 60 = 1800; No_timeout is a fixed large
    /// number rather than zero.
    /// </summary>
    public enum AnalysisTimeout
    {
        [Description("10 min")]
        After_10_minutes = 10 * 60,
        [Description("30 min")]
        After_30_minutes = 30 * 60,
        [Description("60 min")]
        After_60_minutes = 60 * 60,
        [Description("No timeout")]
        No_timeout = 999999
    };

    /// <summary>
    /// Also in seconds, on a shorter scale: After_2_minutes is 60 * 2 = 120.
    /// </summary>
    public enum IncrementalAnalysisTimeout
    {
        [Description("1 min")]
        After_1_minute = 60,
        [Description("2 min")]
        After_2_minutes = 60 * 2,
        [Description("5 min")]
        After_5_minutes = 60 * 5,
        [Description("10 min")]
        After_10_minutes = 60 * 10,
        [Description("No timeout")]
        No_timeout = 999999
    };

    public enum SaveModifiedLogStates
    {
        [Description("Always ask")]
        Ask_Always = 0,
        [Description("Save changes")]
        Yes = 1,
        [Description("Don't save changes")]
        No = 2,
    };

    /// <summary>
    /// Only the first member has an explicit value, so the others are implicitly 1, 2 and 3.
    /// </summary>
    public enum IncrementalDepthLevels
    {
        [Description("Preserve Current Levels")]
        Preserve_Current_Levels = 0,
        [Description("Show ")]
        Show_Level1_Only,
        [Description("Show ")]
        Show_Level1_and_Level2,
        [Description("Show All Levels")]
        Show_All_Levels
    };
}
