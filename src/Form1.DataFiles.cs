/*
 * Loads battery-analyzer test data files (.tdf), checks them, copies header, settings and voltage
 * readings into the form's shared fields, and can write the readings out as CSV. btnLoadFile_Click
 * calls LoadAndParseFile, which first runs LoadAndParse_tdfFile_CreateCSVfile for the whole pass
 * (tag section, checksum, e001 and bcr001 settings, header, data points, CSV text) and then reads
 * the same file again to parse the header and data a second time. Both passes parse the header
 * with ParseDataRecord and the readings with Convert_strdataArrayTovoltageDataPoints_RAW, using
 * strdataArray and voltageDataPoints_RAW as shared buffers, so each pass overwrites what the
 * previous one stored. Create_DDR_CSV_file works on its own, turning the deep-discharge-recovery
 * arrays into text in textBox1 and in a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;

namespace BCReport
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Parses one header record into the form's unit_ fields and builds a comma-joined summary
        /// in xupdate. A first token that contains "|" selects the newer format (serial|record
        /// type|fields); any other first token is read as a legacy serial number followed by hex
        /// byte fields with a CRC check. It returns false only when the legacy check code does not
        /// match; the newer format always returns true. xwho only tags the debug output. Every
        /// caller in this file ignores the return value.
        /// </summary>
        bool ParseDataRecord(string xmodelNumber, string xs1, ref string xupdate, int xwho)
        {
            string tstr1 = string.Empty;
            Int32 crc16l = 0x00FF;
            Int32 crc16h = 0x00FF;
            int tbyte;
            int calculatedCheckCode = 0;
            // Every unit field is cleared first, so a field that the chosen format does not fill
            // reads as 0 rather than a value left over from a previous file.
            unit_flags = 0;
            unit_month = 0;
            unit_date = 0;
            unit_year = 0;
            unit_hour = 0;
            unit_minute = 0;
            unit_testvolt = 0;
            unit_testamps_100mA = 0;
            unit_C1percent = 0;
            unit_checkcode = 0;
            unit_tenthsMins = 0;
            unit_EPV = 0;

            debugStr1 += xwho.ToString() + " ";
            UpdateDebugScreen("debugStr1 " + debugStr1);
            gDebugInt1 = xwho;
            gDebugStr1 = xs1;
            // The first token is either the legacy serial number or the whole "serial|rectype"
            // pair of the newer format. That is why the "|" test on the next line can pick the
            // format.
            misc.ExtractNextArg(ref xs1, ref tstr1);

            // Look for | to find out if new format file
            if (MyStringExtensionsToTry.Contains(tstr1, "|"))
            {
                misc.ExtractNextArg(ref tstr1, ref str_unit_SN, "|");
                GrowUnitSNto8chars(ref str_unit_SN);
                Updatelabel16(str_unit_SN);
                misc.ExtractNextArg(ref tstr1, ref str_rectype, "|");
                // strRecType 00 is data parse
                if (xmodelNumber == sCyviLiaBC6000ModelName)
                {
                    // The model sets the A/D scale and amps resolution used later. A model that
                    // matches neither check keeps the values from a previous parse.
                    picADvoltsPerCount = 0.05;
                    ampsResolution = 1;
                }
                if (xmodelNumber == sCyviLiaBC7000ModelName || xmodelNumber == sCyviLiaBC8000ModelName)
                {
                    picADvoltsPerCount = 0.01;
                    ampsResolution = .1;
                }
                // Only record type "00" has fields decoded here. For any other type only the
                // serial number and the model scaling are set, and the unit fields stay at zero.
                if (str_rectype == "00")
                {
                    misc.ExtractNextArg(ref xs1, ref tstr1, "|");
                    xs1 = tstr1;

                    // When noSeikoRTC is set, the header is decoded twice into throwaway locals
                    // before the real decode. The first call passes mode 1 and the sgetDateTime
                    // text. The second runs on a copy of the record, so only the first call can
                    // change xs1 before the final decode into the unit_ fields.
                    if (noSeikoRTC)
                    {
                        int tmpcheckcode = 0;
                        int tmpflags = 0;
                        int tmpmonth = 0;
                        int tmpdate = 0;
                        int tmpyear = 0;
                        int tmphour = 0;
                        int tmpminute = 0;
                        int tmpunit_testvolt = 0;
                        int tmpunit_testamps_100mA = 0;
                        int tmpunit_C1percent = 0;
                        int tmptenthsMins = 0;
                        int tmpCalculatedCheckCode = 0;
                        double tmpunit_EPV = 0;
                        double tmppicADvoltsPerCount = 0;
                        int tmp2CalculatedCheckCode = 0;

                        LegacyDataHeaderCalcCRCC(1, 0, ref xs1, ref tmpcheckcode, ref tmpflags,
                            ref tmpmonth, ref tmpdate, ref tmpyear, ref tmphour, ref tmpminute,
                            ref tmpunit_testvolt, ref tmpunit_testamps_100mA, ref tmpunit_C1percent,
                            ref tmptenthsMins, ref tmpunit_EPV, ref tmppicADvoltsPerCount, ref tmpCalculatedCheckCode, sgetDateTime);

                        string tmp1CalcCrc = xs1;
                        LegacyDataHeaderCalcCRCC(0, 0, ref tmp1CalcCrc, ref tmpcheckcode, ref tmpflags,
                            ref tmpmonth, ref tmpdate, ref tmpyear, ref tmphour, ref tmpminute,
                            ref tmpunit_testvolt, ref tmpunit_testamps_100mA, ref tmpunit_C1percent,
                            ref tmptenthsMins, ref tmpunit_EPV, ref tmppicADvoltsPerCount, ref tmp2CalculatedCheckCode, string.Empty);
                    }

                    LegacyDataHeaderCalcCRCC(0, 0, ref xs1, ref unit_checkcode, ref unit_flags,
                        ref unit_month, ref unit_date, ref unit_year, ref unit_hour, ref unit_minute,
                        ref unit_testvolt, ref unit_testamps_100mA, ref unit_C1percent,
                        ref unit_tenthsMins, ref unit_EPV, ref picADvoltsPerCount, ref calculatedCheckCode, string.Empty);

                    // Every datalog row is 15 seconds apart. LoadAndParse_tdfFile_CreateCSVfile
                    // relies on this value for the time column of non-discharge CSV rows.
                    unit_datalog_tick = 15;
                    misc.ExtractNextArg(ref xs1, ref tstr1);
                    if (tstr1.Length > 0)
                    {
                        // The low two bits of this hex byte pick the C1 pass threshold in tenths
                        // of a percent: 3 gives 850 (85%), 2 gives 800, 1 gives 1000. With 0, all
                        // three flags stay false and C1_percentPassValue keeps its earlier value.
                        tbyte = misc.AsciiHextoByte(tstr1, 0);
                        int mapmask = 0x0003;
                        unit_C1_80percent = false;
                        unit_C1_85percent = false;
                        unit_C1_100percent = false;
                        switch (tbyte & mapmask)
                        {
                            case 0x0003:
                                C1_percentPassValue = 850;
                                unit_C1_85percent = true;
                                break;
                            case 0x0002:
                                C1_percentPassValue = 800;
                                unit_C1_80percent = true;
                                break;
                            case 0x0001:
                                C1_percentPassValue = 1000;
                                unit_C1_100percent = true;
                                break;
                            default:
                                break;
                        }
                    }

                    // An optional decimal percentage follows and takes precedence over the
                    // bit-mapped threshold. For example "80" becomes 800, and
                    // Convert_C1_100percentValToBitMapped then derives the flags from that value.
                    misc.ExtractNextArg(ref xs1, ref tstr1);
                    if (tstr1.Length > 0)
                    {
                        C1_percentPassValue = 10 * Int32.Parse(tstr1);
                        Convert_C1_100percentValToBitMapped();
                    }
                }
            }
            else
            {
                picADvoltsPerCount = 0.05; // OLD FORMAT
                str_unit_SN = tstr1;
                GrowUnitSNto8chars(ref str_unit_SN);
                misc.ExtractNextArg(ref xs1, ref tstr1);
                unit_flags = misc.AsciiHextoByte(tstr1, 0);
                // Each legacy field byte goes into a CRC-16 held in two byte registers that start
                // at 0xFF/0xFF. The bytes must be fed in record order, or the check at the end
                // fails on valid files.
                crcc.crc16byte(ref crc16l, ref crc16h, unit_flags);
                misc.ExtractNextArg(ref xs1, ref str_unit_testmonth);
                unit_month = misc.AsciiHextoByte(str_unit_testmonth, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, unit_month);
                misc.ExtractNextArg(ref xs1, ref str_sunit_testdate_us);
                unit_date = misc.AsciiHextoByte(str_sunit_testdate_us, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, unit_date);
                misc.ExtractNextArg(ref xs1, ref str_unit_testyear);
                unit_year = misc.AsciiHextoByte(str_unit_testyear, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, unit_year);
                misc.ExtractNextArg(ref xs1, ref str_unit_testhour);
                unit_hour = misc.AsciiHextoByte(str_unit_testhour, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, unit_hour);
                misc.ExtractNextArg(ref xs1, ref str_unit_testmin);
                unit_minute = misc.AsciiHextoByte(str_unit_testmin, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, unit_minute);
                misc.ExtractNextArg(ref xs1, ref tstr1);
                unit_testvolt = misc.AsciiHextoByte(tstr1, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, unit_testvolt);
                misc.ExtractNextArg(ref xs1, ref tstr1);
                // Two-byte values are stored high byte first, but the CRC is fed low byte first.
                // For example, fields "01" "F4" give 0x01F4 = 500, with 0xF4 then 0x01 fed to the
                // CRC.
                int tHi = misc.AsciiHextoByte(tstr1, 0);
                misc.ExtractNextArg(ref xs1, ref tstr1);
                int tLo = misc.AsciiHextoByte(tstr1, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, tLo);
                crcc.crc16byte(ref crc16l, ref crc16h, tHi);
                unit_testamps_100mA = (tHi << 8) | tLo;
                misc.ExtractNextArg(ref xs1, ref tstr1);
                tHi = misc.AsciiHextoByte(tstr1, 0);
                misc.ExtractNextArg(ref xs1, ref tstr1);
                tLo = misc.AsciiHextoByte(tstr1, 0);
                crcc.crc16byte(ref crc16l, ref crc16h, tLo);
                crcc.crc16byte(ref crc16l, ref crc16h, tHi);
                unit_C1percent = (tHi << 8) | tLo;
                misc.ExtractNextArg(ref xs1, ref tstr1);
                tHi = misc.AsciiHextoByte(tstr1, 0);
                misc.ExtractNextArg(ref xs1, ref tstr1);
                unit_checkcode = misc.AsciiHextoByte(tstr1, 0);
                unit_checkcode |= tHi << 8;
                unit_datalog_tick = 15;
                // The old format carries a 16-bit check code: high byte first, then low byte. It
                // is compared against the two CRC registers, with crc16h as the high byte. A
                // mismatch rejects the record before any date or report fields are built.
                if ((crc16h << 8 | crc16l) != unit_checkcode)
                {
                    return (false);
                }
            }

            // Builds a YYMMDDWWHHMMSS BCD string from the saved text fields, with "00" as both the
            // weekday and the seconds. For example year "23", month "09", day "12", hour "14",
            // minute "05" give "23091200140500".
            tstr1 = str_unit_testyear + str_unit_testmonth + str_sunit_testdate_us + "00"
                + str_unit_testhour + str_unit_testmin + "00";

            misc.Convert_BCD_YYMMDDWWHHMMSS_to_date_time_strings(tstr1, ref sunit_testdate_dt, ref sunit_testtime, false);

            // xupdate gets cookie, flags, date, time, test volts, test amps and C1 percent, in
            // that order. The callers in this file pass a scratch string here, so the result is
            // overwritten soon after.
            xupdate = sunit_cookie + ","
                + unit_flags.ToString() + ","
                + sunit_testdate_dt + ","
                + sunit_testtime + ","
                + unit_testvolt.ToString() + ","
                + unit_testamps_100mA.ToString() + ","
                + unit_C1percent.ToString();

            return (true);
        }

        /// <summary>
        /// Turns the text data lines in strdataArray into integers in voltageDataPoints_RAW,
        /// reading up to 16 values per line. For example 40 points use three lines holding 16, 16
        /// and 8 values. It returns the number of values stored, which equals xdataLogNumberPoints,
        /// and leaves strdataIndx1 at the number of lines read.
        /// </summary>
        int Convert_strdataArrayTovoltageDataPoints_RAW(int xdataLogNumberPoints)
        {
            int numberTotalRecords = xdataLogNumberPoints;
            int innerRecordLoop = 0;
            int outerArrayIndex = 0;
            string sworkingstr = string.Empty;
            string sworkingstr2 = string.Empty;

            strdataIndx1 = 0;

            while (numberTotalRecords != 0)
            {
                sworkingstr=strdataArray[strdataIndx1++];
                // The raw line, still holding CR, LF and BEL, is appended to sgiantDataRecord
                // before it is cleaned. The callers empty sgiantDataRecord first, so it holds only
                // the lines of the current parse.
                sgiantDataRecord += sworkingstr;

                misc.RemoveAll_CRLFBELL(ref sworkingstr);
                if (numberTotalRecords >= 16)
                {
                    innerRecordLoop = 16;
                }
                else
                {
                    innerRecordLoop = numberTotalRecords;
                }
                while (innerRecordLoop != 0)
                {
                    misc.ExtractNextArg(ref sworkingstr, ref sworkingstr2);
                    voltageDataPoints_RAW[outerArrayIndex] = Int32.Parse(sworkingstr2);
                    outerArrayIndex++;
                    numberTotalRecords--;
                    innerRecordLoop--;
                }
            }

            return (outerArrayIndex);
        }

        /// <summary>
        /// Parses the e001 settings line after its leading "e001" field has been removed by the
        /// caller. The first two fields (original multiplier and operator mode) are parsed outside
        /// the try, so a bad value there is not caught here. Failures in the later fields reset the
        /// four extended discharge values to 0 or empty.
        /// </summary>
        void ParseOutExtendedDischarge_e001(string xs1)
        {
            string workingStr = string.Empty;

            misc.RemoveAll_CRLFBELL(ref xs1);
            misc.ExtractNextArg(ref xs1, ref workingStr, ",");

            if (workingStr.Length != 0)
            {
                priorVer200_dataloggerMultiplier = int.Parse(workingStr);
                // dataloggerMultiplier starts as the older multiplier and is replaced by the third
                // field when that field parses. An e001 line with only two fields therefore keeps
                // the older value, because the failed parse lands in the catch, which leaves the
                // multiplier alone.
                dataloggerMultiplier = priorVer200_dataloggerMultiplier;
                misc.ExtractNextArg(ref xs1, ref workingStr, ",");
                operatorMode = int.Parse(workingStr);
            }
            try
            {
                misc.ExtractNextArg(ref xs1, ref workingStr, ",");
                dataloggerMultiplier = int.Parse(workingStr);
                misc.ExtractNextArg(ref xs1, ref workingStr, ",");
                extendedDischargeVerString = workingStr;
                misc.ExtractNextArg(ref xs1, ref workingStr, ",");
                dischrg_modeTime = System.Convert.ToInt32(workingStr, 16);
                // 0xFFFF means the value was never set, so it counts as 0. Otherwise bit 15 is the
                // hours flag. For example "8005" gives dischrgHrMode 1.
                if (dischrg_modeTime == 65535)
                {
                    dischrg_modeTime = 0;
                }
                dischrgHrMode = (dischrg_modeTime & 0x8000) >> 15;
                misc.ExtractNextArg(ref xs1, ref workingStr, ",");
                dischrg_MinHrs = System.Convert.ToInt32(workingStr, 16);
                if (dischrg_MinHrs == 65535)
                {
                    dischrg_MinHrs = 0;
                }
                // The field is in tenths. For example "0032" is 50, which becomes 5.
                dischrg_MinHrs /= 10;
            }
            catch (Exception)
            {
                extendedDischargeVerString = string.Empty;
                dischrg_modeTime = 0;
                dischrg_MinHrs = 0;
                dischrgHrMode = 0;
            }
        }

        /// <summary>
        /// Drops the first comma-separated field of the bcr001 line and keeps everything after it
        /// as the model-and-version text.
        /// </summary>
        void ParseOutExtendedDischarge_bcr001(string xs1)
        {
            string workingStr = string.Empty;

            misc.RemoveAll_CRLFBELL(ref xs1);
            misc.ExtractNextArg(ref xs1, ref workingStr, ",");

            sunit_modelAndVersion = xs1;
        }

        /// <summary>
        /// Loads a .tdf file for reporting. The full pass, including the tamper check and CSV
        /// output, runs first in LoadAndParse_tdfFile_CreateCSVfile. This method then re-reads the
        /// file and parses the header and the data points again.
        /// </summary>
        void LoadAndParseFile(string xfilename, int xwho)
        {
            gDebugInt1 = xwho;
            string tstr1 = String.Empty;
            string tstr2 = String.Empty;
            string tstr3 = String.Empty;
            int dataIndex;
            int recordCount;
            string tdfFileType = string.Empty;

            LoadAndParse_tdfFile_CreateCSVfile(xfilename, 2939);

            System.IO.StreamReader reader = new System.IO.StreamReader(xfilename);
            tstr3 = reader.ReadToEnd();
            reader.Close();
            reader.Dispose();

            tstr1 = tstr3;
            misc.ExtractNextArg(ref tstr1, ref tstr2);
            crc32.ChecksumOnString(ref tstr1);

            // CR and LF are removed and each BEL becomes "|", so the whole file becomes one string
            // of "|"-separated records: a leading token, file type, battery serial, header, then
            // the data lines.
            tstr3 = tstr3.Replace("\r", string.Empty);
            tstr3 = tstr3.Replace("\n", string.Empty);
            tstr3 = tstr3.Replace("\u0007", "|");

            misc.ExtractNextArg(ref tstr3, ref tstr2);
            misc.ExtractNextArg(ref tstr3, ref tdfFileType, "|");

            // Type B files carry the header in the rest of the stream. ParseDataRecord gets tstr3
            // by value and does not consume it, so three "|" fields are then skipped here and the
            // third one read is the record count.
            if (tdfFileType == sCyviLiaBC6000FileTypeB
                || tdfFileType == sCyviLiaBC7000FileTypeB
                || tdfFileType == sCyviLiaBC8000FileTypeB)
            {
                if (tdfFileType == sCyviLiaBC6000FileTypeB)
                {
                    modelNumber = sCyviLiaBC6000ModelName;
                }
                if (tdfFileType == sCyviLiaBC7000FileTypeB)
                {
                    modelNumber = sCyviLiaBC7000ModelName;
                }
                if (tdfFileType == sCyviLiaBC8000FileTypeB)
                {
                    modelNumber = sCyviLiaBC8000ModelName;
                }

                misc.ExtractNextArg(ref tstr3, ref sbatterySN, "|");
                ParseDataRecord(modelNumber, tstr3, ref tstr1, 2531);

                misc.ExtractNextArg(ref tstr3, ref tstr2, "|");
                misc.ExtractNextArg(ref tstr3, ref tstr2, "|");
                misc.ExtractNextArg(ref tstr3, ref tstr2, "|");

                recordCount = System.Convert.ToInt32(tstr2);
            }
            else if (tdfFileType == sCyviLiaBC6000FileTypeA)
            {
                modelNumber = sCyviLiaBC6000ModelName;
                misc.ExtractNextArg(ref tstr3, ref sbatterySN, "|");

                misc.ExtractNextArg(ref tstr3, ref tstr2, "|");
                ParseDataRecord(modelNumber, tstr2, ref tstr1, 2545);

                misc.ExtractNextArg(ref tstr3, ref tstr2, "|");
                recordCount = System.Convert.ToInt32(tstr2);
            }
            else
            {
                MessageBox.Show("The file is not compatible.");
                return;
            }

            sgiantDataRecord = String.Empty;
            dataIndex = 0;
            // Every remaining non-empty "|" field is a data line, stored in order from index 0.
            // The first empty field ends the list, and the record count read above decides how
            // many values are parsed from these lines.
            while (true)
            {
                misc.ExtractNextArg(ref tstr3, ref tstr2, "|");
                if (tstr2 == String.Empty)
                {
                    break;
                }
                strdataArray[dataIndex++] = tstr2;
            }
            voltageRecordsRetrieved = Convert_strdataArrayTovoltageDataPoints_RAW(recordCount);

            btnPrintReport.Enabled = true;
        }

        /// <summary>
        /// Asks the user for a .tdf file starting in rootFolderName, keeps its path in
        /// loadedFileName and loads it. Cancelling the dialog does nothing.
        /// </summary>
        private void btnLoadFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = "Open test data file";
            openFileDialog1.InitialDirectory = rootFolderName;
            openFileDialog1.Filter = "All files (*.tdf)|*.tdf";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                loadedFileName = openFileDialog1.FileName;
                LoadAndParseFile(openFileDialog1.FileName, 1);
            }
        }

        /// <summary>
        /// Writes the deep-discharge-recovery log (ddrLogRecIndex entries of the ddr arrays) as CSV
        /// lines of time, phase, volts and amps. The text is added to textBox1, and the file at
        /// ddrcsvFileName is then written with the whole content of textBox1.
        /// </summary>
        void Create_DDR_CSV_file()
        {
            string dataStr1 = string.Empty;
            string workStr1 = string.Empty;
            UInt32 dindex1;
            string phaseString = string.Empty;
            string timeString = string.Empty;
            string voltsString = string.Empty;
            string ampsString = string.Empty;

            dataStr1 += "Deep Discharge Recovery\r\n";

            dindex1 = 0;

            bool currentStarted = false;
            int minutesCount = 0;

            // Counts entries from the first one with current above 0.0001 A through the end of the
            // log, including later zero-current entries. For example amps 0, 0, 1.2, 1.1, 0 give
            // MINUTES 3. With no current at all the MINUTES line is left out.
            for (; dindex1 < ddrLogRecIndex; dindex1++)
            {
                if (ddrAmps[dindex1] > 0.0001)
                {
                    currentStarted = true;
                }

                if (currentStarted)
                {
                    minutesCount++;
                }
            }

            if (minutesCount > 0)
            {
                dataStr1 = dataStr1 + "MINUTES " + minutesCount.ToString() + "\r\n";
            }
            dataStr1 += "\r\n";

            dindex1 = 0;
            for (; dindex1 < ddrLogRecIndex; dindex1++)
            {
                // The phase label comes from the flag byte masked with
                // DDRREC_FLAGS_TIMELIMITEXCEEDED. A masked value not listed gives "UNDEFINED".
                switch (ddrFlagByte[dindex1] & DDRREC_FLAGS_TIMELIMITEXCEEDED)
                {
                    case 0: phaseString = "START"; break;
                    case 1: phaseString = "DDR1"; break;
                    case 2: phaseString = "DDR1 END"; break;
                    case 3: phaseString = "DDR2"; break;
                    case 4: phaseString = "DONE"; break;
                    case DDRREC_FLAGS_TIMELIMITEXCEEDED: phaseString = "TIME LIMIT EXCEEDED"; break;
                    default: phaseString = "UNDEFINED"; break;
                }

                // An entry with every field zero ends the output, so unused slots below
                // ddrLogRecIndex are not written.
                if (ddrFlagByte[dindex1] == 0 && ddrTimeStamp[dindex1] == 0
                    && ddrVolts[dindex1] == 0.0 && ddrAmps[dindex1] == 0.0)
                {
                    break;
                }
                // The stored timestamp is divided by 10 and printed with no decimals.
                timeString = string.Format("{0:0}", ddrTimeStamp[dindex1] / 10);
                voltsString = string.Format("{0:0.00}", ddrVolts[dindex1]);
                ampsString = string.Format("{0:0.00}", ddrAmps[dindex1]);

                workStr1 = timeString + "," + phaseString + "," + voltsString + "," + ampsString + "\r\n";
                dataStr1 += workStr1;
            }

            textBox1.AppendText(dataStr1);
            dataStr1 += "\r\n";

            FileInfo saveFileInfo = new FileInfo(ddrcsvFileName);
            StreamWriter saveFile = saveFileInfo.CreateText();
            // The file gets all of textBox1's text, so anything already shown in the box is saved
            // along with the DDR section.
            saveFile.Write(textBox1.Text);
            saveFile.Close();
            saveFile.Dispose();

            btnPrintReport.Enabled = true;
            btnLoadDataFrom.Enabled = false;
        }

        /// <summary>
        /// Does the full parse of a .tdf file. It reads the optional tag section (battery model and
        /// test person), runs the checksum test, takes the e001 and bcr001 settings lines, sets the
        /// operating-mode numbers for the firmware generation, parses the header and data points,
        /// and builds a CSV report. The CSV is written next to the input file only when
        /// radFromAnalyzer is checked. xwho is not used in the body.
        /// </summary>
        void LoadAndParse_tdfFile_CreateCSVfile(string xfilename, int xwho)
        {
            string calcCRC1 = string.Empty;
            string dLine1 = string.Empty;
            string tdfData = string.Empty;
            string tstr1 = string.Empty;
            string tstr4 = string.Empty;
            string fileContents = string.Empty;
            string tagSection = string.Empty;
            string tagArgs = string.Empty;
            int tagPosition = 0;

            string tdfFileType = string.Empty;

            int ti;
            int dataIndex;
            int workingInt;

            double datalogTimer;
            double accumSeconds;
            double accumMinutesX100;
            double accumHrs;

            System.IO.StreamReader reader = new System.IO.StreamReader(xfilename);
            tdfData = fileContents = reader.ReadToEnd();

            // Battery model and test person are appended after the tag
            if (MyStringExtensionsToTry.Contains(fileContents, tag_20200405))
            {
                // Everything from the tag to the end of the file is the tag section. BEL is
                // removed and line breaks become "|", so the tag header and the f001 marker can be
                // removed as whole strings.
                tagPosition = fileContents.IndexOf(tag_20200405, StringComparison.Ordinal);
                tagSection = fileContents.Substring(tagPosition);
                tagSection = tagSection.Replace("\u0007", "");
                tagSection = tagSection.Replace("\r\n", "|");
                tagSection = tagSection.Replace(tag_20200405 + "|", "");
                tagSection = tagSection.Replace(tag_f001, "");
                tagArgs = tagSection;
                gDebugStr1 = tagArgs;

                string tagWorking = string.Empty;
                string tagValue = string.Empty;
                // The first comma field of the tag section is dropped and the remaining "|"
                // separators are removed. The rest is then read as "name,value" pairs in any
                // order.
                misc.ExtractNextArg(ref tagArgs, ref tagValue, ",");
                tagWorking = tagArgs.Replace("|", "");
                while (tagWorking.Length > 0)
                {
                    string tagBefore = tagWorking;
                    gDebugStr1 = tagWorking;
                    if (MyStringExtensionsToTry.Contains(tagWorking, tag_batteryModel))
                    {
                        // The first extract removes the tag name and the second returns its value.
                        // For example "batteryModel,X100,..." gives sbatteryModel = "X100", if
                        // that is how tag_batteryModel is spelled.
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                        gDebugStr1 = tagWorking;
                        sbatteryModel = tagValue;
                    }
                    gDebugStr1 = tagWorking;
                    if (MyStringExtensionsToTry.Contains(tagWorking, tag_testPerson))
                    {
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                        gDebugStr1 = tagWorking;
                        stestPerson = tagValue;
                    }
                    gDebugStr1 = tagWorking;
                    // A "test001" pair is read and thrown away, so it does not stop the loop.
                    if (MyStringExtensionsToTry.Contains(tagWorking, "test001"))
                    {
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                    }
                    // A field that holds none of the tags, such as the rest of a value with a
                    // comma in it, is skipped, so the loop always moves on.
                    if (tagWorking == tagBefore)
                    {
                        misc.ExtractNextArg(ref tagWorking, ref tagValue, ",");
                    }
                }
            }
            gDebugStr1 = tagArgs;
            tstr1 = tdfData;
            reader.Close();
            reader.Dispose();

            // We calculate starting after the first argument
            calcCRC1 = tstr1;
            misc.ExtractNextArg(ref calcCRC1, ref dLine1);
            crc32.ChecksumOnString(ref calcCRC1);
            if (tstr1 != calcCRC1)
            {
                fileMayHaveBeenTampered = true;
                MessageBox.Show(sfileMayHaveBeenTampered);
            }

            // The tag section is cut off before the data is parsed, so its fields are not read as
            // data lines. A tag at position 0 is left in place.
            if (tagPosition != 0)
            {
                tdfData = fileContents.Remove(tagPosition);
            }

            // These are cleared so that a file without e001 or bcr001 lines does not keep the
            // settings of the previously loaded file.
            usb_bcr001_string = string.Empty;
            usb_e001_string = string.Empty;
            usbDataVersionGeneration = string.Empty;

            // Parse out extended discharge parameters
            // and put them into global variables.
            tstr1 = tdfData;
            tstr1 = tstr1.Replace("\r\n", string.Empty);
            // Splits the text on BEL and takes the first line that contains "e001". The scan stops
            // after that match, or when no text is left.
            while (tstr1 != string.Empty)
            {
                misc.ExtractNextArg(ref tstr1, ref dLine1, "\u0007");
                if (MyStringExtensionsToTry.Contains(dLine1, "e001"))
                {
                    usb_e001_string = dLine1;
                    // Parse out only 1st part of data argument
                    misc.ExtractNextArg(ref dLine1, ref tstr4, ",");
                    ParseOutExtendedDischarge_e001(dLine1);
                    break;
                }
            }

            // Find bcr001 via arg
            tstr1 = tdfData;
            tstr1 = tstr1.Replace("\r\n", string.Empty);
            // Finds the first BEL-separated line that contains "bcr001". The options string is
            // taken from a copy, so usb_bcr001_string keeps the full line, and bcr001_noSeikoRTC
            // is worked out from those options.
            while (tstr1 != string.Empty)
            {
                misc.ExtractNextArg(ref tstr1, ref dLine1, "\u0007");
                if (MyStringExtensionsToTry.Contains(dLine1, "bcr001"))
                {
                    usb_bcr001_string = dLine1;
                    ParseOutExtendedDischarge_bcr001(usb_bcr001_string);

                    // Grab 20230912 stuff
                    var tmp_usb_bcr001_string = usb_bcr001_string;
                    _20230912OptionsStr = misc.ExtractAndRemove_20230912_optionsStr(ref tmp_usb_bcr001_string);
                    bcr001_noSeikoRTC=misc.NoSeikoRTC(_20230912OptionsStr);

                    break;
                }
            }

            // Grab the settings and put them into global variables.
            tstr4 = usb_e001_string;
            // Splits the e001 line into its text settings in file order: tag, original multiplier,
            // operator mode, multiplier, data version generation, discharge mode/time (hex) and
            // minimum hours. With no e001 line, all of them come out empty.
            misc.ExtractNextArg(ref tstr4, ref str_e001, ",");
            misc.ExtractNextArg(ref tstr4, ref str_xorigMaxedMultiplier, ",");
            misc.ExtractNextArg(ref tstr4, ref str_EEintrnl_DATALOG_OPERMODE, ",");
            misc.ExtractNextArg(ref tstr4, ref str_EEintrnl_DATALOGMULTIPLIER, ",");
            misc.ExtractNextArg(ref tstr4, ref usbDataVersionGeneration, ",");
            misc.ExtractNextArg(ref tstr4, ref str_EEintrnl_DATALOG_DISCHRG_MODETIME, ",");
            misc.ExtractNextArg(ref tstr4, ref str_EEintrnl_DATALOG_minhrs, ",");


            // The generation test runs after usbDataVersionGeneration has been read just above.
            // From generation 3 on, the modes are numbered from 1 and DDR is 6. Older files number
            // them from 0 and have no DDR mode, so DDR shares 0 with CONFIGURE.
            if (USB_Gen003_or_greater())
            {
                OPERMODE_CONFIGURE = 1;
                OPERMODE_CAPACITY = 2;
                OPERMODE_DISCHARGE = 3;
                OPERMODE_CHARGE = 4;
                OPERMODE_POWERSUPPLY = 5;
                OPERMODE_DDR = 6;
            }
            else
            {
                OPERMODE_CONFIGURE = 0;
                OPERMODE_CAPACITY = 1;
                OPERMODE_DISCHARGE = 2;
                OPERMODE_CHARGE = 3;
                OPERMODE_POWERSUPPLY = 4;
                OPERMODE_DDR = 0;

                // Older generations default to an 85% C1 pass level. ParseDataRecord runs later,
                // so a C1 field in the header can still replace this value.
                unit_C1_80percent = false;
                unit_C1_85percent = true;
                unit_C1_100percent = false;
                C1_percentPassValue = 850;
            }

            if (USB_Gen003_or_greater())
            {
                // Bit 15 of the hex mode/time value marks hours, and the low 15 bits are the time.
                // For example "8005" gives hours mode with a time of 5, and "0014" gives minutes
                // mode with 20.
                workingInt = System.Convert.ToInt32(str_EEintrnl_DATALOG_DISCHRG_MODETIME, 16);
                if ((workingInt & 0x8000) == 0)
                {
                    userEntereddatalog_dischrg_mode_hrs = false;
                }
                else
                {
                    userEntereddatalog_dischrg_mode_hrs = true;
                }
                userEntered_datalog_dischrg_time = workingInt & 0x7fff;
            }

            tstr1 = tdfData;
            tstr1 = tstr1.Replace("\r", string.Empty);
            tstr1 = tstr1.Replace("\n", string.Empty);
            tstr1 = tstr1.Replace("\u0007", "|");

            misc.ExtractNextArg(ref tstr1, ref dLine1);
            misc.ExtractNextArg(ref tstr1, ref tdfFileType, "|");

            // The header is parsed the same way as in LoadAndParseFile. In type B files the third
            // "|" field after the header is the record count. In type A files it is the field just
            // after the header.
            if (tdfFileType == sCyviLiaBC6000FileTypeB
                || tdfFileType == sCyviLiaBC7000FileTypeB
                || tdfFileType == sCyviLiaBC8000FileTypeB)
            {
                if (tdfFileType == sCyviLiaBC6000FileTypeB)
                {
                    modelNumber = sCyviLiaBC6000ModelName;
                }
                if (tdfFileType == sCyviLiaBC7000FileTypeB)
                {
                    modelNumber = sCyviLiaBC7000ModelName;
                }
                if (tdfFileType == sCyviLiaBC8000FileTypeB)
                {
                    modelNumber = sCyviLiaBC8000ModelName;
                }

                misc.ExtractNextArg(ref tstr1, ref sbatterySN, "|");
                ParseDataRecord(modelNumber, tstr1, ref dLine1, 2895);

                misc.ExtractNextArg(ref tstr1, ref dLine1, "|");
                misc.ExtractNextArg(ref tstr1, ref dLine1, "|");
                misc.ExtractNextArg(ref tstr1, ref dLine1, "|");

                ti = System.Convert.ToInt32(dLine1);
            }
            else if (tdfFileType == sCyviLiaBC6000FileTypeA)
            {
                modelNumber = sCyviLiaBC6000ModelName;
                misc.ExtractNextArg(ref tstr1, ref sbatterySN, "|");

                misc.ExtractNextArg(ref tstr1, ref dLine1, "|");
                ParseDataRecord(modelNumber, dLine1, ref dLine1, 2909);

                misc.ExtractNextArg(ref tstr1, ref dLine1, "|");
                ti = System.Convert.ToInt32(dLine1);
            }
            else
            {
                MessageBox.Show("The file is not compatible.");
                return;
            }

            sgiantDataRecord = String.Empty;
            dataIndex = 0;

            // Every non-empty "|" field after the header is a data line. The first empty field
            // ends the list.
            while (true)
            {
                misc.ExtractNextArg(ref tstr1, ref dLine1, "|");
                if (dLine1 == String.Empty)
                {
                    break;
                }
                strdataArray[dataIndex++] = dLine1;
            }
            voltageRecordsRetrieved = Convert_strdataArrayTovoltageDataPoints_RAW(ti);

            //
            //  Create CSV string
            //
            tstr1 = "\"Battery Tester:\",\"" + modelNumber + "\"\r\n";
            tstr1 += "\"Tester S/N:\",\"" + str_unit_SN + "\"\r\n";
            tstr1 += "\"Date\",\"" + sunit_testdate_dt + "\"\r\n";

            // Without the Seiko clock the time is not written, and an empty line takes the place
            // of the Time row.
            if (noSeikoRTC)
            {
                tstr1 += "\r\n";
            }
            else
            {
                tstr1 += "\"Time\",\"" + sunit_testtime + "\"\r\n";
            }

            tstr1 += "\"Battery Model\",\"" + sbatteryModel + "\"\r\n";
            tstr1 += "\"Battery SN\",\"" + sbatterySN + "\"\r\n";
            tstr1 += "\"Test Voltage:\"," + unit_testvolt.ToString() + "\r\n";

            string workingString = Convert_unit_testamps_100mA_toString();
            tstr1 += "\"Test Amps:\"," + workingString + "\r\n";
            tstr1 += "\"EPV:\"," + unit_EPV.ToString(" 0.00") + "\r\n";
            tstr1 += "\"Number Data Points Recorded:\"," + voltageRecordsRetrieved.ToString() + "\r\n";

            // Non-discharge modes get 360 rows in mm:ss format, unit_datalog_tick (15) seconds
            // apart, which is 90 minutes. A marker column shows the share of a 60-minute run: row
            // 60 is 25% and row 240 is 100%.
            if (operatorMode != OPERMODE_DISCHARGE)
            {
                accumSeconds = 0;
                accumMinutesX100 = 0;

                // Max interval
                for (ti = 0; ti < 360; ti++)
                {
                    // accumMinutesX100 grows by 100 per minute, and accumSeconds holds the seconds.
                    // Dividing by 100 gives minutes.seconds. For example, after five 15-second
                    // rows, (100 + 15) / 100 = 1.15, which prints as "01:15".
                    datalogTimer = (accumMinutesX100 + accumSeconds) / 100;
                    workingString = datalogTimer.ToString("00.00");
                    workingString = workingString.Replace(".", ":");

                    if (ti < voltageRecordsRetrieved)
                    {
                        // BC6000 readings are in 0.05 V counts and other models in 0.01 V counts.
                        // For example raw 250 on a BC6000 and raw 1250 on a BC7000 both print as
                        // 12.50.
                        if (modelNumber == sCyviLiaBC6000ModelName)
                        {
                            datalogTimer = voltageDataPoints_RAW[ti] / 20.0;
                        }
                        else
                        {
                            datalogTimer = voltageDataPoints_RAW[ti] / 100.0;
                        }
                    }
                    else
                    {
                        datalogTimer = 0;
                    }

                    dLine1 = "";
                    if (ti == 60)
                    {
                        dLine1 = "\"25%\"";
                    }
                    if (ti == 120)
                    {
                        dLine1 = "\"50%\"";
                    }                    
                    // From generation 3 on, row 192 (48 minutes) is marked as 80%. Older files
                    // mark row 180 (45 minutes) as 75%.
                    if (USB_Gen003_or_greater())
                    {
                        if (ti == 192)
                        {
                            dLine1 = "\"80%\"";
                        }
                    }
                    else
                    {
                        if (ti == 180)
                        {
                            dLine1 = "\"75%\"";
                        }
                    }

                    if (ti == 204)
                    {
                        dLine1 = "\"85%\"";
                    }
                    if (ti == 240)
                    {
                        dLine1 = "\"100%\"";
                    }
                    if (ti == 300)
                    {
                        dLine1 = "\"125%\"";
                    }
                    if (ti == 360)
                    {
                        dLine1 = "\"150%\"";
                    }
                    tstr1 += "\"Data:\",,," + "\"" + workingString + "\"" + "," + dLine1 + "," + datalogTimer.ToString("0.00") + "\r\n";
                    // The seconds are reset to 0 rather than reduced by 60. This keeps the time
                    // right only while the tick divides 60 exactly, as the 15-second tick does.
                    accumSeconds += unit_datalog_tick;
                    if (accumSeconds >= 60.0)
                    {
                        accumSeconds = 0;
                        accumMinutesX100 += 100;
                    }
                }
            }
            else
            {
                // Discharge mode writes 360 rows as h:mm:ss with no marker column. The step
                // between rows comes from the datalogger multiplier, and every reading is scaled
                // at 0.01 V per count whatever the model.
                accumSeconds = 0;
                accumMinutesX100 = 0;
                accumHrs = 0;

                for (ti = 0; ti < 360; ti++)
                {
                    datalogTimer = (accumMinutesX100 + accumSeconds) / 100;
                    workingString = datalogTimer.ToString("00.00");
                    workingString = workingString.Replace(".", ":");
                    workingString = accumHrs.ToString("0") + ":" + workingString;

                    if (ti < voltageRecordsRetrieved)
                    {
                        datalogTimer = voltageDataPoints_RAW[ti] / 100.0;
                    }
                    else
                    {
                        datalogTimer = 0.00;
                    }

                    dLine1 = "";
                    tstr1 += "\"Data:\",,," + "\"" + workingString + "\"" + "," + datalogTimer.ToString("0.00") + "\r\n";
                    accumSeconds += misc.UnitDataLogTickSecondsFromMultiplier(dataloggerMultiplier);

                    if (accumSeconds >= 60.0)
                    {
                        // The seconds carry into minutes and the minutes carry into hours, so
                        // ticks of a minute or longer work too. For example a 90-second tick makes
                        // the second row 0:01:30, and after 40 such rows the time is 1:00:00.
                        while (accumSeconds >= 60.0)
                        {
                            accumSeconds -= 60;
                            accumMinutesX100 += 100;
                        }
                    }

                    if (accumMinutesX100 >= 6000.0)
                    {
                        while (accumMinutesX100 >= 6000.0)
                        {
                            accumMinutesX100 -= 6000;
                            accumHrs++;
                        }
                    }
                }
            }

            if (radFromAnalyzer.Checked)
            {
                // The CSV goes next to the input file, with ".tdf" replaced by ".csv" in the path.
                // An existing file of that name is overwritten.
                string csvFileName = xfilename.Replace(".tdf", ".csv");

                System.IO.StreamWriter csvFile =
                    new System.IO.StreamWriter(csvFileName);
                csvFile.Write(tstr1);
                csvFile.Close();
                csvFile.Dispose();
            }
        }

        /// <summary>
        /// Shows which serial port is being searched. The last port used is preferred, and
        /// serialPort1's current port name is used when no last port is recorded.
        /// </summary>
        void UpdateProgressSearchForSerialPort()
        {
            if (lastComPortUsed != "")
            {
                Updatelabel1("Searching for Analyzer on port " + lastComPortUsed);
            }
            else
            {
                Updatelabel1("Searching for Analyzer on port " + serialPort1.PortName);
            }
        }
    }

}
