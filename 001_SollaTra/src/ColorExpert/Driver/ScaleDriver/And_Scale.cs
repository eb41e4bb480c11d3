/*
 * Drives a serial-connected balance with text commands. OpenScale gets a port from
 * ScaleSerialPort.CreateScaleSerialPort and opens it. After that, the power, weigh, tare and zero
 * methods each clear stale input where needed, write one command line and parse any reply. Command
 * strings start from the defaults below, and any non-empty value in ScaleConfig replaces them.
 * OperationStatus is set to a step's code just before that step runs, so an exception leaves the
 * code of the failing step. isneedretry tells ScaleManage whether a NaN result is worth repeating,
 * and scalestate lets StopScale end the wait for a second tare or zero reply early.
 */
using System;
using System.Globalization;
using System.IO.Ports;

using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.Driver.Config;
using System.Threading;
namespace SollaTra.ColorExpert.Driver.ScaleDriver
{
    /// <summary>
    /// Implements IScale for one balance model. After construction, no public method lets an
    /// exception escape: failures are logged through CommUtility and reported through the return
    /// value and OperationStatus.
    /// </summary>
    internal class And_Scale : IScale
    {
        #region FIELDS 声明字段
        /// <summary>
        /// 称量配置参数
        /// </summary>
        private ScaleConfig config;
        /// <summary>
        /// 应答控制码
        /// </summary>
        private String akcmd = "\u0006";
        /// <summary>
        /// 开机命令 ，厂家提供的"O"打不开称量，发现实际开机命令为"ON"，已经测试。
        /// for mt 应用命令PA
        /// for Sartorius 应用命令PAM
        /// for And 应用命令ON
        /// </summary>
        private String poweroncmd = "ON";
        /// <summary>
        /// 关机命令
        /// for mt 应用命令OFF
        /// for Sartorius 应用命令OFF
        /// for And 应用命令OFF
        /// </summary>
        private String poweroffcmd = "OFF";
        /// <summary>
        /// 读取命令 ，厂家提供的"S"尚未确认？
        /// for mt 应用命令SI
        /// for Sartorius 应用命令S
        /// for And 应用命令S
        /// </summary>
        private String getweighcmd = "S";
        /// <summary>
        /// 去皮命令 ，厂家提供的"T"尚未确认？
        /// for mt 应用命令T
        /// for Sartorius 应用命令T
        /// for And 应用命令R
        /// </summary>
        private String throwtarecmd = "R";
        /// <summary>
        /// 去皮命令 ，厂家提供的"T"尚未确认？
        /// for mt 应用命令T
        /// for Sartorius 应用命令T
        /// for And 应用命令R
        /// </summary>
        private String clearzerocmd = "R";
        /// <summary>
        /// 换行符
        /// </summary>
        private String newline = "\r\n";
        /// <summary>
        /// Parses weights with '.' as the decimal separator whatever the thread culture is. For
        /// example, "12.34" reads as 12.34 even where the current culture uses a comma.
        /// </summary>
        private NumberFormatInfo numformat;
        /// <summary>
        /// Read by ScaleManage after a NaN result to decide whether to try again. GetWeight sets it
        /// true. ThrowTare sets it false and back to true only when an exception is caught.
        /// ClearZero sets it true in no-feedback mode and false when a reply arrives.
        /// </summary>
        private Boolean isneedretry;
        //指明称量开关量
        private Boolean scalestate;
        //指明串口写入状态
        private Boolean portisopen;
        //天称串口
        private ScaleSerialPort scaleport;
        #endregion
        #region PROPERTIES 声明属性

