// Stand-in for LibUsbDotNet and the PIC control board (VID 0x04d8), which no registry serves.
// Only what fMain calls. The board is the file named by the environment variable
// USB_STANDIN_DEVICE: it is plugged in while that file exists. Endpoint 1 reads the file's
// 64-byte reports, from its start and following it as it grows; what is written to
// endpoint 1 is appended to "<that path>.out". An open device holds the file open, as a
// device handle, until it is closed.
using System;
using System.IO;
using System.Threading;

using LibUsbDotNet.Main;

namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        None,
        IoError
    }

    public enum ReadEndpointID
    {
        Ep01 = 0x81
    }

    public enum WriteEndpointID
    {
        Ep01 = 0x01
    }

    public class UsbDeviceFinder
    {
        /// <summary>
        /// Both IDs are ignored here, whereas the real UsbDeviceFinder matches devices by vendor
        /// and product ID; this stub's OpenUsbDevice looks only at the environment variable.
        /// </summary>
        public UsbDeviceFinder(int vid, int pid)
        {
        }
    }

    public class EndpointDataEventArgs : EventArgs
    {
        public EndpointDataEventArgs(byte[] buffer, int count)
        {
            Buffer = buffer;
            Count = count;
        }

        public byte[] Buffer { get; private set; }
        public int Count { get; private set; }
    }
}

namespace LibUsbDotNet
{
    public static class UsbGlobals
    {
        public static string LastErrorString = "";
    }

    public class UsbDevice
    {
        internal const int ReportSize = 64;
        internal readonly string Path;
        readonly FileStream handle;
        volatile bool closed;

        UsbDevice(string path)
        {
            Path = path;
            handle = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        internal bool IsOpen
        {
            get { return !closed && File.Exists(Path); }
        }

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder finder)
        {
            string path = Environment.GetEnvironmentVariable("USB_STANDIN_DEVICE");
            if (string.IsNullOrEmpty(path))
                return null;
            try
            {
                return new UsbDevice(path);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing here, whereas the real library selects the configuration on the device.
        /// </summary>
        public void SetConfiguration(byte config)
        {
        }

        public UsbEndpointReader OpenEndpointReader(ReadEndpointID endpoint)
        {
            return new UsbEndpointReader(this);
        }

        public UsbEndpointWriter OpenEndpointWriter(WriteEndpointID endpoint)
        {
            return new UsbEndpointWriter(this);
        }

        public void Close()
        {
            closed = true;
            handle.Dispose();
        }
    }

    public class UsbEndpointReader
    {
        readonly UsbDevice device;
        volatile bool enabled;
        Thread reader;

        internal UsbEndpointReader(UsbDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Stored but unused here: reports are always 64 bytes, whereas the real reader sizes its
        /// read buffer from this value.
        /// </summary>
        public int ReadBufferSize { get; set; }

        public event EventHandler<EndpointDataEventArgs> DataReceived;

        public bool DataReceivedEnabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (value && (reader == null || !reader.IsAlive))
                {
                    reader = new Thread(Read);
                    reader.IsBackground = true;
                    reader.Start();
                }
            }
        }

        // Raises DataReceived once for each whole report, as the board streams them.
        void Read()
        {
            using (FileStream board = new FileStream(device.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                while (enabled && device.IsOpen)
                {
                    if (board.Length - board.Position < UsbDevice.ReportSize)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    byte[] report = new byte[UsbDevice.ReportSize];
                    board.Read(report, 0, report.Length);
                    EventHandler<EndpointDataEventArgs> handler = DataReceived;
                    if (handler != null)
                        handler(this, new EndpointDataEventArgs(report, report.Length));
                }
            }
        }
    }

    public class UsbEndpointWriter
    {
        readonly UsbDevice device;

        internal UsbEndpointWriter(UsbDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The timeout is ignored here; the real writer gives up after that many milliseconds.
        /// </summary>
        public ErrorCode Write(byte[] buffer, int timeout, out int transferLength)
        {
            transferLength = 0;
            try
            {
                if (!device.IsOpen)
                    throw new IOException("The control board is not connected.");
                using (FileStream output = new FileStream(device.Path + ".out", FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    output.Write(buffer, 0, buffer.Length);
                }
                transferLength = buffer.Length;
                return ErrorCode.None;
            }
            catch (Exception ex)
            {
                UsbGlobals.LastErrorString = ex.Message;
                return ErrorCode.IoError;
            }
        }
    }
}
