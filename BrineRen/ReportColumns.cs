/*
 * Holds one RAW DATA grid row as text, with one property for each column of the raw .csv header,
 * in the same order from command to fault byte.
 */
namespace BrineRen
{
    /// <summary>
    /// One row of the RAW DATA grid
    /// </summary>
    public class ReportColumns
    {
        public string dGCommand { get; set; }
        public string dGTime { get; set; }
        public string dGDate { get; set; }
        public string dGRawSensor { get; set; }
        public string dGFlowSensor { get; set; }
        public string dGFlowLevel { get; set; }
        public string dGSensorGain { get; set; }
        public string dGTwaValue { get; set; }
        public string dGFiveMinEc { get; set; }
        public string dGEcValue { get; set; }
        public string dGFaultByte { get; set; }
    }
}
