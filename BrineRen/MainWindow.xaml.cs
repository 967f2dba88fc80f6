/*
 * Drives a WPF window that talks to an external device over a serial port, shows its logged
 * readings in a grid, exports them to CSV, and turns loaded CSV files into a table of derived
 * averages that can be charted and printed. Connecting opens the port at 57600 8N1 and sends
 * $status; dataOutToGrid only marks the device as connected once a reply containing 'build'
 * arrives. Read commands then switch port_DataReceived into bulk mode, and a 5-second timer
 * exports once the grid stops growing. Loading a file splits it into sessions wherever the sample
 * interval changes, fills lstGridCloneCleaned from the chosen session and builds calculationTable,
 * whose columns the chart checkboxes plot by index. Work from the serial and timer threads reaches
 * the UI through statusBarUpdate and the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;
using System.IO;
using System.IO.Ports;
using System.Timers;
using Valvobex.Utilites;
using Microsoft.VisualBasic;
using System.Diagnostics;
using Microsoft.Win32;
using System.Globalization;
using DevExpress.Xpf.Charts;
using BrineRen.Modal_Windows;

namespace BrineRen
{
    public partial class MainWindow : Window
    {
        #region Class members

        /// <summary>
        /// Prints up to eight decimal places and drops trailing zeros, so 0.50000000 prints as 0.5.
        /// Used for table columns 1 to 13 and for the high-precision columns of the calculated
        /// export.
        /// </summary>
        const string strFormatEightDigitsAfterDecimal = "{0:0.########}";
        /// <summary>
        /// Prints up to two decimals, also trimming zeros, so 12.3456 prints as 12.35 and 4.0
        /// prints as 4. Used for the coarser columns of the calculated export.
        /// </summary>
        const string strFormatTwoDigitsAfterDecimal = "{0:0.##}";
        /// <summary>
        /// Exact pattern for parsing a reading's date field (MM/dd/yyyy), a space, and its time
        /// field (HH:mm). The calculation and session-loading code throws InvalidDateException for
        /// rows stored in any other shape.
        /// </summary>
        const string strFormatDateTime = "MM/dd/yyyy HH:mm";
        /// <summary>
        /// A fixed en-US culture for those exact parses, so '/' and ':' are read the same way
        /// whatever the machine's regional settings are.
        /// </summary>
        static CultureInfo culture = new CultureInfo("en-US");

        /// <summary>
        /// Folder that receives every exported and calculated CSV. It is the user's Personal folder
        /// plus the report subpath from the business class, set once in the constructor. File names
        /// are appended to it directly, with no separator added.
        /// </summary>
        private static string appPath;

        /// <summary>
        /// Counter raised when a chart checkbox adds a line and lowered when one is cleared.
        /// </summary>
        private int chartIDIndex = -1;

        /// <summary>
        /// Records whether the current collection timer was started for charting (true) or for a
        /// plain export (false).
        /// </summary>
        private bool chartingFlag;

        /// <summary>
        /// Position in chartingAirTec.Diagram.Series of each TC line, captured when its checkbox
        /// adds it so that unchecking can find it again. This works because unchecked lines are
        /// emptied rather than removed.
        /// </summary>
        private int idxTCShiftMain;
        private int idxTCShiftFivePoint;
        private int idxTCTWA;
        private int idxTCShiftTenPoint;
        private int idxTCShiftFifteenPoint;

        /// <summary>
        /// The same positions for the EC lines.
        /// </summary>
        private int idxECShiftMain;
        private int idxECTWA;
        private int idxECShiftFivePoint;
        private int idxECShiftTenPoint;
        private int idxECShiftFifteenPoint;

        /// <summary>
        /// True from the start of a timed collection until dataOutToFile has written the file or a
        /// calculation table is built. While it is set, $fault messages stay off the status bar and
        /// the 'points saved' message is held back.
        /// </summary>
        private bool blnReportIsRunning;

        /// <summary>
        /// Scratch point, diagram and line references reused by the charting helpers; each call
        /// overwrites them.
        /// </summary>
        private SeriesPoint theSeries;
        private XYDiagram2D xyds;
        private LineSeries2D lineStack;

        /// <summary>
        /// Each unique reading accepted by gridPopulate, stored as 11 fields joined by '|':
        /// command, HH:mm time, MM/dd/yyyy date, then the sensor values and the fault code.
        /// dataOutToFile writes this list out as the raw CSV.
        /// </summary>
        private List<String> lstGridClone = new List<String>();

        /// <summary>
        /// The serial connection, replaced on each connect. Its DataReceived event feeds
        /// port_DataReceived.
        /// </summary>
        private SerialPort spRecieve;
        /// <summary>
        /// Split buffers reused by dataOutToGrid: the lines of one read, and the fields of one
        /// line. Both are reset at the top of each call.
        /// </summary>
        private string[] tokenizeData;
        private string[] tkIsClean;

        /// <summary>
        /// isConnected only means the port was opened. isDeviceConnected, further down, is set once
        /// the device answers the status request. isGetAllData selects bulk reads in
        /// port_DataReceived and lets $data rows into the grid in dataOutToGrid.
        /// </summary>
        private Image imgConnectDisconnect;
        private bool isConnected;
        private bool isGetAllData;

        /// <summary>
        /// The collection timer, and the grid row count seen at its previous tick. The export runs
        /// when a tick finds the same count as the one before.
        /// </summary>
        private Timer aTimer;
        private int gridRowCount;

        private DateTime calcTableTimeStamp = DateTime.Now.ToLocalTime();
        private string strTableResult = string.Empty;
        /// <summary>
        /// Name of the last loaded file as the open dialog reports it. CreateSessionFiles strips
        /// '.csv' from it to name the session folder, and it is shown on the info line after
        /// calculations.
        /// </summary>
        private string strSafeFilename = string.Empty;
        /// <summary>
        /// Sessions parsed from the last loaded file. The list is cleared at each load and again
        /// once CreateSessionFiles has written the sessions out.
        /// </summary>
        private RecordingSessionFile objRecordingSessionFile = new RecordingSessionFile();

        /// <summary>
        /// Rows chosen for calculation, in the same 11-field '|' format as lstGridClone. Both
        /// calculation methods read from it, and calculationTable is sized by its count.
        /// </summary>
        private List<String> lstGridCloneCleaned;
        /// <summary>
        /// Fields of the row currently being exported or calculated, shared by dataOutToFile and
        /// both calculation loops.
        /// </summary>
        private string[] tkClonedData;

        /// <summary>
        /// Set when the device's reply to $status contains 'build'. gridPopulate ignores rows until
        /// it is set, and EraseMemory refuses to run without it.
        /// </summary>
        private bool isDeviceConnected;
        /// <summary>
        /// Derived table with one row per kept reading and 15 columns: 0 voltage, 1 scale, 2
        /// negative log of scale, 3 ecMass, 4 EC TWA, 5–7 EC 5/10/15-point, 8 EC shift weighted,
        /// 9–13 the TC versions of 4–8, and 14 a 'date : time' label. Rows with a non-positive raw
        /// value are skipped, so trailing rows may stay null; readers stop at the first null label.
        /// </summary>
        private string[,] calculationTable;
        /// <summary>
        /// Multiplier that turns each EC column into its TC column. It is loaded from
        /// conversion_value.txt at start and changed through mnuSetConversion.
        /// </summary>
        private decimal mine_conversion_factor;

        /// <summary>
        /// Table returned by the last EnableOptionsAndDoCalculations call that assigned it. It
        /// holds the same reference as calculationTable when a table was built.
        /// </summary>
        private string[,] array_calculated_data;
        /// <summary>
        /// Session picker. It is only created when a loaded file splits into more than one session
        /// of at least five entries.
        /// </summary>
        private MultipleSessionPopUpWindow objPopUpWindow;
        /// <summary>
        /// Set to 5 when the chosen session's interval is exactly five minutes, otherwise to 1; 5
        /// selects createCalculationsTableFor5Minute. It stays 0 until a session file is loaded,
        /// and 0 takes the 1-minute path.
        /// </summary>
        private int iSampleRate;
        /// <summary>
        /// Flow rate dialog, recreated before each calculation table is built.
        /// </summary>
        private FlowRateWindow objFlowRateWindow;

        #region String constants for log file
        /// <summary>
        /// strBuffer holds the unfinished last line of a serial read until the next read completes
        /// it; dataOutToGrid both fills and clears it.
        /// </summary>
        string strCombineData = string.Empty;
        string strBuffer = string.Empty;
        #endregion 

        #region File paths and flow rate constants

        /// <summary>
        /// Flow rate used as a divisor in every averaged column. It is 0.85 until the flow rate
        /// dialog accepts another value, and it persists between calculations.
        /// </summary>
        private double flow_rate = 0.85;
        /// <summary>
        /// Text shown by the About window, read from the application's base directory.
        /// </summary>
        string helpFilename = AppDomain.CurrentDomain.BaseDirectory + "AboutAirtec.txt";
        /// <summary>
        /// Log of readings that could not be parsed, kept in the Common Documents folder.
        /// LogIncompleteData rotates it by age and size.
        /// </summary>
        string logFileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Airtec_DataLog.txt";
        
        #endregion

        #endregion Class members

        #region MainWindow CONSTRUCTOR

        /// <summary>
        /// Builds the window, then resolves the reports folder, reads the saved conversion factor
        /// and fills the port list. InitializeComponent must run first because the later calls
        /// write to the status labels and the port combo box.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Personal is the user's Documents folder; the subpath constant is appended to it as
            // is.
            appPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + BrineRenBusiness.PATH_REPORTS;
            // Reads the factor without prompting. A missing or empty file yields 0. Text that is
            // not a decimal makes Convert.ToDecimal throw a FormatException out of the
            // constructor.
            mine_conversion_factor = mineConversionGetSetValue(false);
            populatePortList();
            frmMainClosing.Title = "BrineRen "+ BrineRenBusiness.GetAppVersion();
        }

        #endregion MainWindow CONSTRUCTOR

        #region User defined methods

        #region InitializeMultipleSessionPopUpWindow
        /// <summary>
        /// Creates the session picker and wires its buttons. Cancel closes it and drops the
        /// reference. Save needs a selected row; it then builds the calculation input from that
        /// session, writes every session to its own CSV, and computes the table. Any failure in
        /// those steps shows an error box and leaves the picker open.
        /// </summary>
        private void InitializeMultipleSessionPopUpWindow()
        {
            objPopUpWindow = new MultipleSessionPopUpWindow();
            objPopUpWindow.Cancel_Clicked += new EventHandler(delegate(object s, EventArgs e)
            {
                objPopUpWindow.Close();
                objPopUpWindow = null;
            });
            objPopUpWindow.Save_Clicked += new EventHandler<RecordingSessionArgs>(delegate(object s, RecordingSessionArgs selectedObject)
            {
                if (selectedObject.iSelectedIndex == -1)
                {
                    MessageBox.Show("Please select a session to continue.", "Error:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    try
                    {
                        // Must run before CreateSessionFiles, because that method clears
                        // lstRecordingSessions after writing and would leave nothing to index.
                        ConstructDataForCalculations(objRecordingSessionFile, selectedObject);
                        CreateSessionFiles();
                        // The result is stored in the field, but the chart handlers read
                        // calculationTable, which the calculation methods fill directly.
                        array_calculated_data = EnableOptionsAndDoCalculations(array_calculated_data);
                        objPopUpWindow.Close();
                        objPopUpWindow = null;
                    }
                    catch (Exception ee)
                    {
                        MessageBox.Show("Error occured - " + ee.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            });
        }
        #endregion

        /// <summary>
        /// Writes each parsed session of the loaded file to its own CSV, in a folder named after
        /// the file. Example: 'site.csv' with two sessions gives folder appPath + 'site' holding
        /// site_RS1.csv and site_RS2.csv, each starting with the raw column titles. Only a
        /// lowercase '.csv' is stripped from the name.
        /// </summary>
        private void CreateSessionFiles()
        {
            strSafeFilename = strSafeFilename.Replace(".csv", string.Empty);

            // The folder is created on demand. An existing folder is reused, and same-named files
            // in it are overwritten.
            if (!Directory.Exists(appPath + strSafeFilename))
            {
                try
                {
                    Directory.CreateDirectory(appPath + strSafeFilename);
                }
                catch
                {
                    throw;
                }
            }

            try
            {
                for (int i = 0; i < objRecordingSessionFile.lstRecordingSessions.Count; i++)
                {
                    // i is zero-based, so the session files are numbered from 1. The false flag
                    // makes each file replace any earlier one rather than append to it.
                    using (StreamWriter myStreamWriter = new StreamWriter(string.Format(@"{0}{1}_RS{2}.csv", appPath + strSafeFilename + "\\", strSafeFilename, i + 1), false))
                    {
                        myStreamWriter.WriteLine(BrineRenBusiness.TABLE_RAW_COLUMN_TITLES);
                        foreach (RecordingSessionEntry objEntries in objRecordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries)
                        {
                            // Fields are written in the same order as the raw export; the decimal
                            // fields use their default string form.
                            myStreamWriter.WriteLine(objEntries.strCommand + "," + objEntries.strTime + "," + objEntries.strDate + "," + objEntries.strRawVoltage + "," + objEntries.strFlowSensor + "," + objEntries.decFlowLevel + "," + objEntries.decSensorGain + "," + objEntries.decTWAValue + "," + objEntries.decFiveMinEC + "," + objEntries.decECValue + "," + objEntries.decFalutCode);
                        }
                    }
                }
                // The sessions are discarded once written, so code that runs after this must not
                // index them.
                objRecordingSessionFile.lstRecordingSessions.Clear();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the list of available ports and puts them in the combo list
        /// </summary>
        private bool populatePortList()
        {
            // Asks the WMI-based helper for the USB serial ports. A null result means no device
            // was found.
            var portsList = ValvobexUtilties.GetUsbPortsWMI();

            if (portsList == null)
            {
                // Returns early without touching the combo box, so any earlier list stays in
                // place.
                statusBarUpdate(@"Device not detected...  Connect Airtec to USB port.", false, Brushes.Yellow);
                return false;
            }

            cmbPortNames.Items.Clear();
            // Placeholder at index 0. isCurrentlyConnected rejects any text containing 'PORT', so
            // this entry can never be used to connect.
            cmbPortNames.Items.Add("  - COM PORTS - ");

            foreach (var port in portsList)
            {
                cmbPortNames.Items.Add(port);
            }

            // Starts on the placeholder, so the user has to pick a real port before connecting.
            cmbPortNames.SelectedIndex = 0;

            return true;
        }

        /// <summary>
        /// Opens serial port to read from 
        /// </summary> 
        private void serialPortOpenRecieve(string portNameNum) //called by imgConnect_MouseDown
        {
            try
            {
                // Both flags start false. Until a status reply containing 'build' arrives,
                // dataOutToGrid treats replies as the handshake, and port_DataReceived reads one
                // line at a time.
                isGetAllData = false;
                isDeviceConnected = false;

                spRecieve = new SerialPort();
                // Spaces are removed, so a combo entry padded with blanks still gives a valid port
                // name.
                spRecieve.PortName = portNameNum.Replace(" ", "");
                spRecieve.DataBits = 8;                            // 8 bit
                spRecieve.BaudRate = 57600;                        // baud rate, high speed, 57600
                spRecieve.Parity = Parity.None;                    // optional parity; sems no problem
                spRecieve.StopBits = StopBits.One;                 // low speed seems to allow stop bits two?? not sure why. Should be 1.
                spRecieve.Handshake = Handshake.None;              // we use a MAX3160E connected directly to RX/TX
                spRecieve.ReadBufferSize = 4096;                   // set the two read/write buffers
                spRecieve.WriteBufferSize = 1024;

                // Port is active
                spRecieve.Open();

                // not really neccessary... cleans the buffer, preparing for input
                spRecieve.DiscardOutBuffer();
                spRecieve.DiscardInBuffer();

                dgData.Items.Clear(); // ensure the data grid is clear
                imgConnectDisconnect = new Image();
                // Swaps the connect icon for the 'connected' image held in the window resources.
                imgConnectDisconnect.Source = ((Image)this.Resources["imgConnect"]).Source;
                imgConnect.Source = imgConnectDisconnect.Source;

                // Attatch a new 'event handler'  Object datatype: spRecieve
                spRecieve.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
                // The handler is attached before this write, so the status reply, which
                // dataOutToGrid checks for 'build', cannot be missed.
                spRecieve.Write("$status\n"); //fill out boxes with data from the device
                // Marks only that the port is open; the device is not confirmed until the
                // handshake reply arrives.
                isConnected = true;

                // UI changes
                mnuRefreshPorts.IsEnabled = false;
                grpExportOptions.IsEnabled = true;
                mnuSetClock.IsEnabled = true;
                mnuSetConversion.IsEnabled = true;
                mnuEraseMemory.IsEnabled = false;

                //Clear output box
                lblCommandOutput.Text = string.Empty;
                // The status reads 'Unable to connect' in red until dataOutToGrid sees the
                // handshake reply and replaces it.
                lblStatus.Foreground = Brushes.DarkRed;

                lblStatus.Text = "Status:\tUnable to connect to Airtec";
                imgConnect.ToolTip = "Disconnected from Airtec";
            }
            catch (Exception e)
            {
                // Any failure returns the menus to the disconnected state. spRecieve was assigned
                // before anything here that can fail, so Close acts on the new port object.
                mnuRefreshPorts.IsEnabled = true;
                grpExportOptions.IsEnabled = false;
                mnuSetClock.IsEnabled = false;
                mnuSetConversion.IsEnabled = false;
                mnuEraseMemory.IsEnabled = false;
                isConnected = false;

                // Unless the exception text contains one of dataOutToGrid's marker words, this
                // reaches its last branch, which sets the 'unable to connect' status. The error
                // text itself is not displayed.
                dataOutToGrid("\nError:\t" + e.Message);
                spRecieve.Close();
            }
        }

        /// <summary>
        /// This throws errors if we don't have port permission
        /// </summary>
        /// <param name="sp">Serial port</param> 
        private void serialPortClose(SerialPort sp) //called by frmMainClosing_Closing and imgConnect_MouseDown
        {
            try
            {
                // Does nothing unless the port is both flagged connected and open.
                // Dispatcher.Invoke runs the UI changes on the UI thread and waits for them,
                // whichever thread calls in.
                if (isConnected && spRecieve != null && spRecieve.IsOpen)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                           new Action(() =>
                           {
                               spRecieve.Close();
                               isConnected = false;

                               imgConnectDisconnect = new Image();
                               imgConnectDisconnect.Source = ((Image)this.Resources["imgDisconnect"]).Source;
                               imgConnect.Source = imgConnectDisconnect.Source;
                               imgConnect.ToolTip = "connect to Airtec";
                               mnuRefreshPorts.IsEnabled = true;

                               // Returns to the default tab and empties the grid and the info
                               // line.
                               tabDefault.IsSelected = true;
                               dgData.Items.Clear();
                               lblInfo.Content = null;

                               //make sure form is not resetting on close
                               if (lblStatus.Text != null)
                               {
                                   // This text contains the device-name marker, so dataOutToGrid
                                   // routes it to the status line. isDeviceConnected is reset by
                                   // the next serialPortOpenRecieve, not here.
                                   dataOutToGrid("\rDisconnected from Airtec...");
                                   lblStatus.Foreground = Brushes.DarkRed;
                               }
                           }));
                }
            }
            catch (Exception ex)
            {
                mnuRefreshPorts.IsEnabled = true;
                dataOutToGrid("\nError closing port/disconnecting:\t" + ex.Message);
            }
            finally
            {
                // Runs whether or not the port was open, so every call re-enables the combo box
                // and disables the device menus.
                cmbPortNames.IsEnabled = true;
                mnuSetConversion.IsEnabled = false;
                mnuSetClock.IsEnabled = false;
                mnuEraseMemory.IsEnabled = false;
            }
        }

        /// <summary>
        /// If error occurs while adding new data to an entity, log the data
        /// </summary>
        /// <param name="strData">The partial data.</param>
        private void LogIncompleteData(string strData)
        {
            // Keeps one rolling log. It is created on first use. It is recreated from scratch when
            // it is older than 7 days by creation time or has reached 100 whole MiB; otherwise the
            // entry is appended after a dashed separator. Failures only show a message box.
            try
            {
                if (!File.Exists(logFileName))
                {
                    using (StreamWriter createFile = File.CreateText(logFileName))
                    {
                        createFile.WriteLine(strData);
                    }
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(logFileName);
                    // Integer division by 1048576 counts whole MiB. A file of 104,857,599 bytes
                    // gives 99 and is appended to; one of 104,857,600 bytes gives 100 and is
                    // replaced.
                    if (fileInfo.CreationTime < DateTime.Now.Subtract(TimeSpan.FromDays(7)) || (fileInfo.Length / 1048576) >= 100)//100 MB
                    {
                        fileInfo.Delete();
                        using (StreamWriter createFile = File.CreateText(logFileName))
                        {
                            createFile.WriteLine(strData);
                        }
                    }
                    else
                    {
                        using (StreamWriter logFile = File.AppendText(logFileName))
                        {
                            logFile.WriteLine("-----------------------------------------------------------");

                            logFile.WriteLine(strData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while creating log file " + logFileName + ex.Message);
            }
        }
        
        /// <summary>
        /// Output data to the status bar, the command output box or the data grid
        /// </summary>
        /// <param name="text">Incoming data from serial port</param>
        private void dataOutToGrid(String text)
        {
            // Routes one piece of serial text by its content: status messages, reading rows for
            // the grid, fault and clock errors, and otherwise either the connection handshake or a
            // command echo. The checks run in order, so text containing a marker word goes to the
            // status line even if it also holds data.
            tokenizeData = null;
            tkIsClean = null;

            // Text containing either marker word (the device name or 'cancelled') is a plain
            // status message; carriage returns are removed before it is shown.
            if (text.Contains("Airtec") || text.Contains("cancelled"))
            {
                statusBarUpdate("Status:\t" + text.Replace("\r", ""), true, Brushes.WhiteSmoke);
            }
            else if (text.Contains("$data") || text.Contains("$rd-data") || (isGetAllData && !string.IsNullOrEmpty(strBuffer)))
            {
                // Reached for reading rows, and in bulk mode whenever a partial line waits in
                // strBuffer, so a read that holds only the tail of a row still gets joined.
                // Splitting on '\n' means the last piece may be incomplete.
                tokenizeData = text.Split('\n');
                
                for (int i = 0; i < tokenizeData.Length; i++)
                {
                    if (tokenizeData[i].Contains("$data")) //full memory dump to grid
                    {
                        if (isGetAllData)
                        {
                            // In bulk mode a $data row is parsed at once unless it is the last
                            // piece, which is parked in strBuffer in case the next read continues
                            // it. Rows with other than 11 fields are dropped.
                            tkIsClean = tokenizeData[i].Split(',');
                            if (i == tokenizeData.Length - 1) //the line may go on in the next read
                            {
                                strBuffer = tokenizeData[i];
                            }
                            else if (tkIsClean.Length == 11)
                            {
                                gridPopulate(tkIsClean[0].Trim(), tkIsClean[1].Trim(), tkIsClean[2].Trim(), tkIsClean[3].Trim(), tkIsClean[4].Trim(), tkIsClean[5].Trim(),
                                     tkIsClean[6].Trim(), tkIsClean[7].Trim(), tkIsClean[8].Trim(), tkIsClean[9].Trim(), tkIsClean[10].Trim());
                            }
                        }
                    }
                    else //no memory dump (erase, alarm_msg or status)
                    {
                        // Any other piece may be the rest of the parked line. Example: a parked
                        // text of 6 fields plus a piece of 6 fields joins into 11 fields, because
                        // the field cut at the break is glued back together.
                        tkIsClean = tokenizeData[i].Split(',');
                        if (!string.IsNullOrEmpty(strBuffer))
                        {
                            strBuffer += tokenizeData[i];
                            // Only the piece's own field count is tested. A piece of more than 11
                            // fields cannot be a tail, so the joined text is logged instead and
                            // the buffer is emptied.
                            if (tkIsClean.Length <= 11)
                            {
                                tokenizeData[i] = strBuffer;
                            }
                            else
                            {
                                LogIncompleteData(strBuffer); //Log data for review
                            }
                            strBuffer = string.Empty;
                        }

                        // The last piece, joined or not, is parked again because the read may have
                        // cut it. It is still parsed below if it already forms a full row;
                        // lstGridClone ignores a later identical repeat.
                        if (i == tokenizeData.Length - 1)
                        {
                            strBuffer = tokenizeData[i];
                        }

                        // Only pieces that carry a row tag and are longer than 10 characters are
                        // parsed. An 11-field row goes to gridPopulate with each field trimmed.
                        if ((tokenizeData[i].Contains("$rd-data") || tokenizeData[i].Contains("$data")) && tokenizeData[i].Length > 10)
                        {
                            tkIsClean = tokenizeData[i].Split(',');
                            if (tkIsClean.Length == 11)
                            {
                                gridPopulate(tkIsClean[0].Trim(), tkIsClean[1].Trim(), tkIsClean[2].Trim(), tkIsClean[3].Trim(), tkIsClean[4].Trim(), tkIsClean[5].Trim(),
                                    tkIsClean[6].Trim(), tkIsClean[7].Trim(), tkIsClean[8].Trim(), tkIsClean[9].Trim(), tkIsClean[10].Trim());
                            }
                        }
                    }
                }

                // Keeps the newest row in view after each batch.
                if (dgData.Items.Count > 0)
                {
                    //Move the scroll element in the DataGrid to the last element in the DataGrid
                    gridScrollToBottom(dgData.Items.Count - 1);
                }
                
            } // Finish reading in memory/live output/datagrid
            else if (text.Contains("$fault")) // When an error occurs
            {
                // A $fault text is split on commas, and up to its first three fields are shown
                // joined by spaces, so '$fault,3,low' becomes '$fault 3 low'. Four or more fields
                // match no case and nothing is shown. All of this is suppressed while a timed
                // collection runs.
                tkIsClean = text.Split(',');

                if (blnReportIsRunning == false)
                {
                    switch (tkIsClean.Length)
                    {
                        case 3:
                            statusBarUpdate(tkIsClean[0] + " " + tkIsClean[1] + " " + tkIsClean[2], false, Brushes.Yellow);
                            break;
                        case 2:
                            statusBarUpdate(tkIsClean[0] + " " + tkIsClean[1], false, Brushes.Yellow);
                            break;
                        case 1:
                            statusBarUpdate(tkIsClean[0], false, Brushes.Yellow);
                            break;
                           
                    }                  
                }
            }
            else if (text.Contains("abnormal")) // When an error occurs
            {
                #region check clock error response
                // Shown exactly as received, for replies such as clock errors.
                statusBarUpdate(text, false, Brushes.Yellow);
                #endregion
            }
            else //not good so clear to ready
            {
                // Before the handshake, any reply containing 'build' confirms the device: the
                // recursive call reports the connection through the first branch, and the erase
                // menu is enabled. Any other reply keeps the 'unable to connect' status.
                if (!isDeviceConnected)
                {
                    if (text.Contains("build"))
                    {
                        dataOutToGrid("\rConnected to Airtec\r\r");
                        imgConnect.ToolTip = "disconnect from Airtec";
                        isConnected = true;
                        isDeviceConnected = true;
                        mnuEraseMemory.IsEnabled = true;
                        lblStatus.Foreground = Brushes.WhiteSmoke;
                        statusBarUpdate(string.Empty, false, Brushes.Yellow);
                    }
                    else
                    {
                        lblStatus.Text = "Status:\tUnable to connect to Airtec";
                        imgConnect.ToolTip = "Disconnected from Airtec";
                        statusBarUpdate(string.Empty, false, Brushes.Yellow);
                    }
                }
                else
                {
                    // After the handshake, replies that match nothing else are echoed into the
                    // command output box. An erase confirmation also updates the info line.
                    lblCommandOutput.Text = text;
                    if (text.Contains("memory erase complete"))
                    {
                        statusBarUpdate("Data erased successfully."
                            , false, Brushes.WhiteSmoke);
                    }
                }
            }

        }

        /// <summary>
        /// Do a file dump to an Air-Tec directory on the hard drive
        /// </summary>
        private void dataOutToFile(bool openOnComplete = false)
        {
            // Writes lstGridClone to a new timestamped raw CSV in appPath, then ends bulk mode.
            // The timer handlers call it from a thread-pool thread, so the file writing runs
            // inside Dispatcher.Invoke on the UI thread.
            try
            {
                if (spRecieve != null && spRecieve.IsOpen)
                {
                    // Builds 'month-day-year  time' with the colons removed from the short time,
                    // since Windows file names cannot contain ':'. The time part follows the
                    // current culture's short time format.
                    string timeStamp = "" + DateTime.Today.Month + "-" + DateTime.Today.Day + "-" + DateTime.Today.Year + "  " + DateTime.Now.ToShortTimeString().Replace(":", "").Replace(" ", " ");

                    if (!Directory.Exists(appPath))
                    {
                        Directory.CreateDirectory(appPath);
                    }
                    statusBarUpdate("Exporting raw data, please wait... ", false, Brushes.Yellow, true);
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                    new Action(() =>
                    {
                        tkClonedData = null;
                        using (StreamWriter myStreamWriter = new StreamWriter(appPath + timeStamp + " raw (Airtec).csv", false))
                        {
                            myStreamWriter.WriteLine(BrineRenBusiness.TABLE_RAW_COLUMN_TITLES);
                            foreach (string item in lstGridClone)
                            {
                                tkClonedData = item.Split('|');
                                // Each entry splits into 11 fields because gridPopulate builds
                                // every entry that way.
                                myStreamWriter.WriteLine(tkClonedData[0] + "," + tkClonedData[1] + "," + tkClonedData[2] + "," + tkClonedData[3] + ","
                                    + tkClonedData[4] + "," + tkClonedData[5] + "," + tkClonedData[6] + "," + tkClonedData[7] + ","
                                    + tkClonedData[8] + "," + tkClonedData[9] + "," + tkClonedData[10]);
                            }
                        }
                        // Clears the running flag, so the finally block shows the saved count and
                        // $fault messages reach the status bar again.
                        blnReportIsRunning = false;
                        if (openOnComplete)
                        {
                            // Only OnTimedEventToFile passes true here; the charting path writes
                            // the file without opening the folder.
                            Process.Start("explorer.exe", appPath);
                        }
                    }));
                }
                else
                {
                    MessageBox.Show("The COM port is currently closed.\n", "Port closed:",
                                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                statusBarUpdate(ex.Message, false, Brushes.DarkRed);
            }
            finally
            {
                // Bulk mode ends in every case. The count message appears only for a confirmed
                // device, and only if the write got far enough to clear the running flag.
                if (!isDeviceConnected)
                {
                    statusBarUpdate(string.Empty, false, Brushes.Yellow);
                }
                else
                {
                    if (!blnReportIsRunning)
                    {
                        statusBarUpdate((lstGridClone.Count).ToString("N0") + " points saved to file..", false, Brushes.Yellow);
                    }
                }

                isGetAllData = false;
            }
        }

        /// <summary>
        /// Taking in the calculations table, sends it to a file
        /// </summary>
        /// <param name="calcTemp"></param>
        private void saveToFileCalculationTable(string[,] calcTemp)
        {
            // Uses the same timestamp naming as the raw export. It writes two header lines, then
            // one line per table row, stopping at the first row without a label, where the skipped
            // readings leave the tail empty.
            string timeStamp = "" + DateTime.Today.Month + "-" + DateTime.Today.Day + "-" + DateTime.Today.Year + "  " + DateTime.Now.ToShortTimeString().Replace(":", "").Replace(" ", " ");
            using (StreamWriter myStreamWriter = new StreamWriter(appPath + timeStamp +  " calculated (Airtec).csv", false))
            {
                myStreamWriter.WriteLine(BrineRenBusiness.TABLE_CALC_COLUMN_EXPLAINATIONS);
                myStreamWriter.WriteLine(BrineRenBusiness.TABLE_CALC_COLUMN_TITLES);
                for (int i = 0; i < lstGridCloneCleaned.Count && calcTemp[i, 14] != null; i++)
                {
                    // Column 14's '/' becomes '-'. The other cells are read back as decimals and
                    // reformatted at eight or two places, column by column.
                    myStreamWriter.WriteLine(calcTemp[i, 14].Replace('/', '-') + ","
                                    + String.Format(strFormatEightDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 0]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 1]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 2]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 3]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 4]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 5]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 6]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 7]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 8]))) + ","
                                    + String.Format(strFormatEightDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 9]))) + ","
                                    + String.Format(strFormatEightDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 10]))) + ","
                                    + String.Format(strFormatTwoDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 11]))) + ","
                                    + String.Format(strFormatEightDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 12]))) + ","
                                    + String.Format(strFormatEightDigitsAfterDecimal, (Convert.ToDecimal(calcTemp[i, 13]))));
                }
            }
        }        

        /// <summary>
        /// Function to keep the datagrid scrolled to last row in view
        /// </summary>
        private void gridScrollToBottom(int max_value)
        {
            // Called after each batch with the last row's index. The second ScrollIntoView, made
            // after UpdateLayout has measured the new row, settles the final position.
            dgData.ScrollIntoView(dgData.Items[max_value]);
            dgData.UpdateLayout();
            dgData.ScrollIntoView(dgData.Items[max_value]);
        }

        /// <summary>
        /// Populate the datagrid
        /// assists in clean up too...
        /// </summary>
        /// <param name="comm">Airtec command</param>
        /// <param name="time">HH:mm:ss</param>
        /// <param name="date">MM/dd</param>
        /// <param name="raw_sensor"></param> 
        /// <param name="flow_sensor"></param>
        /// <param name="flow_level"></param>
        /// <param name="sensor_gain"></param> 
        /// <param name="wa"></param>
        /// <param name="five_ec"></param> 
        /// <param name="ec_value"></param>
        /// <param name="fault"></param> 
        private void gridPopulate(string comm, string time, string date, string raw_sensor, string flow_sensor, string flow_level, string sensor_gain,
            string wa, string five_ec, string ec_value, string fault)
        {
            // Adds one parsed row to the grid and, if it has not been seen before, to
            // lstGridClone. Rows are ignored until the device is confirmed. Any conversion failure
            // skips the row and logs its fields joined by commas.
            try
            {
                if (isDeviceConnected)
                {
                    // Seconds are dropped, so '14:05:37' becomes '14:05', matching the HH:mm part
                    // of strFormatDateTime.
                    DateTime result = Convert.ToDateTime(time);
                    string resultTime = result.ToString("HH:mm");

                    // The device date carries only month and day; the year comes from the PC clock
                    // when the row arrives. A month or day out of range throws, and the row is
                    // logged instead.
                    var dateRes = date.Split('/');
                    DateTime res = DateTime.Now;
                    DateTime final = new DateTime(res.Year, Convert.ToInt16(dateRes[0]), Convert.ToInt16(dateRes[1]));
                    string resultDate = final.ToString("MM/dd/yyyy");

                    dgData.Items.Add(new ReportColumns()
                    {
                        dGCommand = comm,
                        dGTime = resultTime,
                        dGDate = final.ToString("MM/dd"),
                        dGRawSensor = raw_sensor,
                        dGFlowSensor = flow_sensor,
                        dGFlowLevel = flow_level,
                        dGSensorGain = sensor_gain,
                        dGTwaValue = wa,
                        dGFiveMinEc = five_ec,
                        dGEcValue = ec_value,
                        dGFaultByte = fault
                    });

                    // check for uniqueness and then add/ignore
                    if (!lstGridClone.Contains(comm + "|" + resultTime + "|" + resultDate + "|" + raw_sensor + "|"
                        + flow_sensor + "|" + flow_level + "|" + sensor_gain + "|" + wa + "|" + five_ec + "|" + ec_value + "|" + fault))
                    {
                        lstGridClone.Add(comm + "|" + resultTime + "|" + resultDate + "|" + raw_sensor + "|"
                        + flow_sensor + "|" + flow_level + "|" + sensor_gain + "|" + wa + "|" + five_ec + "|" + ec_value + "|" + fault);
                    }

                }
            }
            catch (Exception)
            {
                LogIncompleteData(comm + "," + time + "," + date + "," + raw_sensor + "," + flow_sensor + "," + flow_level + "," + sensor_gain + ","
                    + wa + "," + five_ec + "," + ec_value + "," + fault);
            }
        }

        /// <summary>
        /// Speak to the guy at the bottom of the app
        /// </summary>
        /// <param name="msg">String to say in quotes</param>
        /// <param name="isStatus">Write to the status line (Y) or the info line (N)</param>
        public void statusBarUpdate(String msg, bool isStatus, Brush b, bool useHourClass = false)
        {
            // Runs through Dispatcher.Invoke at Input priority, so serial and timer threads can
            // call it; they wait until the UI has applied the change. Every call sets or clears
            // the wait cursor, so any later call without useHourClass ends a busy cursor.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
            new Action(() =>
            {
                if (useHourClass)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                else
                {
                    Mouse.OverrideCursor = null;
                }

                // isStatus selects lblStatus, a text block; otherwise the message goes to lblInfo,
                // a label.
                if (isStatus)
                {
                    lblStatus.Text = "";
                    lblStatus.Foreground = b;
                    lblStatus.Text = msg;
                }
                else
                {
                    lblInfo.Foreground = b;
                    lblInfo.Content = msg;
                }
            }));

        }

        #region InitializeFlowRateWindow
        private void InitializeFlowRateWindow()
        {
            objFlowRateWindow = new FlowRateWindow();
            objFlowRateWindow.Cancel_Clicked += new EventHandler(delegate(object s, EventArgs e)
            {
                objFlowRateWindow.Close();
                objFlowRateWindow = null;
                
            });

            objFlowRateWindow.OK_Clicked += new EventHandler(delegate(object s, EventArgs e)
                {
                    if (string.IsNullOrEmpty(objFlowRateWindow.strFlowRate) || objFlowRateWindow.strFlowRate.Equals("0.00") || objFlowRateWindow.strFlowRate.Equals("0.0") || objFlowRateWindow.strFlowRate.Equals("0") || objFlowRateWindow.strFlowRate.Equals("0.") || objFlowRateWindow.strFlowRate.Equals(".0") || objFlowRateWindow.strFlowRate.Equals(".00"))
                    {
                        MessageBox.Show("Please enter valid flow rate.", "Error:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        try
                        {
                            flow_rate = Convert.ToDouble(objFlowRateWindow.strFlowRate);
                            objFlowRateWindow.Close();
                            objFlowRateWindow = null;
                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show("Error occured - " + ee.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                });
        }
        #endregion

        /// <summary>
        /// Calculate a table for calcs
        /// </summary>
        /// <returns>we return the table (Microsoft Excel)</returns>
        private string[,] createCalculationsTable()
        {
            // Builds calculationTable from lstGridCloneCleaned for 1-minute data. It shows the
            // flow rate dialog modally, then walks the rows with a positive raw value. row counts
            // only those kept rows, so the row-5, row-10 and row-15 lookups read column 3 of
            // earlier kept rows. Errors go to the status line and are rethrown.
            try
            {
                statusBarUpdate("Creating calculation table, please wait...", false, Brushes.Yellow);
                // The dispatcher call runs inline when the caller is already on the UI thread,
                // which is the case for the click handlers that reach here.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                new Action(() =>
                {

                    int row = 0;
                    Decimal? voltage;
                    Decimal? scale;
                    Decimal? negativeLogScale;
                    Decimal? evalRes;
                    Decimal? ecMass = null;
                    Decimal? ecTwa = null;
                    Decimal? tcTwa = null;
                    Decimal? ecFivePoint = null;
                    Decimal? ecTenPoint = null;
                    Decimal? ecFifteenPoint = null;
                    Decimal? ecShiftWeighted = null;
                    Decimal? tcFivePoint = null;
                    Decimal? tcTenPoint = null;
                    Decimal? tcFifteenPoint = null;
                    Decimal? tcShiftWeighted = null;
                    DateTime curr = DateTime.Now;
                    DateTime final;

                    // Sized for every input row. Skipped rows leave null rows at the end, and
                    // readers stop at them.
                    calculationTable = new string[lstGridCloneCleaned.Count, 15];
                    tkClonedData = null;

                    objFlowRateWindow = null;
                    InitializeFlowRateWindow();
                    objFlowRateWindow.Owner = this;
                    objFlowRateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // Modal: the loop below uses flow_rate as the dialog set it or left it.
                    objFlowRateWindow.ShowDialog();
                    
                    foreach (string item in lstGridCloneCleaned)
                    {
                        tkClonedData = item.Split('|');

                        // fixed when converting raw voltage to actual voltage (sensor gain)
                        if (Convert.ToDecimal(tkClonedData[3]) > 0)
                        {
                            if (row == 0)
                            {
                                // The first kept row's timestamp is the reference for the elapsed
                                // time in the shift weighted column.
                                if (!DateTime.TryParseExact(tkClonedData[2] + " " + tkClonedData[1], strFormatDateTime, culture, DateTimeStyles.None, out curr))
                                {
                                    throw new InvalidDateException("Invalid date/time");
                                }
                            }
                            // Raw counts are scaled by 5/1024, so raw 512 gives 2.5 and raw 1024
                            // gives 5.
                            voltage = (Convert.ToDecimal(tkClonedData[3]) / 1024) * 5;
                            // Row 0 gets scale 0. Later rows divide by the first row's voltage, so
                            // a first row at 5.0 and this row at 2.5 give 0.5.
                            if (row > 0 && Convert.ToDecimal(calculationTable[row - 1, 0]) > 0)
                            {
                                scale = voltage / Convert.ToDecimal(calculationTable[0, 0]);
                            }
                            else
                            {
                                scale = new Decimal(0);
                            }
                            // Scale 0 stands for the first row, so its log term and ecMass become
                            // 0 instead of calling Log10(0).
                            if (scale.Equals(new Decimal(0)))
                            {
                                negativeLogScale = new Decimal(0);
                            }
                            else
                            {
                                // Example: scale 0.5 gives -log10(0.5) = 0.30103.
                                negativeLogScale = (Decimal)(-Math.Log10((double)scale));
                            }

                            if (!(negativeLogScale.Equals(null)))
                            {
                                // negativeLogScale always has a value at this point, so ecMass is
                                // always set. 0.30103 × 217 gives an ecMass of 65.32.
                                ecMass = negativeLogScale * new Decimal(217);
                            }
                            if (!(ecMass.Equals(null)))
                            {
                                // A voltage above the first row's gives a scale above 1 and a
                                // negative log term. Scale 1.25 gives -0.0969 and ecMass -21.03,
                                // which is clamped to 0 here.
                                if (ecMass < new Decimal(0))
                                {
                                    ecMass = new Decimal(0);
                                }
                            }
                            else
                            {
                                ecMass = new Decimal(0);
                            }

                            // TWA column: ecMass / (480 × flow) × 1000. With 65.32 and flow 0.85
                            // this is 65.32 / 408 × 1000 ≈ 160.1.
                            evalRes = (ecMass / (new Decimal(480) * Convert.ToDecimal(flow_rate)));
                            ecTwa = (evalRes * 1000);

                            // 5-point
                            if (row == 5 && !ecMass.Equals(null) && ecMass > 0)
                            {
                                // 5-point: row 5 uses ecMass itself; later rows use the rise since
                                // five kept rows earlier. Example: 80 now, 65 at row-5, flow 0.85
                                // gives 15 / 4.25 × 1000 ≈ 3529.4. Rows 0–4, or no rise, give 0.
                                evalRes = ecMass / (new Decimal(5) * Convert.ToDecimal(flow_rate));
                                ecFivePoint = (evalRes * 1000);
                            }
                            else if (row > 5 && !ecMass.Equals(null) && (ecMass - Convert.ToDecimal(calculationTable[row - 5, 3])) > 0)
                            {
                                evalRes = (ecMass - Convert.ToDecimal(calculationTable[row - 5, 3])) / (new Decimal(5) * Convert.ToDecimal(flow_rate));
                                ecFivePoint = (evalRes * 1000);
                            }
                            else
                            {
                                ecFivePoint = new Decimal(0);
                            }

                            // 10-point
                            if (row == 10 && !ecMass.Equals(null) && ecMass > 0)
                            {
                                // The same rule over ten kept rows, divided by 10 × flow.
                                evalRes = (ecMass / (new Decimal(10) * Convert.ToDecimal(flow_rate)));
                                ecTenPoint = (evalRes * new Decimal(1000));
                            }
                            else if (row > 10 && !ecMass.Equals(null) && (ecMass - Convert.ToDecimal(calculationTable[row - 10, 3])) > 0)
                            {
                                evalRes = (ecMass - Convert.ToDecimal(calculationTable[row - 10, 3])) / (new Decimal(10) * Convert.ToDecimal(flow_rate));
                                ecTenPoint = (evalRes * new Decimal(1000));
                            }
                            else
                            {
                                ecTenPoint = new Decimal(0);
                            }

                            // 15-point
                            if (row == 15 && !ecMass.Equals(null) && ecMass > 0)
                            {
                                // The same rule over fifteen kept rows, divided by 15 × flow.
                                evalRes = (ecMass / (new Decimal(15) * Convert.ToDecimal(flow_rate)));
                                ecFifteenPoint = (evalRes * new Decimal(1000));
                            }
                            else if (row > 15 && !ecMass.Equals(null) && (ecMass - Convert.ToDecimal(calculationTable[row - 15, 3])) > 0)
                            {
                                evalRes = (ecMass - Convert.ToDecimal(calculationTable[row - 15, 3])) / (new Decimal(15) * Convert.ToDecimal(flow_rate));
                                ecFifteenPoint = (evalRes * new Decimal(1000));
                            }
                            else
                            {
                                ecFifteenPoint = new Decimal(0);
                            }

                            // Parses this row's timestamp again; a failure aborts the whole table.
                            if (!DateTime.TryParseExact(tkClonedData[2] + " " + tkClonedData[1], strFormatDateTime, culture, DateTimeStyles.None, out final))
                            {
                                throw new InvalidDateException("Invalid date/time");
                            }
                            // ts is the time elapsed since the first kept row; ts.TotalDays × 1440
                            // is that span in minutes.
                            TimeSpan ts = TimeSpan.FromMinutes((final.Subtract(curr)).TotalMinutes); //9hr =540, 1440

                            if (row > 0 && !(ecMass.Equals(null) || ecMass == new Decimal(0)))
                            {
                                // Shift weighted: ecMass / (elapsed minutes × flow) × 1000.
                                // Example: 65.32 after 60 minutes at 0.85 gives 65.32 / 51 × 1000
                                // ≈ 1280.8. Row 0 is always 0.
                                evalRes = ecMass / Convert.ToDecimal((ts.TotalDays * 1440) * flow_rate);
                                ecShiftWeighted = (evalRes * new Decimal(1000));
                            }
                            else
                            {
                                ecShiftWeighted = new Decimal(0);
                            }
                            //Update table
                            if (ecTwa.HasValue)
                            {
                                // TC values are the EC values times mine_conversion_factor. The
                                // point columns stay 0 on rows 0 and 1, and shift weighted stays 0
                                // on row 0.
                                tcTwa = (ecTwa * mine_conversion_factor);
                            }
                            else { tcTwa = new Decimal(0); }
                            if (row > 1 && ecFivePoint.HasValue)
                            {
                                tcFivePoint = (ecFivePoint * mine_conversion_factor);
                            }
                            else { tcFivePoint = new Decimal(0); }
                            if (row > 1 && ecTenPoint.HasValue)
                            {
                                tcTenPoint = (ecTenPoint * mine_conversion_factor);
                            }
                            else { tcTenPoint = new Decimal(0); }
                            if (row > 1 && ecFifteenPoint.HasValue)
                            {
                                tcFifteenPoint = (ecFifteenPoint * mine_conversion_factor);
                            }
                            else { tcFifteenPoint = new Decimal(0); }
                            if (row > 0 && ecShiftWeighted.HasValue)
                            {
                                tcShiftWeighted = (ecShiftWeighted * mine_conversion_factor);
                            }
                            else { tcShiftWeighted = new Decimal(0); }

                            // Voltage keeps its full decimal string and the other numeric cells
                            // use the eight-place format. Column 14 is the label used for the
                            // chart axis and the export.
                            calculationTable[row, 0] = (voltage).ToString();
                            calculationTable[row, 1] = (string.Format(strFormatEightDigitsAfterDecimal, scale));
                            calculationTable[row, 2] = (string.Format(strFormatEightDigitsAfterDecimal, negativeLogScale));
                            calculationTable[row, 3] = (string.Format(strFormatEightDigitsAfterDecimal, ecMass));
                            calculationTable[row, 4] = (string.Format(strFormatEightDigitsAfterDecimal, ecTwa));
                            calculationTable[row, 5] = (string.Format(strFormatEightDigitsAfterDecimal, ecFivePoint));
                            calculationTable[row, 6] = (string.Format(strFormatEightDigitsAfterDecimal, ecTenPoint));
                            calculationTable[row, 7] = (string.Format(strFormatEightDigitsAfterDecimal, ecFifteenPoint));
                            calculationTable[row, 8] = (string.Format(strFormatEightDigitsAfterDecimal, ecShiftWeighted));
                            calculationTable[row, 9] = (string.Format(strFormatEightDigitsAfterDecimal, tcTwa));
                            calculationTable[row, 10] = (string.Format(strFormatEightDigitsAfterDecimal, tcFivePoint));
                            calculationTable[row, 11] = (string.Format(strFormatEightDigitsAfterDecimal, tcTenPoint));
                            calculationTable[row, 12] = (string.Format(strFormatEightDigitsAfterDecimal, tcFifteenPoint));
                            calculationTable[row, 13] = (string.Format(strFormatEightDigitsAfterDecimal, tcShiftWeighted));
                            calculationTable[row, 14] = (tkClonedData[2] + " : " + tkClonedData[1]);
                            row++;
                        }
                    }

                    //now done... set
                    blnReportIsRunning = false;
                }));

                statusBarUpdate("Calculation table created...", false, Brushes.Blue);
            }
            catch (Exception ex)
            {
                // The status line shows the message and the exception goes on to the caller. The
                // file loaders show InvalidDateException in a message box.
                statusBarUpdate(ex.Message, false, Brushes.Blue);
                throw;
            }
            return calculationTable;
        }

        /// <summary>
        /// Calculate a table for calcs
        /// </summary>
        /// <returns>we return the table (Microsoft Excel)</returns>
        private string[,] createCalculationsTableFor5Minute()
        {
            // 5-minute version of the table. The voltage, scale and ecMass steps match the
            // 1-minute version, but the point columns look back 1, 2 and 3 rows, which span 5, 10
            // and 15 minutes at this rate, and the column math lives in the helpers below. It has
            // no catch of its own, and a negative ecMass is not clamped to 0.
            statusBarUpdate("Creating calculation table for 5 minute, please wait...", false, Brushes.Yellow);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
            new Action(() =>
            {
                int row = 0;
                Decimal? volts;
                Decimal? scale;
                Decimal? ecTwa = null;
                Decimal? evalRes;
                Decimal? ecFivePoint = null;
                Decimal? ecMass = null;
                Decimal? ecShiftWeighted = null;

                Decimal? ecFifteenPoint = null;
                Decimal? ecTenPoint = null;
                Decimal? negativeLogScale;

                DateTime curr = DateTime.Now;
                DateTime final;

                // Sized for every input row; skipped rows leave null tails, as in the 1-minute
                // table.
                calculationTable = new string[lstGridCloneCleaned.Count, 15];
                tkClonedData = null;

                objFlowRateWindow = null;
                InitializeFlowRateWindow();
                objFlowRateWindow.Owner = this;
                objFlowRateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Modal, so flow_rate is settled before the loop starts.
                objFlowRateWindow.ShowDialog();

                TimeSpan ts;
                

                foreach (string item in lstGridCloneCleaned)
                {
                    tkClonedData = item.Split('|');
                    if (Convert.ToDecimal(tkClonedData[3]) > 0)
                    {
                        if (row == 0)
                        {
                            // The first kept row is the reference for elapsed time.
                            if (!DateTime.TryParseExact(tkClonedData[2] + " " + tkClonedData[1], strFormatDateTime, culture, DateTimeStyles.None, out curr))
                            {
                                throw new InvalidDateException("Invalid date/time");
                            }
                        }
                        // The same 5/1024 scaling: raw 512 gives 2.5.
                        volts = ((Convert.ToDecimal(tkClonedData[3]) / 1024) * 5);
                        // Row 0 gets scale 0; later rows divide by the first row's voltage.
                        if (row > 0 && Convert.ToDecimal(calculationTable[row - 1, 0]) > 0)
                        {
                            scale = volts / Convert.ToDecimal(calculationTable[0, 0]);
                        }
                        else
                        {
                            scale = new Decimal(0);
                        }

                        if (scale.Equals(new Decimal(0)))
                        {
                            negativeLogScale = new Decimal(0);
                        }
                        else
                        {
                            negativeLogScale = (Decimal)(-Math.Log10((double)scale));
                        }

                        if (!(negativeLogScale.Equals(null)))
                        {
                            ecMass = negativeLogScale * new Decimal(217);
                        }
                        // ecMass always has a value here, so the TWA column is always computed.
                        if (!(ecMass.Equals(null)))
                        {
                            evalRes = (ecMass / (new Decimal(480) * Convert.ToDecimal(flow_rate)));
                            ecTwa = (evalRes * 1000);
                        }

                        // Each helper reads earlier ecMass values from column 3 of
                        // calculationTable, so each row must be written before the next one is
                        // computed.
                        ecFivePoint = CalculateEC_FivePointFiveMin(row, flow_rate, ecMass);
                        ecTenPoint = CalculateEC_TenPointFiveMin(row, flow_rate, ecMass);
                        ecFifteenPoint = CalculateEC_FifteenPointFiveMin(row, flow_rate, ecMass);

                        if (!DateTime.TryParseExact(tkClonedData[2] + " " + tkClonedData[1], strFormatDateTime, culture, DateTimeStyles.None, out final))
                        {
                            throw new InvalidDateException("Invalid date/time");
                        }

                        // Elapsed time since the first kept row, used for the shift weighted
                        // value.
                        ts = TimeSpan.FromMinutes((final.Subtract(curr)).TotalMinutes); //9hr =540, 1440

                        // The result comes back through ecShiftWeighted by ref; ts is only read.
                        CalculateEC_ShiftWeightedFiveMin(row, flow_rate, ecMass, ref ecShiftWeighted, ref ts);
                        calculationTable[row, 0] = (volts).ToString();
                        calculationTable[row, 1] = (string.Format(strFormatEightDigitsAfterDecimal, scale));
                        calculationTable[row, 2] = (string.Format(strFormatEightDigitsAfterDecimal, negativeLogScale));
                        calculationTable[row, 3] = (string.Format(strFormatEightDigitsAfterDecimal, ecMass));
                        calculationTable[row, 4] = (string.Format(strFormatEightDigitsAfterDecimal, ecTwa));
                        calculationTable[row, 5] = (string.Format(strFormatEightDigitsAfterDecimal, ecFivePoint));
                        calculationTable[row, 6] = (string.Format(strFormatEightDigitsAfterDecimal, ecTenPoint));
                        calculationTable[row, 7] = (string.Format(strFormatEightDigitsAfterDecimal, ecFifteenPoint));
                        calculationTable[row, 8] = (string.Format(strFormatEightDigitsAfterDecimal, ecShiftWeighted));
                        // The TC columns come from helpers that apply mine_conversion_factor with
                        // the same row limits as the 1-minute table.
                        calculationTable[row, 9] = (string.Format(strFormatEightDigitsAfterDecimal, (CalculateTC_TwaFiveMin(ecTwa))));
                        calculationTable[row, 10] = (string.Format(strFormatEightDigitsAfterDecimal, (CalculateTC_FivePointFiveMin(row, ecFivePoint))));
                        calculationTable[row, 11] = (string.Format(strFormatEightDigitsAfterDecimal, (CalculateTC_TenPointFiveMin(row, ecTenPoint))));
                        calculationTable[row, 12] = (string.Format(strFormatEightDigitsAfterDecimal, (CalculateTC_FifteenPointFiveMin(row, ecFifteenPoint))));
                        calculationTable[row, 13] = (string.Format(strFormatEightDigitsAfterDecimal, (CalculateTC_ShiftWeightedFiveMin(row, ecShiftWeighted))));
                        calculationTable[row, 14] = (tkClonedData[2] + " : " + tkClonedData[1]);
                        row++;
                    }
                }
                //now done... set
                blnReportIsRunning = false;

            }));

            statusBarUpdate("Calculation table created...", false, Brushes.Blue);
            return calculationTable;
        }
        /// <summary>
        /// Calculate OEL at TC Table time
        /// </summary>
        /// <param name="ec_twa"></param> 
        /// <returns></returns>
        private Decimal? CalculateTC_TwaFiveMin(Decimal? ec_twa)
        {
            // Scales by mine_conversion_factor, and a null input gives 0. Example: 160.1 with a
            // factor of 1.3 gives 208.13.
            if (ec_twa.HasValue)
            {
                return (ec_twa * mine_conversion_factor);
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Calcs
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="ec_shift_weighted"></param> 
        /// <returns></returns>
        private Decimal? CalculateTC_ShiftWeightedFiveMin(int rows, Decimal? ec_shift_weighted)
        {
            // Row 0 always gives 0; otherwise the result is the EC shift weighted value times the
            // factor.
            if (rows > 0 && ec_shift_weighted.HasValue)
            {
                return (ec_shift_weighted * mine_conversion_factor);
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Calcs
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="ec_fifteen_point"></param>
        /// <returns></returns>
        private Decimal? CalculateTC_FifteenPointFiveMin(int rows, Decimal? ec_fifteen_point)
        {
            // Rows 0 and 1 give 0; otherwise the result is the EC 15-point value times the factor.
            if (rows > 1 && ec_fifteen_point.HasValue)
            {
                return (ec_fifteen_point * mine_conversion_factor);
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Calcs
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="ec_ten_point"></param>
        /// <returns></returns>
        private Decimal? CalculateTC_TenPointFiveMin(int rows, Decimal? ec_ten_point)
        {
            // Rows 0 and 1 give 0; otherwise the result is the EC 10-point value times the factor.
            if (rows > 1 && ec_ten_point.HasValue)
            {
                return (ec_ten_point * mine_conversion_factor);
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Calcs
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="ec_five_point"></param>
        /// <returns></returns>
        private Decimal? CalculateTC_FivePointFiveMin(int rows, Decimal? ec_five_point)
        {
            // Rows 0 and 1 give 0; otherwise the result is the EC 5-point value times the factor.
            if (rows > 1 && ec_five_point.HasValue)
            {
                return (ec_five_point * mine_conversion_factor);
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Calcs the change between two filter readings per flow rate, scaled by the mine conversion factor
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="flow_rate"></param>
        /// <param name="ec_filter"></param>
        /// <param name="ec_filter_previous"></param>
        /// <returns></returns>
        private Decimal? CalculateTC_OnePointFiveMin(int rows, double flow_rate, Decimal? ec_filter, Decimal? ec_filter_previous)
        {
            // The rise from ec_filter_previous to ec_filter, divided by flow, times 1000 and times
            // the factor. It is 0 on rows 0 and 1, for a null ec_filter, or when there is no rise.
            // Example: 70 after 65, flow 0.85 and factor 1 give 5 / 0.85 × 1000 ≈ 5882.4.
            if (rows > 1 && ec_filter.HasValue)
            {
                if ((ec_filter - ec_filter_previous) > 0)
                {
                    Decimal? filter_weight_numerator = ec_filter - ec_filter_previous;
                    return ((((filter_weight_numerator / Convert.ToDecimal(flow_rate)) * 1000)) * mine_conversion_factor);
                }
            }
            return new Decimal(0);
        }
        /// <summary>
        /// Standard calc
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="flow_rate"></param>
        /// <param name="ec_filter"></param> 
        /// <param name="ec_shift_weighted"></param> 
        /// <param name="ts"></param> 
        private static void CalculateEC_ShiftWeightedFiveMin(int rows, double flow_rate, Decimal? ec_filter, ref Decimal? ec_shift_weighted, ref TimeSpan ts)
        {
            // Writes its result through ec_shift_weighted. Row 0 and a zero or null ec_filter give
            // 0. Otherwise the result is ec_filter / (elapsed minutes × flow) × 1000, so 40 after
            // 30 minutes at 0.85 gives 40 / 25.5 × 1000 ≈ 1568.6.
            if (rows > 0)
            {
                if ((!(ec_filter == new Decimal(0))) && !(ec_filter.Equals(null)))
                {
                    ec_shift_weighted = ec_filter / Convert.ToDecimal(((ts.TotalDays * 1440) * flow_rate)) * new Decimal(1000);
                }
                else
                {
                    ec_shift_weighted = new Decimal(0);
                }
            }
            else
            {
                ec_shift_weighted = new Decimal(0);
            }
        }

        /// <summary>
        /// Standard calc
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="flow_rate"></param>
        /// <param name="ec_filter"></param>
        /// <returns></returns>
        private Decimal? CalculateEC_FifteenPointFiveMin(int rows, double flow_rate, Decimal? ec_filter)
        {
            // Three rows back spans 15 minutes. Row 3 uses ec_filter itself, and later rows use
            // the rise since row-3 in column 3; rows 0–2, a null value or no rise give 0. Example:
            // 90 now, 60 three rows earlier, flow 0.85 give 30 / 12.75 × 1000 ≈ 2352.9.
            if (rows == 3 && !(ec_filter.Equals(null)))
            {
                if (ec_filter > 0)
                {
                    return ((ec_filter / (new Decimal(15) * Convert.ToDecimal(flow_rate))) * new Decimal(1000));
                }
            }
            else if (rows > 3 && !(ec_filter.Equals(null)))
            {
                if (((ec_filter) - Convert.ToDecimal(calculationTable[rows - 3, 3])) > 0)
                {
                    return (((ec_filter - Convert.ToDecimal(calculationTable[rows - 3, 3])) / (new Decimal(15) * Convert.ToDecimal(flow_rate))) * new Decimal(1000));
                }
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Standard calc
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="flow_rate"></param>
        /// <param name="ec_filter"></param>
        /// <returns></returns>
        private Decimal? CalculateEC_TenPointFiveMin(int rows, double flow_rate, Decimal? ec_filter)
        {
            // Two rows back with a divisor of 10 × flow. Row 2 uses the value itself, which equals
            // the rise from row 0 because row 0's ecMass is 0.
            if (rows == 2 && !(ec_filter.Equals(null)))
            {
                if (ec_filter > 0)
                {
                    return ((ec_filter / (new Decimal(10) * Convert.ToDecimal(flow_rate))) * new Decimal(1000));
                }
            }
            else if (rows > 2 && !(ec_filter.Equals(null)))
            {
                if (((ec_filter) - Convert.ToDecimal(calculationTable[rows - 2, 3])) > 0)
                {
                    return (((ec_filter - Convert.ToDecimal(calculationTable[rows - 2, 3])) / (new Decimal(10) * Convert.ToDecimal(flow_rate))) * new Decimal(1000));
                }
            }
            return new Decimal(0);
        }

        /// <summary>
        /// Standard calc
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="flow_rate"></param>
        /// <param name="ec_filter"></param>
        /// <returns></returns>
        private Decimal? CalculateEC_FivePointFiveMin(int rows, double flow_rate, Decimal? ec_filter)
        {
            // One row back with a divisor of 5 × flow. Row 1 uses the value itself, which matches
            // the rise form because row 0's ecMass is 0.
            if (rows == 1 && !(ec_filter.Equals(null)))
            {
                if (ec_filter > 0)
                {
                    return ((ec_filter / (new Decimal(5) * Convert.ToDecimal(flow_rate))) * new Decimal(1000));
                }
            }
            else if (rows > 1 && !(ec_filter.Equals(null)))
            {
                if (((ec_filter) - Convert.ToDecimal(calculationTable[rows - 1, 3])) > 0)
                {
                    return (((ec_filter - Convert.ToDecimal(calculationTable[rows - 1, 3])) / (new Decimal(5) * Convert.ToDecimal(flow_rate))) * new Decimal(1000));
                }
            }
            return new Decimal(0);
        }

        private void chartInitYXSeries(LineSeries2D ls, int min, int max)
        {
            // Gives the diagram a new Y axis with a fixed range. It runs only when the diagram has
            // no series, so the first line added sets the range for every later line.
            xyds = (XYDiagram2D)chartingAirTec.Diagram;
            xyds.AxisY = new AxisY2D();

            xyds.AxisY.Range = new AxisRange();
            xyds.AxisY.Range.MinValue = min;
            xyds.AxisY.Range.MaxValue = max;
        }

        /// <summary>
        /// Generate a line based on check of controls
        /// note - could make generic to reduce repition 
        /// </summary>
        /// <param name="title_name"></param>
        /// <param name="chartIDX"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        private void chartProcessLine(string title_name, int chartIDX, int min, int max)
        {
            // Shows a wait cursor while building. chartIDX is the calculationTable column to plot,
            // and min and max only take effect for the first line.
            statusBarUpdate("Building " + title_name + " chart...", false, Brushes.Yellow, true);
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                    new Action(() =>
                    {
                        // The line is created, added and filled inside Dispatcher.Invoke on the UI
                        // thread.
                        lineStack = new LineSeries2D();

                        if (chartingAirTec.Diagram.Series.Count == 0)
                        {
                            chartInitYXSeries(lineStack, min, max);
                        }

                        lineStack.DisplayName = title_name;
                        lineStack.CrosshairEnabled = true;
                        lineStack.CrosshairLabelVisibility = true;
                        // The arguments are the text labels from column 14.
                        lineStack.ArgumentScaleType = ScaleType.Auto;          

                        chartingAirTec.Diagram.Series.Add(lineStack);
                        chartPlotPoints(lineStack, title_name, chartIDX);
                    }));
        }

        /// <summary>
        /// Plots one column of the calculation table onto the series
        /// </summary>
        /// <param name="lss"></param>
        /// <param name="displayName"></param>
        /// <param name="index_chart"></param>
        private void chartPlotPoints(LineSeries2D lss, string displayName, int index_chart)
        {
            string this_val_string = string.Empty;

            // BeginInit and EndInit on the chart and the series batch the point additions into one
            // update.
            chartingAirTec.BeginInit();
            lss.BeginInit();

            lss.Points.Clear();
            string formatted_date;

            // Stops at the first null label, which marks the end of the kept rows.
            for (int i = 0; i < calculationTable.GetLength(0) && calculationTable[i, 14] != null; i++)
            {
                formatted_date = calculationTable[i, 14];
                // Rounds to two decimals by formatting and parsing back, so '160.10742' plots as
                // 160.11.
                this_val_string = string.Format("{0:0.00}", Convert.ToDouble(calculationTable[i, index_chart]));

                if (string.IsNullOrEmpty(this_val_string))
                {
                    this_val_string = "0.00";
                }

                theSeries = new SeriesPoint(formatted_date, Convert.ToDouble(this_val_string));

                lss.Points.Add(theSeries);
            }
            
            lss.EndInit();
            chartingAirTec.EndInit();

            statusBarUpdate("Chart " + displayName + " completed.", false, Brushes.WhiteSmoke);
        }

        /// <summary>
        /// Reads data from Airtec when connected
        /// </summary>
        private void readStoredData()
        {
            try
            {
                // Bulk mode is set before the command is written, so port_DataReceived already
                // uses ReadExisting when the reply begins.
                if (spRecieve != null && spRecieve.IsOpen)
                {
                    // we've acually passed in the full memory dump command nomenclature
                    isGetAllData = true;
                    spRecieve.Write("$read_data\n");

                }
                else
                {
                    MessageBox.Show("The COM port is currently closed.\n", "Port closed:",
                                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading stored data\n" + ex.Message,
                                       "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A wrapper method so we can write stored data out for exporting and/or charting
        /// </summary>
        private void readStoredDataProcess()
        {
            // Clears the info line. With an open port it then starts the stored-data read chosen
            // by the radio buttons, plus a charting-mode collection timer, and clears any plotted
            // lines.
            statusBarUpdate("", false, Brushes.WhiteSmoke);
            if (spRecieve != null)
            {
                if (spRecieve.IsOpen)
                {
                    if (rdoReadStoredData.IsChecked == true)
                    {
                        dgData.Items.Clear();
                        readStoredData();
                        // true selects OnTimedEventToUI, which exports without opening the folder.
                        startTimerForDataCollection(true);
                    }
                    else if (rdoReadStoredDataAndErase.IsChecked == true)
                    {
                        // The erase variant clears the grid and starts the timer only if the user
                        // confirmed.
                        if (readStoredDataAndErase())
                        {
                            dgData.Items.Clear();
                            startTimerForDataCollection(true);
                        }
                    }
                    // Clears plotted lines and unchecks every chart box.
                    chartClearAll();
                }
            }
        }

        /// <summary>
        /// Reads data from Airtec when connected then erases the memory after reading data
        /// </summary>
        private bool readStoredDataAndErase()
        {
            try
            {
                if (spRecieve != null && spRecieve.IsOpen)
                {
                    // Yes sends $dump_data in bulk mode. No ends bulk mode and reports the
                    // cancellation.
                    MessageBoxResult result = MessageBox.Show(BrineRenBusiness.MSG_STORED_DATA_ERASE, "Confirmation:", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                    if (result == MessageBoxResult.Yes)
                    {
                        // we've acually passed in the full memory dump command nomenclature
                        isGetAllData = true;
                        spRecieve.Write("$dump_data\n");
                        return true;
                    }
                    else
                    {
                        isGetAllData = false;
                        // Contains 'cancelled', so dataOutToGrid puts it on the status line.
                        dataOutToGrid("\n$dump_data data command cancelled");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show("The COM port is currently closed.\n", "Port closed:",
                                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading and erasing stored data\n" + ex.Message,
                                       "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private void startTimerForDataCollection(bool isDataForCharting = false)
        {
            // Starts a fresh 5-second System.Timers.Timer after disabling any previous one.
            // Elapsed runs on a thread-pool thread, and the chosen handler exports once a tick
            // sees an unchanged grid row count. Both modes set blnReportIsRunning.
            chartingFlag = isDataForCharting;
            statusBarUpdate("Collecting data, please wait...", false, Brushes.Yellow, true);

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                    new Action(() =>
                    {
                        if (aTimer != null)
                        {
                            aTimer.Enabled = false;
                        }
                        aTimer = new Timer();
                        // false sends ticks to OnTimedEventToFile, which opens the folder
                        // afterwards; true sends them to OnTimedEventToUI.
                        if (!isDataForCharting)
                        {
                            blnReportIsRunning = true;
                            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEventToFile);
                            aTimer.Interval = 5000;
                            aTimer.Enabled = true;
                        }
                        else
                        {
                            blnReportIsRunning = true;
                            aTimer.Elapsed += new ElapsedEventHandler(OnTimedEventToUI);
                            aTimer.Interval = 5000;
                            aTimer.Enabled = true;
                        }
                    }));

        }

        private bool isCurrentlyConnected()
        {
            // Checks only the combo selection. Empty text or the placeholder, which contains
            // 'PORT', shows a message and returns false.
            if (string.IsNullOrEmpty(cmbPortNames.Text) || cmbPortNames.Text.Contains("PORT"))
            {
                MessageBox.Show("A COM port was not found, or selected.\nPlease refresh and try again"
                            , "COM port not found:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get/set the winner of the calculated field
        /// </summary>
        /// <param name="update_existing_value">if true write to file</param>
        /// <returns>current (could be new) value</returns>
        private decimal mineConversionGetSetValue(bool update_existing_value = false)
        {
            // Reads the conversion factor from conversion_value.txt in the current directory,
            // creating an empty file if it is missing and treating empty content as '0.0'. Without
            // update it returns that value. With update it prompts until a positive decimal or the
            // unchanged text is entered, then saves a changed value and refreshes the stored data
            // and the chart title.
            decimal result;
            string file = System.Environment.CurrentDirectory + "\\conversion_value.txt";
            string previous_val;
            if (!File.Exists(file))
            {
                File.Create(file).Close();
            }
            // The whole file content is the value; the reader picks the encoding from a byte order
            // mark.
            using (StreamReader sr = new StreamReader(file, true))
            {
                previous_val = sr.ReadToEnd();
                if (string.IsNullOrEmpty(previous_val))
                {
                    previous_val = "0.0";
                }
                statusBarUpdate("Conversion factor is: " + previous_val, false, Brushes.Blue);
            }
            if (update_existing_value)
            {
                string new_val;
                // Repeats while the parsed value is not positive and the text differs from the
                // saved text. '-2' or 'abc' ask again and '1.5' ends the loop. An empty entry or
                // Cancel yields the saved text, which also ends the loop, even when it is '0.0'.
                do
                {
                    // show popup window to enter a value
                    new_val = Interaction.InputBox(BrineRenBusiness.MSG_MINE_CONVERSION_FACTOR, "Mine Conversion Factor", previous_val, -1, -1);

                    // if nothing was entered use previous value, otherwise continue to use new_val
                    if (string.IsNullOrEmpty(new_val))
                        new_val = previous_val;

                    // test that a valid decimal value was entered
                    bool success = Decimal.TryParse(new_val, out result);
                    // A failed parse leaves result at 0, so continue only jumps to the loop
                    // condition, which asks again unless the text equals the saved text.
                    if (!success)
                    {
                        if (new_val.Length < 4)
                        {
                            continue;
                        }
                    }
                } while (result <= 0 && !new_val.Equals(previous_val));

                // if new value entered is different than previous value, update file
                if (!previous_val.Equals(new_val))
                {
                    // Only a changed value is written, saved exactly as typed.
                    using (StreamWriter sw = new StreamWriter(file, false))
                    {
                        sw.Write(new_val);

                        // Selects the plain read option and reloads stored data from the device.
                        // readStoredDataProcess does nothing when the port is null or closed.
                        rdoReadStoredData.IsChecked = true;
                        statusBarUpdate("Conversion factor set to: " + new_val, false, Brushes.Yellow);
                        readStoredDataProcess();
                        if (rdoTC.IsChecked.Equals(true))
                        {
                            chartTitle.Content = ("TC Weighted Averages: (mine conversion factor of " + new_val + ")");
                        }
                        else
                        {
                            chartTitle.Content = ("EC Weighted Averages: (mine conversion factor of " + new_val + ")");
                        }
                    }
                }
                else
                {
                    statusBarUpdate("Mine conversion factor unchanged.", false, Brushes.Yellow);
                }
                // Returns the parsed value; the caller stores it in mine_conversion_factor.
                return result;
            }
            // Throws a FormatException if the file holds text that is not a decimal.
            return Convert.ToDecimal(previous_val);
        }

        private void chartClearAllECPoints()
        {
            // Clears every series, the TC ones included, and unchecks the EC boxes. Setting
            // IsChecked in code raises no Click event, so the per-line removal handlers never
            // index the emptied collection.
            chartingAirTec.Diagram.Series.Clear();

            ECTWA.IsChecked = false;
            ECShiftWeighted.IsChecked = false;
            ECShiftFivePoint.IsChecked = false;
            ECShiftTenPoint.IsChecked = false;
            ECShiftfifteenPoint.IsChecked = false;
        }

        private void chartClearAllTCPoints()
        {
            // Clears every series and unchecks the TC boxes.
            chartingAirTec.Diagram.Series.Clear();

            TCTWA.IsChecked = false;
            TCShiftWeighted.IsChecked = false;
            TCShiftFivePoint.IsChecked = false;
            TCShiftTenPoint.IsChecked = false;
            TCShiftfifteenPoint.IsChecked = false;
        }

        private void chartClearAll()
        {
            // Acts only when something is plotted. Both calls clear the same series collection,
            // then uncheck their own boxes.
            if (chartingAirTec.Diagram.Series.Count() > 0)
            {
                chartClearAllTCPoints();
                chartClearAllECPoints();
            }
        }

        /// <summary>
        /// print or preview the graph
        /// </summary>
        /// <param name="chartControl"></param>
        /// <param name="withPreview"></param>
        private void chartPrint(DevExpress.Xpf.Charts.ChartControl chartControl, bool withPreview = true) //the chart UI which is why it is here :)
        {
            try
            {
                // Prints a bitmap snapshot of the chart. An ImageEdit template bound to 'Content'
                // shows the bitmap made in CreateDetail as the single detail row.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                new Action(() =>
                {
                    FrameworkElementFactory element = new
                        FrameworkElementFactory(typeof(DevExpress.Xpf.Editors.ImageEdit));
                    element.SetBinding(DevExpress.Xpf.Editors.ImageEdit.SourceProperty, new Binding("Content"));
                    DataTemplate dt = new DataTemplate() { VisualTree = element };

                    DevExpress.Xpf.Printing.SimpleLink link = new DevExpress.Xpf.Printing.SimpleLink();
                    link.DetailCount = 1;
                    link.DetailTemplate = dt;
                    link.Landscape = true; //printing.  tweek to make sure it shows right
                    double width = chartControl.ActualWidth;
                    double height = chartControl.ActualHeight;
                    // Wide charts get 50-unit margins and are drawn at 80%, so 1400 × 700 becomes
                    // 1120 × 560.
                    if (chartControl.ActualWidth > 1000)
                    {
                        link.Margins.Left = link.Margins.Bottom = link.Margins.Top = link.Margins.Right = 50;
                        width *= 0.8;
                        height *= 0.8;
                    }
                    link.CreateDetail += (sl_s, sl_e) =>
                    {
                        // Paints the live chart through a VisualBrush into a DrawingVisual, then
                        // renders that at 96 DPI into a 32-bit bitmap of the computed size.
                        DrawingVisual dv = new DrawingVisual(); //print pupup
                        DrawingContext dc = dv.RenderOpen();
                        dc.DrawRectangle(new VisualBrush(chartControl), null, new Rect(0, 0, width, height));
                        dc.Close();
                        RenderTargetBitmap tb = new RenderTargetBitmap((int)width, (int)height, 96, 96,
                            PixelFormats.Pbgra32);
                        tb.Render(dv);
                        sl_e.Data = tb;
                    };
                    link.CreateDocument(false);
                    // Fits the document to a single page across.
                    link.PrintingSystem.Document.AutoFitToPagesWidth = 1;
                    if (withPreview)
                    {
                        link.ShowPrintPreviewDialog(Application.Current.MainWindow);
                    }
                    else
                    {
                        link.Print();
                    }
                }));

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error printing:\nAssure you are connected to a printer.\nn" + ex.Message, "PRINTING:",
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion User defined methods


        #region Events

        /// <summary>
        /// This method was needed specifically so we can put
        /// a loading message indicator in the status bar
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimedEventToFile(Object source, ElapsedEventArgs e)
        {
            // Export-timer tick on a thread-pool thread. If the grid row count matches the
            // previous tick, collection is treated as finished: the timer stops, and dataOutToFile
            // writes the raw CSV and opens its folder. Otherwise the new count is stored for the
            // next tick, 5 seconds later.
            statusBarUpdate("Exporting data to files, please wait...", false, Brushes.Yellow, true);
            if (gridRowCount == dgData.Items.Count)
            {
                // An empty Invoke at Input priority waits until the UI thread has run the
                // dataOutToGrid calls queued ahead of it at that priority.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                new Action(() =>
                {

                }));

                aTimer.Enabled = false;
                statusBarUpdate("Exporting data...", false, Brushes.Blue);
                // true opens the reports folder in Explorer after writing.
                dataOutToFile(true);
            }
            gridRowCount = dgData.Items.Count;
        }

        /// <summary>
        /// This method was needed specifically so we can put
        /// a loading message indicator in the status bar
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnTimedEventToUI(Object source, ElapsedEventArgs e)
        {

            // Charting-mode twin of OnTimedEventToFile. It uses the same unchanged-count test, but
            // shows no wait message at each tick and does not open the folder after exporting.
            if (gridRowCount == dgData.Items.Count)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                new Action(() =>
                {

                }));

                aTimer.Enabled = false;
                statusBarUpdate("Exporting data...", false, Brushes.Blue);
                // false writes the raw CSV without opening Explorer.
                dataOutToFile(false);
            }
            gridRowCount = dgData.Items.Count;
        }
        #endregion Events

        #region UI events

        /// <summary>
        /// Clears memory on the Airtec device
        /// </summary>
        private void mnuEraseMemory_Click(object sender, RoutedEventArgs e)
        {
            EraseMemory();
        }

        private void EraseMemory()
        {
            // Requires the handshake. The device's 'memory erase complete' reply is picked up in
            // dataOutToGrid's last branch and reported there. The wait cursor stays until a later
            // status update clears it.
            if (isDeviceConnected)
            {
                spRecieve.Write("$erase\n");
                statusBarUpdate("Erasing data,Please wait...", false, Brushes.Yellow, true);
            }
            else
            {
                statusBarUpdate("Device is not connected.", false, Brushes.WhiteSmoke);
            }
        }

        /// <summary>
        /// Recalculates the connected com/port com names
        /// </summary>
        private void mnuRefreshPorts_Click(object sender, RoutedEventArgs e)
        {
            // On failure populatePortList has already shown the 'not detected' message, so nothing
            // more is shown here.
            if (!populatePortList())
            {
                return;
            }
            statusBarUpdate("COM ports refreshed.", false, Brushes.WhiteSmoke);
        }

        /// <summary>
        /// A place for the pesky paragraph 15 :)
        /// </summary>
        private void mnuLegalDisclaimer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LegalDisclaimerWindow objLegalDisclaimer = new LegalDisclaimerWindow();
                objLegalDisclaimer.Owner = this;
                objLegalDisclaimer.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                objLegalDisclaimer.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// This launches the help text
        /// </summary>
        private void mnuAboutAirtec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(helpFilename))
                {
                    AboutAirtecWindow objAirtecWindow = new AboutAirtecWindow(helpFilename);
                    objAirtecWindow.Owner = this;
                    objAirtecWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    objAirtecWindow.ShowDialog();
                }
                else
                {
                    MessageBox.Show("Couldnot find file " + helpFilename);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void mnuHelpAirtec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process myShell = new Process();
                myShell.StartInfo.FileName = string.Format("{0}Help\\Airtec - SW-HELP-EN_V2.0.pdf", AppDomain.CurrentDomain.BaseDirectory);
                myShell.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Load imgStoredDataOut data from the device
        /// </summary>
        private void imgStoredDataOut_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clears the export list as well as the grid, so the next export holds only the new
            // read.
            lstGridClone.Clear();
            dgData.Items.Clear();
            lblCommandOutput.Text = "";
            readStoredDataProcess();
        }

        /// <summary>
        /// He's reading the serial port (incoming data from device) and putting text in another method (up the page a bit) kind of a hot-potato game none wants to hold he data...
        /// </summary>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Raised on a SerialPort worker thread, so each read is queued to the UI thread with
            // BeginInvoke at Input priority, in arrival order. Read errors are only written to the
            // console.
            try
            {
                // read all the data from the com port since there could be a couple lines here...
                if (isGetAllData)
                {
                    // Bulk mode takes whatever is buffered, which may end mid-line; dataOutToGrid
                    // reassembles lines through strBuffer.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SetTextCallback(dataOutToGrid), spRecieve.ReadExisting());
                }
                else
                {
                    // below reads from the com port up to the carriage return (one line only)
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SetTextCallback(dataOutToGrid), spRecieve.ReadTo("\r"));
                }

            }
            catch (Exception eu)
            {
                Console.WriteLine(eu.Message);
            }
        }

        /// <summary>
        /// Connects to or disconnects from the selected com port. Calls port_DataReceived.
        /// </summary>
        private void imgConnect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles the connection. The combo box is disabled only if opening succeeded, because
            // serialPortOpenRecieve clears isConnected on failure.
            if (!isCurrentlyConnected())
            {
                return;
            }

            if (!isConnected)
            {
                isGetAllData = false; //only status commands
                serialPortOpenRecieve(cmbPortNames.Text); //manage status bar too
                cmbPortNames.IsEnabled = !isConnected;
            }
            else
            {
                if (spRecieve != null)
                {
                    if (spRecieve.IsOpen)
                    {
                        serialPortClose(spRecieve); //manage status bar too
                    }
                }
            }
        }

        /// <summary>
        /// Tears down the app
        /// </summary>
        private void menuExit_OnClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Clean up the serial port if we are connected at the time of close
        /// </summary>
        private void frmMainClosing_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closes an open port when the window closes; serialPortClose also resets the
            // connection UI.
            if (spRecieve != null)
            {
                if (spRecieve.IsOpen)
                {
                    serialPortClose(spRecieve);
                }
            }
        }

        /// <summary>
        /// If they hit enter, process the command
        /// </summary>
        private void txtCommandBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (spRecieve != null)
            {
                if (spRecieve.IsOpen)
                {
                    if (e.Key == System.Windows.Input.Key.Return)
                    {
                        // The pattern is not anchored, so any text containing one of these words
                        // anywhere passes: '$status' and 'xstatus' both match, 'hello' does not.
                        string pattern = @"(tc_factor|ec_factor|set_time|set_date|set_day|status|faults|erase|alarm_msg|ec_on|adv_on|enable_auto_range)";
                        Regex r = new Regex(pattern);
                        Match m = r.Match(txtCommandBox.Text);
                        lblCommandOutput.Visibility = Visibility.Visible;


                        if (m.Success) // Technically you could setup custom commands...
                        {
                            // Erase requests go through EraseMemory, which checks the handshake
                            // first. Other matches are sent exactly as typed plus '\n'.
                            if (txtCommandBox.Text.Contains("$erase"))
                            {
                                EraseMemory();
                                return;
                            }
                            else
                            {
                                spRecieve.Write(txtCommandBox.Text + "\n");
                            }
                        }
                        else
                        {
                            lblCommandOutput.Text = "invalid command";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sync the clock with the machine running the app
        /// </summary>
        private void mnuSetClock_Click(object sender, RoutedEventArgs e)
        {
            if (spRecieve != null)
            {
                if (spRecieve.IsOpen)
                {
                    try
                    {
                        string hr, min, sec, mth, yer, day;

                        //Warning if we are at Y2100 this could cause issues parsing YEAR
                        //I have removed the beginning 20 as this will not transfer, 11 46 01
                        //t & d letters needed to differnentiate time from data commands
                        hr = ((System.DateTime.Now.Hour.ToString().Length >= 2) ? System.DateTime.Now.Hour.ToString() : "0" + System.DateTime.Now.Hour.ToString());
                        min = ((System.DateTime.Now.Minute.ToString().Length >= 2) ? System.DateTime.Now.Minute.ToString() : "0" + System.DateTime.Now.Minute.ToString());
                        sec = ((System.DateTime.Now.Second.ToString().Length >= 2) ? System.DateTime.Now.Second.ToString() : "0" + System.DateTime.Now.Second.ToString());
                        // Sends the time as 't' plus zero-padded HH:mm:ss, so 9:05:03 becomes
                        // '$set_time,t09:05:03'.
                        spRecieve.Write("$set_time," + "t" + hr + ":" + min + ":" + sec + "\n");

                        mth = ((System.DateTime.Now.Month.ToString().Length >= 2) ? System.DateTime.Now.Month.ToString() : "0" + System.DateTime.Now.Month.ToString());
                        yer = ((System.DateTime.Now.Year.ToString().Substring(2, 2).Length >= 2) ? System.DateTime.Now.Year.ToString().Substring(2, 2) : "0" + System.DateTime.Now.Year.ToString().Substring(2, 2));
                        day = ((System.DateTime.Now.Day.ToString().Length >= 2) ? System.DateTime.Now.Day.ToString() : "0" + System.DateTime.Now.Day.ToString());

                        // Sends the date right after the time, as 'd' plus the two-digit year,
                        // month and day separated by colons, each zero-padded.
                        spRecieve.Write("$set_date," + "d" + yer + ":" + mth + ":" + day + "\n");
                        statusBarUpdate("Airtec date/time synced successfully...", false, Brushes.Yellow);
                    }
                    catch (Exception)
                    {
                        statusBarUpdate("Error synching Airtec time...", false, Brushes.DarkRed);
                    }
                }
            }
        }
        #endregion UI events

        #region Charts
        private void tabParent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The chart tab shows the data-loading and chart option groups and hides the
            // connection, export and command controls; any other tab restores them. This title
            // uses the TC wording whichever radio is set.
            if (tabChart.IsSelected)
            {
                chartTitle.Content = "TC Weighted Averages: (mine factor of " + mine_conversion_factor + ")";
                
                mnuPrintChart.IsEnabled = true;

                //Disable connectin group for charts
                grpConnect.Visibility = Visibility.Hidden;
                grpExportOptions.Visibility = Visibility.Hidden;
                txtCommandBox.Visibility = Visibility.Hidden;
                lblCommandOutput.Visibility = Visibility.Hidden;

                rectConnect.Visibility = Visibility.Hidden;
                rectCommands.Visibility = Visibility.Hidden;

                grpGetData.Visibility = Visibility.Visible;
                grpChartOptions.Visibility = Visibility.Visible;
                grpChartOptions.Margin = new Thickness(0, 115, 0, 0);
                grpChartOptions.Height = 185;

                rectOptions.Margin = new Thickness(0, -35, 0, 0);
                rectOptions.Height = 310;
            }
            else
            {
                mnuPrintChart.IsEnabled = false;

                grpConnect.Visibility = Visibility.Visible;
                grpExportOptions.Visibility = Visibility.Visible;
                txtCommandBox.Visibility = Visibility.Visible;
                lblCommandOutput.Visibility = Visibility.Visible;

                rectConnect.Visibility = Visibility.Visible;
                rectCommands.Visibility = Visibility.Visible;

                grpGetData.Visibility = Visibility.Hidden;
                grpChartOptions.Visibility = Visibility.Hidden;
                grpChartOptions.Margin = new Thickness(0, 0, 0, 0);

                rectOptions.Margin = new Thickness(0, 0, 0, -24);
                rectOptions.Height = 145;
            }
        }

        private void TCShiftWeighted_Click(object sender, RoutedEventArgs e)
        {
            // Needs a table allocated for at least three input rows (upper bound 2). Otherwise it
            // returns, and the box keeps whatever state the click gave it.
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2)
            {
                return;
            }

            if (TCShiftWeighted.IsChecked == true) //Time-Weighted Average
            {
                chartIDIndex++;
                // The new line is appended, so the current series count is its index.
                idxTCShiftMain = chartingAirTec.Diagram.Series.Count();
                
                // Column 13 is TC shift weighted. The range -300..400 applies only if this is the
                // first line on the diagram.
                chartProcessLine("Shift weighted", 13, -300, 400);
            }
            else //remove it
            {
                // Unchecking empties the line and its legend name but leaves it in the collection,
                // so the other stored indices stay valid.
                chartingAirTec.Diagram.Series[idxTCShiftMain].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxTCShiftMain].Points.Clear();

                chartIDIndex--; //resetting so our array is ok :)
            }
        }

        private void TCShiftFivePoint_Click(object sender, RoutedEventArgs e)
        {
            // Besides the table check, needs at least 5 input rows. Otherwise the box is unchecked
            // and a message explains why.
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2 || lstGridCloneCleaned.Count < 5)
            {
                TCShiftFivePoint.IsChecked = false;
                plotNumberInsufficent(5);
                return;
            }

            if (TCShiftFivePoint.IsChecked == true) //5-Point
            {
                chartIDIndex++;
                idxTCShiftFivePoint = chartingAirTec.Diagram.Series.Count();
                // Column 10 is TC 5-point. The range -100..700 applies only to a first line.
                chartProcessLine("5-Point", 10, -100, 700);
            }
            else //remove it
            {
                chartingAirTec.Diagram.Series[idxTCShiftFivePoint].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxTCShiftFivePoint].Points.Clear();
                chartIDIndex--;
            }

        }

        private void TCTWA_Click(object sender, RoutedEventArgs e)
        {
            // Same table check as the other lines; no minimum point count.
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2)
            {
                return;
            }

            if (TCTWA.IsChecked == true) //EC OEL ug/m3
            {
                chartIDIndex++;

                idxTCTWA = chartingAirTec.Diagram.Series.Count();

                // Column 9 is TC TWA.
                chartProcessLine("8-hour TWA", 9, -100, 700);
            }
            else //remove it
            {
                chartingAirTec.Diagram.Series[idxTCTWA].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxTCTWA].Points.Clear();

                chartIDIndex--;
            }
        }

        private void TCShiftTenPoint_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least 10 input rows.
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2 || lstGridCloneCleaned.Count < 10)
            {
                TCShiftTenPoint.IsChecked = false;
                plotNumberInsufficent(10);
                return;
            }

            if (TCShiftTenPoint.IsChecked == true) //10-Point
            {
                chartIDIndex++;

                idxTCShiftTenPoint = chartingAirTec.Diagram.Series.Count();

                // Column 11 is TC 10-point.
                chartProcessLine("10-Point", 11, -100, 600);
            }
            else //remove it
            {

                chartingAirTec.Diagram.Series[idxTCShiftTenPoint].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxTCShiftTenPoint].Points.Clear();
                chartIDIndex--;
            }

        }

        private void TCShiftfifteenPoint_Click(object sender, RoutedEventArgs e)
        {
            // Needs at least 15 input rows.
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2 || lstGridCloneCleaned.Count < 15)
            {
                TCShiftfifteenPoint.IsChecked = false;
                plotNumberInsufficent(15);
                return;
            }
            if (TCShiftfifteenPoint.IsChecked == true) //15-Point
            {
                chartIDIndex++;

                idxTCShiftFifteenPoint = chartingAirTec.Diagram.Series.Count();

                // Column 12 is TC 15-point.
                chartProcessLine("15-Point", 12, -100, 600);
            }
            else //remove it
            {

                chartingAirTec.Diagram.Series[idxTCShiftFifteenPoint].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxTCShiftFifteenPoint].Points.Clear();
                chartIDIndex--;
            }

        }

        /// <summary>
        /// Inform the user that there are not enough points for the chart to build
        /// </summary>
        private void plotNumberInsufficent(int min)
        {
            // min is the point count the chosen line requires: 5, 10 or 15.
            MessageBox.Show("You must have atleast " + min + " points to plot.", "MORE DATA NEEDED:", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void ECTWA_Click(object sender, RoutedEventArgs e)
        {
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2)
            {
                return;
            }

            if (ECTWA.IsChecked == true) //EC OEL ug/m3
            {
                chartIDIndex++;

                idxECTWA = chartingAirTec.Diagram.Series.Count();

                // Column 4 is EC TWA, with a range of -80..300 if this is the first line.
                chartProcessLine("8-hour TWA", 4, -80, 300);
            }
            else //remove it
            {
                chartingAirTec.Diagram.Series[idxECTWA].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxECTWA].Points.Clear();

                chartIDIndex--;
            }
        }


        private void ECShiftWeighted_Click(object sender, RoutedEventArgs e)
        {
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2)
            {
                return;
            }

            if (ECShiftWeighted.IsChecked == true) //Time-Weighted Average
            {
                chartIDIndex++;
                idxECShiftMain = chartingAirTec.Diagram.Series.Count();

                // Column 8 is EC shift weighted.
                chartProcessLine("EC Shift Weighted Avg.", 8, -80, 300);
            }
            else //remove it
            {
                chartingAirTec.Diagram.Series[idxECShiftMain].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxECShiftMain].Points.Clear();

                chartIDIndex--; //resetting so our array is ok :)
            }
        }

        private void ECShiftFivePoint_Click(object sender, RoutedEventArgs e)
        {
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2 || lstGridCloneCleaned.Count < 5)
            {
                ECShiftFivePoint.IsChecked = false;
                plotNumberInsufficent(5);
                return;
            }

            if (ECShiftFivePoint.IsChecked == true) //5-Point
            {
                chartIDIndex++;
                idxECShiftFivePoint = chartingAirTec.Diagram.Series.Count();

                // Column 5 is EC 5-point.
                chartProcessLine("5-Point", 5, -100, 500);
            }
            else //remove it
            {

                chartingAirTec.Diagram.Series[idxECShiftFivePoint].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxECShiftFivePoint].Points.Clear();
                chartIDIndex--;
            }

        }

        private void ECShiftTenPoint_Click(object sender, RoutedEventArgs e)
        {
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2 || lstGridCloneCleaned.Count < 10)
            {
                ECShiftTenPoint.IsChecked = false;
                plotNumberInsufficent(10);
                return;
            }

            if (ECShiftTenPoint.IsChecked == true) //10-Point
            {
                chartIDIndex++;
                idxECShiftTenPoint = chartingAirTec.Diagram.Series.Count();

                // Column 6 is EC 10-point.
                chartProcessLine("10-Point", 6, -50, 500);
            }
            else //remove it
            {

                chartingAirTec.Diagram.Series[idxECShiftTenPoint].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxECShiftTenPoint].Points.Clear();
                chartIDIndex--;
            }

        }

        private void ECShiftfifteenPoint_Click(object sender, RoutedEventArgs e)
        {
            if (calculationTable == null || calculationTable.GetUpperBound(0) < 2 || lstGridCloneCleaned.Count < 15)
            {
                ECShiftfifteenPoint.IsChecked = false;
                plotNumberInsufficent(15);
                return;
            }

            if (ECShiftfifteenPoint.IsChecked == true) //15-Point
            {
                chartIDIndex++;
                idxECShiftFifteenPoint = chartingAirTec.Diagram.Series.Count();

                // Column 7 is EC 15-point.
                chartProcessLine("15-Point", 7, -50, 500);
            }
            else //remove it
            {

                chartingAirTec.Diagram.Series[idxECShiftFifteenPoint].DisplayName = null; //removing the display name
                chartingAirTec.Diagram.Series[idxECShiftFifteenPoint].Points.Clear();
                chartIDIndex--;
            }

        }

        private void chkExportData_Click(object sender, RoutedEventArgs e)
        {
            // Export without charting: requires an open port, asks for confirmation, sends
            // $read_data and starts the export timer, whose tick opens the folder when done.
            if (spRecieve == null || !spRecieve.IsOpen)
            {
                MessageBox.Show("The COM port is currently closed.\n", "Port closed:",
                                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            MessageBoxResult result = MessageBox.Show("OK to continue", "Confirmation:", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes)
            {
                // isGetAllData is not set here, so replies are read one line at a time, and $data
                // rows reach the grid only if bulk mode is still on; $rd-data rows are always
                // parsed.
                spRecieve.Write("$read_data\n");
                startTimerForDataCollection(false);
            }
        }

        private void chkLoadData_Click(object sender, RoutedEventArgs e)
        {

            // Loads a CSV without splitting it into sessions. It skips the header, joins the first
            // 11 fields of each line with '|', and builds and saves the calculation table when
            // there are more than two rows. A line with fewer than 11 fields throws
            // IndexOutOfRangeException, which the general handler reports as a read error.
            lstGridCloneCleaned = new List<string>();
            OpenFileDialog dialog = null;
            try
            {
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                dialog = new OpenFileDialog();
                dialog.Title = "Select data to be used for charting.";
                dialog.Filter = "Text Files|*.txt;*.csv;";
                dialog.InitialDirectory = appPath;
                bool? b = dialog.ShowDialog();

                if (b == true)
                {
                    statusBarUpdate("Loading data for charting, please wait...", false, Brushes.Yellow, true);
                    int row = 0; //reset row number
                    string line = string.Empty;

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                    new Action(() =>
                    {
                       
                        using (System.IO.StreamReader myStreamReader = System.IO.File.OpenText(dialog.FileName))
                        {
                            var data = new string[1];
                            while ((line = myStreamReader.ReadLine()) != null)
                            {
                                if (row > 0)
                                {
                                    data = line.Split(',');
                                    lstGridCloneCleaned.Add(data[0] + "|" + data[1] + "|" + data[2] + "|" + data[3] + "|" + data[4] + "|" + data[5] + "|" + data[6] + "|" + data[7]
                                        + "|" + data[8] + "|" + data[9] + "|" + data[10]);
                                }
                                row++;
                            }
                        }
                    }));

                    grpChartOptions.IsEnabled = true;
                    statusBarUpdate("Creating calculation data...", false, Brushes.Yellow, true);
                    // iSampleRate is left over from the last session load; 0 or 1 selects the
                    // 1-minute table.
                    if (iSampleRate == 1)
                    {
                        if (lstGridCloneCleaned.Count > 2)
                        {
                            array_calculated_data = createCalculationsTable();
                        }
                    }
                    else if (iSampleRate == 5)
                    {
                        if (lstGridCloneCleaned.Count > 2)
                        {
                            array_calculated_data = createCalculationsTableFor5Minute();
                        }
                    }
                    else
                    {
                        if (lstGridCloneCleaned.Count > 2)
                        {
                            array_calculated_data = createCalculationsTable();
                        }
                    }

                    statusBarUpdate("Saving calculation data to file...", false, Brushes.Yellow, true);
                    if (lstGridCloneCleaned.Count > 2)
                    {
                        saveToFileCalculationTable(array_calculated_data);
                    }

                    statusBarUpdate("Filename:  " + dialog.SafeFileName, false, Brushes.White);
                }
            }
            catch (InvalidDateException idex)
            {
                MessageBox.Show(idex.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                statusBarUpdate("", false, Brushes.Blue);
                MessageBox.Show("An error occurred while opening or reading file.\n" + ex.Message, "Error:",
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                dialog = null;
            }
        }

        private void txtCommandBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Placeholder handling: focus clears the hint text and left-aligns the box, and losing
            // focus with empty text restores the centred hint.
            if (txtCommandBox.Text.Contains("enter Airtec commands..."))
            {
                txtCommandBox.TextAlignment = TextAlignment.Left;
                txtCommandBox.Text = string.Empty;
            }
        }

        private void txtCommandBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtCommandBox.Text == string.Empty)
            {
                txtCommandBox.TextAlignment = TextAlignment.Center;
                txtCommandBox.Text = "enter Airtec commands...";
            }
        }

        private void txtMineFactor_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only validates the typed text. The title shows the stored
                // mine_conversion_factor, which this handler leaves unchanged. Input that is not
                // numeric or not positive puts a hint on the info line.
                decimal converted = Convert.ToDecimal(((TextBox)sender).Text);
                if (converted <= 0)
                {
                    throw new Exception();
                }
                chartTitle.Content = "Weighted Averages: (mine conversion factor of " + mine_conversion_factor + ")";
            }
            catch (Exception)
            {
                statusBarUpdate("Please enter a decimal value greater than zero.", false, Brushes.Yellow);
            }
        }

        private void rdoTC_Click(object sender, RoutedEventArgs e)
        {
            // Switching to TC clears all plotted lines and unchecks the EC boxes, then shows the
            // TC checkbox panel.
            if (chartingAirTec.Diagram.Series.Count > 0)
            {
                chartClearAllECPoints();
            }
            ECChartStacks.Visibility = Visibility.Collapsed;
            TCChartStacks.Visibility = Visibility.Visible;
            statusBarUpdate("", false, Brushes.WhiteSmoke);
            chartTitle.Content = "TC Weighted Averages: (mine conversion factor of " + mine_conversion_factor + ")";
        }

        private void rdoEC_Click(object sender, RoutedEventArgs e)
        {
            // Switching to EC clears all plotted lines and unchecks the TC boxes, then shows the
            // EC checkbox panel.
            if (chartingAirTec.Diagram.Series.Count > 0)
            {
                chartClearAllTCPoints();
            }
            ECChartStacks.Visibility = Visibility.Visible;
            TCChartStacks.Visibility = Visibility.Collapsed;
            statusBarUpdate("", false, Brushes.WhiteSmoke);
            chartTitle.Content = "EC Weighted Averages: (mine conversion factor of " + mine_conversion_factor + ")";
        }

        private void mnuPrintChart_Click(object sender, RoutedEventArgs e)
        {
            chartPrint(chartingAirTec, true);
        }

        private void mnuOpenSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creates the reports folder if needed, so Explorer opens an existing folder.
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }
                Process.Start("explorer.exe", appPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while opening folder.\n" + ex.Message, "Error:",
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void mnuSetConversion_Click(object sender, RoutedEventArgs e)
        {
            // Prompts for a new factor, saves it if it changed, and keeps the value returned.
            mine_conversion_factor = mineConversionGetSetValue(true);
        }

        private void imgClearAllPoints_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (chartingAirTec.Diagram.Series.Count() > 0)
            {
                chartClearAll();
            }
        }

        private void imgSelectFileToEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same as opening the save location, but any error is ignored.
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                Process.Start("explorer.exe", appPath);
            }
            catch (Exception)
            {
                
            }
        }
        #endregion Charts

        #region File Upload
        private void imgSelectFile_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Shadows the field of the same name, so the single-session result below stays in this
            // method. The chart handlers read calculationTable, which the calculation methods fill
            // directly.
            string[,] array_calculated_data = null;

            // The list and the chart are cleared before the dialog opens; cancelling leaves them
            // empty.
            if (lstGridCloneCleaned != null)
                lstGridCloneCleaned.Clear();

            if (chartingAirTec.Diagram.Series.Count() > 0)
            {
                chartClearAll();
            }

            int row = 0; //reset row number
            array_calculated_data = null;
            string line = string.Empty;
            lstGridCloneCleaned = new List<string>();
            OpenFileDialog dialog = null;

            try
            {
                if (!Directory.Exists(appPath))
                {
                    Directory.CreateDirectory(appPath);
                }

                dialog = new OpenFileDialog();
                dialog.Title = "Select data to be used for charting.";
                dialog.Filter = "Text Files|*.txt;*.csv;";
                dialog.InitialDirectory = appPath;
                bool? b = dialog.ShowDialog();

                if (b == true)
                {
                    // One empty session receives the first rows.
                    objRecordingSessionFile.lstRecordingSessions.Clear();

                    objRecordingSessionFile.lstRecordingSessions.Add(new RecordingSession());

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Input,
                    new Action(() =>
                    {
                        using (StreamReader myStreamReader = File.OpenText(dialog.FileName))
                        {
                            strSafeFilename = dialog.SafeFileName;

                            string[] data1 = null;

                            DateTime dtPrevious = new DateTime();
                            DateTime dtNext = new DateTime();
                            TimeSpan tsSampleRate = TimeSpan.Zero;
                            while ((line = myStreamReader.ReadLine()) != null)
                            {
                                if (row > 0)
                                {
                                    data1 = line.Split(',');
                                    // Lines without exactly 11 fields, or with any empty field,
                                    // are skipped before row is incremented, so when the first
                                    // data line is skipped the next one is treated as the first.
                                    if (data1.Length != 11 || data1.Any(item => item.Equals(string.Empty)))
                                    {
                                        continue;
                                    }

                                    RecordingSessionEntry objRecordingSessionEntry = new RecordingSessionEntry();
                                    objRecordingSessionEntry.strCommand = data1[0];
                                    // The time is normalised to HH:mm and dashes in the date
                                    // become slashes, matching strFormatDateTime. Times or numbers
                                    // that cannot be parsed throw and end the load with an error
                                    // box.
                                    objRecordingSessionEntry.strTime = Convert.ToDateTime(data1[1]).ToString("HH:mm");
                                    objRecordingSessionEntry.strDate = data1[2].Replace('-', '/');
                                    objRecordingSessionEntry.strRawVoltage = data1[3];
                                    objRecordingSessionEntry.strFlowSensor = data1[4];
                                    objRecordingSessionEntry.decFlowLevel = Convert.ToDecimal(data1[5]);
                                    objRecordingSessionEntry.decSensorGain = Convert.ToDecimal(data1[6]);
                                    objRecordingSessionEntry.decTWAValue = Convert.ToDecimal(data1[7]);
                                    objRecordingSessionEntry.decFiveMinEC = Convert.ToDecimal(data1[8]);
                                    objRecordingSessionEntry.decECValue = Convert.ToDecimal(data1[9]);
                                    objRecordingSessionEntry.decFalutCode = Convert.ToDecimal(data1[10]);

                                    if (row == 1)
                                    {
                                        // The first line of a session only sets the reference
                                        // time.
                                        if (!DateTime.TryParseExact(objRecordingSessionEntry.strDate + " " + objRecordingSessionEntry.strTime, strFormatDateTime, culture, DateTimeStyles.None, out dtPrevious))
                                        {
                                            throw new InvalidDateException("Invalid date/time");
                                        }

                                        objRecordingSessionFile.lstRecordingSessions.Last().lstRecordingSessionEntries.Add(objRecordingSessionEntry);
                                    }
                                    else
                                    {
                                        if (!DateTime.TryParseExact(objRecordingSessionEntry.strDate + " " + objRecordingSessionEntry.strTime, strFormatDateTime, culture, DateTimeStyles.None, out dtNext))
                                        {
                                            throw new InvalidDateException("Invalid date/time");
                                        }
                                        // Gap to the previous line. A session takes its first gap
                                        // as its rate, and a different gap starts a new session.
                                        // Lines at 10:00, 10:01, 10:02, 10:07, 10:12 and 10:17
                                        // give a 1-minute session of three, then a session from
                                        // 10:07 whose rate is set by the 10:12→10:17 gap to 5
                                        // minutes.
                                        tsSampleRate = dtNext.Subtract(dtPrevious);

                                        if (objRecordingSessionFile.lstRecordingSessions.Last().tsSampleRate == TimeSpan.Zero)
                                        {
                                            objRecordingSessionFile.lstRecordingSessions.Last().tsSampleRate = tsSampleRate;
                                        }
                                        else if (objRecordingSessionFile.lstRecordingSessions.Last().tsSampleRate != tsSampleRate)
                                        {
                                            objRecordingSessionFile.lstRecordingSessions.Add(new RecordingSession());
                                            // row becomes 1 after the increment below, so the next
                                            // line is handled as a session's first line.
                                            row = 0;
                                        }

                                        objRecordingSessionFile.lstRecordingSessions.Last().lstRecordingSessionEntries.Add(objRecordingSessionEntry);

                                        // The current line becomes the reference for the next gap.
                                        if (!DateTime.TryParseExact(objRecordingSessionEntry.strDate + " " + objRecordingSessionEntry.strTime, strFormatDateTime, culture, DateTimeStyles.None, out dtPrevious))
                                        {
                                            throw new InvalidDateException("Invalid date/time");
                                        }
                                    }
                                }
                                row++;
                            }
                        }
                    }));

                    // Drops sessions with fewer than 5 entries and fills each remaining one's
                    // start, end and point count for the picker grid.
                    CalculatePopupData(objRecordingSessionFile);

                    // With several sessions the picker's Save handler does the rest. With one or
                    // none, session 0 is used directly, and an empty list only shows a message.
                    if (objRecordingSessionFile.lstRecordingSessions.Count > 1)
                    {
                        objPopUpWindow = null;

                        InitializeMultipleSessionPopUpWindow();
                        objPopUpWindow.Owner = this;
                        objPopUpWindow.sessionGrid.ItemsSource = objRecordingSessionFile.lstRecordingSessions;
                        objPopUpWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        objPopUpWindow.ShowDialog();
                    }
                    else
                    {
                        statusBarUpdate("Loading data for charting, please wait...", false, Brushes.Yellow, true);
                        ConstructDataForCalculations(objRecordingSessionFile, null);
                        array_calculated_data = EnableOptionsAndDoCalculations(array_calculated_data);
                    }
                }
            }
            catch (InvalidDateException idex)
            {
                MessageBox.Show(idex.Message, "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                statusBarUpdate("", false, Brushes.Blue);
                MessageBox.Show("An error occurred while opening or reading the file.\n" + strSafeFilename +"\n\n" + ex.Message, "Error:",
                               MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                dialog = null;
            }
        }

        private string[,] EnableOptionsAndDoCalculations(string[,] array_calculated_data)
        {
            try
            {
                // Disables the chart options when no rows were loaded. Otherwise, with more than
                // two rows, it builds the table with the 5-minute method for an iSampleRate of 5
                // and the 1-minute method for any other value, then saves it to CSV and shows the
                // file name. Sessions reach here with at least 5 entries, since CalculatePopupData
                // drops smaller ones.
                if (lstGridCloneCleaned.Count == 0)
                {
                    grpChartOptions.IsEnabled = false;
                    statusBarUpdate("", false, Brushes.Blue);
                }
                else
                {
                    grpChartOptions.IsEnabled = true;
                    statusBarUpdate("Creating calculation data...", false, Brushes.Yellow);
                    if (iSampleRate == 1)
                    {
                        if (lstGridCloneCleaned.Count > 2)
                        {
                            array_calculated_data = createCalculationsTable();
                        }
                    }
                    else if (iSampleRate == 5)
                    {
                        if (lstGridCloneCleaned.Count > 2)
                        {
                            array_calculated_data = createCalculationsTableFor5Minute();
                        }
                    }
                    else
                    {
                        if (lstGridCloneCleaned.Count > 2)
                        {
                            array_calculated_data = createCalculationsTable();
                        }
                    }

                    statusBarUpdate("Saving calculation data to file...", false, Brushes.Yellow, true);
                    saveToFileCalculationTable(array_calculated_data);
                    statusBarUpdate("Filename:  " + strSafeFilename, false, Brushes.Blue);
                }

                return array_calculated_data;
            }
            catch
            {
                throw;
            }
        }

        private void ConstructDataForCalculations(RecordingSessionFile recordingSessionFile, RecordingSessionArgs selectedObject)
        {
            try
            {
                if (selectedObject == null)
                {
                    if (recordingSessionFile.lstRecordingSessions.Count > 0)
                    {
                        // Exactly 5 minutes between entries gives 5 and anything else gives 1, so
                        // 2- or 10-minute sessions use the 1-minute table. The entries are
                        // appended, and callers supply a fresh list.
                        iSampleRate = (recordingSessionFile.lstRecordingSessions[0].tsSampleRate == TimeSpan.Parse("00:05")) ? 5 : 1;
                        foreach (RecordingSessionEntry item in recordingSessionFile.lstRecordingSessions[0].lstRecordingSessionEntries)
                        {
                            // The decimal fields are turned back into text in their default format
                            // before joining.
                            lstGridCloneCleaned.Add(item.strCommand + "|" + item.strTime + "|" + item.strDate + "|" +
                                    item.strRawVoltage + "|" + item.strFlowSensor + "|" +
                                    item.decFlowLevel + "|" + item.decSensorGain + "|" + item.decTWAValue + "|" +
                                    item.decFiveMinEC + "|" + item.decECValue + "|" + item.decFalutCode);
                        }

                        sampleRateText.Visibility = Visibility.Visible;
                        sampleRateText.Text = string.Format("Sample Rate: {0}", iSampleRate);
                    }
                    else
                    {
                        MessageBox.Show("No proper data found in file.", "Error:", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // The picker passes the index of the chosen session; the same rate rule
                    // applies.
                    iSampleRate = ((recordingSessionFile.lstRecordingSessions[selectedObject.iSelectedIndex].tsSampleRate == TimeSpan.Parse("00:05")) ? 5 : 1);
                    foreach (RecordingSessionEntry item in recordingSessionFile.lstRecordingSessions[selectedObject.iSelectedIndex].lstRecordingSessionEntries)
                    {
                        lstGridCloneCleaned.Add(item.strCommand + "|" + item.strTime + "|" + item.strDate + "|" +
                                item.strRawVoltage + "|" + item.strFlowSensor + "|" +
                                item.decFlowLevel + "|" + item.decSensorGain + "|" + item.decTWAValue + "|" +
                                item.decFiveMinEC + "|" + item.decECValue + "|" + item.decFalutCode);
                    }

                    sampleRateText.Visibility = Visibility.Visible;
                    sampleRateText.Text = string.Format("Sample Rate: {0}", iSampleRate);
                }
            }
            catch
            {
                throw;
            }
        }

        private static void CalculatePopupData(RecordingSessionFile recordingSessionFile)
        {
            
            // Static: it works only on the session list passed in.
            DateTime dtTemp;
            dtTemp = new DateTime();

            DateTime dtEnd;
            dtEnd = new DateTime();

            for (int i = 0; i < recordingSessionFile.lstRecordingSessions.Count; i++)
            {
                //Check for minimum of 5 records, if not delete it
                if (recordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries.Count < 5)
                {
                    recordingSessionFile.lstRecordingSessions.RemoveAt(i);
                    //After removal decrement counter to point to correct session
                    i--;
                }
                else
                {
                    // Start and end come from the first and last entries. A failed parse leaves
                    // DateTime.MinValue instead of throwing.
                    DateTime.TryParseExact(recordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries.First().strDate + " " + recordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries.First().strTime, strFormatDateTime, culture, DateTimeStyles.None, out dtTemp);
                    DateTime.TryParseExact(recordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries.Last().strDate + " " + recordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries.Last().strTime, strFormatDateTime, culture, DateTimeStyles.None, out dtEnd);

                    recordingSessionFile.lstRecordingSessions[i].dtStartDate = dtTemp;
                    recordingSessionFile.lstRecordingSessions[i].dtEndDate = dtEnd;
                    recordingSessionFile.lstRecordingSessions[i].iPointsCollected = recordingSessionFile.lstRecordingSessions[i].lstRecordingSessionEntries.Count;
                }
            }
        }
        #endregion File Upload

        private delegate void BeginInvoke(string message);
        /// <summary>
        /// Signature used to queue dataOutToGrid through Dispatcher.BeginInvoke with the read text
        /// as its only argument.
        /// </summary>
        private delegate void SetTextCallback(string text);
    }
}
