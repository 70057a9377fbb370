using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BCReport.Tests
{
    public class DdrTests
    {
        [Fact]
        public void DdrReportWritesACsvNamedAfterTheLogsStartTime()
        {
            using (var app = new App("--model BC-8000 --ddr 10"))
            {
                Assert.Equal(1, app.Discover());
                // The DDR checkbox is shown after discovering a BC-8000; for a BC-7000 it stays
                // hidden.
                Assert.True(app.Ui(() => app.Control<CheckBox>("cbDDRreport").Visible));
                app.Ui(() => app.Control<CheckBox>("cbDDRreport").Checked = true);
                app.Click("btnLoadDataFrom");
                // Create_DDR_CSV_file disables the button once the file is written
                app.WaitFor(() => !app.Ui(() => app.Control<Button>("btnLoadDataFrom").Enabled), "the DDR report");

                // the stand-in's clock starts a day behind, its log ten minutes before that
                string csv = app.Get<string>("ddrcsvFileName");
                // The CSV name is the log start as yyyyMMdd_HHmmss; backslashes become slashes so
                // GetFileName splits it on any platform.
                DateTime start = DateTime.ParseExact(Path.GetFileName(csv.Replace('\\', '/')), "yyyyMMdd_HHmmss'.csv'", CultureInfo.InvariantCulture);
                // The expected start is one day plus ten minutes before now.
                Assert.InRange((DateTime.Now.AddDays(-1).AddMinutes(-10) - start).TotalSeconds, -5, 60);
                string[] lines = File.ReadAllLines(csv);
                Assert.StartsWith("Start " + start.ToString("yyyy-MM-dd HH:mm:ss"), lines[0]);
                Assert.Contains("Deep Discharge Recovery", lines);
                Assert.Contains("MINUTES 9", lines);
                // Only comma rows are counted (index, phase, volts, amps); indexes 0, 1, 4, 5, 6
                // and 9 pick each phase boundary from START to DONE.
                Assert.Equal(new[] { "0,START,11.50,0.00", "1,DDR1,11.60,2.50", "4,DDR1,11.90,2.50", "5,DDR1 END,12.00,2.50", "6,DDR2,12.10,2.50", "9,DONE,12.40,2.50" },
                    lines.Where(l => l.Contains(",")).Where((l, i) => i == 0 || i == 1 || i >= 4 && i <= 6 || i == 9));
                // Ten records give ten rows, numbered 0 to 9, hence "MINUTES 9".
                Assert.Equal(10, lines.Count(l => l.Contains(",")));
                // textBox1 shows the file joined with CRLF; TrimEnd drops the trailing newline.
                Assert.Equal(string.Join("\r\n", lines), app.Ui(() => app.Control<TextBox>("textBox1").Text).TrimEnd());
            }
        }

        [Fact]
        public void DdrReportOfAnEmptyLogSaysNoData()
        {
            using (var app = new App("--model BC-8000 --ddr 0"))
            {
                Assert.Equal(1, app.Discover());
                app.Ui(() => app.Control<CheckBox>("cbDDRreport").Checked = true);
                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Control<Label>("label1").Text == "No Data", "No Data");

                // An empty log stops before any record is requested.
                Assert.DoesNotContain(app.AnalyzerCommands, c => c.StartsWith("QR"));
            }
        }

        [Theory]
        [InlineData("invalid report A5bad", 1, "The DDR report is invalid")]
        [InlineData("", 0, "The DDR report is empty")]
        public void DdrReportThatDoesNotParseIsRefused(string batterySN, int records, string status)
        {
            using (var app = new App())
            {
                app.Ui(() => app.Control<TextBox>("textBoxBatterySN").Text = batterySN);
                // Setting the record index directly lets UpdateDDRresults run without an analyzer:
                // 0 records gives "empty", more gives "invalid".
                app.Set("ddrLogRecIndex", records);
                app.Call("UpdateDDRresults", "parse DDR");

                Assert.Equal(status, app.Control<Label>("label1").Text);
                // A refused report leaves the CSV name empty.
                Assert.Equal("", app.Get<string>("ddrcsvFileName"));
            }
        }

        [Fact]
        public void DdrCannedGoodReportGivesACsv()
        {
            using (var app = new App())
            {
                app.Ui(() => app.Control<TextBox>("textBoxBatterySN").Text = "invalid report A5good");
                app.Set("ddrLogRecIndex", 1);
                app.Set("ddr_raw_time", "$26121401101500002612140610200000\r\r\n\a");
                app.Call("UpdateDDRresults", "parse DDR");

                string csv = app.Get<string>("ddrcsvFileName");
                // The file name is taken from ddr_raw_time rather than from the PC clock.
                Assert.EndsWith("\\20261214_101500.csv", csv);
                Assert.Contains("DONE", File.ReadAllText(csv));
            }
        }
    }
}
