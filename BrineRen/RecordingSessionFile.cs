using System.Collections.Generic;

namespace BrineRen
{
    /// <summary>
    /// The recording sessions of a loaded .csv file
    /// </summary>
    public class RecordingSessionFile
    {
        /// <summary>
        /// Created empty, so a file with no sessions gives an empty list.
        /// </summary>
        public List<RecordingSession> lstRecordingSessions = new List<RecordingSession>();
    }
}
