/*
 * Runs the serial protocol with the analyzer on a background worker as one endless loop over the
 * state number stateMachine000. The UI side raises start flags, and idle state 0 polls them every
 * 500 ms, clears the chosen flag and its result field, and jumps to that operation's first state.
 * Most operations send a command with SerialTxPaced, wait with WaitFor_serialBellTrig, read
 * serialRxstring and set their result field to 1 or a negative value. They then reach state 90000,
 * which re-enables the Discover button and returns to 0. Fields filled by discovery and record
 * retrieval feed the later file-writing states, so the order of requests matters.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;

namespace BCReport
{
    public partial class Form1 : Form
    {

        #region backgroundWorker DoWork
        /// <summary>
        /// DoWork does not return: the while(true) loop has no exit, and each break below leaves
        /// only the switch. Each pass first honours cancel_flag and logs index, state and port to
        /// the debug screen, then runs a single state. The locals declared here live as long as the
        /// worker, so values such as voltageRecordCount, packetsToRequest and lorsaRelUnit carry
        /// from one state to the next and from one operation to the next.
        /// </summary>
        private void backgroundWorker_DiscoverLIN2412U_DoWork(object sender, DoWorkEventArgs e)
        {
            string arg_twolines = string.Empty;
            string arg_ver = string.Empty;
            string arg_datestring = string.Empty;
            string OptionsStr = string.Empty;
            string tmp = string.Empty;
            int comportIndex = 0;
            string comPortToTry = string.Empty;
            int comportListCount = 0;
            int discoverTryCounter = 0;
            // State 200 allows this many full passes over the port list before it reports that the
            // analyzer cannot be found. With 3, a unit that answers on none of the ports causes
            // three complete passes.
            int numberOfDiscoverTries = 3;
            int progressPercent = 0, packetsToRequest = 0, portTryCounter = 0;
            int voltageRecordCount = 0, totalPackets = 0;
            int packetsReceived = 0;
            bool comPortAvailable = false;
            // Set only in state 1120 within this method and never reset here, so it keeps the
            // value from the last discovery that reached the model checks.
            bool lorsaRelUnit = false;

            while (true)
            {
                // Cancellation is checked once per pass, before the switch, so a state already
                // running finishes its current step, including any wait inside it, first. It
                // forces state 0 but sets no result field, so a caller polling a result still sees
                // the value it held when cancelled, such as the 0 set when the operation started.
                if (cancel_flag)
                {
                    cancel_flag = false;
                    stateMachine000 = 0;
                    if (serialPort1.IsOpen)
                        serialPort1.Close();
                    UpdateProgress1(0);
                    Updatelabel1("Cancelled");
                    Updatebutton1DiscoverEnable();
                }
                // Runs on every pass, including each idle poll, and shows the port index, the
                // state number and the port name being tried.
                UpdateDebugScreen(comportIndex + "," + stateMachine000 + "," + comPortToTry);

                switch (stateMachine000)
                {
                    #region stateMachine000 cases
                    /****************************************************************************************
                     * STATE MACHINE 0
                     * 
                     * State 0 is idle
                     */

                    case 0:
                        // The flags are tested in a fixed order and only one is taken per pass. If
                        // two are set together, the later one waits until the first operation has
                        // ended and the machine is idle again. Each branch sets its result field
                        // to 0, so a caller can tell a running operation (0) from a finished one
                        // (1 or negative).
                        Thread.Sleep(500);

                        if (startDiscoverLIN2412U)
                        {
                            startDiscoverLIN2412U = false;
                            stateMachine000 = 100;
                            startDiscoverResult = 0;
                        }
                        else if (startGetRecords)
                        {
                            startGetRecords = false;
                            stateMachine000 = 2000;
                            startGetRecordsResult = 0;
                        }
                        else if (startMarkRecordPrinted)
                        {
                            startMarkRecordPrinted = false;
                            markRecordPrintedResult = 0;
                        }
                        else if (startSetDateTime)
                        {
                            startSetDateTime = false;
                            startSetDateTimeResult = 0;
                            // Setting the date runs states 5000 to 5090 and then continues
                            // straight into the get-date states 6000 to 6090, so one request both
                            // writes the unit clock and reads it back.
                            stateMachine000 = 5000;
                        }
                        else if (startGetDateTime)
                        {
                            startGetDateTime = false;
                            startGetDateTimeResult = 0;
                            stateMachine000 = 6000;
                        }
                        else if (startSetSerialNumber)
                        {
                            startSetSerialNumber = false;
                            startSetSerialNumberResult = 0;
                            stateMachine000 = 7000;
                        }
                        else if (startSetSeikoCal)
                        {
                            startSetSeikoCal = false;
                            startSetSeikoCalResult = 0;
                            stateMachine000 = 8000;
                        }
                        else if (startGetSeikoCal)
                        {
                            startGetSeikoCal = false;
                            startGetSeikoCalResult = 0;
                            stateMachine000 = 9000;
                        }
                        else if (startGetNumberDataLogRecs)
                        {
                            startGetNumberDataLogRecs = false;
                            startGetNumberDataLogRecsResult = 0;
                            stateMachine000 = 10000;
                        }
                        else if (startGetExtendedDischargerParams)
                        {
                            startGetExtendedDischargerParams = false;
                            startGetExtendedDischargerParamsResult = 0;
                            stateMachine000 = 11000;
                        }
                        else if (startGetDDRdata)
                        {
                            startGetDDRdata = false;
                            startGetDDRdataResult = 0;
                            stateMachine000 = 12000;
                        }
                        break;
                    #endregion stateMachine000 cases
                    #region 100
                    /****************************************************************************************
                     * Discover.
                     */
                    case 100:
                        comPortToTry = string.Empty;

                        // The discovery counters are reset before the first pass and the records
                        // list is cleared, so no entry from an earlier run remains on screen.
                        startDiscoverLIN2412U = false;
                        comportIndex = 0;
                        comportListCount = 0;
                        discoverTryCounter = 0;
                        UpdatelistBoxRecords("clearListBox");
                        stateMachine000 = 200;
                        // comportIndex was just set to 0, so this computes 0, also when listBox1 has
                        // no items.
                        progressPercent = 100 * comportIndex / Math.Max(1, listBox1.Items.Count);
                        UpdateProgress1(progressPercent);
                        UpdateProgressSearchForSerialPort();
                        break;
                    #endregion 100
                    #region 200 case
                    case 200:
                        // Each visit starts a new pass over the port list, so with
                        // numberOfDiscoverTries at 3 the fourth visit fails. On failure the result
                        // is -1 and a message box is shown; MessageBox.Show blocks this worker
                        // thread until it is dismissed, so no other state runs meanwhile.
                        if (discoverTryCounter < numberOfDiscoverTries)
                        {
                            discoverTryCounter++;
                            stateMachine000 = 209;
                        }
                        else
                        {
                            startDiscoverResult = -1;
                            Updatelabel1("Can not find Analyzer");
                            MessageBox.Show("Can not find Analyzer");
                            stateMachine000 = 90000;
                        }
                        break;
                    #endregion 200 case
                    #region 209
                    /****************************************************************************
                     * This case initializes some variables and then goes to the
                     * next case to begin iterating through the comport list.
                     */
                    case 209:
                        // comportListCount counts down the ports left in this pass, and
                        // comportIndex indexes the current entry. Both are reset for each pass.
                        comportListCount = listBox1.Items.Count;
                        comportIndex = 0;
                        // With no ports listed the pass ends at once, and state 200 fails
                        // discovery after its tries.
                        stateMachine000 = comportListCount > 0 ? 216 : 200;
                        break;
                    #endregion 209
                    #region 216
                    /****************************************************************************
                     * This case tries to open COM ports, one at a time, and send reset
                     * command until sucessful or all COM ports are tried.
                     */
                    case 216:
                        // comportIndex must stay below listBox1.Items.Count. State 231 advances
                        // comportIndex only while ports remain, so this index stays in range as long
                        // as the list does not shrink during the pass.
                        comPortToTry = listBox1.Items[comportIndex].ToString();

                        // see if comPortAvailable is true or false.  It has to toggle
                        // between true and false or else do continue forever.
                        if (comPortAvailable)
                        {
                            comPortAvailable = false;
                            selectedComport = string.Empty;
                            stateMachine000 = 231;
                        }
                        else
                        {
                            // Only entries whose text contains "COM" are opened. Other entries go
                            // straight to 231, which moves on to the next entry.
                            if (MyStringExtensionsToTry.Contains(comPortToTry, "COM"))
                            {
                                stateMachine000 = 221;
                            }
                            else
                            {
                                comPortAvailable = true;
                                selectedComport = string.Empty;
                                stateMachine000 = 231;
                            }
                        }
                        break;
                    #endregion 216
                    #region 221
                    /****************************************************************************
                     * This case tries a specific COM port to see if it is the
                     * analyzer.
                     */
                    case 221:
                        // Any port left open from the previous entry is closed before PortName
                        // changes, because SerialPort does not allow PortName to be changed while
                        // the port is open. The settings below are applied to every port that is
                        // tried.
                        if (serialPort1.IsOpen) serialPort1.Close();
                        serialPort1.PortName = comPortToTry;
                        serialPort1.BaudRate = 38400;
                        serialPort1.Parity = Parity.None;
                        serialPort1.RtsEnable = true;                       // enable flow control for the radio
                        serialPort1.ReadTimeout = 1000;
                        serialPort1.Encoding = Encoding.ASCII;

                        // Progress is the share of entries already passed. For example, the third
                        // entry (index 2) of five gives 100 * 2 / 5 = 40. State 209 enters 216
                        // only with a non-empty list, so the divisor is not zero here.
                        progressPercent = 100 * comportIndex / listBox1.Items.Count;
                        UpdateProgress1(progressPercent);
                        UpdateProgressSearchForSerialPort();

                        try
                        {
                            // Any exception from InitSerialRx skips to the next entry through 231
                            // instead of ending discovery.
                            InitSerialRx(true);                             // init AllSerialRx() and FixedLengthRx()
                            // portTryCounter counts probes on this port. States 1000 and 1020 give
                            // up on the port once portTryCounter goes above 3.
                            portTryCounter = 0;
                            stateMachine000 = 1000;
                        }
                        catch (Exception)
                        {
                            selectedComport = string.Empty;
                            stateMachine000 = 231;
                        }
                        Thread.Sleep(100);
                        break;
                    #endregion 221
                    #region 231
                    /****************************************************************************
                     * This case closes the port and gets stated for next port.
                     */
                    case 231:
                        // Each port that did not identify itself is closed here and
                        // lastComPortUsed is cleared before the count of remaining entries drops
                        // by one. With three entries, the first failure takes comportListCount
                        // from 3 to 2 and comportIndex from 0 to 1. After the third failure the
                        // count reaches 0 and control goes back to 200 for another pass.
                        if (serialPort1.IsOpen) serialPort1.Close();
                        lastComPortUsed = "";
                        Thread.Sleep(10);
                        comportListCount--;
                        if (comportListCount <= 0)
                        {
                            // if comportListCount gets to 0 then we have tried all the ports
                            // and none have responded.  Go to case 200 and maybe try again.
                            stateMachine000 = 200;
                        }
                        else
                        {
                            comportIndex++;
                            stateMachine000 = 216;
                        }
                        break;
                    #endregion 231
                    #region 1000
                    /****************************************************************************
                     * Send text and see if model details reply like
                     * "LIN2412U" or "Li-ionBatteryAnalyzer".
                     */
                    case 1000:
                        // The unit fields are cleared and sunit_cookie is set to "Error" before
                        // probing, so a port that fails leaves these at their reset values rather
                        // than at data from an earlier unit.
                        sunit_testdate_us = string.Empty;
                        sunit_testdate_dt = string.Empty;
                        sunit_testtime = string.Empty;
                        sunit_cookie = "Error";
                        unit_flags = 0;
                        unit_testvolt = 0;
                        unit_testamps_100mA = 0;
                        unit_C1percent = 0;
                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            // The probe is a bare carriage return. portTryCounter goes up on every
                            // probe, so a silent port is given up on the fourth attempt, when the
                            // counter is 4 and so above 3.
                            portTryCounter++;                                           // discovery counter
                            SerialTxPaced("\r");
                            Thread.Sleep(25);
                            stateMachine000 = 1020;
                        }
                        catch (Exception)
                        {
                            selectedComport = string.Empty;
                            stateMachine000 = 231;
                        }
                        WaitFor_serialBellTrig(2);

                        if (serialBellTrig)
                        {
                            stateMachine000 = 1020;
                            // Once the unit answers, portTryCounter is reset so that state 1020 gets
                            // its own budget of up to 4 identification attempts.
                            portTryCounter = 0;                                         // re-use as a retry counter
                        }
                        else
                        {
                            if (portTryCounter > 3)
                            {
                                // go to check next COM port
                                stateMachine000 = 231;
                            }
                        }
                        break;
                    #endregion 1000
                    #region 1020
                    /****************************************************************************
                     * Ask unit what he is.
                     */
                    case 1020:
                        Thread.Sleep(5);
                        // Stale input is dropped and serialRxstring is cleared before the query is
                        // sent. Bytes left over from the carriage-return probe therefore do not
                        // become part of the identification reply.
                        serialPort1.DiscardInBuffer();
                        Thread.Sleep(5);
                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            portTryCounter++;                                           // discovery counter
                            SerialTxPaced("?dorvorix\r");
                        }
                        catch (Exception)
                        {
                            selectedComport = string.Empty;
                            stateMachine000 = 231;
                        }
                        WaitFor_serialBellTrig(2);

                        if (serialBellTrig)
                        {
                            DebugMSG(serialRxstring);

                            serialBellTrig = false;
                            // The three model checks use the non-short-circuit |, so all three
                            // Contains calls run; the outcome is the same as with ||. A reply that
                            // matches any of the three known strings is kept whole, line endings
                            // included, in sunit_cookie for parsing in 1120.
                            if (MyStringExtensionsToTry.Contains(serialRxstring, discoveryReplyStrBC6000)
                              | MyStringExtensionsToTry.Contains(serialRxstring, discoveryReplyStrBC7000)
                              | MyStringExtensionsToTry.Contains(serialRxstring, discoveryReplyStrBC8000))
                            {
                                sunit_cookie = serialRxstring;
                                // Setup some images for the model
                                UpdateModelImage(sunit_cookie);
                                stateMachine000 = 1080;
                            }
                            else
                            {
                                // An unrecognized reply does not change the state, so state 1020
                                // runs again until portTryCounter goes above 3.
                                if (portTryCounter > 3)
                                {
                                    // go to check next COM port
                                    stateMachine000 = 231;
                                }
                            }
                        }
                        else
                        {
                            if (portTryCounter > 3)
                            {
                                // After four silent attempts, reception is reset before the port
                                // is abandoned.
                                InitSerialRx(true);
                                stateMachine000 = 231;
                            }
                            else
                            {
                                // retry because of timeout
                                stateMachine000 = 1020;
                            }
                        }
                        break;

                    #endregion 1020
                    #region 1080
                    /****************************************************************************
                     * Set the unit's date and time to the PC's current date and time.
                     */
                    case 1080:
                        // These locals share the switch block's scope with every other case, so
                        // their names cannot be declared again in another case; state 5010 uses
                        // its own names for the same work. Single-digit parts get a leading zero
                        // and the year keeps only its last two digits, so the command carries six
                        // two-digit fields. For example, month 3, day 5 and hour 9 become "03",
                        // "05" and "09".
                        DateTime dateValue = DateTime.Now;
                        int day = dateValue.Day;
                        int month = dateValue.Month;
                        int year = dateValue.Year;

                        int hour = dateValue.Hour;
                        int minute = dateValue.Minute;
                        int second = dateValue.Second;

                        string monthstr = month.ToString();
                        string daystr = day.ToString();
                        string yearstr = year.ToString();

                        string hourstr = hour.ToString();
                        string minutestr = minute.ToString();
                        string secondstr = second.ToString();

                        if (monthstr.Length < 2) monthstr = "0" + monthstr;
                        if (daystr.Length < 2) daystr = "0" + daystr;
                        yearstr = yearstr.Substring(2);

                        if (hourstr.Length < 2) hourstr = "0" + hourstr;
                        if (minutestr.Length < 2) minutestr = "0" + minutestr;
                        if (secondstr.Length < 2) secondstr = "0" + secondstr;

                        // The fields follow the "tparky" prefix in the order month, day, year,
                        // hour, minute, second, and a carriage return ends the command.
                        string t_command = "tparky" + monthstr + daystr + yearstr + hourstr
                                           + minutestr + secondstr + "\r";


                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            SerialTxPaced(t_command);
                            stateMachine000 = 1085;
                        }
                        catch (Exception)
                        {
                            // During discovery a failed clock set still ends through 1190 with
                            // startDiscoverResult at -1, even though the unit was already
                            // identified in 1020.
                            Updatelabel1("No response 3972");
                            startDiscoverResult = -1;
                            stateMachine000 = 1190;
                        }
                        break;
                    #endregion 1080
                    #region 1085
                    /********************************************************************************
                     * Wait for response from set date and time command.
                     */

                    case 1085:
                        // The reply counts as success only if it contains "k" followed by CR, LF
                        // and BEL. Any other text is reported as a response error. Success also
                        // sets startSetDateTimeResult, so a discovery that gets this far leaves
                        // that result at 1.
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            if (MyStringExtensionsToTry.Contains(serialRxstring, "k\r\n\a"))
                            {
                                startSetDateTimeResult = 1;
                                stateMachine000 = 1100;
                            }
                            else
                            {
                                Updatelabel1("Error in response 3992");
                                startDiscoverResult = -1;
                                stateMachine000 = 1190;
                            }
                        }
                        else
                        {
                            Updatelabel1("No response 3999");
                            startDiscoverResult = -1;
                            stateMachine000 = 1190;
                        }
                        break;
                    #endregion 1085
                    #region 1100
                    /*********************************************************************************
                     * Get unit's time.
                     */

                    case 1100:
                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            // The unit clock is read back right after it is set. The cleaned reply
                            // is kept in sgetDateTime, which state 2500 later passes to
                            // LegacyDataHeaderCalcCRCC when noSeikoRTC is set.
                            SerialTxPaced("T\r");
                            stateMachine000 = 1110;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 4027");
                            startDiscoverResult = -1;
                            stateMachine000 = 1190;
                        }
                        break;
                    #endregion 1100
                    #region 1110
                    case 1110:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            serialBellTrig = false;

                            sgetDateTime = serialRxstring;

                            misc.RemoveAll_CRLFBELL(ref sgetDateTime);

                            stateMachine000 = 1120;
                        }
                        else
                        {
                            Updatelabel1("No response 4051");
                            startDiscoverResult = -1;
                            stateMachine000 = 1190;
                        }

                        break;
                    #endregion 1110
                    #region 1120
                    /********************************************************************************
                     * found it.
                     */
                    case 1120:
                        // serialRxstring takes the raw identification reply before sunit_cookie is
                        // cleaned. Strings are immutable, so the cleaning changes only what
                        // sunit_cookie refers to, and serialRxstring keeps the original text for
                        // the model checks below. arg_twolines is then consumed one argument at a
                        // time: date, model and version, mode, then options.
                        serialRxstring = sunit_cookie;
                        misc.RemoveAll_CRLFBELL(ref sunit_cookie);
                        arg_twolines = sunit_cookie;
                        misc.ExtractNextArg(ref arg_twolines, ref arg_datestring);           //Always Mmm dd yyyy for the date reported by analyzer
                        misc.ExtractNextArg(ref arg_twolines, ref sunit_modelAndVersion);                    //sunit_modelAndVersion is "BC-6000v1.19-20210622"

                        // tmp is a working copy, so sunit_modelAndVersion keeps its full value
                        // while the model and the two version parts are split off at the space and
                        // the dashes.
                        tmp = sunit_modelAndVersion;
                        misc.ExtractNextArg(ref tmp, ref sunit_ModelOnly, " ");
                        misc.ExtractNextArg(ref tmp, ref sunit_VerPart1, "-");
                        misc.ExtractNextArg(ref tmp, ref sunit_VerPart2, "-");

                        misc.ExtractNextArg(ref arg_twolines, ref sunit_UnitMode);
                        misc.ExtractNextArg(ref arg_twolines, ref sunit_UnitOptions);

                        misc.RemoveAll_CRLFBELL(ref sunit_modelAndVersion);
                        Updatelabel1("Found it");
                        // The configuration is written here and again at the end of this state,
                        // after modelNumber, dataFileFolder and the option fields have been set.
                        WriteConfigFile();

                        // The three model blocks are separate ifs, not else-ifs. Every matching
                        // block runs, and a later one overwrites modelNumber, dataFileFolder and
                        // lorsaRelUnit. Each block parses the raw reply again from the start in
                        // tmp: first the date argument, then the options argument. The _20230912
                        // part is split off from the options and passed to NoSeikoRTC.
                        if (MyStringExtensionsToTry.Contains(serialRxstring, discoveryReplyStrBC6000))
                        {
                            modelNumber = sCDorvorixBC6000ModelName;
                            dataFileFolder = _6000_dataFileFolder;
                            // lorsaRelUnit marks BC-6000 and BC-7000 units. It adds a 100 ms pause
                            // after each "D" packet request in state 10100.
                            lorsaRelUnit = true;

                            //Gets options from SyncDate string
                            tmp = serialRxstring;
                            misc.RemoveAll_CRLFBELL(ref tmp);
                            misc.ExtractNextArg(ref tmp, ref arg_datestring); //"Mmm_dd_yyyy "
                            misc.ExtractNextArg(ref tmp, ref OptionsStr); 
                            _20230912OptionsStr = misc.ExtractAndRemove_20230912_optionsStr(ref OptionsStr);
                            noSeikoRTC = misc.NoSeikoRTC(_20230912OptionsStr);
                        }

                        if (MyStringExtensionsToTry.Contains(serialRxstring, discoveryReplyStrBC7000))
                        {
                            modelNumber = sCDorvorixBC7000ModelName;
                            dataFileFolder = _7000_dataFileFolder;
                            lorsaRelUnit = true;

                            //Gets options from SyncDate string
                            tmp = serialRxstring;
                            misc.RemoveAll_CRLFBELL(ref tmp);
                            misc.ExtractNextArg(ref tmp, ref arg_datestring); //"Mmm_dd_yyyy "
                            misc.ExtractNextArg(ref tmp, ref OptionsStr);
                            _20230912OptionsStr = misc.ExtractAndRemove_20230912_optionsStr(ref OptionsStr);
                            noSeikoRTC = misc.NoSeikoRTC(_20230912OptionsStr);

                            //Gets busy testing flag from Unit Type line
                            misc.ExtractNextArg(ref tmp, ref arg_ver); //"v1.21-20230116 "
                            // A "t" anywhere in this argument marks the unit as busy testing.
                            // Discovery then stops with startDiscoverResult -2, closes the port
                            // and goes straight to 90000 without setting connectedToUnit. The
                            // inner break leaves the switch, not the loop.
                            if (MyStringExtensionsToTry.Contains(arg_ver, "t"))
                            {
                                unit_isBusyTesting = true;

                                Updatelabel1("Busy testing");
                                MessageBox.Show("Busy testing.  Try again after test is finished.");
                                startDiscoverResult = -2;
                                serialPort1.Close();
                                stateMachine000 = 90000;
                                break;
                            }

                            //Gets extra options1 from SyncDate string                    
                            arg_twolines = OptionsStr;
                            misc.ExtractNextArg(ref arg_twolines, ref arg_ver, " ");
                            misc.ExtractNextArg(ref arg_twolines, ref arg_twolines, "-");
                            arg_twolines = arg_twolines.Replace("V", "");

                            // The text left in arg_twolines after the two extractions, with "V"
                            // removed, is parsed with the invariant culture, so "1.21" reads as
                            // 1.21 whatever the PC locale. A value of 1.21 passes the 1.19 test
                            // and the next argument's first character becomes extraOptions1. A
                            // value of 1.18 leaves extraOptions1 unchanged.
                            if (Convert.ToDouble(arg_twolines, System.Globalization.CultureInfo.InvariantCulture) >= 1.19)
                            {
                                misc.ExtractNextArg(ref tmp, ref arg_ver); //"30Hx "
                                // Casting a char to byte keeps its low eight bits, so a first
                                // character of '3' stores 51.
                                extraOptions1 = (byte)arg_ver[0];
                            }
                        }

                        if (MyStringExtensionsToTry.Contains(serialRxstring, discoveryReplyStrBC8000))
                        {
                            modelNumber = sCDorvorixBC8000ModelName;
                            dataFileFolder = _8000_dataFileFolder;
                            lorsaRelUnit = false;

                            //Gets options from SyncDate string
                            tmp = serialRxstring;
                            misc.RemoveAll_CRLFBELL(ref tmp);
                            misc.ExtractNextArg(ref tmp, ref arg_datestring); //"Mmm_dd_yyyy "
                            misc.ExtractNextArg(ref tmp, ref OptionsStr);
                            _20230912OptionsStr = misc.ExtractAndRemove_20230912_optionsStr(ref OptionsStr);
                            noSeikoRTC = misc.NoSeikoRTC(_20230912OptionsStr);

                            //Gets busy testing flag from Unit Type line
                            misc.ExtractNextArg(ref tmp, ref arg_ver); //"v1.8.1-20200827-OEMDriven ";
                            if (MyStringExtensionsToTry.Contains(arg_ver, "t"))
                            {
                                unit_isBusyTesting = true;

                                Updatelabel1("Busy testing");
                                MessageBox.Show("Busy testing.  Try again after test is finished.");
                                startDiscoverResult = -2;
                                serialPort1.Close();            
                                stateMachine000 = 90000;
                                break;
                            }

                            misc.ExtractNextArg(ref tmp, ref arg_ver);    //"30Hx "
                            // Unlike the BC-7000 branch, no firmware version test guards this
                            // read.
                            extraOptions1 = (byte)arg_ver[0];

                            // Only the BC-8000 branch assigns these mode numbers and
                            // firmwareVersion_string, and only it asks for the DDR report control
                            // to be made visible.
                            OPERMODE_CONFIGURE = 0;
                            OPERMODE_CAPACITY = 1;
                            OPERMODE_DISCHARGE = 2;
                            OPERMODE_CHARGE = 3;
                            OPERMODE_POWERSUPPLY = 4;
                            OPERMODE_DDR = 0;

                            misc.ExtractNextArg(ref OptionsStr, ref arg_ver, " "); // "v1.8.1-20200827 "
                            misc.ExtractNextArg(ref OptionsStr, ref firmwareVersion_string, "-");      // ONLY the 1.8.1-20200827

                            UpdateDDRresults("cbDDRreport.Visible");
                        }
 
                        // Reaching this point means identification and both clock steps succeeded.
                        // connectedToUnit and startDiscoverResult = 1 are set before discovery
                        // leaves through 1190.
                        UpdateProgress1(100);
                        UpdateDebugScreen(comportIndex + "," + stateMachine000 + "," + comPortToTry);
                        Thread.Sleep(10);
                        connectedToUnit = true;
                        startDiscoverResult = 1;
                        stateMachine000 = 1190;
                        WriteConfigFile();
                        break;
                    #endregion 1120
                    #region 1190
                    // This is the common end of discovery. Success and the clock-step failures
                    // both pass through here on the way to 90000.
                    case 1190:
                        stateMachine000 = 90000;
                        break;
                    #endregion 1190
                    #region 2000
                    /***********************************************************************************************
                     * Start getting records.  First get the amount of records & format.
                     */
                    case 2000:
                        // Record retrieval runs in four steps: 2000 resets reception, 2010 sends
                        // "r0", 2020 stores the reply, and 2500 parses it.
                        InitSerialRx(true);                                             // init AllSerialRx() and FixedLengthRx()
                        UpdateProgress1(0);
                        Updatelabel1("Retrieving battery test data from Analyzer");
                        stateMachine000 = 2010;
                        break;
                    #endregion 2000
                    #region 2010
                    case 2010:
                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            SerialTxPaced("r0\r");
                            stateMachine000 = 2020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 2692");
                            startGetRecordsResult = -1;
                            stateMachine000 = 2900;
                        }
                        break;
                    #endregion 2010
                    #region 2020
                    /********************************************************************
                     * Wait for response from record request
                     */
                    case 2020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            // Line endings and BEL are stripped before the reply is stored, so
                            // data_records[0] and the list box hold only the record text.
                            misc.RemoveAll_CRLFBELL(ref serialRxstring);
                            data_records[0] = serialRxstring;
                            UpdatelistBoxRecords(serialRxstring);

                            stateMachine000 = 2500;
                            Thread.Sleep(30);
                        }
                        else
                        {
                            Updatelabel1("No response 2714");
                            startGetRecordsResult = -1;
                            stateMachine000 = 2900;
                        }
                        break;
                    #endregion 2020
                    #region  2500
                    /*******************************************
                     * Process records
                     */
                    case 2500:

                        // The serial number and test date fields are cleared first, so a record
                        // that does not fill them gives empty parts in the file name built below.
                        str_unit_SN = string.Empty;
                        str_unit_testmonth = string.Empty;
                        str_sunit_testdate_us = string.Empty;
                        str_sunit_testdate_dt = string.Empty;
                        str_unit_testyear = string.Empty;
                        str_unit_testhour = string.Empty;
                        str_unit_testmin = string.Empty;

                        arg_twolines = data_records[0];

                        // When noSeikoRTC is set, the header routine gets the unit time read
                        // earlier (sgetDateTime) and receives arg_twolines by ref. It can
                        // therefore rewrite the record before the record is stored and parsed.
                        if (noSeikoRTC)
                        {
                            int tmp10 = 0, tmp11 = 0, tmp12 = 0, tmp13 = 0, tmp14 = 0, tmp15 = 0, tmp16 = 0, tmp17 = 0, tmp18 = 0, tmp19 = 0, tmp20 = 0, tmp21 = 0;
                            double tmp22 = 0, tmp23 = 0;
                            LegacyDataHeaderCalcCRCC(1, 10, ref arg_twolines, ref tmp10, ref tmp11, ref tmp12, ref tmp13, ref tmp14, ref tmp15, ref tmp16, ref tmp17, ref tmp18, ref tmp19, ref tmp20, ref tmp22, ref tmp23, ref tmp21, sgetDateTime);
                        }
                  
                        int tmpx1 = 0;
                        int tmpx2 = 0;
                        int tmpx3 = 0;
                        int tmpx4 = 0;
                        int tmpx5 = 0;
                        int tmpx6 = 0;
                        int tmpx7 = 0;
                        int tmpx8 = 0;
                        int tmpx9 = 0;
                        int tmpx10 = 0;
                        int tmpx11 = 0;
                        int tmpx12 = 0;
                        double tmpx13 = 0, tmpx14 = 0;
                        // The second header call works on recordCopy, so anything it writes back
                        // through the ref parameter leaves arg_twolines as it was.
                        string recordCopy = arg_twolines;
                        LegacyDataHeaderCalcCRCC(0, 10, ref recordCopy, ref tmpx1, ref tmpx2, ref tmpx3, ref tmpx4, ref tmpx5, ref tmpx6, ref tmpx7, ref tmpx8, ref tmpx9, ref tmpx10, ref tmpx11, ref tmpx13, ref tmpx14, ref tmpx12, "");
                        sunit_data_record = arg_twolines;

                        // ParseDataRecord fills tmp. A false result ends the operation with -1 and
                        // goes straight to 90000, skipping 2900.
                        if (ParseDataRecord(modelNumber, arg_twolines, ref tmp, 3648) == false)
                        {
                            Updatelabel1("Data error 2736");
                            stateMachine000 = 90000;
                            startGetRecordsResult = -1;
                            break;
                        }

                        UpdateTestDataFields(tmp);  //This gets the date and time and displays it

                        GrowUnitSNto8chars(ref str_unit_SN);                            //make sure SN is 8 chars.  addes '0' if needed

                        //Currently includes testtime in datafile name
                        sunit_datafilename = str_unit_SN + "_20" + str_unit_testyear + str_unit_testmonth + str_sunit_testdate_us + "_" + str_unit_testhour + str_unit_testmin + ".tdf";


                        startGetRecordsResult = 1;
                        stateMachine000 = 2900;

                        break;
                    #endregion 2500
                    #region 2900
                    case 2900:
                        stateMachine000 = 90000;
                        break;
                    #endregion 2900
                    #region 5000
                    case 5000:
                        // Clears the list and resets reception before the clock is set.
                        UpdatelistBoxRecords("clearListBox");
                        InitSerialRx(true);                                             // init AllSerialRx() and FixedLengthRx() 
                        UpdateProgress1(0);
                        Updatelabel1("Synchronizing");
                        stateMachine000 = 5010;
                        break;
                    #endregion 5000
                    #region 5010
                    case 5010:
                        DateTime currentTime = DateTime.Now;
                        string t_m = currentTime.Month.ToString();
                        string t_d = currentTime.Day.ToString();
                        string t_y = currentTime.Year.ToString();
                        string t_h = currentTime.Hour.ToString();
                        string t_min = currentTime.Minute.ToString();
                        string t_s = currentTime.Second.ToString();

                        if (t_m.Length < 2) t_m = "0" + t_m;
                        if (t_d.Length < 2) t_d = "0" + t_d;
                        t_y = t_y.Substring(2);
                        if (t_h.Length < 2) t_h = "0" + t_h;
                        if (t_min.Length < 2) t_min = "0" + t_min;
                        if (t_s.Length < 2) t_s = "0" + t_s;
                        string s_command = string.Empty;

                        // When checkBox1 is ticked, the command carries twelve zeros in place of
                        // the date and time. Otherwise it is built as in state 1080, from the PC
                        // clock at this moment.
                        if (checkBox1.Checked) //deletes old logs
                        {
                            s_command = "tparky000000000000\r";
                        }
                        else
                        {
                            s_command = "tparky" + t_m + t_d + t_y + t_h + t_min + t_s + "\r";
                        }

                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            SerialTxPaced(s_command);
                            stateMachine000 = 5020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 2836");
                            startSetDateTimeResult = -1;
                            stateMachine000 = 5090;
                        } 
                        break;
                    #endregion 5010
                    #region 5020

                    case 5020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            // Success needs the same "k", CR, LF, BEL acknowledgement as in
                            // discovery. Every outcome reaches 5090 and then the read-back in
                            // 6000, so a failed set is still followed by a clock read.
                            if (MyStringExtensionsToTry.Contains(serialRxstring, "k\r\n\a"))
                            {
                                startSetDateTimeResult = 1;
                                stateMachine000 = 5090;
                            }
                            else
                            {
                                Updatelabel1("Error in response 2856");
                                startSetDateTimeResult = -1;
                                stateMachine000 = 5090;
                            }
                        }
                        else
                        {
                            Updatelabel1("No response 2863");
                            startSetDateTimeResult = -1;
                            stateMachine000 = 5090;
                        }
                        break;
                    #endregion 5020
                    #region 5090
                    case 5090:
                        UpdateProgress1(100);
                        stateMachine000 = 6000;
                        break;
                    #endregion 5090
                    #region 6000
                    case 6000:
                        UpdatelistBoxRecords("clearListBox");
                        InitSerialRx(true);                                             // init AllSerialRx() and FixedLengthRx()
                        UpdateProgress1(0);
                        // sgetDateTime is cleared first, so after a failed read it stays empty
                        // rather than holding an earlier reply. State 2500 reads it later.
                        sgetDateTime = string.Empty;
                        Updatelabel1("Synchronizing");
                        stateMachine000 = 6010;
                        break;
                    #endregion 6000
                    #region 6010
                    case 6010:
                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            SerialTxPaced("T\r");
                            stateMachine000 = 6020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 2908");
                            startGetDateTimeResult = -1;
                            stateMachine000 = 6090;
                        }
                        break;
                    #endregion 6010
                    #region 6020

                    case 6020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            Updatelabel1("Success");
                            string strtmp;

                            //MMDDYY HHMMSS Wday
                            sgetDateTime = serialRxstring;
                            // The reply is cleaned, reordered into YYMMDDWWHHMMSS form in a copy,
                            // and split into unitCurDate and unitCurTime with dashes. sgetDateTime
                            // itself keeps the cleaned form as the unit sent it.
                            misc.RemoveAll_CRLFBELL(ref sgetDateTime);

                            strtmp = sgetDateTime;
                            misc.Convert_BCD_MMDDYYHHMMSS_to_BCD_YYMMDDWWHHMMSS(ref strtmp);
                            misc.Convert_BCD_YYMMDDWWHHMMSS_to_date_time_strings(strtmp, ref unitCurDate, ref unitCurTime, dashoption: true);

                            startGetDateTimeResult = 1;
                            stateMachine000 = 6090;
                        }
                        else
                        {
                            Updatelabel1("No response 2927");
                            startGetDateTimeResult = -1;
                            stateMachine000 = 6090;
                        }

                        break;
                    #endregion 6020
                    #region 6090
                    case 6090:
                        stateMachine000 = 90000;
                        break;
                    #endregion 6090
                    #region 7000
                    case 7000:
                        UpdateProgress1(0);
                        Updatelabel1("Setting serial number");
                        stateMachine000 = 7010;
                        break;
                    #endregion 7000
                    #region 7010
                    case 7010:
                        serialRxstring = string.Empty;
                        serialBellTrig = false;
                        try
                        {
                            // The serial number is sent after "sparky" just as it is held in
                            // sSetSerialNumber; this method checks neither its length nor its
                            // content.
                            SerialTxPaced("sparky" + sSetSerialNumber + "\r");
                            stateMachine000 = 7020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 2970");
                            startSetSerialNumberResult = -1;
                            stateMachine000 = 7090;
                        }
                        break;
                    #endregion 7010
                    #region 7020
                    case 7020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            if (MyStringExtensionsToTry.Contains(serialRxstring, "k\r\n\a"))
                            {
                                Updatelabel1("Success");
                                startSetSerialNumberResult = 1;
                                stateMachine000 = 7090;
                            }
                            else
                            {
                                Updatelabel1("Error in response 2990");
                                startSetSerialNumberResult = -1;
                                stateMachine000 = 7090;
                            }
                        }
                        else
                        {
                            Updatelabel1("No response 2997");
                            startSetSerialNumberResult = -1;
                            stateMachine000 = 7090;
                        }
                        break;
                    #endregion 7020
                    #region 7090
                    // Like the other single-command operations, setting the serial number reports
                    // on the label and ends in its own closing state, which only forwards to
                    // 90000.
                    case 7090:
                        stateMachine000 = 90000;
                        break;
                    #endregion 7090
                    #region 8000
                    case 8000:
                        UpdateProgress1(0);
                        Updatelabel1("Setting Seiko clock calibration");
                        stateMachine000 = 8010;
                        break;
                    #endregion 8000
                    #region 8010
                    case 8010:
                        InitSerialRx(false);
                        try
                        {
                            // The calibration value sseikoCal is sent after "zparky", in the same
                            // way as the serial number. This state calls InitSerialRx(false),
                            // unlike the true argument used in the discovery and record states.
                            SerialTxPaced("zparky" + sseikoCal + "\r");
                            stateMachine000 = 8020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 3038");
                            startSetSeikoCalResult = -1;
                            stateMachine000 = 8090;
                        }
                        break;
                    #endregion 8010
                    #region 8020
                    case 8020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            if (MyStringExtensionsToTry.Contains(serialRxstring, "k\r\n\a"))
                            {
                                Updatelabel1("Success");
                                startSetSeikoCalResult = 1;
                                stateMachine000 = 8090;
                            }
                            else
                            {
                                Updatelabel1("Error in response 3058");
                                startSetSeikoCalResult = -1;
                                stateMachine000 = 8090;
                            }
                        }
                        else
                        {
                            Updatelabel1("No response 3065");
                            startSetSeikoCalResult = -1;
                            stateMachine000 = 8090;
                        }
                        break;
                    #endregion 8020
                    #region 8090
                    case 8090:
                        stateMachine000 = 90000;
                        break;
                    #endregion 8090
                    #region 9000
                    case 9000:
                        UpdatelistBoxRecords("clearListBox");
                        UpdateProgress1(0);
                        sgseikoCal = string.Empty;
                        Updatelabel1("Setting Seiko clock calibration");
                        stateMachine000 = 9010;
                        break;
                    #endregion 9000
                    #region 9010
                    case 9010:
                        InitSerialRx(false);
                        try
                        {
                            SerialTxPaced("Z\r");
                            stateMachine000 = 9020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 3106");
                            startGetSeikoCalResult = -1;
                            stateMachine000 = 9090;
                        }
                        break;
                    #endregion 9010
                    #region 9020
                    case 9020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            Updatelabel1("Success");
                            // The raw reply, including any CR, LF and BEL, goes into sgseikoCal
                            // and label6. Unlike most replies in this method, it is not cleaned.
                            sgseikoCal = serialRxstring;
                            Updatelabel6(sgseikoCal);
                            startGetSeikoCalResult = 1;
                            stateMachine000 = 9090;
                        }
                        else
                        {
                            Updatelabel1("No response 3126");
                            startGetSeikoCalResult = -1;
                            stateMachine000 = 9090;
                        }
                        break;
                    #endregion 9020
                    #region 9090
                    case 9090:
                        stateMachine000 = 90000;
                        break;
                    #endregion 9090
                    #region 10000
                    case 10000:
                        // Data-log retrieval works this way: 10010 asks for the record count with
                        // "d", and 10020 turns the count into a number of packets. States 10100
                        // and 10120 then alternate once per packet, and 10500 writes the .tdf
                        // file.
                        UpdateProgress1(0);
                        sgetNumberDataLogRecs = string.Empty;
                        Updatelabel1("Retrieving discharge data");
                        stateMachine000 = 10010;
                        break;
                    #endregion 10000
                    #region 10010
                    case 10010:
                        InitSerialRx(false);
                        try
                        {
                            SerialTxPaced("d\r");
                            stateMachine000 = 10020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 3175");
                            startGetNumberDataLogRecsResult = -1;
                            stateMachine000 = 10900;
                        }
                        break;
                    #endregion 10010
                    #region 10020
                    case 10020:
                        //Given the response from cmd 'd' (number of voltage records) this section
                        // divides that by the number of records in a packet

                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            //remove CR LF BELL
                            misc.RemoveAll_CRLFBELL(ref serialRxstring);
                            sgetNumberDataLogRecs = serialRxstring;

                            // The count must be a plain integer. A reply that does not parse
                            // fails the operation before any packets are requested.
                            if (!Int32.TryParse(sgetNumberDataLogRecs, out voltageRecordCount))
                            {
                                Updatelabel1("Data error 3190");
                                startGetNumberDataLogRecsResult = -1;
                                stateMachine000 = 10900;
                                break;
                            }
                            if (voltageRecordCount > 360)
                            {
                                Updatelabel1("Too many records 3194");
                                startGetNumberDataLogRecsResult = -1;
                                stateMachine000 = 10900;
                                break;
                            }

                            sunit_voltDataRecCount = voltageRecordCount.ToString();

                            // The packet count rounds up. 100 records give 100 / 16 = 6 with
                            // remainder 4, so 7 packets. 360, the largest count accepted, gives 22
                            // with remainder 8, so 23 packets. A count of 0 gives 0 packets, and
                            // state 10100 goes straight to 10500.
                            packetsToRequest = voltageRecordCount / 16;                 // 16 records at a time because I only have a 16 byte Rx buffer
                            if (voltageRecordCount % 16 != 0)
                                packetsToRequest++;

                            // totalPackets keeps the total number of packets for the progress
                            // percentage, while packetsToRequest counts down.
                            totalPackets = packetsToRequest;
                            packetsReceived = 0;
                            strdataIndx1 = 0;                                       // this will keep track of how many strings in the array
                            stateMachine000 = 10100;
                        }
                        else
                        {
                            Updatelabel1("No response 3212");
                            startGetNumberDataLogRecsResult = -1;
                            stateMachine000 = 10900;
                        }

                        break;
                    #endregion 10020
                    #region 10100
                    case 10100:
                        /*****************************************************************
                         * This loop is entered multiple times.  Each time a packet of
                         * 16 records is requested and the loop executed one time only.
                         *
                         * This loop will break if there was a timeout or a collision.
                         */
                        if (packetsToRequest == 0)
                        {
                            //this indicates that all the records have been requested
                            //go to the next state and update progress bar to 100%.
                            stateMachine000 = 10500;
                            // Progress is set to 100 here even if empty packets left
                            // packetsReceived below totalPackets.
                            UpdateProgress1(100);
                            packetsToRequest = 0;
                        }
                        else
                        {
                            // request a packet of 16 records

                            packetsToRequest--;
                            InitSerialRx(false);                                    // for collection of serial records
                            try
                            {
                                SerialTxPaced("D\r");
                                if(lorsaRelUnit)
                                    Thread.Sleep(100);
                                stateMachine000 = 10120;
                            }
                            catch (Exception)
                            {
                                Updatelabel1("No response 3238");
                                startGetNumberDataLogRecsResult = -1;
                                stateMachine000 = 10900;
                            }
                        }
                        break;
                    #endregion 10100
                    #region 10120
                    case 10120:
                        /*****************************************************************************
                         * Rx a packet of 16 records. 
                         */
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            tmp = serialRxstring;                                    // because bell stops the port we need to take response now
                            misc.RemoveAll_CRLFBELL(ref tmp);                        //in order to avoid empty/null data strings
                            // An empty packet still counts as a request used (packetsToRequest was
                            // already decremented), but it is neither stored nor counted for progress.
                            if (tmp.Length > 0)
                            {
                                packetsReceived++;
                                // With 7 packets, the third non-empty packet gives 100 * 3 / 7 =
                                // 42. totalPackets is at least 1 here, since this state is reached
                                // only after a packet request.
                                progressPercent = 100 * packetsReceived / totalPackets;
                                UpdateProgress1(progressPercent);
                                // Packets beyond STRDATALIMIT are still counted for progress but
                                // are not stored. The stored text is the raw reply with its CR, LF
                                // and BEL; the cleaned copy in tmp is used only for the empty
                                // check.
                                if (strdataIndx1 < STRDATALIMIT)
                                {
                                    strdataArray[strdataIndx1++] = serialRxstring;
                                    UpdatelistBoxRecords(serialRxstring);
                                }
                            }
                            stateMachine000 = 10100;                                    // loop back to see if we still need more
                        }
                        else
                        {
                            // A timeout on any packet ends the whole retrieval with -1. Packets
                            // already stored stay in strdataArray, and no file is written.
                            Updatelabel1("No response 3265");
                            startGetNumberDataLogRecsResult = -1;
                            stateMachine000 = 10900;
                        }
                        break;
                    #endregion 10120
                    #region 10500
                    case 10500:
                        //Write data to tdf file  ******************************************************************************************

                        StreamWriter outFile = new StreamWriter(dataFileFolder + sunit_datafilename);

                        if (modelNumber == "BC-6000")
                        {
                            // For BC-6000 the file type depends on str_rectype: "00" selects type
                            // B and any other value selects type A.
                            if (str_rectype == "00")  //BC-6.0K original bcu_rectype
                            {
                                sgiantDataRecord = sCDorvorixBC6000FileTypeB + "|" + sbatterySN + "\r\n\a" + sunit_data_record + "\r\n\a" + sunit_voltDataRecCount + "\r\n\a";
                            }
                            else
                            {
                                sgiantDataRecord = sCDorvorixBC6000FileTypeA + "|" + sbatterySN + "\r\n\a" + sunit_data_record + "\r\n\a" + sunit_voltDataRecCount + "\r\n\a";
                            }
                        }
                        if (modelNumber == "BC-7000")
                        {
                            sgiantDataRecord = sCDorvorixBC7000FileTypeB + "|" + sbatterySN + "\r\n\a" + sunit_data_record + "\r\n\a" + sunit_voltDataRecCount + "\r\n\a";
                        }
                        if (modelNumber == "BC-8000")
                        {
                            sgiantDataRecord = sCDorvorixBC8000FileTypeB + "|" + sbatterySN + "\r\n\a" + sunit_data_record + "\r\n\a" + sunit_voltDataRecCount + "\r\n\a";
                        }

                        // This uses voltageRecordCount, the record count from the 'd' command, not
                        // the number of packets actually stored.
                        voltageRecordsRetrieved = Convert_strdataArrayTovoltageDataPoints_RAW(voltageRecordCount);

                        // sgextendedDischargeParams comes from states 11000 to 11020. If that
                        // operation has not run since the field was last cleared, the e001 entry
                        // carries whatever the field holds, which may be empty.
                        sgiantDataRecord = sgiantDataRecord + "e001," + sgextendedDischargeParams + "\r\n\a";

                        //**********Always log firmware version and model number so that cloud can identify BCU file
                        sgiantDataRecord = sgiantDataRecord + "bcr001," + sunit_modelAndVersion + "\r\n\a";
                        //Placeholder for future BCU version
                        sgiantDataRecord += "==========20200405\r\n\a";
                        //Battery Model Number and person gathering data stored our format "field00X,value"
                        sgiantDataRecord = sgiantDataRecord + "f001,batteryModel," + sbatteryModel;
                        sgiantDataRecord = sgiantDataRecord + ",testPerson," + stestPerson + "\r\n\a";

                        // The checksum is computed after every part has been appended, so text
                        // added after this call would not be covered by it.
                        crc32.ChecksumOnString(ref sgiantDataRecord);               //calc "aaaaaaaa" on the string and replace


                        outFile.Write(sgiantDataRecord);
                        outFile.Close();
                        outFile.Dispose();

                        // The file is closed before LoadAndParse_tdfFile_CreateCSVfile reads it
                        // back, so the written content is complete when the CSV is built.
                        LoadAndParse_tdfFile_CreateCSVfile(dataFileFolder + sunit_datafilename, 4670);

                        startGetNumberDataLogRecsResult = 1;
                        stateMachine000 = 10900;
                        break;
                    #endregion 10500
                    #region 10900
                    case 10900:
                        stateMachine000 = 90000;
                        break;
                    #endregion 10900
                    #region 11000
                    case 11000:
                        UpdateProgress1(0);
                        // The stored parameters are cleared first, so a failed read leaves the
                        // field empty for the e001 entry that 10500 writes.
                        sgextendedDischargeParams = string.Empty;
                        Updatelabel1("Getting extended discharge parameters");
                        stateMachine000 = 11010;
                        break;
                    #endregion 11000
                    #region 11010
                    case 11010:
                        InitSerialRx(false);
                        try
                        {
                            SerialTxPaced("e\r");
                            stateMachine000 = 11020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 3339");
                            startGetExtendedDischargerParamsResult = -1;
                            stateMachine000 = 11090;
                        }
                        break;
                    #endregion 11010
                    #region 11020
                    case 11020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            Updatelabel1("Success");
                            sgextendedDischargeParams = serialRxstring;
                            misc.RemoveAll_CRLFBELL(ref sgextendedDischargeParams);
                            startGetExtendedDischargerParamsResult = 1;
                            stateMachine000 = 11090;
                        }
                        else
                        {
                            Updatelabel1("No response 3360");
                            startGetExtendedDischargerParamsResult = -1;
                            stateMachine000 = 11090;
                        }
                        break;
                    #endregion 11020
                    #region 11090
                    case 11090:
                        stateMachine000 = 90000;
                        break;
                    #endregion 11090
                    #region case12000
                    case 12000:
                        // DDR retrieval runs this way: 12010 asks for the DDR parameters with "Q?"
                        // and 12020 parses them. 12200 reads a fixed block for the start time,
                        // 12220 and 12230 read the data area, and 12240 asks for parsing.
                        UpdateProgress1(0);
                        UpdatelistBoxRecords("clearListBox");
                        UpdatelistBox2("clearListBox");
                        sgextDDRParams = string.Empty;
                        ddr_raw_data = string.Empty;
                        Updatelabel1("Getting DDR params");
                        stateMachine000 = 12010;
                        break;
                    #endregion 12000
                    #region case12010
                    case 12010:
                        InitSerialRx(false);
                        try
                        {
                            UpdateDDRresults("get DDR");
                            UpdatelistBox2("Sending Q?\\r");
                            SerialTxPaced("Q?\r");
                            stateMachine000 = 12020;
                        }
                        catch (Exception)
                        {
                            Updatelabel1("No response 3403");
                            startGetDDRdataResult = -1;
                            stateMachine000 = 12990;
                        }
                        break;
                    #endregion 12010
                    #region case12020
                    case 12020:
                        WaitFor_serialBellTrig(4);

                        if (serialBellTrig)
                        {
                            // The parameter reply holds four comma-separated decimal integers in
                            // this order: version code, log record index, record size and base
                            // EEPROM address. Each is taken from the front of sgextDDRParams and
                            // read with Int32.Parse, so the reply must hold plain integers in
                            // these positions.
                            sgextDDRParams = serialRxstring;
                            misc.RemoveAll_CRLFBELL(ref sgextDDRParams);
                            UpdatelistBox2(sgextDDRParams);
                            // startGetDDRdataResult is set to 1 as soon as a reply arrives,
                            // including when the version code is the 255 no-data marker.
                            startGetDDRdataResult = 1;
                            stateMachine000 = 12200;

                            misc.ExtractNextArg(ref sgextDDRParams, ref tmp, ",");  
                            ddrVerCode = Int32.Parse(tmp);

                            misc.ExtractNextArg(ref sgextDDRParams, ref tmp, ","); 
                            ddrLogRecIndex = Int32.Parse(tmp);

                            misc.ExtractNextArg(ref sgextDDRParams, ref tmp, ",");
                            ddrRecSize = Int32.Parse(tmp);

                            misc.ExtractNextArg(ref sgextDDRParams, ref tmp, ","); 
                            ddrBaseEEPROMeeAddr = Int32.Parse(tmp);

                            if (ddrVerCode == 255) //255 and 65535 are no data markers
                            {
                                Updatelabel1("No Data");
                                stateMachine000 = 12990;
                            }
                            else
                            {
                                Updatelabel1("Getting DDR data");
                                stateMachine000 = 12200;
                            }
                        
                        }
                        else
                        {
                        
                            Updatelabel1("No response 3940");
                            startGetDDRdataResult = -1;
                            stateMachine000 = 12990;
                        }
                        break;
                    #endregion 12020
                    #region case12200
                    case 12200:
                        //need to get time of first index in DDR even if ddrLogRecIndex == 0
                        InitSerialRx(false);
                        // prevSerialRxStringLength is reset before each QR request, here and in
                        // 12220. The reply to this fixed command is read whether or not any
                        // records exist.
                        prevSerialRxStringLength = 0;
                    
                        SerialTxPaced("QR0044001010\r");
                        WaitFor_serialLengthNotChangingTrig(100, false);
                        ddr_raw_time = serialRxstring; //zero time of DDR, always one second before start time

                        stateMachine000 = 12220;
                        break;
                    #endregion 12200
                    #region case 12220
                    case 12220:
                        InitSerialRx(false);
                        // ddrLogRecIndex is incremented before the size is computed, so an index
                        // of 0 still asks for one record's worth of bytes.
                        ddrLogRecIndex++;

                        // For example, index 9 becomes 10, and a record size of 12 gives 120
                        // bytes. If that is under the cap, 120 / 256 is 0 and the request rounds
                        // to 256 bytes. An exact 256 becomes 512, one block of 256 more, because
                        // the +1 is added even when there is no remainder.
                        ddrDataTotalEEPROMbytes = ddrLogRecIndex * ddrRecSize;  //ddrLogRecIndex - index of next record written (client side)
                                                                                //check max size
                        if (ddrDataTotalEEPROMbytes > DDR_MAX_RECORDS_SAFETY * ddrRecSize)
                        {
                            ddrDataTotalEEPROMbytes = DDR_MAX_RECORDS_SAFETY * ddrRecSize;
                        }
                        //Minimum size becomes one packet because we can't check for busy reading (where DDR stops growing)
                        ddrDataTotalEEPROMbytes = ((ddrDataTotalEEPROMbytes / 256) + 1) * 256;

                        ddrDataBytesPerBlock = 64;  
                        // With 256 bytes and 64-byte blocks this gives 256 / 64 * 2 + 256 * 2 = 8
                        // + 512 = 520 characters: two per data byte plus two per block.
                        ddrAsciiTotalCharsIncludingPreAndPost = (ddrDataTotalEEPROMbytes / ddrDataBytesPerBlock) * 2 + ddrDataTotalEEPROMbytes * 2;

                        //build command
                        string QRcmd = "QR" + ddrBaseEEPROMeeAddr.ToString("X4") + ddrDataTotalEEPROMbytes.ToString("X4") + ddrDataBytesPerBlock.ToString("X2") + "\r";
                        prevSerialRxStringLength = 0;
                        SerialTxPaced(QRcmd);

                        UpdatelistBox2("Sending " + QRcmd);
                        stateMachine000 = 12230;
                        break;
                    #endregion 12220
                    #region case12230
                    case 12230:
                        WaitFor_serialLengthNotChangingTrig(100, true);

                        // The collected reply is moved to ddr_raw_data, and serialRxstring is
                        // cleared so the reply does not carry into the next operation.
                        UpdatelistBox2("Rx Length" + serialRxstring.Length);

                        ddr_raw_data = serialRxstring;
                        serialRxstring = string.Empty;

                        stateMachine000 = 12240;

                        break;
                    #endregion 12230
                    #region case 12240
                    case 12240:
                        Thread.Sleep(250); //ugly fix for occasional problem of one element missing at the end of ddr_time[] 
                        // Parsing is requested only after both ddr_raw_time from 12200 and
                        // ddr_raw_data from 12230 have been captured.
                        UpdateDDRresults("parse DDR");
                        stateMachine000 = 12990;
                        break;
                    #endregion 12240
                    #region case 12990
                    case 12990:
                        // Every DDR path ends here with progress at 100, including the no-data
                        // marker and send failures.
                        UpdateProgress1(100);
                        stateMachine000 = 90000;
                        break;
                    #endregion 12990
                    #region case 90000
                    case 90000:
                        // This is the shared exit of every operation. The Discover button is
                        // re-enabled and the machine returns to idle, where the next start flag is
                        // picked up on a later pass after the 500 ms sleep.
                        Thread.Sleep(10);
                        Updatebutton1DiscoverEnable();
                        stateMachine000 = 0;
                        break;
                    #endregion 90000
                    // A state number with no case leaves stateMachine000 unchanged. The loop then
                    // repeats this pass without sleeping until cancel_flag returns the state to 0.
                    default:
                        break;
                }
            }
        }
        #endregion backgroundWorker DoWork
    }
}
