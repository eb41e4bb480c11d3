/*
 * Drives a serial-connected balance with text commands. Tare and zero are sent without reading any
 * reply, and the weight is taken from the last comma-separated field of the reply line. OpenScale
 * gets the port from ScaleSerialPort.CreateScaleSerialPort; each later command needs portisopen
 * and otherwise sends nothing. OperationStatus is advanced to a step's code before that step, so
 * an exception leaves the code of the failing step. isneedretry is set true in the constructor and
 * never changed, so ScaleManage retries every NaN result up to its configured count.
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
    /// Implements IScale. Public methods log and swallow their own exceptions and report failure
    /// through return values and OperationStatus.
    /// </summary>
    internal class Denver_Scale : IScale
    {
        #region FIELDS 声明字段
        /// <summary>
        /// 称量配置参数
        /// </summary>
        private ScaleConfig config;
        /// <summary>
        /// 开机命令 ，厂家提供的"O"打不开称量，发现实际开机命令为"ON"，已经测试。
        /// for mt 应用命令PA
        /// for Sartorius 应用命令PAM
        /// for And 应用命令ON
        /// for Denver 应用命令ON
        /// </summary>
        private String poweroncmd = "ON";
        /// <summary>
        /// 关机命令
        /// for mt 应用命令OFF
        /// for Sartorius 应用命令OFF
        /// for And 应用命令OFF
        /// for Denver 应用命令OFF
        /// </summary>
        private String poweroffcmd = "OFF";
        /// <summary>
        /// 读取命令 ，厂家提供的"S"尚未确认？
        /// for mt 应用命令P
        /// for Sartorius 应用命令P
        /// for And 应用命令S
        /// for Denver 应用命令S
        /// </summary>
        private String getweighcmd = "S";
        /// <summary>
        /// 去皮命令 ，厂家提供的"T"尚未确认？
        /// for mt 应用命令U
        /// for Sartorius 应用命令U
        /// for And 应用命令R
        /// for Denver 应用命令T
        /// </summary>
        private String throwtarecmd = "T";
        /// <summary>
        /// 去皮命令 ，厂家提供的"T"尚未确认？
        /// for mt 应用命令TI
        /// for Sartorius 应用命令T
        /// for And 应用命令R
        /// for Denver 应用命令Z
        /// </summary>
        private String clearzerocmd = "Z";
        /// <summary>
        /// 换行符
        /// for mt 命令方式有两种，第一种，进入页面命令SMODE2 + true*****;第二种 每条命令带移行符
        /// </summary>
        private String newline = "\r\n";
        /// <summary>
        /// Fixes '.' as the decimal separator, so "0.50" parses as 0.5 under any thread culture.
        /// </summary>
        private NumberFormatInfo numformat;
        /// <summary>
        /// Only ever true here, so IsNeedRetry always tells ScaleManage to retry a NaN result.
        /// </summary>
        private Boolean isneedretry;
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
        /// Each non-empty command in the config replaces the default; for example, an empty
        /// ClearZeroCmd keeps "Z".
        /// </summary>
        public Denver_Scale(ScaleConfig config)
        {
            this.config = config;

            this.numformat = new NumberFormatInfo();
            this.numformat.NumberDecimalSeparator = ".";
            this.isneedretry = true;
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
                // An open port is closed first, so its handle (or its shared count) is released
                // before a new port is requested. An empty portname falls back to config.PortName.
                if (this.portisopen)
                {
                    scaleport.Close();
                    this.portisopen = false;
                }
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
                // Failures, including an unknown parity or stop-bit name in the config, are logged
                // and reported as false.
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
                // Closing when not open still returns true. A throwing Close leaves portisopen set
                // and returns false.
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
            // True by default, so with power control off or the port closed the call succeeds
            // without sending anything.
            Boolean result = true;
            this.OperationStatus = 0;

            try
            {
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOn Cmd:" + poweroncmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    // Only the write is checked and no reply is read, hence status 5. A write
                    // timeout throws and returns false with status 1.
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
            // Same pattern as PowerOnScale, using poweroffcmd.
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
            // NaN marks failure for ScaleManage's retry loop.
            Double weight = Double.NaN;
            this.OperationStatus = 0;

            try
            {

                // Dropping stale input first makes ReadLine return the reply to this request.
                this.DiscardInBuffer();
                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send Weight Cmd:" + getweighcmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    this.scaleport.WriteLine(this.getweighcmd);
                    // Waits 100 ms before ReadLine, which then blocks up to ReadTimeout; a timeout
                    // throws with status 2.
                    Thread.Sleep(100);
                    //2:Recieve Data
                    this.OperationStatus = 2;
                    //3:Receive EOF
                    string data = scaleport.ReadLine();
                    CommUtility.WriteSystemLog("Receive Weigh Cmd:" + data);
                    this.OperationStatus = 3;
                    //ST,GS,xxxxx.xg
                    //ST,GS,    0.50 g
                    if (data.Length >= 7)
                    {
                        // Keeps the text after the last comma and trims it. For example, "ST,GS,
                        // 0.50 g" becomes "0.50 g". A line under 7 characters skips parsing and
                        // leaves NaN with status 3.
                        data = data.Substring(data.LastIndexOf(",") + 1).Trim();
                        // Parses up to the first space, so "0.50 g" gives "0.50", which is 0.5. A
                        // value with no space after it makes IndexOf return -1, Substring throws,
                        // and the catch returns NaN.
                        weight = Double.Parse(data.Substring(0, data.IndexOf(" ")), numformat);
                        this.OperationStatus = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears leftover input after a failure. NaN is returned, and OperationStatus
                // keeps the code of the failing step.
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
            // Returns NaN only when the port is closed or the write throws; otherwise it returns 0
            // with status 5. Because isneedretry stays true, ScaleManage.TareScale retries the NaN
            // case up to ReadDegree times.
            Double weight = Double.NaN;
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
                    //去皮不执行未收到满足条件的数据反馈，很多版本天平都没有反馈数据,2020.12.17把以下改成直接返回。
                    //去皮产生的问题：很多版本天平都没有反馈数据，返回为到达失败无法使用。
                    weight = 0;
                    this.OperationStatus = 5;
                }
            }
            catch (Exception ex)
            {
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
            // False only when the port is closed or the write throws. No reply is read, so success
            // means only that the command was written.
            Boolean result = false;
            this.OperationStatus = 0;

            try
            {
                DiscardInBuffer();
                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send ClearZero Cmd:" + clearzerocmd);
                    //1:Send Data
                    this.OperationStatus = 1;
                    this.scaleport.WriteLine(this.clearzerocmd);
                    result = true;
                    this.OperationStatus = 5;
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
        /// 没有指示状态
        /// </summary>
        public void StopScale()
        {
        }
        #endregion
        #region METHODS 私有方法
        /// <summary>
        /// 清空缓冲区
        /// </summary>
        private void DiscardInBuffer()
        {
            // Tolerates a closed port and swallows errors, so it can run inside catch blocks.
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
