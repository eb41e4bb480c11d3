/*
 * Drives a configurable serial scale through IScale, with CustomScaleConfig describing the wire
 * format. That format covers the hex-encoded line terminator, the command prefix and suffix,
 * whether commands go out by WriteLine or Write, and what replies look like. The constructor turns
 * these settings into finished command strings, a weight-matching Regex and a list of accepted
 * tare reply markers. The public methods send commands and read replies only while portisopen is
 * true. GetWeight and ThrowTare may read a state line before the value line, and both take the
 * number out with the same Regex. Progress is reported through OperationStatus, and exceptions are
 * logged and returned as false or NaN.
 */
using SollaTra.ColorExpert.Driver.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    class T_Scale : IScale
    {
        /// <summary>
        /// Defaults used when ScaleConfig leaves a command empty. The constructor wraps the chosen
        /// text in cmdhead and cmdend.
        /// </summary>
        private string poweroncmd = "ON";

        private string poweroffcmd = "OFF";

        private string getweighcmd = "ST";

        private string throwtarecmd = "T"; //去除皮重

        private string clearzerocmd = "Z";

        private bool isneedretry;
        private bool portisopen = false;
        /// <summary>
        /// Substrings, at least one of which a tare reply must contain. It is null unless
        /// HasTareResult is 1, and a null or empty list accepts any reply.
        /// </summary>
        private List<string> tareheads;

        private ScaleConfig config;
        private CustomScaleConfig customparams;
        private ScaleSerialPort scaleport;
        /// <summary>
        /// A '.' separator, so parsed weights do not depend on the thread culture.
        /// </summary>
        private NumberFormatInfo numformat;

        /// <summary>
        /// Built once from WeighResultEnd and reused by GetWeight and ThrowTare.
        /// </summary>
        private Regex weightregex;

        /// <summary>
        /// Defaults to CR LF. It is replaced by the text of CmdHexNewLine when that parses to at
        /// least one byte.
        /// </summary>
        private string newline = "\r\n";
        /// <summary>
        /// Prefix and suffix added around every command. Each stays empty unless SendCmdHasHead or
        /// SendCmdHasEnd is 1.
        /// </summary>
        private string cmdhead = "";
        private string cmdend = "";

        public int OperationStatus { get; private set; }

        public T_Scale(ScaleConfig config, CustomScaleConfig customparams)
        {
            this.config = config;
            this.customparams = customparams;
            isneedretry = true;
            portisopen = false;

            numformat = new NumberFormatInfo();
            numformat.NumberDecimalSeparator = ".";

            // Matches an optional minus sign and a number with or without a decimal point, but
            // only where WeighResultEnd follows it. The lookahead keeps the suffix out of the
            // value. WeighResultEnd is inserted unescaped, so regex metacharacters in it act as
            // pattern syntax. Example with WeighResultEnd "g": "ST,+12.50g" gives "12.50", and the
            // plus sign is not captured.
            weightregex = new Regex(@"-?((\d+(\.){0,1}(\d+){0,1})|((\d+){0,1}(\.){0,1}\d+))(?=(" + customparams.WeighResultEnd + "))");

            // Each hex setting keeps its default when it is missing or cannot be parsed, because
            // ConvertHexString logs the error and returns defvalue.
            newline = ConvertHexString(customparams.CmdHexNewLine, newline);
            cmdhead = (customparams.SendCmdHasHead == 1 ? ConvertHexString(customparams.SendCmdHexHead, "") : "");
            cmdend = (customparams.SendCmdHasEnd == 1 ? ConvertHexString(customparams.SendCmdHexEnd, "") : "");

            // Example: with HasTareResult 1, a TareResultHead of "OK;TA" becomes the list ["OK",
            // "TA"].
            tareheads = (customparams.HasTareResult == 1 ? SpinOffTareHeads(customparams.TareResultHead) : null);

            // Example: with cmdhead "H", an empty PowerOnCmd and cmdend "E", the command becomes
            // "H" + "ON" + "E".
            poweroncmd = cmdhead + (!string.IsNullOrEmpty(config.PowerOnCmd) ? config.PowerOnCmd : poweroncmd) + cmdend;
            poweroffcmd = cmdhead + (!string.IsNullOrEmpty(config.PowerOffCmd) ? config.PowerOffCmd : poweroffcmd) + cmdend;
            getweighcmd = cmdhead + (!string.IsNullOrEmpty(config.GetWeighCmd) ? config.GetWeighCmd : getweighcmd) + cmdend;
            throwtarecmd = cmdhead + (!string.IsNullOrEmpty(config.ThrowTareCmd) ? config.ThrowTareCmd : throwtarecmd) + cmdend;
            clearzerocmd = cmdhead + (!string.IsNullOrEmpty(config.ClearZeroCmd) ? config.ClearZeroCmd : clearzerocmd) + cmdend;
        }

        #region IScale 成员

        public bool OpenScale(string portname)
        {
            bool result = false;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                // Closes any open port before building a new one. An empty portname uses
                // config.PortName, and the hex-derived newline is passed along.
                if (portisopen)
                {
                    scaleport.Close();
                    portisopen = false;
                }
                scaleport = ScaleSerialPort.CreateScaleSerialPort((string.IsNullOrEmpty(portname) ? config.PortName : portname), config.BaudRate, config.Parity,
                     config.DataBits, config.StopBits, config.ReadTimeout, config.WriteTimeout, newline);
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
            // Starts true, so when EnablePower is not 1 or the port is closed, nothing is sent and
            // the call still reports success.
            bool result = true;
            OperationStatus = (int)OperationStatusEnum.Success;
            try
            {
                if (config.EnablePower == 1 && portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOn Cmd:" + poweroncmd);
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    // SendCmdByLine 1 sends with WriteLine. Otherwise Write sends only the wrapped
                    // command text.
                    if (customparams.SendCmdByLine == 1)
                    {
                        scaleport.WriteLine(poweroncmd);
                    }
                    else
                    {
                        scaleport.Write(poweroncmd);
                    }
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
        /// Same flow as PowerOnScale, with the power-off command.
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
                    if (customparams.SendCmdByLine == 1)
                    {
                        scaleport.WriteLine(poweroffcmd);
                    }
                    else
                    {
                        scaleport.Write(poweroffcmd);
                    }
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
                // Drops stale input so the lines read below belong to this request.
                DiscardInBuffer();
                if (portisopen)
                {
                    CommUtility.WriteSystemLog("Send Weight Cmd:" + getweighcmd);
                    OperationStatus = (int)OperationStatusEnum.SendCmd;
                    if (customparams.SendCmdByLine == 1)
                    {
                        scaleport.WriteLine(getweighcmd);
                    }
                    else
                    {
                        scaleport.Write(getweighcmd);
                    }
                    OperationStatus = (int)OperationStatusEnum.WaitForResult;

                    string receivestr;
                    // With HasWeighState 1, a state line is read first. If it lacks
                    // WeighStateHead, the call returns NaN with status RecieveResult and no weight
                    // line is read.
                    if (customparams.HasWeighState == 1)
                    {
                        Thread.Sleep(100);
                        receivestr = scaleport.ReadLine();
                        CommUtility.WriteSystemLog("Receive State Cmd:" + receivestr);
                        if (!receivestr.Contains(customparams.WeighStateHead)) //电子称未接下一个称重
                        {
                            OperationStatus = (int)OperationStatusEnum.RecieveResult;
                            return result;
                        }
                    }

                    // Pauses 100 ms, then reads the line that carries the weight.
                    Thread.Sleep(100);
                    receivestr = scaleport.ReadLine();
                    CommUtility.WriteSystemLog("Receive Weigh Cmd:" + receivestr);
                    OperationStatus = (int)OperationStatusEnum.RecieveResult;
                    // When WeighResultHasHead is 1, the line must contain WeighResultHead.
                    // Otherwise any line is scanned.
                    if (customparams.WeighResultHasHead != 1 || receivestr.Contains(customparams.WeighResultHead))
                    {
                        // Spaces are removed first, so "+ 12.5 g" becomes "+12.5g" and the number
                        // sits right before the suffix. Match.Value is empty when nothing matches,
                        // which leaves NaN.
                        string posstr = weightregex.Match(receivestr.Replace(" ", "")).Value;
                        if (!string.IsNullOrWhiteSpace(posstr))
                        {
                            result = double.Parse(posstr, numformat);
                            OperationStatus = (int)OperationStatusEnum.Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears any partial reply after an error, so the next request starts clean.
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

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
                    if (customparams.SendCmdByLine == 1)
                    {
                        scaleport.WriteLine(throwtarecmd);
                    }
                    else
                    {
                        scaleport.Write(throwtarecmd);
                    }
                    // When HasTareResult is not 1, no reply is read and the call returns 0 with
                    // NoResult.
                    if (customparams.HasTareResult != 1) //去皮做零
                    {
                        result = 0;
                        OperationStatus = (int)OperationStatusEnum.NoResult;
                        return result;
                    }

                    OperationStatus = (int)OperationStatusEnum.WaitForResult;
                    // A state line is read first only when both HasWeighState and HasTareWeigh are
                    // 1. It is only logged, never checked against WeighStateHead.
                    if (customparams.HasWeighState == 1 && customparams.HasTareWeigh == 1)
                    {
                        Thread.Sleep(100);
                        string receivestr = scaleport.ReadLine();
                        CommUtility.WriteSystemLog("Receive State Cmd:" + receivestr);
                    }

                    Thread.Sleep(100);
                    string result1 = scaleport.ReadLine();
                    CommUtility.WriteSystemLog("Receive Tare Cmd:" + result1);
                    OperationStatus = (int)OperationStatusEnum.RecieveResult;
                    // A reply is accepted when no heads are configured or it contains any one of
                    // them. A reply that matches none leaves NaN with status RecieveResult.
                    if (tareheads == null || tareheads.Count <= 0 || tareheads.Exists(s => result1.Contains(s)))
                    {
                        result = 0; //去皮做零
                        OperationStatus = (int)OperationStatusEnum.Success;
                        // With HasTareWeigh 1, the weight in the reply replaces 0, using the same
                        // regex as GetWeight. If nothing matches, the result stays 0.
                        if (customparams.HasTareWeigh == 1)
                        {
                            string posstr = weightregex.Match(result1.Replace(" ", "")).Value;
                            if (!string.IsNullOrWhiteSpace(posstr))
                            {
                                result = double.Parse(posstr, numformat);
                            }
                        }
                    }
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
        /// Writes the zero command and returns true without reading a reply. It returns false when
        /// the port is closed or the write throws.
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
                    if (customparams.SendCmdByLine == 1)
                    {
                        scaleport.WriteLine(clearzerocmd);
                    }
                    else
                    {
                        scaleport.Write(clearzerocmd);
                    }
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

        /// <summary>
        /// isneedretry is set only in the constructor, so this always returns true.
        /// </summary>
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
        /// Shared by ClearBuffer and the flushes in each command. It does nothing while portisopen
        /// is false and logs errors instead of throwing.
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

        /// <summary>
        /// Turns space-separated hex tokens into text, one byte per token; for example, tokens "1"
        /// and "A" give bytes 1 and 10. Encoding.ASCII maps bytes above 127 to '?'. Null input or a
        /// bad token throws, is logged, and returns defvalue. A string with no tokens also returns
        /// defvalue.
        /// </summary>
        private string ConvertHexString(string hexstring, string defvalue)
        {
            string result = defvalue;
            try
            {
                var byteary = hexstring.Split(" ".ToArray(), StringSplitOptions.RemoveEmptyEntries).Select(s => (byte)int.Parse(s, NumberStyles.HexNumber)).ToArray();
                if (byteary.Length != 0)
                {
                    result = Encoding.ASCII.GetString(byteary);
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Splits on ';' and drops empty pieces, so "A;;B;" gives ["A", "B"]. A null string throws,
        /// is logged and returns null, which ThrowTare treats as accepting any reply.
        /// </summary>
        private List<string> SpinOffTareHeads(string tareheadsstr)
        {
            List<string> result = null;
            try
            {
                result = tareheadsstr.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
    }
}
