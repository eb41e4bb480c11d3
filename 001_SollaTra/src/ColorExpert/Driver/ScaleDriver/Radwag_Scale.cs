/*
 * Drives a serial scale whose weigh, tare and zero replies first report a waiting state and then a
 * final answer, and reads until the waiting state ends. The constructor resolves commands from
 * ScaleConfig, OpenScale creates and opens the ScaleSerialPort, and every other operation needs
 * portisopen. Weigh, tare and zero clear stale input and send once. They then read trimmed lines
 * while the reply equals the command letter followed by " A" and StopScale has not been called;
 * these loops have no attempt limit. Power commands are only written, leaving OperationStatus at
 * 5, and errors are logged and returned as NaN or false.
 */
using System;

using System.IO.Ports;

using System.Threading;

using System.Globalization;

using SollaTra.ColorExpert.Driver.Config;



namespace SollaTra.ColorExpert.Driver.ScaleDriver

{
    //秤类:Radwag

    class Radwag_Scale : IScale
    {
        /// <summary>
        /// Supplies the port settings, the fallback port name, the EnablePower switch and any
        /// command overrides.
        /// </summary>
        private ScaleConfig config;

        /// <summary>
        /// Replaced on every OpenScale call and only used while portisopen is true.
        /// </summary>
        private ScaleSerialPort scaleport;

        /// <summary>
        /// Fixes the decimal separator to "." so weight fields parse the same under any thread
        /// culture.
        /// </summary>
        private NumberFormatInfo numformat;

        //Driver执行状态
        /*
         * Driver状态说明
         * 0 执行成功
         * 1 Port命令行发送状态
         * 2 Port命令行接收Ready状态
         * 3 Port命令行返回错误码（Error）状态
         * 4 Power操作返回Power状态错误
         * 5 Port收发状态断裂，无法确认通讯状态
         */
        public int OperationStatus { get; private set; }

        /// <summary>
        /// Set to true in the constructor and not changed anywhere else in this class, so
        /// IsNeedRetry always reports true.
        /// </summary>
        private bool isneedretry;

        /// <summary>
        /// Reset to true when weigh, tare and zero start; StopScale clears it, which is the only
        /// way besides a new reply or a read exception to leave their waiting loops.
        /// </summary>
        private bool scalestate;

        /// <summary>
        /// Set only after a successful Open and cleared by CloseScale; every port access checks it
        /// first.
        /// </summary>
        private bool portisopen;

        //Power On Off Command
        private string poweroncmd = "ON";
        private string poweroffcmd = "OFF";

        //Command 操作命令
        private string getweighcmd = "S ";

        private string throwtarecmd = "T ";

        /// <summary>
        /// The default weigh, tare and zero commands each end in a space, and the constructor keeps
        /// them unchanged unless the config overrides them.
        /// </summary>
        private string clearzerocmd = "Z ";

        /// <summary>
        /// 行结尾符 默认认为Windows系统Enter回车为"\r\n";
        /// </summary>
        private string newline = "\r\n";

        //构造函数 初始化
        public Radwag_Scale(ScaleConfig config)
        {
            // Each command field below keeps its class default when the matching config value is
            // null or empty.
            this.config = config;

            //默认数据转化格式为小数点的英文写作
            this.numformat = new NumberFormatInfo();

            this.numformat.NumberDecimalSeparator = ".";

            this.isneedretry = true;

            this.scalestate = true;

            // Nothing is opened here; until OpenScale succeeds, the command methods skip the port
            // and return their default results.
            this.portisopen = false;

            //设置指令
            this.poweroncmd = !string.IsNullOrEmpty(config.PowerOnCmd) ? config.PowerOnCmd : this.poweroncmd;

            this.poweroffcmd = !string.IsNullOrEmpty(config.PowerOffCmd) ? config.PowerOffCmd : this.poweroffcmd;

            this.getweighcmd = !string.IsNullOrEmpty(config.GetWeighCmd) ? config.GetWeighCmd : this.getweighcmd;

            this.throwtarecmd = !string.IsNullOrEmpty(config.ThrowTareCmd) ? config.ThrowTareCmd : this.throwtarecmd;

            this.clearzerocmd = !string.IsNullOrEmpty(config.ClearZeroCmd) ? config.ClearZeroCmd : this.clearzerocmd;

        }


