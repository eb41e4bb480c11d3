/*
 * Works like the serial manager, with the same 0x02/0x03 framing, CmdReceived events and 3 s
 * watchdog, but over a TCP connection to a fixed endpoint. Open closes any connected socket and
 * waits for the old receive thread to finish. It then connects a new socket and starts a
 * background thread that blocks on Receive and scans each chunk byte by byte. The isopent flag
 * controls that thread's loop, and closing the socket is what wakes it from Receive. Commands are
 * sent as ASCII bytes, and ClearCache does nothing.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using SollaTra.ColorExpert.Driver.DispenserManage;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
namespace SollaTra.ColorExpert.Driver.CommunicateManage
{
    internal class SocketPortManage:IPortManage
    {
        /// <summary>
        /// Parsed once in the constructor; IPAddress.Parse throws on a malformed address, so a bad
        /// address fails construction, not Open.
        /// </summary>
        private IPEndPoint ephost;
        private Socket socketpot;
        private Thread socketthread;
        private System.Timers.Timer sockettimer;
        private StringBuilder cmdbuff;
        /// <summary>
        /// Loop flag of the receive thread; it must be false before the socket is closed so the
        /// thread leaves its loop once Receive fails.
        /// </summary>
        private bool isopent;
        private bool startreceive;
        private bool sendcmdflag;

        public event EventHandler<CmdReceivedEventArgs> CmdReceived;
        public event EventHandler<CommunicateErrorEventArgs> CommunicateError;


        #region constructor
        public SocketPortManage(string ipaddress, int port)
        {
            ephost = new IPEndPoint(IPAddress.Parse(ipaddress), port);
            sockettimer = new System.Timers.Timer();
            sockettimer.Interval = 3000;
            sockettimer.Enabled = false;
            sockettimer.Elapsed += sockettimer_Elapsed;
        }
        #endregion


        #region public

        public bool Open()
        {
            bool openflag = false;
            try
            {
                // The order matters. The flag is cleared, the old socket is closed and the old
                // thread is joined before the flag is set true again. Setting it true before the
                // Join would keep the old thread looping on the closed socket, and the Join would
                // never return.
                isopent = false;
                startreceive = false;
                sockettimer.Enabled = false;
                if (socketpot != null && socketpot.Connected)
                {
                    socketpot.Close();
                }
                // Skipping the current thread stops Open from joining itself when it is called
                // from an event handler, which runs on the receive thread.
                if (socketthread != null && socketthread != Thread.CurrentThread)
                {
                    socketthread.Join();
                }
                isopent = true;
                cmdbuff = new StringBuilder();
                socketpot = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socketpot.SendTimeout = 3000;
                // Receive waits with no timeout, as a link may rightly stay idle; a missing reply is
                // reported by sockettimer.
                socketpot.ReceiveTimeout = 0;
                // A failed connect is caught below and returns false without starting a receive
                // thread.
                socketpot.Connect(ephost);
                socketthread = new Thread(new ThreadStart(SocketDataReceived));
                socketthread.IsBackground = true;
                socketthread.Start();
                openflag = true;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return openflag;
        }


        public void Close()
        {
            try
            {
                isopent = false;
                startreceive = false;
                sockettimer.Enabled = false;
                if (socketpot != null && socketpot.Connected)
                {
                    socketpot.Close();
                }
                cmdbuff = null;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }


        public bool SendCmd(string cmd)
        {
            bool sendflag = false;
            try
            {
                sendcmdflag = true;
                sockettimer.Interval = 3000;
                sockettimer.Enabled = true;

                // Encoding.ASCII turns characters above 127 into '?', so commands must be plain
                // ASCII.
                byte[] byteBuff = Encoding.ASCII.GetBytes(cmd);
                socketpot.Send(byteBuff, byteBuff.Length, SocketFlags.None);

                sendcmdflag = false;
                sendflag = true;
            }
            catch (Exception ex)
            {
                sendcmdflag = false;
                sockettimer.Enabled = false;
                CommUtility.WriteErrorLog(ex);
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.WritePortError));
                }
            }
            return sendflag;
        }


        /// <summary>
        /// Received bytes are not held anywhere but cmdbuff, and that is left untouched here.
        /// </summary>
        public void ClearCache()
        {
        }


        /// <summary>
        /// Same rule as the serial version: seconds times 1000, e.g. 2 gives 2000 ms; false keeps
        /// the old interval.
        /// </summary>
        public void SetTimer(bool state, double interval = 3)
        {
            if (state)
            {
                sockettimer.Interval = interval * 1000;
            }
            sockettimer.Enabled = state;
        }
        #endregion


        #region private method

        /// <summary>
        /// Reads up to 256 bytes per Receive and frames them like the serial handler, so a frame
        /// can span several passes and is joined in cmdbuff. A Receive returning 0 adds nothing,
        /// and the loop goes on after the 10 ms pause.
        /// </summary>
        void SocketDataReceived()
        {
            // Each Receive blocks until data arrives or the socket is closed, so Close ends this
            // loop by closing the socket.
            while (isopent)
            {
                try
                {
                    byte[] byteRead = new byte[256];
                    int recLength = socketpot.Receive(byteRead, byteRead.Length, SocketFlags.None);
                    for (int i = 0; i < recLength; i++)
                    {
                        sockettimer.Enabled = false;
                        byte recbyte = byteRead[i];
                        if (recbyte == 0x02)
                        {
                            cmdbuff.Clear();
                            startreceive = true;
                        }
                        cmdbuff.Append((char)recbyte);

                        // Bytes before any 0x02 re-arm the watchdog, so data that never forms a
                        // frame still ends in a timeout.
                        if (!startreceive)
                        {
                            sockettimer.Enabled = true;
                            continue;
                        }

                        // The frame end leaves the watchdog off; CmdReceived runs on this receive
                        // thread.
                        if (recbyte == 0x03)
                        {
                            startreceive = false;
                            if (CmdReceived != null)
                            {
                                CmdReceived(this, new CmdReceivedEventArgs(cmdbuff.ToString()));
                            }
                        }
                        else
                        {
                            sockettimer.Enabled = true;
                        }
                    }
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    // The catch is inside the loop, so the thread reports ReadPortError and keeps
                    // receiving until isopent is false.
                    sockettimer.Enabled = false;
                    CommUtility.WriteErrorLog(ex);
                    if (CommunicateError != null)
                    {
                        CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.ReadPortError));
                    }
                }
            }
        }


        void sockettimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            sockettimer.Enabled = false;
            // Only elapses outside a write are reported, with the interval in ms and the partial
            // frame logged.
            if (!sendcmdflag)
            {
                CommUtility.WriteSystemLog("Read Port Timeout : " + sockettimer.Interval.ToString() + "ms; Cmd Buff : " + ((cmdbuff != null && cmdbuff.Length > 0) ? cmdbuff.ToString() : ""));
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.ReadPortError));
                }
            }
        }
        #endregion
    }
}