        /// <summary>
        /// 称量状态状态代码
        /// <remarks>
        /// 5:Success,no feedback;
        /// 0:Success;1:Send Error;2:Receive Error;
        /// 3:Receive EOF;4:PowerOn/PowerOff Error;10:Tare Error;
        /// 11:Zero Reset Error;12:Weight Error;13:Open Error
        /// </remarks>
        /// </summary>
        public Int32 OperationStatus { get; private set; }
        #endregion
        #region CONSTRUCTORS 构造方法
        /// <summary>
        /// Keeps the config for port creation and timeouts. Each default command is replaced by the
        /// config value when that value is non-empty; for example, a null ThrowTareCmd leaves
        /// throwtarecmd as "R".
        /// </summary>
        public And_Scale(ScaleConfig config)
        {
            this.config = config;

            this.numformat = new NumberFormatInfo();
            this.numformat.NumberDecimalSeparator = ".";
            // The port counts as closed until OpenScale succeeds. scalestate starts true so a
            // reply wait can run until StopScale clears it.
            this.isneedretry = true;
            this.scalestate = true;
            this.portisopen = false;

            this.poweroncmd = !String.IsNullOrEmpty(config.PowerOnCmd) ? config.PowerOnCmd : this.poweroncmd;
            this.poweroffcmd = !String.IsNullOrEmpty(config.PowerOffCmd) ? config.PowerOffCmd : this.poweroffcmd;
            this.getweighcmd = !String.IsNullOrEmpty(config.GetWeighCmd) ? config.GetWeighCmd : this.getweighcmd;
            this.throwtarecmd = !String.IsNullOrEmpty(config.ThrowTareCmd) ? config.ThrowTareCmd : this.throwtarecmd;
            this.clearzerocmd = !String.IsNullOrEmpty(config.ClearZeroCmd) ? config.ClearZeroCmd : this.clearzerocmd;
        }
        #endregion
        #region METHODS 公共方法
        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public Boolean OpenScale(String portname)
        {
            Boolean result = false;

            this.OperationStatus = 0;

            try
            {
                // An open port is closed first, so the old handle (or its shared use count) is
                // released before a new port is requested.
                if (this.portisopen)
                {
                    scaleport.Close();
                    this.portisopen = false;
                }
                // A null or empty portname falls back to config.PortName. When port sharing is on,
                // the factory may return an instance another driver already holds.
                this.scaleport = ScaleSerialPort.CreateScaleSerialPort(String.IsNullOrEmpty(portname) ? config.PortName : portname,
                                                            config.BaudRate,
                                                            config.Parity,
                                                            config.DataBits,
                                                            config.StopBits,
                                                            config.ReadTimeout,
                                                            config.WriteTimeout,
                                                            newline
                                                            );
                this.scaleport.Open();
                this.portisopen = true;
                result = true;
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown parity or stop-bit name, is only logged. The
                // result stays false, and portisopen stays false if Open threw.
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }
        /// <summary>
        /// 关闭串口
        /// </summary>
        /// <returns></returns>
        public Boolean CloseScale()
        {
            Boolean result = false;

            this.OperationStatus = 0;

            try
            {
                // Closing a driver that was never opened still returns true. portisopen is cleared
                // only after Close returns, so a throwing Close leaves it set and returns false.
                if (this.portisopen)
                {
                    this.scaleport.Close();
                }
                this.portisopen = false;
                result = true;
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// 开电源
        /// </summary>
        /// <returns></returns>
        public Boolean PowerOnScale()
        {
            // Starts true, so the call reports success without sending anything when power control
            // is off (EnablePower other than 1) or the port is not open.
            Boolean result = true;

            this.OperationStatus = 0;

            try
            {
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOn Cmd:" + poweroncmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    // No reply is read; status 5 marks a write that completed without feedback. A
                    // write timeout throws, leaving status 1 and a false result.
                    this.scaleport.WriteLine(this.poweroncmd);
                    result = true;
                    this.OperationStatus = 5;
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
        /// 关闭电源
        /// </summary>
        /// <returns></returns>
        public Boolean PowerOffScale()
        {
            // Same pattern as PowerOnScale with poweroffcmd. It returns true without sending when
            // power control is off or the port is closed, and false only if the write throws.
            Boolean result = true;

            this.OperationStatus = 0;

            try
            {
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOff Cmd:" + poweroffcmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    this.scaleport.WriteLine(this.poweroffcmd);
                    result = true;
                    this.OperationStatus = 5;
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
        /// 输出重量
        /// </summary>
        /// <returns></returns>
        public Double GetWeight()
        {
            // NaN is the failure value ScaleManage retries on. Only a successfully parsed reply
            // replaces it.
            Double weight = Double.NaN;

            this.isneedretry = true;
            this.OperationStatus = 0;

            try
            {

                // Stale bytes are dropped before sending, so the ReadLine below returns the reply
                // to this command rather than an older line.
                this.DiscardInBuffer();
                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send Weight Cmd:" + getweighcmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    this.scaleport.WriteLine(this.getweighcmd);
                    // Gives the balance 100 ms to answer. ReadLine then blocks until a full line
                    // arrives or ReadTimeout expires; a timeout throws with status left at 2.
                    Thread.Sleep(100);
                    //2:Recieve Data
                    this.OperationStatus = 2;
                    //3:Receive EOF
                    string data = scaleport.ReadLine();
                    CommUtility.WriteSystemLog("Receive Weigh Cmd:" + data);
                    this.OperationStatus = 3;
                    // Only lines starting with "ST" are parsed: nine characters from index 3 are
                    // trimmed and read. For example, "ST,+00012.34 g" yields "+00012.34", which is
                    // 12.34. Any other prefix leaves NaN with status 3. A line shorter than 12
                    // characters makes Substring throw, and the catch returns NaN.
                    if (data.Length >= 2 && data.StartsWith("ST"))
                    {
                        weight = Double.Parse(data.Substring(3, 9).Trim(), numformat);
                        this.OperationStatus = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Input is cleared again so a late or partial reply is not read by the next
                // command. NaN is returned, and OperationStatus keeps the code of the failing
                // step.
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return weight;
        }
        /// <summary>
        /// 去皮
        /// </summary>
        /// <returns></returns>
        public Double ThrowTare()
        {
            // Starts at NaN with retry off, so ScaleManage repeats a tare only after an exception.
            // scalestate is re-armed so an earlier StopScale does not shorten this call's wait.
            Double weight = Double.NaN;
            this.scalestate = true;
            this.isneedretry = false;
            this.OperationStatus = 0;

            try
            {
                DiscardInBuffer();
                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send Tare Cmd:" + throwtarecmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    this.scaleport.WriteLine(this.throwtarecmd);
                    Thread.Sleep(100);
                    // An empty buffer 100 ms after sending is taken to mean the balance does not
                    // answer tare commands. The tare is then reported done with value 0 and status
                    // 5.
                    if (scaleport.BytesToRead <= 0)
                    {
                        weight = 0;
                        this.OperationStatus = 5;
                        CommUtility.WriteSystemLog("Receive Tare Cmd-0:No feedback mode.");
                    }
                    else
                    {
                        //2:Recieve Data
                        this.OperationStatus = 2;
                        //3:Receive EOF
                        string data = scaleport.ReadLine();
                        CommUtility.WriteSystemLog("Receive Tare Cmd-1:" + data);
                        // Only an exact acknowledgement counts; any other first line leaves NaN
                        // with status 3.
                        if (data == akcmd)
                        {
                            weight = 0;
                            this.OperationStatus = 0;
                            // The deadline is ReadTimeout milliseconds from now. For example, 1000
                            // allows at most about twenty 50 ms polls.
                            DateTime deadline = DateTime.Now.AddMilliseconds(config.ReadTimeout);
                            // Waits up to ReadTimeout for an optional second line. StopScale,
                            // which clears scalestate, ends the wait early.
                            while (scalestate && this.scaleport.BytesToRead <= 0 && DateTime.Now < deadline)
                            {
                                Thread.Sleep(50);
                            }
                            // A second line other than akcmd only sets status 3. weight stays 0
                            // from the first acknowledgement, so the call still returns 0.
                            if (this.scaleport.BytesToRead > 0)
                            {
                                data = scaleport.ReadLine();
                                CommUtility.WriteSystemLog("Receive Tare Cmd-2:" + data);
                                this.OperationStatus = 3;
                                //4:set weight
                                if (data == akcmd)
                                {
                                    weight = 0;
                                    this.OperationStatus = 0;
                                }
                            }
                        }
                        else
                        {
                            this.OperationStatus = 3;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only an exception turns retry back on, so ScaleManage repeats the tare. The
                // return value is NaN unless the failure came after an acknowledgement had already
                // set it to 0.
                this.isneedretry = true;
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return weight;
        }

        /// <summary>
        /// 清除皮重
        /// </summary>
        /// <returns></returns>
        public Boolean ClearZero()
        {
            Boolean result = false;
            // The result starts false and the status starts at 5. scalestate is re-armed so that
            // only a StopScale during this call ends the reply wait early.
            this.scalestate = true;
            this.OperationStatus = 5;

            try
            {
                DiscardInBuffer();
                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send ClearZero Cmd:" + clearzerocmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    this.scaleport.WriteLine(this.clearzerocmd);
                    Thread.Sleep(100);
                    // No reply within 100 ms is treated as success in no-feedback mode, and retry
                    // is left enabled.
                    if (scaleport.BytesToRead <= 0)
                    {
                        result = true;
                        this.isneedretry = true;
                        this.OperationStatus = 5;
                        CommUtility.WriteSystemLog("Receive Zero Cmd-0:No feedback mode.");
                    }
                    else
                    {
                        //2:Recieve Data
                        this.isneedretry = false;
                        this.OperationStatus = 2;
                        //3:Receive EOF
                        string data = scaleport.ReadLine();
                        CommUtility.WriteSystemLog("Receive Zero Cmd-1:" + data);
                        // Reply handling matches ThrowTare. An exact akcmd makes the result true;
                        // an optional second line within ReadTimeout may set status 3 but does not
                        // change the true result.
                        if (data == akcmd)
                        {
                            result = true;
                            this.OperationStatus = 0;
                            DateTime deadline = DateTime.Now.AddMilliseconds(config.ReadTimeout);
                            while (scalestate && this.scaleport.BytesToRead <= 0 && DateTime.Now < deadline)
                            {
                                Thread.Sleep(50);
                            }
                            if (this.scaleport.BytesToRead > 0)
                            {
                                data = scaleport.ReadLine();
                                CommUtility.WriteSystemLog("Receive Zero Cmd-2:" + data);
                                this.OperationStatus = 3;
                                //4:set weight
                                if (data == akcmd)
                                {
                                    result = true;
                                    this.OperationStatus = 0;
                                }
                            }
                        }
                        else
                        {
                            // A first line other than akcmd leaves the result false with status 3.
                            this.OperationStatus = 3;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the result stays false, and isneedretry keeps whatever value it had
                // when the exception occurred.
                DiscardInBuffer();
                CommUtility.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// 是否须重试
        /// </summary>
        /// <returns></returns>
        public Boolean IsNeedRetry()
        {
            return this.isneedretry;
        }
        /// <summary>
        /// 清空端口缓冲区
        /// </summary>
        public void ClearBuffer()
        {
            DiscardInBuffer();
        }
        /// <summary>
        /// 停止称量
        /// </summary>
        public void StopScale()
        {
            // Only clears the flag polled by the ThrowTare and ClearZero reply waits. It does not
            // abort a ReadLine already blocking, and the next ThrowTare or ClearZero sets the flag
            // true again.
            this.scalestate = false;
        }
        #endregion
        #region METHODS 私有方法
        /// <summary>
        /// 清空缓冲区
        /// </summary>
        private void DiscardInBuffer()
        {
            // Skipped while the port is closed. Any exception is logged and swallowed, so callers,
            // including catch blocks, can use it without a guard.
            try
            {
                if (this.portisopen)
                {
                    this.scaleport.DiscardInBuffer();
                }
            }
            catch (Exception ex)
            {
                CommUtility.WriteErrorLog(ex);
            }
        }
        #endregion
    }
}