        /// <summary>
        /// 打开秤
        /// </summary>
        /// <returns></returns>
        public bool OpenScale(string portname)
        {
            bool state = false;

            this.OperationStatus = 0;

            try
            {
                //如果连接状态打开，关闭当前连接Port
                if (this.portisopen)
                {
                    // Closing an already-open port first lets a second OpenScale call reconnect,
                    // possibly to another port; an empty portname falls back to the configured
                    // one.
                    this.scaleport.Close();

                    this.portisopen = false;
                }

                //配置scale串口
                this.scaleport = ScaleSerialPort.CreateScaleSerialPort(string.IsNullOrEmpty(portname) ? this.config.PortName : portname, this.config.BaudRate, this.config.Parity, this.config.DataBits, this.config.StopBits, this.config.ReadTimeout, this.config.WriteTimeout, this.newline);

                //打开Port
                this.scaleport.Open();

                // Set only after Open succeeds; if creation or Open throws, the flag stays false
                // and false is returned.
                this.portisopen = true;

                state = true;

            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }

            return state;
        }
        /// <summary>
        /// 关闭秤
        /// </summary>
        /// <returns></returns>
        public bool CloseScale()
        {
            bool state = false;

            this.OperationStatus = 0;

            try
            {
                //如果连接状态打开，关闭当前连接Port
                if (this.portisopen)

                    scaleport.Close();

                // Reached even when no port was open, so a repeated close still returns true; if
                // Close throws, the flag is left unchanged.
                this.portisopen = false;

                state = true;

            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
            return state;
        }

        /// <summary>
        /// 开机
        /// </summary>
        /// <returns></returns>
        public bool PowerOnScale()
        {
            // Starts true, so when power control is off (EnablePower not 1) or the port is closed,
            // the method reports success with status 0 without sending anything.
            bool state = true;

            this.OperationStatus = 0;

            try
            {
                //部分型号秤关机后，只能断电重启
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOn Cmd:" + this.poweroncmd);

                    //1 Port命令行发送状态 发送PowerOn 命令行
                    this.OperationStatus = 1;

                    // Only the write is done and no reply is read, which is why the status ends at
                    // 5 rather than 0.
                    this.scaleport.WriteLine(this.poweroncmd);

                    state = true;

                    //5 Port收发状态断裂，无法确认通讯状态
                    this.OperationStatus = 5;
                }

            }
            catch (Exception err)
            {
                state = false;

                CommUtility.WriteErrorLog(err);
            }

            return state;

        }
        /// <summary>
        /// 关机
        /// </summary>
        /// <returns></returns>
        public bool PowerOffScale()
        {
            // Same rules as PowerOnScale: true without sending when power control is off or the
            // port is closed, false only if the write throws.
            bool state = true;

            this.OperationStatus = 0;

            try
            {
                //部分型号秤关机后，只能断电重启
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send PowerOff Cmd:" + this.poweroffcmd);

                    //1 Port命令行发送状态 发送PowerOff 命令行
                    this.OperationStatus = 1;

                    this.scaleport.WriteLine(this.poweroffcmd);

                    state = true;

                    //5 Port收发状态断裂，无法确认通讯状态
                    this.OperationStatus = 5;
                }

            }
            catch (Exception err)
            {
                state = false;

                CommUtility.WriteErrorLog(err);
            }
            return state;

        }
        /// <summary>
        /// 读取重量
        /// </summary>
        /// <returns></returns>
        public double GetWeight()
        {
            // NaN is returned when the port is closed, when the final reply is not a weight line,
            // or when a read or parse throws.
            double weight = Double.NaN;

            this.scalestate = true;

            this.OperationStatus = 0;

            try
            {
                //清除掉输入缓冲区的数据
                this.DiscardInBuffer();

                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send Weight Cmd:" + this.getweighcmd);

                    //1 Port命令行发送状态 发送Weigh 命令行
                    this.OperationStatus = 1;

                    // The command is sent once; the loop below only reads further lines.
                    this.scaleport.WriteLine(this.getweighcmd);

                    //读取S S的返回数据：有时候有数据，返回为空的现象

                    string state;

                    // No counter limits this loop: it repeats while replies stay "S A", and ends
                    // only on another reply, a StopScale call from elsewhere, or a read exception.
                    do
                    {
                        //sleep 50ms
                        Thread.Sleep(50);

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        // Trimming first lets exact comparisons such as "S A" match even when the
                        // scale pads its reply with spaces.
                        state = this.scaleport.ReadLine().Trim();

                        CommUtility.WriteSystemLog("Receive Weigh Cmd:" + state);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否处于standby状态
                    } while (this.scalestate && state == "S A");

                    // After trimming, a weight line starts with "S" and three spaces and is at
                    // least 15 characters long; characters 5 to 14 are taken and all their spaces
                    // removed. E.g. "S        1.234 g" gives "    1.234 ", then "1.234", which
                    // parses to 1.234. Any other line keeps NaN with status 3.
                    if (state.Length >= 15 && state.StartsWith("S   "))
                    {
                        //Getweigh Command Format: 3 space+"TOTAL N+/-"kg"
                        weight = Double.Parse(state.Substring(5, 10).Replace(" ",""), this.numformat);

                        this.OperationStatus = 0;
                    }

                }

            }
            catch (Exception err)
            {
                this.DiscardInBuffer();

                CommUtility.WriteErrorLog(err);
            }

