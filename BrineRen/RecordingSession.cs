using System;
using System.Collections.Generic;

namespace BrineRen
{
    /// <summary>
    /// A run of readings taken at one sample rate
    /// </summary>
    public class RecordingSession
    {
        public List<RecordingSessionEntry> lstRecordingSessionEntries = new List<RecordingSessionEntry>();

        public TimeSpan tsSampleRate { get; set; } = TimeSpan.Zero;
        public DateTime dtStartDate { get; set; }
        public DateTime dtEndDate { get; set; }
        /// <summary>
        /// Stored apart from the entry list; nothing here keeps the two counts equal.
        /// </summary>
        public int iPointsCollected { get; set; }
    }
}
