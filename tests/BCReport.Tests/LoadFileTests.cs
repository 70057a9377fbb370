using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BCReport.Tests
{
    public class LoadFileTests
    {
        // A copy of a .tdf that Load Data wrote once against the BC-8000 stand-in
        static string CopyOfTestFile(Func<string, string> change)
        {
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "00123456_20261213_1026.tdf"));
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string path = Path.Combine(dir, "00123456_20261213_1026.tdf");
            File.WriteAllText(path, change(text));
            return path;
        }

        [Fact]
        public void LoadFileReadsTheTestAndWhatTheF001LineHolds()
        {
            string tdf = CopyOfTestFile(text => text);
            using (var app = new App())
            {
                Assert.Empty(app.CallClosingMessageBoxes("LoadAndParseFile", tdf, 1));

                Assert.Equal("BC-8000", app.Get<string>("modelNumber"));
                Assert.Equal("00123456", app.Get<string>("str_unit_SN"));
                Assert.Equal("BAT-42", app.Get<string>("sbatterySN"));
                Assert.Equal("GC2", app.Get<string>("sbatteryModel"));
                Assert.Equal("Ann", app.Get<string>("stestPerson"));
                Assert.Equal(40, app.Get<int>("voltageRecordsRetrieved"));
                Assert.Equal(Enumerable.Range(0, 40).Select(i => 1280 - i), app.Get<int[]>("voltageDataPoints_RAW").Take(40));
                Assert.True(File.Exists(tdf.Replace(".tdf", ".csv")));
                Assert.True(app.Ui(() => app.Control<Button>("btnPrintReport").Enabled));
            }
        }

        [Fact]
        public void LoadFileWarnsWhenOneCharacterChangedAndParsesOn()
        {
            string tdf = CopyOfTestFile(text => text.Replace("1241", "1240"));
            using (var app = new App())
            {
                Assert.Equal(new[] { app.Get<string>("sfileMayHaveBeenTampered") }, app.CallClosingMessageBoxes("LoadAndParseFile", tdf, 1));

                Assert.True(app.Get<bool>("fileMayHaveBeenTampered"));
                Assert.Equal(1240, app.Get<int[]>("voltageDataPoints_RAW")[39]);
            }
        }

        [Fact]
        public void LoadFileRefusesAFileOfAnotherType()
        {
            string path = CopyOfTestFile(text => "Battery,Volts\r\nGC2,12.8\r\n");
            using (var app = new App())
            {
                Assert.Contains("The file is not compatible.", app.CallClosingMessageBoxes("LoadAndParseFile", path, 1));
                Assert.False(app.Ui(() => app.Control<Button>("btnPrintReport").Enabled));
            }
        }

        [Fact]
        public void LegacyTypeARecordIsCheckedAgainstItsCheckCode()
        {
            const string record = "123456,00,12,13,25,10,00,0C,00,19,03,9B,01,90";
            using (var app = new App())
            {
                Assert.True((bool)app.Call("ParseDataRecord", "BC-6000", record, "", 0));
                Assert.Equal("12/13/2025", app.Get<string>("sunit_testdate_dt"));

                Assert.False((bool)app.Call("ParseDataRecord", "BC-6000", record.Replace(",0C,", ",0D,"), "", 0));
            }
        }
    }
}
