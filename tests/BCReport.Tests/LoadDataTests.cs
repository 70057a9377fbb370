using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BCReport.Tests
{
    public class LoadDataTests
    {
        const string Header = "123456|00,55,83,00,12,13,26,10,22,0C,00,FA,03,9B,00,64,04,1A,";

        [Fact]
        public void LoadDataWritesTheTdfAndCsvOfTheBC8000sTestLog()
        {
            using (var app = new App("--model BC-8000 --samples 40"))
            {
                Assert.Equal(1, app.Discover());
                app.Ui(() =>
                {
                    app.Control<TextBox>("textBoxBatterySN").Text = "BAT-42";
                    app.Control<TextBox>("textBoxBatteryModel").Text = "GC2";
                    app.Control<TextBox>("textBoxTestPerson").Text = "Ann";
                });
                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Get<int>("startGetNumberDataLogRecsResult") != 0, "the data log");
                Assert.Equal(1, app.Get<int>("startGetNumberDataLogRecsResult"));

                // the stand-in's clock starts a day behind, its test two hours before that
                string testDate = DateTime.Now.AddDays(-1).AddHours(-2).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                Assert.Equal("Date: " + testDate, app.Ui(() => app.Control<Label>("labelTestDate").Text));
                string tdf = app.Get<string>("dataFileFolder") + app.Get<string>("sunit_datafilename");
                Assert.Matches(@"\\BC8000data\\00123456_20\d{6}_\d{4}\.tdf$", tdf);
                string written = File.ReadAllText(tdf);
                Assert.Contains("\ae001,4,2,4,003,0018,00F0\r\n\a", written);
                Assert.Contains("\af001,batteryModel,GC2,testPerson,Ann\r\n\a", written);
                Assert.False(app.Get<bool>("fileMayHaveBeenTampered"));

                string[] csv = File.ReadAllLines(tdf.Replace(".tdf", ".csv"));
                Assert.Contains("\"Tester S/N:\",\"00123456\"", csv);
                Assert.Contains("\"Date\",\"" + testDate + "\"", csv);
                var expected = Enumerable.Range(0, 40).Select(i => ((1280 - i) / 100.0).ToString("0.00")).Concat(Enumerable.Repeat("0.00", 320));
                Assert.Equal(expected, DataRows(csv).Select(r => r.Last()));
            }
        }

        [Fact]
        public void LoadDataStopsAtMoreThan360SamplesAndWritesNoFile()
        {
            using (var app = new App("--model BC-8000 --samples 361 --serial 361361"))
            {
                Assert.Equal(1, app.Discover());
                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Get<int>("startGetNumberDataLogRecsResult") != 0, "the data log");

                Assert.Equal(-1, app.Get<int>("startGetNumberDataLogRecsResult"));
                Assert.Equal("Too many records 3194", app.Control<Label>("label1").Text);
                Assert.DoesNotContain("D", app.AnalyzerCommands);
                Assert.False(File.Exists(app.Get<string>("dataFileFolder") + app.Get<string>("sunit_datafilename")));
            }
        }

        [Fact]
        public void LoadDataFinishesWhenTheTestPersonHoldsAComma()
        {
            using (var app = new App("--model BC-8000"))
            {
                Assert.Equal(1, app.Discover());
                app.Ui(() => app.Control<TextBox>("textBoxTestPerson").Text = "Smith, John");
                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Get<int>("startGetNumberDataLogRecsResult") != 0, "the data log");

                Assert.Equal(1, app.Get<int>("startGetNumberDataLogRecsResult"));
            }
        }

        [Fact]
        public void LoadDataStopsAtARecordCountThatIsNotANumber()
        {
            using (var app = new App("--model BC-8000 --refuse d"))
            {
                Assert.Equal(1, app.Discover());
                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Get<int>("startGetNumberDataLogRecsResult") != 0, "the data log");

                Assert.Equal(-1, app.Get<int>("startGetNumberDataLogRecsResult"));
                Assert.DoesNotContain("D", app.AnalyzerCommands);
            }
        }

        [Theory]
        [InlineData("4,2,4,003,0018,00F0", 5, "\"01:15\"")]        // capacity test: 15 s rows
        [InlineData("10,3,10,003,0018,00F0", 24, "\"1:00:00\"")]   // discharge, multiplier 10: 150 s rows carry into hours
        public void CsvTimeColumnFollowsTheOperatingModeAndMultiplier(string e001, int row, string time)
        {
            string tdf = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName, "t.tdf");
            string text = "BC8000B|BAT-42\r\n\a" + Header + "03,85\r\n\a2\r\n\a1280,1279\r\n\ae001," + e001
                + "\r\n\abcr001,BC-8000 V1.8.1-20200827\r\n\a==========20200405\r\n\af001,batteryModel,GC2,testPerson,Ann\r\n\a";
            crc32.ChecksumOnString(ref text);
            File.WriteAllText(tdf, text);

            using (var app = new App())
            {
                app.Call("LoadAndParse_tdfFile_CreateCSVfile", tdf, 0);
                Assert.Equal(time, DataRows(File.ReadAllLines(tdf.Replace(".tdf", ".csv")))[row][3]);
            }
        }

        static string[][] DataRows(string[] csv)
        {
            return csv.Where(l => l.StartsWith("\"Data:\"")).Select(l => l.Split(',')).ToArray();
        }

        [Theory]
        [InlineData("03", 850, "unit_C1_85percent")]
        [InlineData("02", 800, "unit_C1_80percent")]
        [InlineData("01", 1000, "unit_C1_100percent")]
        [InlineData("03,80", 800, "unit_C1_80percent")]   // the percent field overrides the map byte
        public void PassThresholdComesFromTheMapByteOrThePercentField(string mapAndPercent, int passValue, string flag)
        {
            using (var app = new App())
            {
                Assert.True((bool)app.Call("ParseDataRecord", "BC-8000", Header + mapAndPercent, "", 0));
                Assert.Equal(passValue, app.Get<int>("C1_percentPassValue"));
                Assert.True(app.Get<bool>(flag));
            }
        }
    }
}
