/*
 * Drives a serial scale whose commands answer with short status lines, and checks those replies
 * for power, weigh, tare and zero. The constructor resolves commands from ScaleConfig, OpenScale
 * creates and opens the ScaleSerialPort, and every other operation runs only while portisopen is
 * true. Each operation clears stale input, writes its command, then reads lines in a loop that
 * StopScale can end, passing over replies that contain the text tested in the loop condition.
 * OperationStatus is stepped to 1, 2 and 3 before each send, read and check, so a thrown read
 * leaves the failed stage visible. Port errors are logged and returned as NaN or false.
 */
using System;

using System.IO.Ports;

using System.Threading;

using System.Globalization;

using SollaTra.ColorExpert.Driver.Config;



namespace SollaTra.ColorExpert.Driver.ScaleDriver

{
    //秤类:Mettler

    class Mettler_Scale : IScale
    {
        /// <summary>
        /// Supplies the port settings, the fallback port name, the EnablePower switch and any
        /// command overrides; ThrowTare also reads ClearZeroCmd from it directly.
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
        /// Reset to true when each power, weigh, tare and zero operation starts; StopScale clears
        /// it so a running loop exits after its current read.
        /// </summary>
        private bool scalestate;

        /// <summary>
        /// Set only after a successful Open and cleared by CloseScale; every port access checks it
        /// first.
        /// </summary>
        private bool portisopen;

        //Power On Off Command
        private string poweroncmd = "PWR 1";
        private string poweroffcmd = "PWR 0";

        //Command 操作命令
        private string getweighcmd = "S";

        private string throwtarecmd = "T";

        private string clearzerocmd = "Z";

        /// <summary>
        /// 行结尾符 默认认为Windows系统Enter回车为"\r\n";
        /// </summary>
        private string newline = "\r\n";

        //构造函数 初始化
        public Mettler_Scale(ScaleConfig config)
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
                this.scaleport = ScaleSerialPort.CreateScaleSerialPort(string.IsNullOrEmpty(portname)?this.config.PortName:portname, this.config.BaudRate, this.config.Parity, this.config.DataBits, this.config.StopBits, this.config.ReadTimeout, this.config.WriteTimeout,this.newline);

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

            // Counts sends; the loop stops after the fifth even if the scale still answers "PWR
            // I".
            int retry = 0;

            this.scalestate = true;

            this.OperationStatus = 0;

