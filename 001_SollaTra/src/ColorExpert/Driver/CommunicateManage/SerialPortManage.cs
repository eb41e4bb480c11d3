/*
 * Wraps a serial port behind IPortManage and turns the incoming bytes into frames that start with
 * 0x02 and end with 0x03. Each complete frame, with both markers, is raised through CmdReceived. A
 * System.Timers.Timer acts as a reply watchdog. SendCmd arms it for 3 s, and every received byte
 * except a frame end arms it again. If it fires while no write is running, it logs the partial
 * buffer and raises CommunicateError with ReadPortError. Open must run first because it creates
 * the port and the buffer. On Mono, a background thread polls the port and calls the same byte
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Timers;
using System.Threading;
using SollaTra.ColorExpert.Driver.DispenserManage;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;

namespace SollaTra.ColorExpert.Driver.CommunicateManage
{
    internal class SerialPortManage:IPortManage
    {
        /// <summary>
        /// Replaced by a new SerialPort on each Open; PollReceived compares its own argument with
        /// this field to know when it is stale.
        /// </summary>
        private SerialPort serialport;
        /// <summary>
        /// Reply watchdog; its Interval is in milliseconds and is reset to 3000 by every SendCmd.
        /// </summary>
        private System.Timers.Timer serialtimer;
        /// <summary>
        /// Holds the current frame with each byte cast to one char; it is rebuilt by Open and set
        /// to null by Close.
        /// </summary>
        private StringBuilder cmdbuff;
        private string portcode;
        /// <summary>
        /// True from an 0x02 byte until the matching 0x03, shared between the byte handler and the
        /// session reset in Open and Close.
        /// </summary>
        private bool startreceive;
        /// <summary>
        /// True only while SendCmd is inside Write, so a watchdog elapse during the write is not
        /// reported as a read timeout.
        /// </summary>
        private bool sendcmdflag;

        public event EventHandler<CmdReceivedEventArgs> CmdReceived;
        public event EventHandler<CommunicateErrorEventArgs> CommunicateError;

        #region constructor
        public SerialPortManage(string portcode)
        {
            this.portcode = portcode;
            serialtimer = new System.Timers.Timer();
            // 3000 ms matches the default of 3 seconds in SetTimer.
            serialtimer.Interval = 3000;
            serialtimer.Enabled = false;
            serialtimer.Elapsed += serialtimer_Elapsed;
        }
        #endregion

        #region public
        public bool Open()
        {
            bool openflag = false;
            try
            {
                // Clearing the flag, timer and buffer keeps a partial frame from an earlier
                // session from being continued.
                startreceive = false;
                serialtimer.Enabled = false;
                cmdbuff = new StringBuilder();
                if (serialport != null && serialport.IsOpen)
                {
                    serialport.Close();
                }
                serialport = new SerialPort();
                serialport.PortName = portcode;
                // Fixed link settings: 9600 baud, 8 data bits, even parity, one stop bit; the 1 s
                // write timeout makes a blocked Write throw and SendCmd report WritePortError.
                serialport.BaudRate = 9600;
                serialport.DataBits = 8;
                serialport.StopBits = StopBits.One;
                serialport.Parity = Parity.Even;
                serialport.WriteTimeout = 1000;
                serialport.ReadTimeout = 1000;
                //for DM 3000E; mono's SerialPort has no threshold and raises no DataReceived (PollReceived reads there)
                bool mono = Type.GetType("Mono.Runtime") != null;
                // A threshold of 1 raises DataReceived as soon as any byte is available.
                if (!mono) serialport.ReceivedBytesThreshold = 1;
                serialport.DataReceived += serialport_DataReceived;
                serialport.Open();
                // The port object is passed so the thread can tell when a later Open has made a
                // new one.
                if (mono) new Thread(PollReceived) { IsBackground = true }.Start(serialport);

                // Any exception leaves this false after logging; no CommunicateError is raised for
                // a failed open.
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
                startreceive = false;
                serialtimer.Enabled = false;

                if (serialport != null)
                {
                    // Detaching before closing means this port object no longer calls into this
                    // instance.
                    serialport.DataReceived -= serialport_DataReceived;
                    if (serialport.IsOpen)
                    {
                        serialport.Close();
                    }
                }
                cmdbuff = null;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }


        /// <summary>
        /// The watchdog is armed before Write so a reply that arrives while the write is still
        /// running is already covered. Returns true once Write returns.
        /// </summary>
        public bool SendCmd(string cmd)
        {
            bool sendflag = false;
            try
            {
                sendcmdflag = true;
                // SetTimer may have left another interval, so every command starts with a 3 s
                // wait.
                serialtimer.Interval = 3000;
                serialtimer.Enabled = true;

                serialport.Write(cmd);

                sendcmdflag = false;
                sendflag = true;
            }
            catch (Exception ex)
            {
                // On a failed write the watchdog is stopped so no read timeout follows the write
                // error, and the method returns false.
                sendcmdflag = false;
                serialtimer.Enabled = false;
                CommUtility.WriteErrorLog(ex);
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.WritePortError));
                }
            }
            return sendflag;
        }


        /// <summary>
        /// Drops bytes still in the driver's input buffer but leaves cmdbuff and startreceive as
        /// they are; without a port the null access is caught and logged.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                if (serialport.IsOpen)
                {
                    serialport.DiscardInBuffer();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }


        /// <summary>
        /// interval is in seconds, e.g. 1.5 gives 1500 ms; with state false the old interval is
        /// kept and only Enabled changes.
        /// </summary>
        public void SetTimer(bool state, double interval = 3)
        {
            if (state)
            {
                serialtimer.Interval = interval * 1000;
            }
            serialtimer.Enabled = state;
        }


        public static List<string> GetAllPorts()
        {
            return SerialPort.GetPortNames().ToList();
        }
        #endregion


        #region private method

        /// <summary>
        /// Handles only the byte count available on entry; later bytes come in another call.
        /// Example: 'x', 0x02, 'A', 'B', 0x03 first appends 'x' and re-arms the timer. Next, 0x02
        /// clears the buffer and starts a frame, and 'A' and 'B' re-arm the timer. Finally, 0x03
        /// raises CmdReceived with the five-char string 0x02 A B 0x03 and leaves the timer off.
        /// </summary>
        private void serialport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int recBytesLength = serialport.BytesToRead;
                while (recBytesLength > 0)
                {
                    recBytesLength -= 1;
                    serialtimer.Enabled = false;

                    byte recbyte = (byte)serialport.ReadByte();
                    if (recbyte == 0x02)
                    {
                        cmdbuff.Clear();
                        startreceive = true;
                    }
                    // Appended before the checks, so the raised frame includes both markers; bytes
                    // outside a frame also pile up until the next 0x02 clears them.
                    cmdbuff.Append((char)recbyte);

                    // Bytes outside a frame still re-arm the watchdog, so a stream that never
                    // sends 0x02 ends in a read timeout.
                    if (!startreceive)
                    {
                        serialtimer.Enabled = true;
                        continue;
                    }

                    // At a frame end the timer stays off, because the reply is complete.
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
                        serialtimer.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A ReadByte timeout or a closed port stops this batch, stops the watchdog and
                // reports ReadPortError.
                serialtimer.Enabled = false;
                CommUtility.WriteErrorLog(ex);
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.ReadPortError));
                }
            }
        }


        /// <summary>
        /// Where DataReceived is never raised (mono), hands the bytes to its handler every 10 ms
        /// while this port stays open and in use.
        /// </summary>
        private void PollReceived(object port)
        {
            try
            {
                // The thread from an earlier Open exits at its next check once Open has replaced
                // serialport.
                while (port == serialport && serialport.IsOpen)
                {
                    if (serialport.BytesToRead > 0) serialport_DataReceived(port, null);
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }


        /// <summary>
        /// Disabling first makes each elapse fire once; it runs on a thread-pool thread, apart from
        /// the receive path.
        /// </summary>
        void serialtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            serialtimer.Enabled = false;
            // An elapse while SendCmd is inside Write is dropped without re-arming the timer.
            if (!sendcmdflag)
            {
                CommUtility.WriteSystemLog("Read Port Timeout : " + serialtimer.Interval.ToString() + "ms; Cmd Buff : " + ((cmdbuff != null && cmdbuff.Length > 0) ? cmdbuff.ToString() : ""));
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.ReadPortError));
                }
            }
        }
        #endregion
    }
}
