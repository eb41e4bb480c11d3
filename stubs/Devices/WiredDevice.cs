// Stand-in for the wire between a device and the PC: the device listens on 127.0.0.1 and, for a
// serial line, socat (Debian) makes a pseudo-terminal joined to that port; the driver opens the
// pseudo-terminal's path as its serial port (with modemlines.c preloaded, see there).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Devices
{
    /// <summary>A device reached over TCP on 127.0.0.1 and, through socat, on a pseudo-terminal.</summary>
    public abstract class WiredDevice : IDisposable
    {
        private readonly TcpListener listener;
        private Process socat;
        private Stream stream;

        /// <summary>Listens on the given port of 127.0.0.1 (0: any free one).</summary>
        protected WiredDevice(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>The pseudo-terminal's path, to open as a serial port; made on first use.</summary>
        public string PortName { get; private set; }

        public string OpenPty()
        {
            PortName = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + PortName + " tcp:127.0.0.1:" + Port) { UseShellExecute = false });
            for (int i = 0; i < 200 && !File.Exists(PortName); i++) Thread.Sleep(25);
            return PortName;
        }

        /// <summary>Bytes from the PC, in the order they came.</summary>
        protected abstract void Received(byte data);

        /// <summary>Sends text to the PC, one byte a character.</summary>
        protected void Send(string text)
        {
            byte[] data = new byte[text.Length];
            for (int i = 0; i < text.Length; i++) data[i] = (byte)text[i];
            try { stream.Write(data, 0, data.Length); } catch (Exception) { }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            stream = client.GetStream();
                            int data;
                            while ((data = stream.ReadByte()) >= 0) Received((byte)data);
                        }
                        catch (IOException) { }
                    }
                }
            }
            catch (Exception) { }
        }

        public virtual void Dispose()
        {
            listener.Stop();
            if (stream != null) stream.Close();
            if (socat != null)
            {
                if (!socat.HasExited) socat.Kill();
                socat.WaitForExit(2000);
                File.Delete(PortName);
            }
        }
    }
}