            try
            {
                //部分型号秤关机后，只能断电重启
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    string resultcmd;

                    // Each pass clears the input buffer and resends the command, so a retry never
                    // reads a reply left over from the previous send.
                    do
                    {
                        this.DiscardInBuffer();

                        CommUtility.WriteSystemLog("Send PowerOn Cmd:" + this.poweroncmd);

                        //1 Port命令行发送状态 发送PowerOn 命令行
                        this.OperationStatus = 1;

                        this.scaleport.WriteLine(this.poweroncmd);

                        //sleep 50ms
                        Thread.Sleep(50);

                        retry++;

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        resultcmd = scaleport.ReadLine();

                        CommUtility.WriteSystemLog("Receive PowerOn Cmd:" + resultcmd);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        // Only a "PWR I" reply repeats, after a 500 ms wait; any other reply, a
                        // StopScale call, or a fifth attempt ends the loop. E.g. replies "PWR I",
                        // "PWR I", "PWR A" mean three sends and a true result.
                        if (this.scalestate && resultcmd == "PWR I" && retry < 5)
                        {
                            //sleep 500ms
                            Thread.Sleep(500);
                        }
                        else
                            break;

                    } while (true);

                    // A reply still at "PWR I" when the loop ends fails here with status 4; the
                    // accepted set also includes any reply that contains the loop's tested text.
                    state = resultcmd == "PWR A" || resultcmd == "PWR L" || resultcmd == "EL"|| resultcmd.Contains("METTLER");

                    this.OperationStatus = state ? 0 : 4;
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
            bool state = true;

            // Counts sends; the fifth reply ends the loop whatever it is.
            int retry = 0;

            this.scalestate = true;

            this.OperationStatus = 0;

            try
            {
                //部分型号秤关机后，只能断电重启
                if (this.config.EnablePower == 1 && this.portisopen)
                {
                    string resultcmd;

                    do
                    {
                        this.DiscardInBuffer();

                        CommUtility.WriteSystemLog("Send PowerOff Cmd:" + this.poweroffcmd);

                        //1 Port命令行发送状态 发送PowerOff 命令行
                        this.OperationStatus = 1;

                        this.scaleport.WriteLine(this.poweroffcmd);

                        //sleep 50ms
                        Thread.Sleep(50);

                        retry++;

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        resultcmd = scaleport.ReadLine();

                        CommUtility.WriteSystemLog("Receive PowerOff Cmd:" + resultcmd);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否处于Standby状态
                        if (!this.scalestate || retry >= 5)
                        {
                            // This check comes before the reply is examined, so the fifth reply
                            // goes straight to the result test; e.g. a fifth "EL" reply ends the
                            // loop and counts as success.
                            break;
                        }
                        else if (resultcmd == "PWR I")
                        {
                            //sleep 500ms
                            Thread.Sleep(500);
                        }
                        else if (resultcmd == "EL")
                        {
                            // Each waiting reply has its own pause before the command is resent:
                            // 500 ms after "PWR I", 1000 ms after "EL", 50 ms after a reply
                            // containing the tested text.
                            Thread.Sleep(1000);
                        }
                        else if (resultcmd.Contains("METTLER"))
                        {
                            //sleep 50ms
                            Thread.Sleep(50);
                        }
                        else
                        {
                            // Any other reply, including "PWR A" or "PWR L", ends the loop and
                            // goes to the result test.
                            break;
                        }

                    } while (true);

                    // Unlike PowerOnScale, a reply containing the tested text does not count as
                    // success here, so ending on one returns false with status 4.
                    state = resultcmd == "PWR A" || resultcmd == "PWR L" || resultcmd == "EL";

                    this.OperationStatus = state ? 0 : 4;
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
            // NaN is returned when the port is closed, when the last line read is not a weight
            // line, or when a read or parse throws.
            double weight = Double.NaN;

            int retry = 0;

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

                    // The command is sent once; the loop below only reads further lines, at most
                    // 10, while each reply contains the tested text.
                    this.scaleport.WriteLine(this.getweighcmd);

                    //读取S S的返回数据：有时候有数据，返回为空的现象

                    string state;

                    do
                    {
                        //sleep 50ms
                        Thread.Sleep(50);

                        retry++;

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        state = this.scaleport.ReadLine();

                        CommUtility.WriteSystemLog("Receive Weigh Cmd:" + state);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否得到有用数据
                    } while (this.scalestate && state.Contains("METTLER") && retry < 10);

                    // A weight line must start with "S S" and be at least 15 characters long;
                    // characters 5 to 14 hold the value. E.g. "S S     12.345 g" gives "   12.345
                    // ", which parses to 12.345 because surrounding spaces are allowed. Any other
                    // line keeps NaN with status 3.
                    if (state.Length > 14 && state.Substring(0, 3) == "S S")
                    {
                        //Getweigh Command Format: 7 space+"TOTAL N+/-"kg"
                        weight = Double.Parse(state.Substring(5, 10), this.numformat);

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
            // Stays NaN unless a known tare reply arrives; the accepted and zero-fallback replies
            // both return a number.
            double weight=Double.NaN;

            int retry = 0;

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

                    //读取S S的返回数据：有时候有数据，返回为空的现象

                    do
                    {
                        //sleep 50ms
                        Thread.Sleep(50);

                        retry++;

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        state = this.scaleport.ReadLine();

                        CommUtility.WriteSystemLog("Receive Tare Cmd:" + state);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否得到有用数据
                    } while (this.scalestate && state.Contains("METTLER") && retry < 10);

                    // Lines shorter than 3 characters keep NaN with status 3, since the prefix
                    // tests below need three characters.
                    if (state.Length > 2)
                    {
                        // Either prefix counts as an accepted tare and gives 0; when the line is
                        // longer than 14 characters, the value in characters 5 to 14 replaces it,
                        // parsed as in GetWeight.
                        if (state.Substring(0, 3) == "T S" || state.Substring(0, 3) == "S S")
                        {
                            weight = 0;

                            this.OperationStatus = 0;

                            if (state.Length > 14)
                            {
                                //Getweigh Command Format: 7 space+"TOTAL N+/-"kg"
                                weight = Double.Parse(state.Substring(5, 10), this.numformat);
                            }
                        }
                        else if (state.Substring(0, 3) == "T -")
                        {
                            //去皮失败，试着清零
                            this.scaleport.WriteLine(string.IsNullOrEmpty(this.config.ClearZeroCmd)?this.clearzerocmd:this.config.ClearZeroCmd);

                            // No reply to the zero command is read, so the result is 0 with status
                            // 5 and the zeroing is not confirmed.
                            weight = 0;

                            this.OperationStatus = 5;
                        }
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
            // True only when the last reply is exactly "Z A"; any other reply gives false with
            // status 3.
            bool state = false;

            int retry = 0;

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

                    // Reads repeat without resending while replies contain the tested text, up to
                    // 10 reads or until StopScale is called.
                    do
                    {
                        //sleep 50ms
                        Thread.Sleep(50);

                        retry++;

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        cmdrespond = this.scaleport.ReadLine();

                        CommUtility.WriteSystemLog("Receive Zero Cmd:" + cmdrespond);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        //重复判断是否得到有用数据
                    } while (this.scalestate && cmdrespond.Contains("METTLER") && retry < 10);

                    //非操作状态，清零状态为"Z A"
                    state = cmdrespond == "Z A";
                    
                    this.OperationStatus = state ? 0 : 3;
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
            // Ends every loop in this class that tests scalestate; the next call to any of those
            // operations sets it back to true.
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
