using System.Reflection;

namespace BrineRen
{
    /// <summary>
    /// Paths, file headers and messages shared by the BrineRen screens
    /// </summary>
    public static class BrineRenBusiness
    {
        #region File paths

        /// <summary>
        /// Reports folder under My Documents
        /// </summary>
        public const string PATH_REPORTS = @"\Airtec Reports\";

        #endregion

        #region Table column titles

        /// <summary>
        /// Header line of the raw .csv, in the RAW DATA grid's order
        /// </summary>
        public const string TABLE_RAW_COLUMN_TITLES = "CMD,TIME,DATE,RAW VOLTAGE,FLOW VOLTAGE,FLOW LEVEL,SENSOR GAIN,TWA VALUE,EC 5-min,EC VALUE,FLT CODE";

        /// <summary>
        /// Header line of the calculated .csv: date : time, then the calculation table's columns 0 to 13
        /// </summary>
        public const string TABLE_CALC_COLUMN_TITLES = "DATE : TIME,VOLTAGE,SCALE,-LOG10(SCALE),EC MASS,EC 8-HOUR TWA,EC 5-POINT,EC 10-POINT,EC 15-POINT,EC SHIFT-WEIGHTED,"
            + "TC 8-HOUR TWA,TC 5-POINT,TC 10-POINT,TC 15-POINT,TC SHIFT-WEIGHTED";

        /// <summary>
        /// Line above the calculated .csv's titles: what each column is, with its unit
        /// </summary>
        public const string TABLE_CALC_COLUMN_EXPLAINATIONS = "reading date and time,sensor voltage (V),voltage / first voltage,-log10 of the scale,"
            + "-log10(scale) x 217 (ug),EC mass over 480 min of flow (ug/m3),EC change over 5 points (ug/m3),EC change over 10 points (ug/m3),"
            + "EC change over 15 points (ug/m3),EC mass over the minutes since start (ug/m3),EC 8-hour TWA x mine factor (ug/m3),"
            + "EC 5-point x mine factor (ug/m3),EC 10-point x mine factor (ug/m3),EC 15-point x mine factor (ug/m3),EC shift-weighted x mine factor (ug/m3)";

        #endregion

        #region Messages

        /// <summary>
        /// Shown by readStoredDataAndErase before the dump command is sent. Only a Yes answer sends
        /// it; No reports the command as cancelled.
        /// </summary>
        public const string MSG_STORED_DATA_ERASE = "The stored data will be read from the Airtec and then erased from its memory.\nDo you want to continue?";

        /// <summary>
        /// Prompt of the input box in mineConversionGetSetValue, which asks again while the parsed
        /// value is zero or less and differs from the stored one.
        /// </summary>
        public const string MSG_MINE_CONVERSION_FACTOR = "Enter the mine conversion factor (a decimal value greater than zero):";

        #endregion

        /// <summary>
        /// Version of the BrineRen program
        /// </summary>
        public static string GetAppVersion()
        {
            // Version number of the executing assembly. The main window title shows it after
            // "BrineRen ".
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
