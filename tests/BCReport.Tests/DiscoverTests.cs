using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BCReport.Tests
{
    public class DiscoverTests
    {
        [Fact]
        public void DiscoverFindsTheBC7000ReadsItsOptionsAndSetsItsClock()
        {
            using (var app = new App("--model BC-7000 --no-rtc"))
            {
                // Discover returns 1 when found, -1 when not found or when setup fails, and -2
                // when the unit is busy.
                Assert.Equal(1, app.Discover());

                Assert.Equal("Found it", app.Control<Label>("label1").Text);
                Assert.Equal("BC-7000", app.Get<string>("modelNumber"));
                // --no-rtc makes noSeikoRTC true.
                Assert.True(app.Get<bool>("noSeikoRTC"));
                Assert.Contains(app.AnalyzerCommands, c => c.StartsWith("tparky"));
                // the stand-in's clock starts a day behind: it now reads the PC's time
                DateTime unitClock = DateTime.ParseExact(app.Get<string>("sgetDateTime").Substring(0, 12), "MMddyyHHmmss", CultureInfo.InvariantCulture);
                Assert.InRange((DateTime.Now - unitClock).TotalSeconds, -5, 60);
                Assert.True(app.Ui(() => app.Control<Button>("btnSyncClock").Enabled));
                // The DDR checkbox stays hidden for a BC-7000.
                Assert.False(app.Ui(() => app.Control<CheckBox>("cbDDRreport").Visible));
            }
        }

        [Fact]
        public void DiscoverStopsOnABusyUnit()
        {
            using (var app = new App("--model BC-8000 --busy"))
            {
                Assert.Equal(-2, app.Discover());

                Assert.Equal("Busy testing", app.Control<Label>("label1").Text);
                // A busy unit raises exactly one message box and leaves the load button disabled.
                Assert.StartsWith("Busy testing.", app.MessageBoxTexts.Single());
                Assert.False(app.Get<bool>("connectedToUnit"));
                Assert.False(app.Control<Button>("btnLoadDataFrom").Enabled);
            }
        }

        [Fact]
        public void DiscoverWithNoPortsListedSaysSoAndTheWorkerGoesOn()
        {
            using (var app = new App())
            {
                app.Ui(() => app.Control<ListBox>("listBox1").Items.Clear());
                Assert.Equal(-1, app.Discover());

                // the result is set before the message box opens
                app.WaitFor(() =>
                {
                    // The box is closed while polling, since Discover returns before it appears.
                    app.MessageBoxTexts.AddRange(App.CloseMessageBoxes());
                    return app.MessageBoxTexts.Contains("Can not find Analyzer");
                }, "the message box");
            }
        }

        [Fact]
        public void DiscoverFailsWhenTheUnitRefusesItsClock()
        {
            using (var app = new App("--model BC-8000 --refuse tparky"))
            {
                // A refused clock set fails discovery and leaves connectedToUnit false.
                Assert.Equal(-1, app.Discover());

                Assert.False(app.Get<bool>("connectedToUnit"));
            }
        }
    }
}
