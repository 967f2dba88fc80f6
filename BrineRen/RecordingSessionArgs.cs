using System;

namespace BrineRen
{
    /// <summary>
    /// The session chosen in the multiple sessions window
    /// </summary>
    public class RecordingSessionArgs : EventArgs
    {
        /// <summary>
        /// Grid row index; -1 when Save was clicked with no row selected.
        /// </summary>
        public int iSelectedIndex { get; set; }
    }
}
