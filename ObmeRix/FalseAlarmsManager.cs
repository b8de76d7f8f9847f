using System;
using System.Text.RegularExpressions;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.ObmeRix
{
    /// <summary>
    /// Writes and removes the false-alarm mark ("//-" plus the diagnostic code, e.g. "//-V501") at
    /// the end of a source line, as the report window's mark/unmark commands ask.
    /// </summary>
    public static class FalseAlarmsManager
    {
        /// <summary>
        /// Returns the line with the mark of ei's code added (enableMark) or removed. Only the text
        /// after the last double quote is searched, so a mark spelled in a string literal is not
        /// taken for one. useHashFlag asks for the mark with the line's hash appended; no file of
        /// the project gives the text of that form, so the plain mark is written either way.
        /// </summary>
        public static string ProcessLineForFalseAlarmMark(string line, ErrorInfo ei, bool enableMark, bool useHashFlag)
        {
            string falseAlarmMarkStr = "//-" + ei.ErrorCode;

            int pos = line.LastIndexOf('"');
            string s1 = String.Empty, s2;
            if (pos == -1)
            {
                s2 = line;
            }
            else
            {
                s1 = line.Substring(0, pos);
                s2 = line.Substring(pos);
            }

            if (enableMark)
            {
                // Marking is idempotent: a line that already carries this mark is returned unchanged.
                if (s2.Contains(falseAlarmMarkStr))
                    return line;

                string falseAlarmComment = SettingsManager.Instance.Settings.InsertFalseAlarmComment
                    ? " " + ei.Message
                    : String.Empty;
                return line + " " + falseAlarmMarkStr + falseAlarmComment;
            }

            int indexOfFA = s2.IndexOf(falseAlarmMarkStr, StringComparison.Ordinal);
            if (indexOfFA == -1)
                return line;

            // Only the text up to the next mark is cut, so the other marks stay: in
            // "foo(); //-V501 //-V547", removing V501 gives "foo(); //-V547".
            int indexOfRestFA = -1;
            Match m = new Regex(@"//-V\d{3,4}(\s|$)").Match(s2, indexOfFA + falseAlarmMarkStr.Length);
            if (m.Success)
                indexOfRestFA = m.Index;

            string partToRemove = indexOfRestFA > 0 ? s2.Substring(indexOfFA, indexOfRestFA - indexOfFA) : s2.Substring(indexOfFA);
            string wordToReplace = indexOfRestFA > 0 ? " " : string.Empty;

            // The separator before the mark goes with it: a space, else a tab, else none.
            foreach (var before in new[] { " ", "\t", "" })
            {
                if (s2.Contains(before + falseAlarmMarkStr))
                {
                    s2 = s2.Replace(before + partToRemove, wordToReplace);
                    break;
                }
            }
            return s1 + s2;
        }
    }
}
