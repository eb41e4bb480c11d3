/*
 * Drives a serial-port scale through IScale. The constructor takes each command string from
 * ScaleConfig and falls back to the built-in default when the config value is null or empty.
 * OpenScale creates and opens a ScaleSerialPort from the same config. Every later command checks
 * the portisopen flag, so nothing is sent before OpenScale succeeds or after CloseScale. Each
 * operation resets OperationStatus to Success and then moves it through SendCmd and the later
 * stages, so a caller can see where a call stopped. The public operations log exceptions instead
 * of throwing them and report failure as false or NaN.
 */
using SollaTra.ColorExpert.Driver.Config;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;

namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    class Setra_Scale : IScale
    {
        /// <summary>
        /// Defaults for the five commands. The constructor replaces any of them for which
        /// ScaleConfig holds a non-empty value.
        /// </summary>
        private string poweroncmd = "ON";

        private string poweroffcmd = "OFF";

        private string getweighcmd = "p";

        private string throwtarecmd = "t"; //去除皮重。在显示空闲模式下发送 tare +Enter （tare and Enter;t ＋ 回车符）

        /// <summary>
        /// The default text is the same as the tare command's, so unless ScaleConfig overrides one
        /// of them, ClearZero and ThrowTare send identical commands.
        /// </summary>
        private string clearzerocmd = "t";

        private ScaleConfig config;
        private ScaleSerialPort scaleport;

        /// <summary>
        /// A fixed '.' decimal separator, so replies parse the same whatever the thread culture is.
        /// </summary>
        private NumberFormatInfo numformat;

        /// <summary>
        /// Set only in the constructor, so IsNeedRetry always returns true.
        /// </summary>
        private bool isneedretry;
        /// <summary>
        /// Guards every port access. It is true only after Open succeeds and until CloseScale runs.
        /// </summary>
        private bool portisopen = false;

        /// <summary>
        /// Handed to CreateScaleSerialPort as its line-terminator argument.
        /// </summary>
        private string newline = "\r\n";

        /// <summary>
        /// Holds the OperationStatusEnum stage of the last call. When a step throws, it keeps the
        /// last stage reached, for example SendCmd when the write fails.
        /// </summary>
        public int OperationStatus { get; private set; }

        public Setra_Scale(ScaleConfig config)
        {
            this.config = config; ;
            numformat = new NumberFormatInfo();
            numformat.NumberDecimalSeparator = ".";
            isneedretry = true;
            portisopen = false;

            // Example: a null or empty PowerOnCmd keeps "ON", while a configured value replaces
            // it.
            poweroncmd = (!string.IsNullOrEmpty(config.PowerOnCmd) ? config.PowerOnCmd : poweroncmd);
            poweroffcmd = (!string.IsNullOrEmpty(config.PowerOffCmd) ? config.PowerOffCmd : poweroffcmd);
            getweighcmd = (!string.IsNullOrEmpty(config.GetWeighCmd) ? config.GetWeighCmd : getweighcmd);
            throwtarecmd = (!string.IsNullOrEmpty(config.ThrowTareCmd) ? config.ThrowTareCmd : throwtarecmd);
            clearzerocmd = (!string.IsNullOrEmpty(config.ClearZeroCmd) ? config.ClearZeroCmd : clearzerocmd);
        }

        #region IScale 成员

        public bool OpenScale(string portname)
        {
            bool result = false;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                // Reopening closes the previous port first. An empty portname falls back to
                // config.PortName.
                if (portisopen)
                {
                    scaleport.Close();
                    portisopen = false;
                }
                scaleport = ScaleSerialPort.CreateScaleSerialPort((string.IsNullOrEmpty(portname) ? config.PortName : portname), config.BaudRate, config.Parity,
                     config.DataBits, config.StopBits, config.ReadTimeout, config.WriteTimeout, newline);
                // If Open throws, portisopen stays false, the error is logged and the method
                // returns false.
                scaleport.Open();
                portisopen = true;
                result = true;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        public bool CloseScale()
        {
            bool result = false;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                // Marks the port closed even if it was never open, so repeated CloseScale calls
                // each return true.
                if (portisopen)
                {
                    scaleport.Close();
                }
                portisopen = false;
                result = true;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;

        }

        public bool PowerOnScale()
        {
            // Starts true, so a skipped send (EnablePower not 1, or port closed) still reports
            // success. Only an exception makes it false.
            bool result = true;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                if (config.EnablePower == 1 && portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOn Cmd:" + poweroncmd);
                    // Status goes from SendCmd to NoResult because no reply is read back.
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    scaleport.WriteLine(poweroncmd);
                    result = true;
                    OperationStatus = (int)OperationStatusEnum.NoResult;
                }
            }
            catch (Exception ex)
            {
                result = false;
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Same flow as PowerOnScale, with the power-off command and the same EnablePower gate.
        /// </summary>
        public bool PowerOffScale()
        {
            bool result = true;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                if (config.EnablePower == 1 && portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOff Cmd:" + poweroffcmd);
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    scaleport.WriteLine(poweroffcmd);
                    result = true;
                    OperationStatus = (int)OperationStatusEnum.NoResult;
                }
            }
            catch (Exception ex)
            {
                result = false;
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        public double GetWeight()
        {
            double result = double.NaN;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                // Drops stale input first, so the line read below belongs to this request.
                DiscardInBuffer();
                if (portisopen)
                {
                    CommUtility.WriteSystemLog("Send Weight Cmd:" + getweighcmd);
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    scaleport.WriteLine(getweighcmd);
                    // Pauses 100 ms after sending the request, before blocking on ReadLine.
                    Thread.Sleep(100);
                    OperationStatus = (int)OperationStatusEnum.WaitForResult;
                    string receivestr = scaleport.ReadLine();
                    CommUtility.WriteSystemLog("Receive Weigh Cmd:" + receivestr);
                    OperationStatus = (int)OperationStatusEnum.RecieveResult;
                    // A reply shorter than 7 characters leaves NaN, with status RecieveResult.
                    if (receivestr.Length >= 7)
                    {
                        receivestr = receivestr.Trim();
                        // The value is the text before the first space. Example: "  12.50 g" trims
                        // to "12.50 g" and parses to 12.5. With no space, IndexOf gives -1,
                        // Substring throws, and the catch returns NaN.
                        result = double.Parse(receivestr.Substring(0, receivestr.IndexOf(" ")), numformat);
                        OperationStatus = (int)OperationStatusEnum.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears any partial reply, so the next call starts from an empty input buffer.
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Sends the tare command without reading a reply. It returns 0 once the command is
        /// written, and NaN when the port is closed or the write throws.
        /// </summary>
        public double ThrowTare()
        {
            double result = double.NaN;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                DiscardInBuffer();
                if (portisopen)
                {
                    CommUtility.WriteSystemLog("Send Tare Cmd:" + throwtarecmd);
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    scaleport.WriteLine(throwtarecmd);
                    result = 0;
                    OperationStatus = (int)OperationStatusEnum.NoResult;
                }
            }
            catch (Exception ex)
            {
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return result;

        }

        /// <summary>
        /// Returns true once the zero command is written, and false when the port is closed or
        /// sending throws.
        /// </summary>
        public bool ClearZero()
        {
            bool result = false;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                DiscardInBuffer();
                if (portisopen)
                {
                    CommUtility.WriteSystemLog("Send ClearZero Cmd:" + clearzerocmd);
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    scaleport.WriteLine(clearzerocmd);
                    result = true;
                    OperationStatus = (int)OperationStatusEnum.NoResult;
                }
            }
            catch (Exception ex)
            {
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        public bool IsNeedRetry()
        {
            return isneedretry;
        }

        public void ClearBuffer()
        {
            DiscardInBuffer();
        }

        public void StopScale()
        {


        }

        #endregion

        /// <summary>
        /// Shared by ClearBuffer and the flush before each command. It does nothing while
        /// portisopen is false and logs errors instead of throwing.
        /// </summary>
        private void DiscardInBuffer()
        {
            try
            {
                if (portisopen)
                {
                    scaleport.DiscardInBuffer();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
    }
}