            return weight;
        }

        /// <summary>
        /// 去皮
        /// </summary>
        /// <returns></returns>
        public double ThrowTare()
        {
            // Returns 0 only when the final reply is "T D"; any other final reply leaves NaN with
            // status 3.
            double weight = Double.NaN;

            this.scalestate = true;

            this.OperationStatus = 0;

            try
            {
                //清除掉输入缓冲区的数据
                this.DiscardInBuffer();

                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send Tare Cmd:" + this.throwtarecmd);

                    //1 Port命令行发送状态 发送Tare 命令行
                    this.OperationStatus = 1;

                    this.scaleport.WriteLine(this.throwtarecmd);

                    string state;

                    // Like the weigh loop, this reads without resending or a limit while the reply
                    // stays "T A".
                    do
                    {
                        //sleep 50ms
                        Thread.Sleep(50);

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        state = this.scaleport.ReadLine().Trim();

                        CommUtility.WriteSystemLog("Receive Tare Cmd:" + state);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否处于Standby状态
                    } while (this.scalestate && state == "T A");

                    if (state == "T D")
                    {
                        weight = 0;

                        this.OperationStatus = 0;
                    }
                }

            }
            catch (Exception err)
            {
                this.DiscardInBuffer();

                CommUtility.WriteErrorLog(err);
            }

            return weight;
        }

        /// <summary>
        /// 清零
        /// </summary>
        /// <returns></returns>
        public bool ClearZero()
        {
            // True only when the final reply is "Z D"; any other final reply leaves false with
            // status 3.
            bool state = false;

            this.scalestate = true;

            this.OperationStatus = 0;

            try
            {
                //清除掉输入缓冲区的数据
                this.DiscardInBuffer();

                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send ClearZero Cmd:" + this.clearzerocmd);

                    //1 Port命令行发送状态 发送ClearZero 命令行
                    this.OperationStatus = 1;

                    this.scaleport.WriteLine(this.clearzerocmd);

                    string cmdrespond;

                    // Reads repeat without resending or a limit while the reply stays "Z A", until
                    // another reply, StopScale or a read exception.
                    do
                    {
                        //sleep 50ms
                        Thread.Sleep(50);

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        cmdrespond = this.scaleport.ReadLine().Trim();

                        CommUtility.WriteSystemLog("Receive Zero Cmd:" + cmdrespond);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否处于Standby状态
                    } while (this.scalestate && cmdrespond == "Z A");

                    if (cmdrespond == "Z D")
                    {
                        state = true;

                        this.OperationStatus = 0;
                    }
                }

            }
            catch (Exception err)
            {
                this.DiscardInBuffer();

                CommUtility.WriteErrorLog(err);
            }

            return state;
        }
        /// <summary>
        /// 数据是否需要重复获取
        /// </summary>
        public bool IsNeedRetry()
        {

            return this.isneedretry;

        }
        /// <summary>
        /// 清空秤缓存
        /// </summary>
        public void ClearBuffer()
        {
            this.DiscardInBuffer();
        }

        /// <summary>
        /// 终止秤的注水操作
        /// </summary>
        public void StopScale()
        {
            // Ends the waiting loops of GetWeight, ThrowTare and ClearZero after their current
            // read; each of those methods resets the flag when it starts.
            this.scalestate = false;
        }

        /// <summary>
        /// 清除掉当前秤Port的输入缓冲区
        /// </summary>
        private void DiscardInBuffer()
        {
            // Errors are logged here instead of thrown, so a failed discard does not end the
            // operation that called it.
            try
            {
                if (this.portisopen)
                {
                    this.scaleport.DiscardInBuffer();
                }

            }
            catch (Exception err)
            {
                CommUtility.WriteErrorLog(err);
            }
        }

    }

}
