/*
 * Drives the form's analyzer buttons through an App harness started with option strings such as
 * "--model BC-8000", then checks the commands the analyzer received, form fields read by name, and
 * label text. Each test first requires Discover to return 1 before clicking anything. Results
 * arrive after the click returns, so each test uses WaitFor on a label turning non-empty or on a
 * result field leaving 0. In these tests a result field reads 1 on success and -1 on a refused
 * command.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BCReport.Tests
{
    // The clock, serial number, calibration and cancel buttons against the stand-in
    public class AnalyzerSettingsTests
    {
        [Fact]
        public void SyncClockSetsTheUnitToThePcTimeAndShowsIt()
        {
            using (var app = new App("--model BC-8000"))
            {
                Assert.Equal(1, app.Discover());
                app.Click("btnSyncClock");
                app.WaitFor(() => app.Ui(() => app.Control<Label>("labelUnitClock").Text) != "", "the unit clock");

                // Two commands starting "tparky" are expected, and "T" must be the last one sent.
                // The label must parse as yyyy-MM-dd HH:mm:ss and lie between 5 seconds ahead of
                // now and 60 seconds behind it, which leaves room for the wait.
                Assert.Equal(2, app.AnalyzerCommands.Count(c => c.StartsWith("tparky")));
                Assert.Equal("T", app.AnalyzerCommands.Last());
                DateTime shown = DateTime.ParseExact(app.Ui(() => app.Control<Label>("labelUnitClock").Text), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.InRange((DateTime.Now - shown).TotalSeconds, -5, 60);
            }
        }

        [Fact]
        public void SyncClockWithDeleteOldLogsLeavesAnEmptyDataLog()
        {
            using (var app = new App("--model BC-8000 --samples 40"))
            {
                Assert.Equal(1, app.Discover());
                // With "Delete old logs" checked, the set-clock command becomes all zeros,
                // "tparky000000000000". The 40 samples given at startup then read back as a count
                // of "0".
                app.Ui(() => app.Control<CheckBox>("checkBox1").Checked = true);
                app.Click("btnSyncClock");
                app.WaitFor(() => app.Ui(() => app.Control<Label>("labelUnitClock").Text) != "", "the unit clock");
                Assert.Contains("tparky000000000000", app.AnalyzerCommands);

                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Get<int>("startGetNumberDataLogRecsResult") != 0, "the data log");
                Assert.Equal(1, app.Get<int>("startGetNumberDataLogRecsResult"));
                Assert.Equal("0", app.Get<string>("sunit_voltDataRecCount"));
            }
        }

        [Fact]
        public void SyncClockRefusedReportsTheSetAsFailed()
        {
            // --refuse makes the analyzer reject exactly the all-zero clock command. The clock
            // label still fills in, but startSetDateTimeResult ends at -1.
            using (var app = new App("--model BC-8000 --refuse tparky000000000000"))
            {
                Assert.Equal(1, app.Discover());
                app.Ui(() => app.Control<CheckBox>("checkBox1").Checked = true);
                app.Click("btnSyncClock");
                app.WaitFor(() => app.Ui(() => app.Control<Label>("labelUnitClock").Text) != "", "the unit clock");

                Assert.Equal(-1, app.Get<int>("startSetDateTimeResult"));
            }
        }

        [Fact]
        public void SetSerialNumberMakesTheNextHeaderCarryIt()
        {
            using (var app = new App("--model BC-7000"))
            {
                Assert.Equal(1, app.Discover());
                app.Ui(() => app.Control<TextBox>("textBoxSetSerialNumber").Text = "654321");
                app.Click("btnSetSerialNumber");
                app.WaitFor(() => app.Get<int>("startSetSerialNumberResult") != 0, "the serial number");
                Assert.Equal(1, app.Get<int>("startSetSerialNumberResult"));

                app.Click("btnLoadDataFrom");
                app.WaitFor(() => app.Get<int>("startGetRecordsResult") != 0, "the test header");
                // The "654321" typed in comes back zero-padded to eight digits in the next test
                // header.
                Assert.Equal("00654321", app.Get<string>("str_unit_SN"));
            }
        }

        [Fact]
        public void SetCalibrationThenReadCalibrationShowsTheValueSet()
        {
            using (var app = new App("--model BC-8000"))
            {
                Assert.Equal(1, app.Discover());
                app.Ui(() => app.Control<TextBox>("textBoxSeikoCal").Text = "-12");
                app.Click("btnSetSeikoCal");
                app.WaitFor(() => app.Get<int>("startSetSeikoCalResult") != 0, "the calibration to be set");
                Assert.Equal(1, app.Get<int>("startSetSeikoCalResult"));

                app.Click("btnGetSeikoCal");
                app.WaitFor(() => app.Get<int>("startGetSeikoCalResult") != 0, "the calibration to be read");
                // Only the start of label6 is checked: the value that was set, followed by CRLF.
                // Anything after the line break may vary.
                Assert.StartsWith("-12\r\n", app.Ui(() => app.Control<Label>("label6").Text));
            }
        }

        [Fact]
        public void CancelReturnsTheWorkerToIdleAndClosesThePort()
        {
            using (var app = new App("--model BC-8000"))
            {
                Assert.Equal(1, app.Discover());
                app.Click("btnCancel");
                app.WaitFor(() => app.Control<Label>("label1").Text == "Cancelled", "the cancel");

                // After cancel the serial port must be closed, and stateMachine000 must be back at
                // 0.
                Assert.False(app.Get<System.IO.Ports.SerialPort>("serialPort1").IsOpen);
                Assert.Equal(0, app.Get<int>("stateMachine000"));
            }
        }
    }
}
