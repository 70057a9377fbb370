/*
 * Windows Forms front end for a battery analyzer reached over a serial port. Nearly all state
 * lives in fields that the UI thread and the background worker both use. To start an operation, a
 * button handler zeroes that operation's result field, sets its volatile start flag and awaits
 * WaitForWorkerResult, which polls until the result turns nonzero. The worker, started at load,
 * reaches the window only through the UpdateUI-based helpers. The serial helpers send paced
 * characters and poll for replies. Parse_DDR_hexascii turns a hex-ASCII DDR log into per-record
 * arrays and a CSV path. LegacyDataHeaderCalcCRCC checks or rewrites the check code of a legacy
 * record header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;


namespace BCReport
{
    public partial class Form1 : Form
    {
        #region fields

        // Model names and .tdf file types. The sCyviLia names read the same values as the
        // sCDorvorix ones.
        const string sCDorvorixBC6000ModelName = "BC-6000";
        const string sCDorvorixBC7000ModelName = "BC-7000";
        const string sCDorvorixBC8000ModelName = "BC-8000";
        const string sCDorvorixBC6000FileTypeA = "BC6000A";
        const string sCDorvorixBC6000FileTypeB = "BC6000B";
        const string sCDorvorixBC7000FileTypeB = "BC7000B";
        const string sCDorvorixBC8000FileTypeB = "BC8000B";
        const string sCyviLiaBC6000ModelName = sCDorvorixBC6000ModelName;
        const string sCyviLiaBC7000ModelName = sCDorvorixBC7000ModelName;
        const string sCyviLiaBC8000ModelName = sCDorvorixBC8000ModelName;
        const string sCyviLiaBC6000FileTypeA = sCDorvorixBC6000FileTypeA;
        const string sCyviLiaBC6000FileTypeB = sCDorvorixBC6000FileTypeB;
        const string sCyviLiaBC7000FileTypeB = sCDorvorixBC7000FileTypeB;
        const string sCyviLiaBC8000FileTypeB = sCDorvorixBC8000FileTypeB;
        /// <summary>
        /// These hold the same text as the three model-name constants above.
        /// </summary>
        const string discoveryReplyStrBC6000 = "BC-6000";
        const string discoveryReplyStrBC7000 = "BC-7000";
        const string discoveryReplyStrBC8000 = "BC-8000";

        // .tdf tags
        const string tag_20200405 = "==========20200405";
        const string tag_f001 = "f001";
        const string tag_batteryModel = "batteryModel";
        const string tag_testPerson = "testPerson";
        const string sfileMayHaveBeenTampered = "The checksum of this file does not match its contents. The file may have been tampered with.";

        const int DDRREC_FLAGS_TIMELIMITEXCEEDED = 0x0F;
        /// <summary>
        /// Sizes the four DDR arrays, and Parse_DDR_hexascii stops storing records at this count,
        /// so a longer log cannot index past them.
        /// </summary>
        const int DDR_MAX_RECORDS_SAFETY = 1690;
        /// <summary>
        /// Sets the length of strdataArray.
        /// </summary>
        const int STRDATALIMIT = 64;

        /// <summary>
        /// These are plain instance fields, not const, and OPERMODE_DDR holds the same 0 as
        /// OPERMODE_CONFIGURE.
        /// </summary>
        int OPERMODE_CONFIGURE = 0;
        int OPERMODE_CAPACITY = 1;
        int OPERMODE_DISCHARGE = 2;
        int OPERMODE_CHARGE = 3;
        int OPERMODE_POWERSUPPLY = 4;
        int OPERMODE_DDR = 0;

        string rootFolderName = string.Empty;
        /// <summary>
        /// The three test-data folders end with a backslash, but the DDR folder does not, so
        /// Parse_DDR_hexascii adds "\\" itself before the CSV name.
        /// </summary>
        string _6000_dataFileFolder = string.Empty;
        string _7000_dataFileFolder = string.Empty;
        string _8000_dataFileFolder = string.Empty;
        string _8000_DDRdataFileFolder = string.Empty;
        string dataFileFolder = string.Empty;
        string loadedFileName = string.Empty;

        // Requests from the UI thread to the worker, and the results it reports
        volatile bool startDiscoverLIN2412U;
        volatile bool startGetRecords;
        volatile bool startMarkRecordPrinted;
        volatile bool startSetDateTime;
        volatile bool startGetDateTime;
        volatile bool startSetSerialNumber;
        volatile bool startSetSeikoCal;
        volatile bool startGetSeikoCal;
        volatile bool startGetNumberDataLogRecs;
        volatile bool startGetExtendedDischargerParams;
        volatile bool startGetDDRdata;
        volatile bool cancel_flag;
        /// <summary>
        /// 0 means pending, 1 success and negative failure. Handlers zero a result before raising
        /// its flag, so WaitForWorkerResult cannot take a value left over from the previous run as
        /// the new answer.
        /// </summary>
        int startDiscoverResult;
        int startGetRecordsResult;
        int markRecordPrintedResult;
        int startSetDateTimeResult;
        int startGetDateTimeResult;
        int startSetSerialNumberResult;
        int startSetSeikoCalResult;
        int startGetSeikoCalResult;
        int startGetNumberDataLogRecsResult;
        int startGetExtendedDischargerParamsResult;
        int startGetDDRdataResult;
        int stateMachine000;
        /// <summary>
        /// Read by button1_Click after discovery finishes, to enable or disable every button that
        /// talks to the analyzer.
        /// </summary>
        bool connectedToUnit;

        // Serial receive
        string serialRxstring = string.Empty;
        /// <summary>
        /// Set by WaitFor_serialBellTrig once a BEL character appears anywhere in serialRxstring.
        /// </summary>
        bool serialBellTrig;
        /// <summary>
        /// The length seen on the previous pass of WaitFor_serialLengthNotChangingTrig, used to
        /// tell whether the reply is still growing.
        /// </summary>
        int prevSerialRxStringLength;
        string selectedComport = string.Empty;
        string lastComPortUsed = string.Empty;

        // The unit
        string modelNumber = string.Empty;
        string sunit_cookie = string.Empty;
        string sunit_modelAndVersion = string.Empty;
        string sunit_ModelOnly = string.Empty;
        string sunit_VerPart1 = string.Empty;
        string sunit_VerPart2 = string.Empty;
        string sunit_UnitMode = string.Empty;
        string sunit_UnitOptions = string.Empty;
        string _20230912OptionsStr = string.Empty;
        string firmwareVersion_string = string.Empty;
        /// <summary>
        /// Decides whether Parse_DDR_hexascii names the CSV from the PC clock or from the unit's
        /// raw start time, and is also written to the config file.
        /// </summary>
        bool noSeikoRTC;
        bool unit_isBusyTesting;
        byte extraOptions1;
        string sgetDateTime = string.Empty;
        string unitCurDate = string.Empty;
        string unitCurTime = string.Empty;
        string sSetSerialNumber = string.Empty;
        string sseikoCal = string.Empty;
        string sgseikoCal = string.Empty;

        // The test record
        string str_unit_SN = string.Empty;
        string str_rectype = string.Empty;
        string str_unit_testmonth = string.Empty;
        string str_sunit_testdate_us = string.Empty;
        string str_sunit_testdate_dt = string.Empty;
        string str_unit_testyear = string.Empty;
        string str_unit_testhour = string.Empty;
        string str_unit_testmin = string.Empty;
        string sunit_testdate_us = string.Empty;
        string sunit_testdate_dt = string.Empty;
        string sunit_testtime = string.Empty;
        string sunit_data_record = string.Empty;
        string sunit_datafilename = string.Empty;
        string sunit_voltDataRecCount = string.Empty;
        string sgetNumberDataLogRecs = string.Empty;
        string sgextendedDischargeParams = string.Empty;
        int unit_flags;
        int unit_month;
        int unit_date;
        int unit_year;
        int unit_hour;
        int unit_minute;
        int unit_testvolt;
        int unit_testamps_100mA;
        int unit_C1percent;
        int unit_checkcode;
        int unit_tenthsMins;
        int unit_datalog_tick = 15;
        double unit_EPV;
        /// <summary>
        /// Scale for EPV counts in LegacyDataHeaderCalcCRCC: 1234 counts × 0.01 gives 12.34.
        /// </summary>
        double picADvoltsPerCount = 0.01;
        /// <summary>
        /// Scale for unit_testamps_100mA: a stored 125 becomes 12.5 in
        /// Convert_unit_testamps_100mA_toString.
        /// </summary>
        double ampsResolution = .1;
        /// <summary>
        /// In tenths of a percent. Convert_C1_100percentValToBitMapped turns 850 into
        /// unit_C1_85percent = true, which agrees with that flag's starting value.
        /// </summary>
        int C1_percentPassValue = 850;
        bool unit_C1_80percent;
        bool unit_C1_85percent = true;
        bool unit_C1_100percent;
        string sbatterySN = string.Empty;
        string sbatteryModel = string.Empty;
        string stestPerson = string.Empty;
        string[] data_records = new string[1];
        string[] strdataArray = new string[STRDATALIMIT];
        int strdataIndx1;
        int[] voltageDataPoints_RAW = new int[360];
        int voltageRecordsRetrieved;
        string sgiantDataRecord = string.Empty;

        // Settings read back from a .tdf file
        string usb_e001_string = string.Empty;
        string usb_bcr001_string = string.Empty;
        string usbDataVersionGeneration = string.Empty;
        string str_e001 = string.Empty;
        string str_xorigMaxedMultiplier = string.Empty;
        string str_EEintrnl_DATALOG_OPERMODE = string.Empty;
        string str_EEintrnl_DATALOGMULTIPLIER = string.Empty;
        string str_EEintrnl_DATALOG_DISCHRG_MODETIME = string.Empty;
        string str_EEintrnl_DATALOG_minhrs = string.Empty;
        string extendedDischargeVerString = string.Empty;
        int priorVer200_dataloggerMultiplier;
        int dataloggerMultiplier = 1;
        int operatorMode;
        int dischrg_modeTime;
        int dischrgHrMode;
        int dischrg_MinHrs;
        bool userEntereddatalog_dischrg_mode_hrs;
        double userEntered_datalog_dischrg_time;
        bool bcr001_noSeikoRTC;
        bool fileMayHaveBeenTampered;

        // DDR log
        string sgextDDRParams = string.Empty;
        string ddr_raw_data = string.Empty;
        string ddr_raw_time = string.Empty;
        string ddr_start_time = string.Empty;
        string ddr_end_time = string.Empty;
        string ddrcsvFileName = string.Empty;
        int ddrVerCode;
        int ddrLogRecIndex;
        int ddrRecSize;
        int ddrBaseEEPROMeeAddr;
        int ddrDataTotalEEPROMbytes;
        int ddrDataBytesPerBlock;
        int ddrAsciiTotalCharsIncludingPreAndPost;
        /// <summary>
        /// Indexed by the record counter in Parse_DDR_hexascii; entries beyond the last record
        /// parsed keep whatever the previous parse left there.
        /// </summary>
        int[] ddrFlagByte = new int[DDR_MAX_RECORDS_SAFETY];
        int[] ddrTimeStamp = new int[DDR_MAX_RECORDS_SAFETY];
        double[] ddrVolts = new double[DDR_MAX_RECORDS_SAFETY];
        double[] ddrAmps = new double[DDR_MAX_RECORDS_SAFETY];

        string debugStr1 = string.Empty;
        string gDebugStr1 = string.Empty;
        int gDebugInt1;

        #endregion fields

        /// <summary>
        /// Only builds the folder paths. Creating them waits for Form1_Load, after the designer
        /// controls exist.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // Paths are joined with literal backslashes, so they follow Windows separators.
            rootFolderName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\BCReport";
            _6000_dataFileFolder = rootFolderName + "\\BC6000data\\";
            _7000_dataFileFolder = rootFolderName + "\\BC7000data\\";
            _8000_dataFileFolder = rootFolderName + "\\BC8000data\\";
            _8000_DDRdataFileFolder = rootFolderName + "\\BC8000DDRdata";
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing for a folder that already exists, so repeated
        /// launches are harmless. The worker starts only after the folders and the port list are in
        /// place.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            Directory.CreateDirectory(_6000_dataFileFolder);
            Directory.CreateDirectory(_7000_dataFileFolder);
            Directory.CreateDirectory(_8000_dataFileFolder);
            Directory.CreateDirectory(_8000_DDRdataFileFolder);

            // Lists the port names present at load time; ports plugged in later do not appear
            // until the next start.
            listBox1.Items.AddRange(SerialPort.GetPortNames());
            // RunWorkerAsync throws if this worker is already running. Load runs once, so it is
            // started a single time.
            backgroundWorker_DiscoverLIN2412U.RunWorkerAsync();
        }

        #region parse hexascii ddr report from NightHawk

        // returns -2 when no records are expected, -1 when a record is neither
        // a log-record (A5), an empty record (all 00) nor an erased record (all FF),
        // 1 when the log ends with an erased record, else 0
        private int Parse_DDR_hexascii()
        {
            // The method reads ddr_raw_data and ddr_raw_time and fills the ddr* arrays, start and
            // end time strings and ddrcsvFileName. It touches listBox2 and textBoxBatterySN, so it
            // must run on the UI thread, as it does when UpdateDDRresults calls it through
            // UpdateUI.
            int indx;
            int indxMax;
            int recIndex;
            int zeroByteCtr = 0;
            int tempValueInCounts;
            int recordSum;
            int lo;
            int hi;
            bool doneRecordFound = false;
            bool emptyRecordFound = false;
            bool erasedRecordFound = false;
            int result;

            string dds_tempTime1;
            string dateString;
            string timeString;

            // ddrLogRecIndex is tested here only for being at least 1. The scans below end on
            // markers in the data, not on this count.
            if (ddrLogRecIndex < 1)
                return -2;

            // After the '$' and CR/LF/BEL characters are stripped, only hex digit pairs should
            // remain: one byte is two characters and one 8-byte record is 16.
            ddr_raw_data = ddr_raw_data.Replace("$", "");
            misc.RemoveAll_CRLFBELL(ref ddr_raw_data);

            // canned test reports, selected through the battery serial number box
            if (textBoxBatterySN.Text == "invalid report A5good")
            {
                ddr_raw_data = "A500000059050000A5010A0069061A00A50114004F061A00A5011E0050061A00A50128004F061A00A50132004F061A00A5013C0050061A00A501460050061A00A501500050061A00A5015A0050061A00A501640051061A00A5016E0051061A00A501780051061A00A501820051061A00A5018C0051061A00A501960051061A00A501A00051061A00A501AA0052061A00A501B40051061A00A501BE0052061A00A501C80052061A00A501D20052061A00A501DC0052061A00A501E60052061A00A501F00052061A00A501FA0051061A00A501040152061A00A5010E0152061A00A501180152061A00A501220152061A00A5012C0152061A00A501360152061A00A501400152061A00A5014A0152061A00A501540152061A00A5015E0152061A00A501680152061A00A501720152061A00A5017C0152061A00A501860152061A00A501900152061A00A5019A0152061A00A501A40152061A00A501AE0152061A00A501B80152061A00A501C20152061A00A501CC0152061A00A501D60152061A00A501E00152061A00A501EA0152061A00A501F40152061A00A501FE0152061A00A501080252061A00A501120252061A00A5011C0253061A00A501260253061A00A501300252061A00A5013A0252061A00A501440253061A00A5014E0252061A00A501580253061A00A501620252061A00A5016C0252061A00A501760252061A00A501800252061A00A5018A0252061A00A501940252061A00A5019E0252061A00A501A80252061A00A501B20252061A00A501BC0252061A00A501C60253061A00A501D00252061A00A501DA0253061A00A501E40253061A00A501EE0253061A00A501F80253061A00A501020353061A00A5010C0353061A00A501160353061A00A501200353061A00A5012A0353061A00A501340353061A00A5013E0353061A00A501480353061A00A501520353061A00A5015C0353061A00A501660353061A00A501700353061A00A5017A0353061A00A501840353061A00A5018E0353061A00A501980353061A00A501A20353061A00A501AC0353061A00A501B60353061A00A501C00353061A00A501CA0353061A00A501D40353061A00A501DE0353061A00A501E80353061A00A501F20353061A00A501FC0353061A00A501060453061A00A501100453061A00A5011A0453061A00A501240453061A00A5012E0453061A00A501380453061A00A501420453061A00A5014C0453061A00A501560453061A00A501600453061A00A5016A0454061A00A501740453061A00A5017E0453061A00A501880453061A00A501920453061A00A5019C0453061A00A501A60453061A00A501B00453061A00A501BA0453061A00A501C40453061A00A501CE0453061A00A501D80453061A00A501E20453061A00A501EC0453061A00A501F60453061A00A501000553061A00A5010A0553061A00A501140553061A00A5011E0553061A00A501280553061A00A501320553061A00A5013C0553061A00A501460553061A00A501500553061A00A5015A0553061A00A501640553061A00A5016E0553061A00A501780553061A00A501820553061A00A5018C0553061A00A501960554061A00A501A00553061A00A501AA0553061A00A501B40553061A00A501BE0553061A00A501C80554061A00A501D20553061A00A501DC0554061A00A501E60553061A00A501F00553061A00A501FA0553061A00A501040654061A00A5010E0653061A00A501180654061A00A501220653061A00A5012C0654061A00A501360653061A00A501400654061A00A5014A0653061A00A501540653061A00A5015E0653061A00A501680654061A00A501720653061A00A5017C0653061A00A501860654061A00A501900653061A00A5019A0654061A00A501A40653061A00A501AE0654061A00A501B80654061A00A501C20654061A00A501CC0653061A00A501D60654061A00A501E00653061A00A501EA0653061A00A501F40654061A00A501FE0653061A00A501080754061A00A501120754061A00A5011C0754061A00A501260754061A00A501300753061A00A5013A0753061A00A501440753061A00A5014E0754061A00A501580754061A00A501620753061A00A5016C0753061A00A501760753061A00A501800753061A00A5018A0753061A00A501940753061A00A5019E0753061A00A501A80753061A00A501B20753061A00A501BC0754061A00A501C60754061A00A501D00754061A00A501DA0754061A00A501E40754061A00A501EE0753061A00A501F80754061A00A501020853061A00A5010C0854061A00A501160853061A00A501200854061A00A5012A0854061A00A501340853061A00A5013E0854061A00A501480853061A00A501520854061A00A5015C0854061A00A501660854061A00A501700854061A00A5017A0854061A00A501840854061A00A5018E0854061A00A501980854061A00A501A20854061A00A501AC0854061A00A501B60854061A00A501C00854061A00A501CA0853061A00A501D40854061A00A501DE0854061A00A501E80854061A00A501F20853061A00A501FC0854061A00A501060954061A00A501100954061A00A5011A0953061A00A501240954061A00A5012E0954061A00A501380954061A00A501420954061A00A5014C0954061A00A501560954061A00A501600954061A00A502600954061A00A5030A0054061A00A503140054061A00A5031E0054061A00A503280054061A00A503320054061A00A5033C0053061A00A503460053061A00A503500054061A00A5035A0054061A00A503640053061A00A5036E0054061A00A503780054061A00A503820054061A00A5038C0053061A00A503960054061A00A503A00054061A00A503AA0054061A00A503B40054061A00A503BE0054061A00A503C80054061A00A503D20054061A00A503DC0053061A00A503E60054061A00A503F00054061A00A503FA0053061A00A503040154061A00A5030E0154061A00A503180153061A00A503220154061A00A5032C0153061A00A503360154061A00A503400154061A00A5034A0154061A00A503540154061A00A5035E0154061A00A503680154061A00A503720154061A00A5037C0154061A00A503860154061A00A503900154061A00A5039A0154061A00A503A40154061A00A503AE0154061A00A503B80153061A00A503C20154061A00A503CC0154061A00A503D60154061A00A503E00154061A00A503EA0154061A00A503F40154061A00A503FE0154061A00A503080254061A00A503120254061A00A5031C0254061A00A503260254061A00A503300254061A00A5033A0254061A00A503440254061A00A5034E0254061A00A503580254061A00A503620254061A00A5036C0254061A00A503760253061A00A503800254061A00A5038A0254061A00A503940254061A00A5039E0254061A00A503A80254061A00A503B20254061A00A503BC0254061A00A503C60254061A00A503D00254061A00A503DA0254061A00A503E40254061A00A503EE0254061A00A503F80254061A00A503020354061A00A5030C0354061A00A503160354061A00A503200354061A00A5032A0354061A00A503340354061A00A5033E0354061A00A503480354061A00A503520354061A00A5035C0354061A00A503660354061A00A503700354061A00A5037A0354061A00A503840354061A00A5038E0354061A00A503980354061A00A503A20354061A00A503AC0354061A00A503B60354061A00A503C00354061A00A503CA0354061A00A503D40354061A00A503DE0354061A00A503E80354061A00A503F20354061A00A503FC0354061A00A503060454061A00A503100454061A00A5031A0454061A00A503240454061A00A5032E0454061A00A503380455061A00A503420454061A00A5034C0454061A00A503560454061A00A503600454061A00A5036A0454061A00A503740454061A00A5037E0454061A00A503880454061A00A503920452061A00A5039C0453061A00A503A60453061A00A503B00453061A00A503BA0453061A00A503C40453061A00A503CE0453061A00A503D80453061A00A503E20453061A00A503EC0454061A00A503F60453061A00A503000553061A00A5030A0553061A00A503140553061A00A5031E0553061A00A503280553061A00A503320553061A00A5033C0554061A00A503460553061A00A503500553061A00A5035A0553061A00A503640553061A00A5036E0552061A00A503780553061A00A503820553061A00A5038C0553061A00A503960553061A00A503A00553061A00A503AA0553061A00A503B40553061A00A503BE0553061A00A503C80553061A00A503D20553061A00A503DC0553061A00A503E60553061A00A503F00553061A00A503FA0553061A00A503040653061A00A5030E0653061A00A503180653061A00A503220653061A00A5032C0653061A00A503360653061A00A503400653061A00A5034A0653061A00A503540653061A00A5035E0653061A00A503680653061A00A503720653061A00A5037C0653061A00A503860653061A00A503900653061A00A5039A0653061A00A503A40653061A00A503AE0653061A00A503B80653061A00A503C20653061A00A503CC0653061A00A503D60653061A00A503E00653061A00A503EA0653061A00A503F40653061A00A503FE0653061A00A503080754061A00A503120753061A00A5031C0753061A00A503260753061A00A503300753061A00A5033A0753061A00A503440753061A00A5034E0753061A00A503580754061A00A503620753061A00A5036C0752061A00A503760753061A00A503800753061A00A5038A0753061A00A503940753061A00A5039E0752061A00A503A80753061A00A503B20753061A00A503BC0752061A00A503C60753061A00A503D00753061A00A503DA0753061A00A503E40753061A00A503EE0753061A00A503F80753061A00A503020853061A00A5030C0853061A00A503160853061A00A503200853061A00A5032A0853061A00A503340853061A00A5033E0853061A00A503480853061A00A503520853061A00A5035C0854061A00A503660853061A00A503700853061A00A5037A0854061A00A503840853061A00A5038E0853061A00A503980853061A00A503A20853061A00A503AC0853061A00A503B60853061A00A503C00853061A00A503CA0853061A00A503D40854061A00A503DE0853061A00A503E80853061A00A503F20853061A00A503FC0853061A00A503060953061A00A503100953061A00A5031A0953061A00A503240953061A00A5032E0953061A00A503380953061A00A503420953061A00A5034C0953061A00A503560953061A00A503600953061A00A504600953061A000000000000000000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
                ddrLogRecIndex = 483;
            }
            if (textBoxBatterySN.Text == "invalid report A5bad")
            {
                ddr_raw_data = "A500000059050000A5010A0069061A00A50114004F061A00A5011E0050061A00A50128004F061A00A50132004F061A00A5013C00500A501500050061A00A5015A0050061A00A501640051061A00A5016E0051061A00A501780051061A00A501820051061A00A5018C0051061A00A501960051061A00A501A00051061A00A501AA0052061A00A501B40051061A00A501BE0052061A00A501C80052061A00A501D20052061A00A501DC0052061A00A501E60052061A00A501F00052061A00A501FA0051061A00A501040152061A00A5010E0152061A00A501180152061A00A501220152061A00A5012C0152061A00A501360152061A00A501400152061A00A5014A0152061A00A501540152061A00A5015E0152061A00A501680152061A00A501720152061A00A5017C0152061A00A501860152061A00A501900152061A00A5019A0152061A00A501A40152061A00A501AE0152061A00A501B80152061A00A501C20152061A00A501CC01520A501E00152061A00A501EA0152061A00A501F40152061A00A501FE0152061A00A501080252061A00A501120252061A00A5011C0253061A00A501260253061A00A501300252061A00A5013A0252061A00A501440253061A00A5014E0252061A00A501580253061A00A501620252061A00A5016C0252061A00A501760252061A00A501800252061A00A5018A0252061A00A501940252061A00A5019E0252061A00A501A80252061A00A501B20252061A00A501BC0252061A00A501C60253061A00A501D00252061A00A501DA0253061A00A501E40253061A00A501EE0253061A00A501F80253061A00A501020353061A00A5010C0353061A00A501160353061A00A501200353061A00A5012A0353061A00A501340353061A00A5013E0353061A00A501480353061A00A501520353061A00A5015C03530A501700353061A00A5017A0353061A00A501840353061A00A5018E0353061A00A501980353061A00A501A20353061A00A501AC0353061A00A501B60353061A00A501C00353061A00A501CA0353061A00A501D40353061A00A501DE0353061A00A501E80353061A00A501F20353061A00A501FC0353061A00A501060453061A00A501100453061A00A5011A0453061A00A501240453061A00A5012E0453061A00A501380453061A00A501420453061A00A5014C0453061A00A501560453061A00A501600453061A00A5016A0454061A00A501740453061A00A5017E0453061A00A501880453061A00A501920453061A00A5019C0453061A00A501A60453061A00A501B00453061A00A501BA0453061A00A501C40453061A00A501CE0453061A00A501D80453061A00A501E20453061A00A501EC04530A501000553061A00A5010A0553061A00A501140553061A00A5011E0553061A00A501280553061A00A501320553061A00A5013C0553061A00A501460553061A00A501500553061A00A5015A0553061A00A501640553061A00A5016E0553061A00A501780553061A00A501820553061A00A5018C0553061A00A501960554061A00A501A00553061A00A501AA0553061A00A501B40553061A00A501BE0553061A00A501C80554061A00A501D20553061A00A501DC0554061A00A501E60553061A00A501F00553061A00A501FA0553061A00A501040654061A00A5010E0653061A00A501180654061A00A501220653061A00A5012C0654061A00A501360653061A00A501400654061A00A5014A0653061A00A501540653061A00A5015E0653061A00A501680654061A00A501720653061A00A5017C06530A501900653061A00A5019A0654061A00A501A40653061A00A501AE0654061A00A501B80654061A00A501C20654061A00A501CC0653061A00A501D60654061A00A501E00653061A00A501EA0653061A00A501F40654061A00A501FE0653061A00A501080754061A00A501120754061A00A5011C0754061A00A501260754061A00A501300753061A00A5013A0753061A00A501440753061A00A5014E0754061A00A501580754061A00A501620753061A00A5016C0753061A00A501760753061A00A501800753061A00A5018A0753061A00A501940753061A00A5019E0753061A00A501A80753061A00A501B20753061A00A501BC0754061A00A501C60754061A00A501D00754061A00A501DA0754061A00A501E40754061A00A501EE0753061A00A501F80754061A00A501020853061A00A5010C08540A501200854061A00A5012A0854061A00A501340853061A00A5013E0854061A00A501480853061A00A501520854061A00A5015C0854061A00A501660854061A00A501700854061A00A5017A0854061A00A501840854061A00A5018E0854061A00A501980854061A00A501A20854061A00A501AC0854061A00A501B60854061A00A501C00854061A00A501CA0853061A00A501D40854061A00A501DE0854061A00A501E80854061A00A501F20853061A00A501FC0854061A00A501060954061A00A501100954061A00A5011A0953061A00A501240954061A00A5012E0954061A00A501380954061A00A501420954061A00A5014C0954061A00A501560954061A00A501600954061A00A502600954061A00A5030A0054061A00A503140054061A00A5031E0054061A00A503280054061A00A5033200540A503460053061A00A503500054061A00A5035A0054061A00A503640053061A00A5036E0054061A00A503780054061A00A503820054061A00A5038C0053061A00A503960054061A00A503A00054061A00A503AA0054061A00A503B40054061A00A503BE0054061A00A503C80054061A00A503D20054061A00A503DC0053061A00A503E60054061A00A503F00054061A00A503FA0053061A00A503040154061A00A5030E0154061A00A503180153061A00A503220154061A00A5032C0153061A00A503360154061A00A503400154061A00A5034A0154061A00A503540154061A00A5035E0154061A00A503680154061A00A503720154061A00A5037C0154061A00A503860154061A00A503900154061A00A5039A0154061A00A503A40154061A00A503AE0154061A00A503B80153061A00A503C201540A503D60154061A00A503E00154061A00A503EA0154061A00A503F40154061A00A503FE0154061A00A503080254061A00A503120254061A00A5031C0254061A00A503260254061A00A503300254061A00A5033A0254061A00A503440254061A00A5034E0254061A00A503580254061A00A503620254061A00A5036C0254061A00A503760253061A00A503800254061A00A5038A0254061A00A503940254061A00A5039E0254061A00A503A80254061A00A503B20254061A00A503BC0254061A00A503C60254061A00A503D00254061A00A503DA0254061A00A503E40254061A00A503EE0254061A00A503F80254061A00A503020354061A00A5030C0354061A00A503160354061A00A503200354061A00A5032A0354061A00A503340354061A00A5033E0354061A00A503480354061A00A5035203540A503660354061A00A503700354061A00A5037A0354061A00A503840354061A00A5038E0354061A00A503980354061A00A503A20354061A00A503AC0354061A00A503B60354061A00A503C00354061A00A503CA0354061A00A503D40354061A00A503DE0354061A00A503E80354061A00A503F20354061A00A503FC0354061A00A503060454061A00A503100454061A00A5031A0454061A00A503240454061A00A5032E0454061A00A503380455061A00A503420454061A00A5034C0454061A00A503560454061A00A503600454061A00A5036A0454061A00A503740454061A00A5037E0454061A00A503880454061A00A503920452061A00A5039C0453061A00A503A60453061A00A503B00453061A00A503BA0453061A00A503C40453061A00A503CE0453061A00A503D80453061A00A503E204530A503F60453061A00A503000553061A00A5030A0553061A00A503140553061A00A5031E0553061A00A503280553061A00A503320553061A00A5033C0554061A00A503460553061A00A503500553061A00A5035A0553061A00A503640553061A00A5036E0552061A00A503780553061A00A503820553061A00A5038C0553061A00A503960553061A00A503A00553061A00A503AA0553061A00A503B40553061A00A503BE0553061A00A503C80553061A00A503D20553061A00A503DC0553061A00A503E60553061A00A503F00553061A00A503FA0553061A00A503040653061A00A5030E0653061A00A503180653061A00A503220653061A00A5032C0653061A00A503360653061A00A503400653061A00A5034A0653061A00A503540653061A00A5035E0653061A00A503680653061A00A5037206530A503860653061A00A503900653061A00A5039A0653061A00A503A40653061A00A503AE0653061A00A503B80653061A00A503C20653061A00A503CC0653061A00A503D60653061A00A503E00653061A00A503EA0653061A00A503F40653061A00A503FE0653061A00A503080754061A00A503120753061A00A5031C0753061A00A503260753061A00A503300753061A00A5033A0753061A00A503440753061A00A5034E0753061A00A503580754061A00A503620753061A00A5036C0752061A00A503760753061A00A503800753061A00A5038A0753061A00A503940753061A00A5039E0752061A00A503A80753061A00A503B20753061A00A503BC0752061A00A503C60753061A00A503D00753061A00A503DA0753061A00A503E40753061A00A503EE0753061A00A503F80753061A00A5030208530A503160853061A00A503200853061A00A5032A0853061A00A503340853061A00A5033E0853061A00A503480853061A00A503520853061A00A5035C0854061A00A503660853061A00A503700853061A00A5037A0854061A00A503840853061A00A5038E0853061A00A503980853061A00A503A20853061A00A503AC0853061A00A503B60853061A00A503C00853061A00A503CA0853061A00A503D40854061A00A503DE0853061A00A503E80853061A00A503F20853061A00A503FC0853061A00A503060953061A00A503100953061A00A5031A0953061A00A503240953061A00A5032E0953061A00A503380953061A00A503420953061A00A5034C0953061A00A503560953061A00A503600953061A00A504600953061A000000000000000000FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
            }

            // check the 8-byte records: each must be a log-record (A5),
            // an empty record (all 00) or an erased record (all FF)
            indx = 0;
            // The first pass validates whole 16-character records before any array is written, so
            // a rejected report leaves the previous results untouched.
            indxMax = ddr_raw_data.Length;
            while (indx < indxMax)
            {
                // The leading byte of a record decides its kind, and the eight-byte sum separates
                // empty from erased records.
                tempValueInCounts = misc.AsciiHextoByte(ddr_raw_data, indx);
                indx += 2;

                recordSum = tempValueInCounts;
                for (int k = 1; k < 8; k++)
                {
                    recordSum += misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                }

                // An A5 record is accepted without looking at its other bytes, and the scan moves
                // on to the next record.
                if (tempValueInCounts != 0xA5)
                {
                    // A sum of 0 is taken as an all-00 record. The scan stops there, so records
                    // after it are not checked.
                    if (recordSum == 0)
                    {
                        emptyRecordFound = true;
                        break;
                    }
                    // 0x7F8 is 8 × 0xFF = 2040, the sum of eight FF bytes. The scan stops here
                    // too, and this is the only case that makes the method return 1.
                    if (recordSum == 0x7F8)
                    {
                        erasedRecordFound = true;
                        break;
                    }
                    // Any other leading byte rejects the whole report with -1 before anything is
                    // stored. If the data holds only A5 records, the loop runs to the end with
                    // both flags false and the result is 0.
                    return -1;
                }
            }

            // load timestamp, voltage & current of DDR cycles
            indx = 0;
            // The second pass reads byte by byte. After an A5 it consumes the record's seven
            // further bytes, so it stays on record boundaries while A5 records follow one another.
            indxMax = ddr_raw_data.Length;
            recIndex = 0;
            ddrFlagByte.Initialize();
            ddrTimeStamp.Initialize();
            ddrAmps.Initialize();
            ddrVolts.Initialize();

            // A diagnostic line showing the cleaned data length in characters, which is twice the
            // byte count.
            listBox2.Items.Add("RxLen " + ddr_raw_data.Length.ToString());

            // Zero bytes are counted from the last A5 record. Any other non-A5 byte is skipped one
            // byte at a time without resetting that count.
            while (indx < indxMax)
            {
                tempValueInCounts = misc.AsciiHextoByte(ddr_raw_data, indx);
                indx += 2;

                // find log-record
                if (tempValueInCounts == 0xA5)
                {
                    // new data record starts with A5
                    zeroByteCtr = 0;
                    // The byte after A5 is the record's flag byte.
                    ddrFlagByte[recIndex] = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;

                    // the record flagged 0x04 is the last one to read
                    if (ddrFlagByte[recIndex] == 0x04)
                        doneRecordFound = true;

                    // 2-byte timestamp in sec, low byte first
                    lo = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                    hi = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                    // Shift binds tighter than |, so this is lo | (hi << 8). For example, bytes 2C
                    // 01 give 0x012C = 300 seconds.
                    ddrTimeStamp[recIndex] = lo | hi << 8;

                    // voltage in units of 10 mV
                    lo = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                    hi = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                    // For example, bytes E8 03 give 0x03E8 = 1000 counts, which is 10.00 V.
                    ddrVolts[recIndex] = (lo | hi << 8) * 0.01;

                    // as above for test current
                    lo = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                    hi = misc.AsciiHextoByte(ddr_raw_data, indx);
                    indx += 2;
                    // Uses the same 0.01 scale, so 250 counts read as 2.50 A.
                    ddrAmps[recIndex] = (lo | hi << 8) * 0.01;

                    recIndex++;

                    // Counts the stored records; the cap keeps the next write inside the
                    // DDR_MAX_RECORDS_SAFETY-long arrays.
                    if (recIndex >= DDR_MAX_RECORDS_SAFETY)
                        break;

                    // The 0x04-flagged record has already been stored and counted when the loop
                    // stops, so it is part of the results.
                    if (doneRecordFound)
                    {
                        listBox2.Items.Add("xindx1 " + indx.ToString());
                        break;
                    }
                }
                else if (tempValueInCounts == 0)
                {
                    zeroByteCtr++;
                    // Six zero bytes since the last A5 end the scan. An all-00 record supplies
                    // them within its first six bytes.
                    if (zeroByteCtr >= 6)
                    {
                        listBox2.Items.Add("xzeroByteCtr " + zeroByteCtr.ToString());
                        break;
                    }
                }
            }

            misc.RemoveAll_CRLFBELL(ref serialRxstring);

            // With no unit clock there are no start or end times, and the file is named from the
            // PC clock in the form yyyyMMdd_HHmmss.csv.
            if (noSeikoRTC)
            {
                ddr_start_time = ddr_end_time = string.Empty;
                string dt1 = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");

                ddrcsvFileName = _8000_DDRdataFileFolder + "\\" + dt1 + ".csv";
            }
            else
            {
                // The cleaned time reply must hold two 14-digit BCD groups in YYMMDDWWHHMMSS
                // order, the second starting at character 16. Anything shorter than 30 characters
                // makes Substring throw ArgumentOutOfRangeException.
                ddr_raw_time = ddr_raw_time.Replace("$", "");
                misc.RemoveAll_CRLFBELL(ref ddr_raw_time);

                #region  split_raw_time
                // The first group is the start time of the log.
                dds_tempTime1 // get full date-DATE-time in string
                   = ddr_raw_time.Substring(0, 14);

                dateString = string.Empty;
                timeString = string.Empty;

                misc.Convert_BCD_YYMMDDWWHHMMSS_to_date_time_strings(dds_tempTime1, ref dateString, ref timeString, true);

                ddr_start_time = dateString + " " + timeString;

                // Characters 14 and 15 lie between the two groups and are skipped; the second
                // group is the end time.
                dds_tempTime1 // get 2nd full date-DATE-time in string
                    = ddr_raw_time.Substring(16, 14);

                dateString = string.Empty;
                timeString = string.Empty;

                misc.Convert_BCD_YYMMDDWWHHMMSS_to_date_time_strings(dds_tempTime1, ref dateString, ref timeString, true);

                ddr_end_time = dateString + " " + timeString;

                // The century digits are prefixed because the raw time carries only two year
                // digits.
                int century = misc.GetSystemCentury();

                // create csv name based on DDR_raw_time (ie DDR start time)
                ddrcsvFileName = ddr_raw_time.Substring(0, 14);

                // insert the century digits and rm the two weekday digits
                ddrcsvFileName = century.ToString() + ddrcsvFileName.Remove(6, 2);

                // insert the '_' underscore and add .csv suffix
                ddrcsvFileName = ddrcsvFileName.Insert(8, "_") + ".csv";

                // insert full path-to-datafile folder
                ddrcsvFileName = _8000_DDRdataFileFolder + "\\" + ddrcsvFileName;
                #endregion split_raw_time
            }

            // An all-A5 log and a log that ends in an empty record both return 0; only an erased
            // record returns 1. UpdateDDRresults writes the CSV for either value.
            result = 0;
            if (emptyRecordFound)
            {
                result = 0;
            }
            if (erasedRecordFound)
            {
                result = 1;
            }
            return result;
        }

        #endregion parse hexascii ddr report from NightHawk

        #region CalcCRCCfromLegacyData
        // modbus CRC16 applied to group of 8bit scalars
        //
        // checksum is calculated from the bytes of
        // flags & unit_* up to the EPV counts

        private bool LegacyDataHeaderCalcCRCC(int xmode, int xstartCharOffset, ref string xs1,
            ref int xunit_checkcode, ref int xunit_flags, ref int xunit_month,
            ref int xunit_date, ref int xunit_year, ref int xunit_hour, ref int xunit_minute,
            ref int xunit_testvolt,
            ref int xunit_testamps_100mA,
            ref int xunit_C1percent,
            ref int xunit_tenthsMins,
            ref double xunit_EPV,
            ref double xpicADvoltsPerCount,
            ref int xcalculatedCheckCode,
            string xsgetDateTime)
        {
            // The header is a run of two-character hex fields three characters apart. Check code
            // high byte is at +0 and low byte at +3, then flags, month, date, year, hour, minute
            // and test volts from +6 to +24. After that come high/low pairs for amps (+27/+30), C1
            // percent (+33/+36), tenths of minutes (+39/+42) and EPV counts (+45/+48). Mode 0
            // checks the code, mode 1 rewrites the date and the code, and the method returns true
            // only in mode 0 when the codes match.
            int charIndex = xstartCharOffset;

            string recval = string.Empty;
            int unitH;
            int unitL;
            int crc16h;
            int crc16l;

            bool res = false;

            // Both CRC bytes start at 0xFF, and every data byte after the check code is fed in
            // field order.
            crc16l = 0xff;
            crc16h = 0xff;

            charIndex = xstartCharOffset;
            // xsgetDateTime must hold at least ten characters: month, date, year, hour and minute,
            // two each, in the order of the fields at +9 to +21.
            if (1 == xmode) // local-date2rawdata
            {
                recval = xsgetDateTime.Substring(0, 2);
                // Remove followed by Insert of two characters keeps the string length, so every
                // later offset stays valid.
                xs1 = xs1.Remove(xstartCharOffset + 9, 2).Insert(xstartCharOffset + 9, recval);

                recval = xsgetDateTime.Substring(2, 2);
                xs1 = xs1.Remove(xstartCharOffset + 12, 2).Insert(xstartCharOffset + 12, recval);

                recval = xsgetDateTime.Substring(4, 2);
                xs1 = xs1.Remove(xstartCharOffset + 15, 2).Insert(xstartCharOffset + 15, recval);

                recval = xsgetDateTime.Substring(6, 2);
                xs1 = xs1.Remove(xstartCharOffset + 18, 2).Insert(xstartCharOffset + 18, recval);

                recval = xsgetDateTime.Substring(8, 2);
                xs1 = xs1.Remove(xstartCharOffset + 21, 2).Insert(xstartCharOffset + 21, recval);

                // Puts charIndex at +3, so the first += 3 lands on flags at +6 and skips the check
                // code that mode 1 recomputes.
                charIndex = xstartCharOffset + 3;
            }

            if (0 == xmode)
                debugStr1 = debugStr1 ?? "";

            // Only mode 0 reads the stored check code, high byte first, for comparison at the end.
            if (1 != xmode)
            {
                recval = xs1.Substring(charIndex, 2);
                unitH = misc.AsciiHextoByte(recval, 0);

                charIndex += 3;
                recval = xs1.Substring(charIndex, 2);
                xunit_checkcode = misc.AsciiHextoByte(recval, 0);
                xunit_checkcode |= (unitH << 8);
            }

            // From here both modes read the same fields, so in mode 1 the check code is computed
            // over the newly written date.
            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            xunit_flags = misc.AsciiHextoByte(recval, 0);
            // Each byte goes into the CRC the moment it is parsed, so the order of these blocks is
            // the order the check code depends on.
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_flags);


            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            if (0 == xmode)
            {
                // In mode 0 the raw two-character text of the date and time fields is also kept,
                // alongside the numeric values.
                str_unit_testmonth = recval;
            }
            xunit_month = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_month);

            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            if (0 == xmode)
            {
                str_sunit_testdate_us = recval;
            }
            xunit_date = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_date);

            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            if (0 == xmode)
            {
                str_unit_testyear = recval;
            }
            xunit_year = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_year);

            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            if (0 == xmode)
            {
                str_unit_testhour = recval;
            }
            xunit_hour = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_hour);

            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            if (0 == xmode)
            {
                str_unit_testmin = recval;
            }
            xunit_minute = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_minute);


            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            xunit_testvolt = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, xunit_testvolt);

            // For 16-bit values the high byte comes first in the text, but the low byte is fed to
            // the CRC first. For example, 00 then 7D gives 125, which shows as 12.5 A.
            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitH = misc.AsciiHextoByte(recval, 0);
            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitL = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, unitL);
            crcc.crc16byte(ref crc16l, ref crc16h, unitH);
            // C1 percent below is in tenths in the same way: 03 52 gives 850, which is 85.0
            // percent.
            xunit_testamps_100mA = ((unitH << 8) | unitL);

            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitH = misc.AsciiHextoByte(recval, 0);
            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitL = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, unitL);
            crcc.crc16byte(ref crc16l, ref crc16h, unitH);
            xunit_C1percent = ((unitH << 8) | unitL);


            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitH = misc.AsciiHextoByte(recval, 0);
            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitL = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, unitL);
            crcc.crc16byte(ref crc16l, ref crc16h, unitH);
            xunit_tenthsMins = ((unitH << 8) | unitL);

            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitH = misc.AsciiHextoByte(recval, 0);
            charIndex += 3;
            recval = xs1.Substring(charIndex, 2);
            unitL = misc.AsciiHextoByte(recval, 0);
            crcc.crc16byte(ref crc16l, ref crc16h, unitL);
            crcc.crc16byte(ref crc16l, ref crc16h, unitH);
            // unitH is reused to hold the 16-bit EPV count. For example, 04 D2 gives 1234, and
            // with the 0.01 scale that is 12.34.
            unitH = ((unitH << 8) | unitL);
            xunit_EPV = unitH * xpicADvoltsPerCount;

            // The high CRC byte forms the upper half, matching how the stored code is assembled
            // from +0 and +3.
            xcalculatedCheckCode = (crc16h << 8) | crc16l;


            // Only this mode can return true.
            if (0 == xmode) // rawdata2local
            {
                debugStr1 += "xmode==0 ";

                // Called once per field read, 17 in all: two check-code bytes and fifteen data
                // bytes, applied to the by-ref xs1.
                for (int i = 0; i < 17; i++)
                    misc.ExtractNextArg(ref xs1, ref recval);

                // A mismatch returns false; the parsed values stay in the ref arguments either
                // way.
                if (xcalculatedCheckCode != xunit_checkcode)
                {
                    debugStr1 += "CHKERR ";
                    res = false;
                }
                else
                {
                    debugStr1 += "CHKOK ";
                    res = true;
                }
            }

            if (1 == xmode) // local-date2rawdata
            {
                // write new CRC to output string
                //
                // Convert.ToString(int, 16) gives lowercase with no leading zero, so 0x0A comes
                // out as "a" and is padded to "0A" to keep the two-character field width.
                string result1 = Convert.ToString(crc16l, 16);
                string result2 = Convert.ToString(crc16h, 16);

                result1 = result1.ToUpper().PadLeft(2, '0');
                result2 = result2.ToUpper().PadLeft(2, '0');

                // The high byte goes to +0 and the low byte to +3, the same places mode 0 reads
                // them from, so a rewritten header passes a later check.
                xs1 = xs1.Remove(xstartCharOffset, 2).Insert(xstartCharOffset, result2);

                xs1 = xs1.Remove(xstartCharOffset + 3, 2).Insert(xstartCharOffset + 3, result1);
            }

            // Mode 1, and any mode other than 0 or 1, always returns false.
            return res;
        }

        #endregion CalcCRCCfromLegacyData

        #region buttons

        /// <summary>
        /// Runs discovery on the worker and waits for it without freezing the window.
        /// </summary>
        private async void button1_Click(object sender, EventArgs e)
        {
            // Disabled for the length of the request. Updatebutton1DiscoverEnable gives the worker
            // a way to turn it back on from its own thread.
            button1.Enabled = false;
            startDiscoverResult = 0;
            // The result is zeroed before the flag is raised, so the worker never sees the request
            // while an old result is still in place.
            startDiscoverLIN2412U = true;
            await WaitForWorkerResult(() => startDiscoverResult);

            // State 2000 opens the port outside any try, so the buttons that talk to the
            // analyzer wait until a unit has been found.
            btnLoadDataFrom.Enabled = connectedToUnit;
            btnSyncClock.Enabled = connectedToUnit;
            btnReadClock.Enabled = connectedToUnit;
            btnSetSerialNumber.Enabled = connectedToUnit;
            btnSetSeikoCal.Enabled = connectedToUnit;
            btnGetSeikoCal.Enabled = connectedToUnit;
        }

        /// <summary>
        /// Copies the operator's text boxes into fields and then requests either the DDR log or the
        /// test record.
        /// </summary>
        private async void btnLoadDataFrom_Click(object sender, EventArgs e)
        {
            sbatterySN = textBoxBatterySN.Text;
            sbatteryModel = textBoxBatteryModel.Text;
            stestPerson = textBoxTestPerson.Text;

            // The DDR request is neither awaited nor guarded by disabling the button, so a second
            // click raises the same flag again.
            if (cbDDRreport.Checked)
            {
                startGetDDRdata = true;
                return;
            }

            // The worker's own priority order would take the data log before the extended
            // parameters, and the .tdf would carry empty e001 settings: each step starts after
            // the previous one succeeded.
            btnLoadDataFrom.Enabled = false;
            // A step that ends negative skips every step after it, and the button comes back on
            // whether the chain succeeded or not.
            startGetRecordsResult = 0;
            startGetRecords = true;
            if (await WaitForWorkerResult(() => startGetRecordsResult) == 1)
            {
                startGetExtendedDischargerParamsResult = 0;
                startGetExtendedDischargerParams = true;
                if (await WaitForWorkerResult(() => startGetExtendedDischargerParamsResult) == 1)
                {
                    startGetNumberDataLogRecsResult = 0;
                    startGetNumberDataLogRecs = true;
                    await WaitForWorkerResult(() => startGetNumberDataLogRecsResult);
                }
            }
            btnLoadDataFrom.Enabled = true;
        }

        // Setting the clock flows on into reading it (state 5090).
        private async void btnSyncClock_Click(object sender, EventArgs e)
        {
            // The wait is on the read-back result, so that is the field cleared here and not
            // startSetDateTimeResult.
            startGetDateTimeResult = 0;
            startSetDateTime = true;
            await ShowUnitClock();
        }

        private async void btnReadClock_Click(object sender, EventArgs e)
        {
            startGetDateTimeResult = 0;
            startGetDateTime = true;
            await ShowUnitClock();
        }

        /// <summary>
        /// The label changes only on success; on failure the old time stays on screen.
        /// </summary>
        private async Task ShowUnitClock()
        {
            if (await WaitForWorkerResult(() => startGetDateTimeResult) == 1)
            {
                labelUnitClock.Text = unitCurDate + " " + unitCurTime;
            }
        }

        /// <summary>
        /// These three handlers only raise a flag; they neither clear a result field nor wait for
        /// an answer.
        /// </summary>
        private void btnSetSerialNumber_Click(object sender, EventArgs e)
        {
            sSetSerialNumber = textBoxSetSerialNumber.Text;
            startSetSerialNumber = true;
        }

        private void btnSetSeikoCal_Click(object sender, EventArgs e)
        {
            sseikoCal = textBoxSeikoCal.Text;
            startSetSeikoCal = true;
        }

        private void btnGetSeikoCal_Click(object sender, EventArgs e)
        {
            startGetSeikoCal = true;
        }

        /// <summary>
        /// Only sets cancel_flag; nothing in these handlers clears it again.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            cancel_flag = true;
        }

        // Waits, with the window still responsive, until the worker reports the result of the
        // operation just requested: 1 on success, negative on failure.
        private async Task<int> WaitForWorkerResult(Func<int> xresult)
        {
            // Task.Delay resumes on the UI thread, so events keep flowing between checks. There is
            // no timeout: the wait lasts until the result field becomes nonzero.
            while (xresult() == 0)
            {
                await Task.Delay(100);
            }
            return xresult();
        }

        #endregion buttons

        #region screen updates from the worker

        /// <summary>
        /// Every worker-side screen change goes through here.
        /// </summary>
        void UpdateUI(Action xupdate)
        {
            // Invoke blocks the worker until the UI thread has run the action, so worker code
            // after a screen update sees that update done.
            if (InvokeRequired)
                Invoke(xupdate);
            else
                xupdate();
        }

        void Updatelabel1(string xs1)
        {
            UpdateUI(() => label1.Text = xs1);
        }

        void Updatelabel6(string xs1)
        {
            UpdateUI(() => label6.Text = xs1);
        }

        void Updatelabel16(string xs1)
        {
            UpdateUI(() => label16.Text = xs1);
        }

        /// <summary>
        /// ProgressBar.Value throws outside Minimum to Maximum; the receive loop caps the percent
        /// it passes at 100.
        /// </summary>
        void UpdateProgress1(int xpercent)
        {
            UpdateUI(() => progressBar1.Value = xpercent);
        }

        void Updatebutton1DiscoverEnable()
        {
            UpdateUI(() => button1.Enabled = true);
        }

        void UpdateDebugScreen(string xs1)
        {
            UpdateUI(() => label25.Text = xs1);
        }

        /// <summary>
        /// Debug.WriteLine is conditional on DEBUG, so these messages vanish from release builds.
        /// </summary>
        void DebugMSG(string xs1)
        {
            Debug.WriteLine(xs1);
        }

        // "clearListBox" clears the list, anything else is added to it.
        void UpdateListBox(ListBox xlistBox, string xs1)
        {
            UpdateUI(() =>
            {
                if (xs1 == "clearListBox")
                    xlistBox.Items.Clear();
                else
                    xlistBox.Items.Add(xs1);
            });
        }

        void UpdatelistBoxRecords(string xs1)
        {
            UpdateListBox(listBoxRecords, xs1);
        }

        void UpdatelistBox2(string xs1)
        {
            UpdateListBox(listBox2, xs1);
        }

        // The model pictures are missing: a found model shows a blank placeholder.
        void UpdateModelImage(string xcookie)
        {
            UpdateUI(() => pictureBoxModel.Image = new Bitmap(pictureBoxModel.Width, pictureBoxModel.Height));
        }

        // The cookie in front of the test fields holds commas itself, so the fields are the last
        // five: date, time, test volts, test amps and C1 percent in tenths.
        void UpdateTestDataFields(string xupdate)
        {
            // Split runs on the calling thread, and the lambda captures the array. Fewer than five
            // fields throws IndexOutOfRangeException on the UI thread.
            string[] fields = xupdate.Split(',');
            int n = fields.Length;

            UpdateUI(() =>
            {
                labelTestDate.Text = "Date: " + fields[n - 5];
                labelTestTime.Text = "Time: " + fields[n - 4];
                labelTestVolts.Text = "Test Volts: " + fields[n - 3];
                labelTestAmps.Text = "Test Amps: " + Convert_unit_testamps_100mA_toString();
                // The amps label ignores field n-2 and is formatted from unit_testamps_100mA
                // instead. The last field must be an integer, or int.Parse throws; for example,
                // "850" is shown as 85.0.
                labelTestC1.Text = "C1 Percent: " + (int.Parse(fields[n - 1]) / 10.0).ToString("0.0");
            });
        }

        /// <summary>
        /// Commands not listed are ignored without error.
        /// </summary>
        void UpdateDDRresults(string xcommand)
        {
            UpdateUI(() =>
            {
                switch (xcommand)
                {
                    case "cbDDRreport.Visible":
                        cbDDRreport.Visible = true;
                        break;
                    case "get DDR":
                        textBox1.Clear();
                        break;
                    case "parse DDR":
                        // Parsing runs inside the UI action, so Parse_DDR_hexascii can touch
                        // listBox2 and the text boxes directly.
                        int result = Parse_DDR_hexascii();
                        // Times are appended, after whatever textBox1 already holds, and the CSV
                        // is written for both successful results.
                        if (result == 0 || result == 1)
                        {
                            textBox1.AppendText("Start " + ddr_start_time + "\r\nEnd " + ddr_end_time + "\r\n");
                            Create_DDR_CSV_file();
                        }
                        if (result == -1)
                            label1.Text = "The DDR report is invalid";
                        if (result == -2)
                            label1.Text = "The DDR report is empty";
                        break;
                }
            });
        }

        #endregion screen updates from the worker

        #region serial port

        // Clears the receiver. With xopen it also opens the port when it is closed; an open
        // failure throws to the caller.
        void InitSerialRx(bool xopen)
        {
            // Clears all receive state before each exchange, so the BEL and length checks judge
            // only the new reply.
            serialRxstring = string.Empty;
            serialBellTrig = false;
            prevSerialRxStringLength = 0;

            // Open throws if the port is missing or already in use.
            if (xopen && !serialPort1.IsOpen)
                serialPort1.Open();
            // Drops bytes the driver already holds, so stale output from an earlier exchange is
            // not mixed into the reply.
            if (serialPort1.IsOpen)
                serialPort1.DiscardInBuffer();
        }

        // The analyzer has a 16-byte receive buffer, so commands go out one character at a
        // time. Writing to a closed port throws.
        void SerialTxPaced(string xs1)
        {
            // Blocks the calling thread for at least 2 ms per character, so a 20-character command
            // takes no less than 40 ms.
            foreach (char c in xs1)
            {
                serialPort1.Write(c.ToString());
                Thread.Sleep(2);
            }
        }

        // Mono never raises DataReceived, so the receive side polls.
        void ReadSerialRx()
        {
            // Appends whatever has arrived, without waiting; a closed port simply adds nothing.
            if (serialPort1.IsOpen && serialPort1.BytesToRead > 0)
                serialRxstring += serialPort1.ReadExisting();
        }

        // Every reply of the analyzer ends with BEL.
        void WaitFor_serialBellTrig(int xseconds)
        {
            // Ends when BEL appears anywhere in the received text or when the deadline passes.
            // Callers must test serialBellTrig afterwards to tell the two apart.
            DateTime giveUp = DateTime.Now.AddSeconds(xseconds);

            while (!serialBellTrig && DateTime.Now < giveUp)
            {
                ReadSerialRx();
                // Re-checks the whole accumulated string on each 5 ms pass.
                serialBellTrig = MyStringExtensionsToTry.Contains(serialRxstring, "\a");
                if (!serialBellTrig)
                    Thread.Sleep(5);
            }
        }

        // For replies of unknown length: reads every xms until something has arrived and it
        // stops growing, or until nothing has arrived for 10 seconds.
        void WaitFor_serialLengthNotChangingTrig(int xms, bool xprogress)
        {
            // The 10-second limit applies only while nothing has arrived. Once data flows, the
            // loop ends at the first xms pause with no new characters, and a reply that keeps
            // growing keeps it running.
            DateTime giveUp = DateTime.Now.AddSeconds(10);

            do
            {
                prevSerialRxStringLength = serialRxstring.Length;
                Thread.Sleep(xms);
                ReadSerialRx();
                // Integer percent of the expected DDR length: 3000 of 12000 characters gives 25. A
                // reply longer than expected is held at 100.
                if (xprogress && ddrAsciiTotalCharsIncludingPreAndPost > 0)
                    UpdateProgress1(Math.Min(100, 100 * serialRxstring.Length / ddrAsciiTotalCharsIncludingPreAndPost));
            }
            while (serialRxstring.Length == 0 ? DateTime.Now < giveUp : serialRxstring.Length != prevSerialRxStringLength);
        }

        #endregion serial port

        #region unit helpers

        /// <summary>
        /// Overwrites BCReport.cfg in the root folder with one "key,value" line per setting, with
        /// the flag written as True or False.
        /// </summary>
        void WriteConfigFile()
        {
            // The root folder must exist, which Form1_Load's CreateDirectory calls ensure.
            StreamWriter configFile = new StreamWriter(rootFolderName + "\\BCReport.cfg");
            configFile.WriteLine("port," + serialPort1.PortName);
            configFile.WriteLine("model," + modelNumber);
            configFile.WriteLine("modelAndVersion," + sunit_modelAndVersion);
            configFile.WriteLine("firmwareVersion," + firmwareVersion_string);
            configFile.WriteLine("options," + _20230912OptionsStr);
            configFile.WriteLine("noSeikoRTC," + noSeikoRTC.ToString());
            configFile.Close();
            configFile.Dispose();
        }

        void GrowUnitSNto8chars(ref string xs1)
        {
            // For example, "1234" becomes "00001234"; a value of eight or more characters is left
            // as is.
            xs1 = xs1.PadLeft(8, '0');
        }

        string Convert_unit_testamps_100mA_toString()
        {
            // Formatted with the current culture's decimal separator.
            return (unit_testamps_100mA * ampsResolution).ToString("0.0");
        }

        void Convert_C1_100percentValToBitMapped()
        {
            // Only exactly 800, 850 or 1000 sets a flag; any other value clears all three.
            unit_C1_80percent = C1_percentPassValue == 800;
            unit_C1_85percent = C1_percentPassValue == 850;
            unit_C1_100percent = C1_percentPassValue == 1000;
        }

        bool USB_Gen003_or_greater()
        {
            int generation;
            // Empty or non-numeric text gives false. "3" or higher gives true, and "2" gives
            // false.
            return int.TryParse(usbDataVersionGeneration, out generation) && generation >= 3;
        }

        #endregion unit helpers
    }
}
