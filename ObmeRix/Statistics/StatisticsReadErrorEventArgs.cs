/*
 * Event data carrying one settable message that describes a statistics read error.
 */
using System;

namespace BelraVex.ObmeRix.Statistics
{
    public class StatisticsReadErrorEventArgs : EventArgs
    {
        private String m_ErrorMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { m_ErrorMessage = value; }
        }
    }
}
