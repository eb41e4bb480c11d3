/*
 * Connects the driver to an in-process VirtualDispenser of a given dispenser type, in place of a
 * hardware link, behind the same IPortManage events. Replies arrive as whole commands through the
 * dispenser's DataReceived event, so no byte framing is done here. Each non-empty command read is
 * passed on through CmdReceived. SendCmd arms a 3 s watchdog that raises ReadPortError if no reply
 * stops it. Unlike the serial and socket managers, a timeout here writes no log entry.
 */
using System;
using SollaTra.ColorExpert.Driver.DispenserManage;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.VirtualDispenserManage;
using SollaTra.ColorExpert.LanguageKeys;
using System.Timers;

namespace SollaTra.ColorExpert.Driver.CommunicateManage
{
    internal class VirtualPortManage : IPortManage
    {
        /// <summary>
        /// Created once for the lifetime of this manager and reused across Open and Close.
        /// </summary>
        private VirtualDispenser virtualport;
        private System.Timers.Timer virtualtimer;
        private bool sendcmdflag;

        public event EventHandler<CmdReceivedEventArgs> CmdReceived;
        public event EventHandler<CommunicateErrorEventArgs> CommunicateError;


        #region constructor
        public VirtualPortManage(DispenserType dispensertype)
        {
            virtualport = new VirtualDispenser(dispensertype);
            // Subscribed once here, not in Open, so reopening does not add a second handler.
            virtualport.DataReceived += virtualport_DataReceived;

            virtualtimer = new System.Timers.Timer();
            virtualtimer.Interval = 3000;
            virtualtimer.Enabled = false;
            virtualtimer.Elapsed += virtualtimer_Elapsed;
        }
        #endregion


        #region public

        public bool Open()
        {
            bool openflag = false;
            try
            {
                virtualtimer.Enabled = false;
                // An already open dispenser is closed before being opened again.
                if (virtualport.IsOpen)
                {
                    virtualport.Close();
                }
                virtualport.Open();
                openflag = true;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return openflag;
        }


        /// <summary>
        /// Has no try/catch, so an exception from the dispenser's Close reaches the caller.
        /// </summary>
        public void Close()
        {
            virtualtimer.Enabled = false;
            if (virtualport.IsOpen)
            {
                virtualport.Close();
            }
        }


        /// <summary>
        /// Arms the watchdog for 3 s before writing and returns true once Write returns; a failed
        /// write stops the watchdog and raises WritePortError.
        /// </summary>
        public bool SendCmd(string cmd)
        {
            bool sendflag = false;
            try
            {
                sendcmdflag = true;
                virtualtimer.Interval = 3000;
                virtualtimer.Enabled = true;

                virtualport.Write(cmd);

                sendcmdflag = false;
                sendflag = true;
            }
            catch (Exception ex)
            {
                sendcmdflag = false;
                virtualtimer.Enabled = false;
                CommUtility.WriteErrorLog(ex);
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.WritePortError));
                }
            }
            return sendflag;
        }


        /// <summary>
        /// Also has no try/catch; it only discards when the dispenser reports itself open.
        /// </summary>
        public void ClearCache()
        {
            if (virtualport.IsOpen)
            {
                virtualport.DiscardInBuffer();
            }
        }


        /// <summary>
        /// interval is in seconds, e.g. 0.5 gives 500 ms; false keeps the old interval.
        /// </summary>
        public void SetTimer(bool state, double interval = 3)
        {
            if (state)
            {
                virtualtimer.Interval = interval * 1000;
            }
            virtualtimer.Enabled = state;
        }
        #endregion


        #region private method
        /// <summary>
        /// The watchdog is stopped once per event and not re-armed here, so it stays off until the
        /// next SendCmd or SetTimer(true). The command count is read on entry, and null or empty
        /// commands are skipped.
        /// </summary>
        void virtualport_DataReceived(object sender, EventArgs e)
        {
            try
            {
                virtualtimer.Enabled = false;
                int cmdcount = virtualport.CmdCountToRead;
                while (cmdcount > 0)
                {
                    cmdcount -= 1;
                    string cmd = virtualport.ReadCmd();
                    if (!string.IsNullOrEmpty(cmd))
                    {
                        if (CmdReceived != null)
                        {
                            CmdReceived(this, new CmdReceivedEventArgs(cmd));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading commands stops the watchdog and reports ReadPortError.
                virtualtimer.Enabled = false;
                CommUtility.WriteErrorLog(ex);
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.ReadPortError));
                }
            }
        }



        void virtualtimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            virtualtimer.Enabled = false;
            // An elapse while SendCmd is inside Write is dropped, and the timer stays off.
            if (!sendcmdflag)
            {
                if (CommunicateError != null)
                {
                    CommunicateError(this, new CommunicateErrorEventArgs(DriverExceptionKeys.ReadPortError));
                }
            }
        }
        #endregion
    }
}
