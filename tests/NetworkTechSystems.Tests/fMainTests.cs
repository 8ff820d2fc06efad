/*
 * End-to-end tests of fMain through Board: each test runs on its own UI thread, clicks menu items
 * and feeds reports into the board file. It then checks LED colours, grid rows, status lines,
 * dialog texts and what fMain writes back to the board. On, Off, Red and Green index the sprite
 * sheet in Board.Cell's order, state first and then colour.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using NetworkTechSystems.Forms;
using Xunit;

namespace NetworkTechSystems.Tests
{
    public class fMainTests
    {
        const int On = 0, Off = 1, Red = 0, Green = 1;

        [Fact]
        public void MainWindow_ShowsModuleLedsGreenOffAndConnectionLedsRedOff()
        {
            Board.Run(false, board =>
            {
                Assert.Equal("Auto Network Monitor", board.Main.Text);
                Assert.Equal(board.Cell(Off, Green), board.Led("pBgsm"));
                Assert.Equal(board.Cell(Off, Red), board.Led("pBusb"));
            });
        }

        [Fact]
        public void Board_AttachLightsUsbAndStartsTheBoard_DetachClosesTheMonitors()
        {
            // The 16-byte command fMain is expected to write on each attach: 0xff followed by
            // zeros.
            byte[] start = new byte[16];
            start[0] = 0xff;
            Board.Run(true, board =>
            {
                fCANMonitor fcan = board.Monitor<fCANMonitor>("fcan", board.Main.cANMonitorToolStripMenuItem);
                Assert.Equal(board.Cell(On, Red), board.Led("pBcan"));
                Assert.Equal(start, File.ReadAllBytes(board.Path + ".out"));
                // the device and its reader hold the board open; looking for it every 200 ms opens no more
                Stopwatch watch = Stopwatch.StartNew();
                // Pumping for a full second keeps fMain's timers running through several searches
                // before the handles are counted.
                Board.Pump(() => watch.ElapsedMilliseconds > 1000);
                Assert.Equal(2, board.Handles());

                board.Unplug();
                Board.Pump(() => board.Led("pBusb") == board.Cell(Off, Red));
                // The count falls to zero only once fMain has closed the device and the reader's
                // loop, which stops when the file is gone, has ended.
                Board.Pump(() => board.Handles() == 0);
                Assert.False(fcan.Visible);
                Assert.False(board.Main.cANMonitorToolStripMenuItem.Checked);
                Assert.Equal(board.Cell(Off, Red), board.Led("pBcan"));

                // both open again, the LIN Monitor though it was never shown before the board was unplugged
                board.Plug();
                Board.Pump(() => board.Led("pBusb") == board.Cell(On, Red));
                board.Main.cANMonitorToolStripMenuItem.PerformClick();
                Assert.True(fcan.Visible);
                board.Main.lINMonitorToolStripMenuItem.PerformClick();
                Assert.True(board.Field<fLINMonitor>("flin").Visible);
                // The attach after replugging writes the command a second time.
                Assert.Equal(start.Concat(start), File.ReadAllBytes(board.Path + ".out"));
            });
        }

        [Fact]
        public void CanMonitor_ListsEveryCapturedFrame()
        {
            Board.Run(true, board =>
            {
                fCANMonitor fcan = board.Monitor<fCANMonitor>("fcan", board.Main.cANMonitorToolStripMenuItem);
                // First frame: 37250001 ticks of 1/10000 s is 3725.0001 s, shown as 01:02:05.0001;
                // id 0x123 is 291; flags 0x28 mean present with DLC 8, and neither Tx nor
                // extended. Second frame: 12345 is 1.2345 s, 0x1abcdef is 28036591, and 0xb2 means
                // extended, present, Tx and DLC 2.
                board.Send(Board.Report(Board.Can(37250001, 0x123, 0x28, 1, 2, 3, 4, 5, 6, 7, 8), Board.Can(12345, 0x1abcdef, 0xb2, 0xaa, 0xbb)),
                    Board.Report(Board.Can(1, 1, 0x20), Board.Can(2, 2, 0x20), Board.Can(3, 3, 0x20)));

                // Five rows, not six: the first report's empty third slot lacks the 0x20 flag.
                string[][] rows = Board.Rows(fcan, 5);
                Assert.Equal(new[] { "1", "01:02:05.0001", "CH#A", "291", "Rx", "8", "CAN-STD", "01 02 03 04 05 06 07 08" }, rows[0]);
                Assert.Equal(new[] { "2", "00:00:01.2345", "CH#A", "28036591", "Tx", "2", "CAN-EXT", "AA BB" }, rows[1]);
                Assert.Equal("5", rows[4][0]);
            });
        }

        [Fact]
        public void CanMonitor_RepeatUpdateShowsTheLatestThreeFrames()
        {
            Board.Run(true, board =>
            {
                fCANMonitor fcan = board.Monitor<fCANMonitor>("fcan", board.Main.cANMonitorToolStripMenuItem);
                // Five frames arrive; with Repeat Update on, only the newest three, frames 3 to 5,
                // should remain.
                fcan.repeatUpdateToolStripMenuItem.PerformClick();
                board.Send(Board.Report(Board.Can(1, 1, 0x20), Board.Can(2, 2, 0x20), Board.Can(3, 3, 0x20)),
                    Board.Report(Board.Can(4, 4, 0x20), Board.Can(5, 5, 0x20)));

                // The first report alone already gives three rows ending in 3, so this waits for
                // the second report.
                Board.Pump(() => Board.Rows(fcan, 3)[2][0] == "5");
                Assert.Equal(new[] { "3", "4", "5" }, Board.Rows(fcan, 3).Select(r => r[0]));
            });
        }

        [Fact]
        public void Monitors_ShowTheBaudRatesTheBoardReports()
        {
            Board.Run(true, board =>
            {
                fCANMonitor fcan = board.Monitor<fCANMonitor>("fcan", board.Main.cANMonitorToolStripMenuItem);
                // Only bytes 1 to 4 are set; fMain is expected to turn them into the CAN and LIN
                // rates that each monitor shows on its status line.
                byte[] rate = new byte[64];
                rate[1] = 0x00;
                rate[2] = 0x1c;
                rate[3] = 0x03;
                rate[4] = 0xff;
                board.Send(rate);

                Board.Pump(() => Board.Status(fcan) == "CAN Baud Rate: 500K");
                Board.Pump(() => Board.Status(board.Field<fLINMonitor>("flin")) == "LIN Baud Rate: 19200");
            });
        }

        [Fact]
        public void LinMonitor_ListsFramesAndFramesWithoutResponse()
        {
            Board.Run(true, board =>
            {
                fLINMonitor flin = board.Monitor<fLINMonitor>("flin", board.Main.lINMonitorToolStripMenuItem);
                Assert.Equal(board.Cell(On, Red), board.Led("pBlin"));
                // First report: the same time stamp as the CAN test, id 0x25 is 37, and four data
                // bytes. Second report: 20000 is 2.0000 s, and 0x3c, written after id byte 0x01,
                // is expected as id 60 with eight dashes, a frame without response.
                board.Send(Board.LinReport(37250001, 0x25, 0x0a, 0x22, 0xb3, 0x44), Board.LinReport(20000, 0x01, 0x3c));

                string[][] rows = Board.Rows(flin, 2);
                Assert.Equal(new[] { "1", "01:02:05.0001", "CH#A", "37", "4", "0A 22 B3 44" }, rows[0]);
                Assert.Equal(new[] { "2", "00:00:02.0000", "CH#A", "60", "8", "-- -- -- -- -- -- -- --" }, rows[1]);
            });
        }

        [Fact]
        public void MonitorWithoutBoard_WarnsToConnectIt()
        {
            Board.Run(false, board =>
            {
                string[] texts = Board.WhileModal(() => board.Main.cANMonitorToolStripMenuItem.PerformClick());
                // texts[0] is the dialog's title.
                Assert.Equal("Warring", texts[0]);
                Assert.False(board.Field<fCANMonitor>("fcan").Visible);
            });
        }

        [Fact]
        public void HelpAbout_ShowsTheProgramUntilOk()
        {
            Board.Run(false, board =>
            {
                string[] texts = Board.WhileModal(() => board.Field<ToolStripMenuItem>("aboutToolStripMenuItem2").PerformClick());
                Assert.Contains("Auto Network Monitor", texts);
                // fAbout puts the assembly version after "Version ", so this holds while that
                // version is 1.0.0.0.
                Assert.Contains("Version 1.0.0.0", texts);
                Assert.Contains("Syririx Computer Electronics Inc.", texts);
                // No fAbout remains in OpenForms once OK has been clicked.
                Assert.Empty(Application.OpenForms.Cast<Form>().OfType<fAbout>());
            });
        }

        [Fact]
        public void HelpHelp_FileIsInTheWorkingFolder()
        {
            Board.Run(false, board =>
            {
                // The file is read relative to the working folder Board sets; ITSF is the
                // signature of a compiled HTML Help file, and the path is a page it should
                // contain.
                string chm = Encoding.ASCII.GetString(File.ReadAllBytes("NTS_Help.chm"));
                Assert.StartsWith("ITSF", chm);
                Assert.Contains("/NTS_Help.html", chm);
            });
        }

        [Fact]
        public void FileExit_ClosesTheMonitorsAndTheMainWindow()
        {
            Board.Run(true, board =>
            {
                fCANMonitor fcan = board.Monitor<fCANMonitor>("fcan", board.Main.cANMonitorToolStripMenuItem);
                board.Field<ToolStripMenuItem>("exitToolStripMenuItem2").PerformClick();
                // fCANMonitor cancels a close while bSysClose is false, so its disposal here shows
                // that Exit shut it down rather than hid it.
                Board.Pump(() => board.Main.IsDisposed);
                Assert.True(fcan.IsDisposed);
                Assert.True(board.Field<fLINMonitor>("flin").IsDisposed);
            });
        }
    }
}
