using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using NetworkTechSystems.Forms;
using Xunit;

namespace NetworkTechSystems.Tests
{
    // Shows fMain as Program.Main does, with the board stand-in's file in a temporary folder.
    sealed class Board : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N"));
        public readonly fMain Main;

        // Each test on a UI thread of its own, so that nothing it leaves (a quit message, a timer) reaches the next.
        public static void Run(bool plugged, Action<Board> test)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (Board board = new Board(plugged))
                        test(board);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // The thread is a background one, so a hung test is abandoned after 30 s instead of
            // keeping the process alive.
            Assert.True(thread.Join(30000), "the test hangs");
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        Board(bool plugged)
        {
            // Relative paths, such as the help file a test reads, resolve in the test output
            // folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("USB_STANDIN_DEVICE", Path);
            // These globals are static and outlive each fMain, so a previous test's shutdown flag
            // or rates would otherwise carry over.
            fMain.Global.bSysClose = false;
            fMain.Global.sCanBaudRateSpeed = fMain.Global.sLinBaudRateSpeed = "unknown";
            if (plugged)
                Plug();
            Main = new fMain();
            Main.Show();
            if (plugged)
                Pump(() => Led("pBusb") == Cell(0, 0));
        }

        public void Plug()
        {
            File.Open(Path, FileMode.OpenOrCreate).Dispose();
        }

        public void Unplug()
        {
            File.Delete(Path);
        }

        public void Send(params byte[][] reports)
        {
            using (FileStream board = new FileStream(Path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                foreach (byte[] report in reports)
                    board.Write(report, 0, report.Length);
            }
        }

        // How many handles on the board's file this process holds open, as /proc lists them.
        public int Handles()
        {
            byte[] link = new byte[4096];
            // Each entry is a link to an open file; a deleted file's target gains a " (deleted)"
            // suffix, which is stripped so that handles held after Unplug still count. The .out
            // file never matches, since its name ends in .out.
            return Directory.GetFiles("/proc/self/fd").Count(fd =>
            {
                int length = readlink(fd, link, link.Length);
                return length > 0 && Encoding.UTF8.GetString(link, 0, length).Replace(" (deleted)", "").EndsWith(System.IO.Path.GetFileName(Path));
            });
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buffer, int size);

        public T Field<T>(string name)
        {
            return (T)typeof(fMain).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main);
        }

        // The colour at the middle of an LED, and of the sprite sheet's cell for a state (0 on, 1 off) and colour (0 red, 1 green).
        public Color Led(string pictureBox)
        {
            // Pixel (7, 7) lies near the middle of a 16x16 LED, so comparing it with Cell tells
            // which sprite is shown.
            return ((Bitmap)((PictureBox)Main.Controls.Find(pictureBox, true)[0]).Image).GetPixel(7, 7);
        }

        public Color Cell(int state, int color)
        {
            // Example: Cell(1, 1), off and green, samples sheet pixel (23, 23).
            return Main.LEDimages.GetPixel(state * 16 + 7, color * 16 + 7);
        }

        public T Monitor<T>(string name, ToolStripMenuItem menuItem) where T : Form
        {
            menuItem.PerformClick();
            T monitor = Field<T>(name);
            Assert.True(monitor.Visible);
            ((ToolStripMenuItem)monitor.MainMenuStrip.Items["startToolStripMenuItem"]).PerformClick();
            return monitor;
        }

        public static string[][] Rows(Form monitor, int count)
        {
            DataGridView grid = (DataGridView)monitor.Controls.Find("dataGridView1", true)[0];
            // Fails after 5 s unless the grid holds exactly count rows, then returns each row's
            // cell values as strings.
            Pump(() => grid.Rows.Count == count);
            return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value.ToString()).ToArray()).ToArray();
        }

        public static string Status(Form monitor)
        {
            return ((StatusStrip)monitor.Controls.Find("statusStrip1", true)[0]).Items[0].Text;
        }

        // Runs a click that opens a modal window; returns that window's texts once it has been closed.
        public static string[] WhileModal(Action click)
        {
            string[] texts = null;
            // click() blocks in the dialog's own message loop, and this timer ticks inside that
            // loop, polling every 50 ms for a modal form to read and close.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null)
                    return;
                timer.Stop();
                texts = new[] { dialog.Text }.Concat(dialog.Controls.Cast<Control>().Select(c => c.Text)).ToArray();
                if (dialog.AcceptButton != null)
                    dialog.AcceptButton.PerformClick();
                else
                    dialog.Close();
            };
            timer.Start();
            click();
            timer.Dispose();
            Assert.NotNull(texts);
            return texts;
        }

        public static void Pump(Func<bool> until)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // A CAN frame: time stamp in 1/10000 s, id, flags (0x20 present, 0x10 Tx, 0x80 extended, DLC), data.
        public static byte[] Can(uint timeStamp, uint id, byte flags, params byte[] data)
        {
            // 17 bytes: time stamp at 0 to 3, id at 4 to 7, flags at 8, up to 8 data bytes from 9.
            byte[] frame = new byte[17];
            BigEndian(timeStamp, frame, 0);
            BigEndian(id, frame, 4);
            frame[8] = flags;
            data.CopyTo(frame, 9);
            return frame;
        }

        public static byte[] Report(params byte[][] canFrames)
        {
            byte[] report = new byte[64];
            // Frames start at multiples of 17, so at most three fit: a fourth would start at 51
            // and overrun the 64 bytes. Unused slots stay zero.
            for (int k = 0; k < canFrames.Length; k++)
                canFrames[k].CopyTo(report, k * 17);
            return report;
        }

        public static byte[] LinReport(uint timeStamp, byte id, params byte[] data)
        {
            byte[] report = new byte[64];
            // LIN fields follow the space of three CAN frames: time stamp at 51 to 54, id at 55,
            // data from 56 to at most 63.
            BigEndian(timeStamp, report, 51);
            report[55] = id;
            data.CopyTo(report, 56);
            return report;
        }

        static void BigEndian(uint value, byte[] buffer, int at)
        {
            for (int i = 0; i < 4; i++)
                buffer[at + i] = (byte)(value >> (24 - 8 * i));
        }

        public void Dispose()
        {
            if (!Main.IsDisposed)
                Main.Close();
            File.Delete(Path);
            File.Delete(Path + ".out");
        }
    }
}
