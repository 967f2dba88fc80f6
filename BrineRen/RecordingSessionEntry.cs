namespace BrineRen
{
    /// <summary>
    /// One reading (one line of the raw .csv)
    /// </summary>
    public class RecordingSessionEntry
    {
        public string strCommand;
        public string strTime;
        public string strDate;
        public string strRawVoltage;
        public string strFlowSensor;
        /// <summary>
        /// From here on the values are decimals, which read 0 until assigned.
        /// </summary>
        public decimal decFlowLevel;
        public decimal decSensorGain;
        public decimal decTWAValue;
        public decimal decFiveMinEC;
        public decimal decECValue;
        public decimal decFalutCode;
    }
}
