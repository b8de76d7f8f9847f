/*
 * Declares the error list control's delegate types, fixes the grid's column positions as constants
 * 0 through 10, and defines event data that carries a log path.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix.UI.DynamicErrorList
{
  public partial class DynamicErrorListControl : UserControl
  {
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    /// <summary>
    /// Private signature for handing an error list and a fill mode to an update method inside the
    /// control.
    /// </summary>
    private delegate void UpdateEVBENORErrorList_Delegate(
      List<ErrorInfo> items,
      FillMode mode);
  }

  /// <summary>
  /// Each column position is kept here as a constant, so changing the column layout means changing
  /// these values.
  /// </summary>
  internal class GridColumnIndexes
  {
    public const int Level = 0;

    public const int FavIcon = 1;

    public const int Order = 2;

    public const int ErrorCode = 3;

    public const int CWE = 4;

    public const int SAST = 5;

    public const int Message = 6;

    public const int Project = 7;

    public const int ShortFile = 8;

    public const int Line = 9;

    public const int FalseAlarm = 10;
  }

  public class LogEventArgs : EventArgs
  {
    /// <summary>
    /// Set once by the constructor and never changed; a null path is stored and returned as given.
    /// </summary>
    private readonly string _logPath;

    public LogEventArgs(string logPath)
    {
      _logPath = logPath;
    }

    public string LogPath
    {
      get
      {
        return _logPath;
      }
    }

  }
}
