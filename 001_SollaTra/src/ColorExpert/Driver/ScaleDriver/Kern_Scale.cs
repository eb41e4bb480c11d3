/*
 * Drives a serial scale with text commands, where only the weigh command's reply is ever read. The
 * constructor resolves each command string from ScaleConfig, and OpenScale builds and opens the
 * ScaleSerialPort. The other operations touch the port only while portisopen is true. Power, tare
 * and zero just write their command and leave OperationStatus at 5, because no answer is checked.
 * OperationStatus is set to a stage number before the step it names, so after a failure it shows
 * the last stage reached. Port errors are logged and turned into NaN, false or a default result.
 */
using System;

using System.IO.Ports;

using System.Threading;

using System.Globalization;

using SollaTra.ColorExpert.Driver.Config;



namespace SollaTra.ColorExpert.Driver.ScaleDriver

{
    //秤类:Kern

    class Kern_Scale : IScale
    {
        /// <summary>
        /// Supplies the port settings, the fallback port name, the EnablePower switch and any
        /// command overrides for the whole life of the driver.
        /// </summary>
        private ScaleConfig config;

        /// <summary>
        /// Replaced on every OpenScale call; it is only usable while portisopen is true, which
        /// every member checks before touching it.
        /// </summary>
        private ScaleSerialPort scaleport;

        /// <summary>
        /// Fixes the decimal separator to "." so replies parse the same under any thread culture,
        /// e.g. "12.5" gives 12.5 even where the culture writes a comma.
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
        /// Reset to true at the start of GetWeight; StopScale clears it so the weigh read loop
        /// exits after its current pass.
        /// </summary>
        private bool scalestate;

        /// <summary>
        /// Set only after a successful Open and cleared by CloseScale; it guards every write, read
        /// and buffer discard.
        /// </summary>
        private bool portisopen;

        //Power On Off Command
        private string poweroncmd = "ON";
        private string poweroffcmd = "OFF";

        //Command 操作命令
        private string getweighcmd = "O9";

        /// <summary>
        /// Tare and zero default to the same text, so unless the config overrides one of them both
        /// operations send the same command.
        /// </summary>
        private string throwtarecmd = "T ";

        private string clearzerocmd = "T ";

        /// <summary>
        /// 行结尾符 默认认为Windows系统Enter回车为"\r\n";
        /// </summary>
        private string newline = "\r\n";

        //构造函数 初始化
        public Kern_Scale(ScaleConfig config)
        {
            // Each command field below keeps its class default when the matching config value is
            // null or empty, e.g. an empty GetWeighCmd leaves the weigh command at its initial
            // text.
            this.config = config;

            //默认数据转化格式为小数点的英文写作
            this.numformat = new NumberFormatInfo();

            this.numformat.NumberDecimalSeparator = ".";

            this.isneedretry = true;

            this.scalestate = true;

            // Nothing is opened here; until OpenScale succeeds, every command method skips the
            // port and returns its default result.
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
            // Stays false unless the port is both created and opened without an exception.
            bool state = false;

            this.OperationStatus = 0;

            try
            {
                //如果连接状态打开，关闭当前连接Port
                if (this.portisopen)
                {
                    // Closing an already-open port first means a second OpenScale call reconnects,
                    // possibly to a different port name; an empty portname falls back to the
                    // configured one.
                    this.scaleport.Close();

                    this.portisopen = false;
                }

                //配置scale串口
                this.scaleport = ScaleSerialPort.CreateScaleSerialPort(string.IsNullOrEmpty(portname) ? this.config.PortName : portname, this.config.BaudRate, this.config.Parity, this.config.DataBits, this.config.StopBits, this.config.ReadTimeout, this.config.WriteTimeout, this.newline);

                //打开Port
                this.scaleport.Open();

                // Set only after Open succeeds; if creating or opening the port throws, the flag
                // stays false and later commands are skipped.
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
                // Close throws, the flag keeps its old value and false is returned.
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
            // Starts true, so the call reports success with status 0 when power control is off
            // (EnablePower not 1) or the port is closed, without sending anything.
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
            // NaN marks failure: it is returned when the port is closed, when no line of 12 or
            // more characters arrives within the read limit, or when a read or parse throws.
            double weight = Double.NaN;

            // Counts reads; with the limit of 2, at most two lines are read for one weigh command.
            int retry = 0;

            this.scalestate = true;

            this.OperationStatus = 0;

            // Discarding pending input first keeps a line left over from an earlier command from
            // being taken as this reply.
            try
            {
                //清除掉输入缓冲区的数据
                this.DiscardInBuffer();

                if (this.portisopen)
                {
                    CommUtility.WriteSystemLog("Send Weight Cmd:" + this.getweighcmd);

                    //1 Port命令行发送状态 发送Weigh 命令行
                    this.OperationStatus = 1;

                    this.scaleport.WriteLine(this.getweighcmd);

                    do
                    {
                        //sleep 20ms
                        Thread.Sleep(20);

                        retry++;

                        //2 Port命令行接收Ready状态
                        this.OperationStatus = 2;

                        // Each pass reads the next line for the single command sent above; a
                        // second pass does not resend it.
                        var state = this.scaleport.ReadLine();

                        CommUtility.WriteSystemLog("Receive Weigh Cmd:" + state);

                        //3 Port命令行返回错误码（Error）状态
                        this.OperationStatus = 3;

                        // Shorter lines are skipped; the loop reads again while passes remain and
                        // StopScale has not been called, otherwise it ends with weight NaN and
                        // status 3.
                        if (state.Length >= 12)
                        {
                            // A 12-character line parses its first 8 characters and a longer one
                            // its first 9; e.g. "  12.345 g  " (12 characters) gives "  12.345",
                            // trimmed and parsed to 12.345.
                            var startidx = state.Length == 12 ? 8 : 9;

                            weight = Double.Parse(state.Substring(0, startidx).Trim(), this.numformat);

                            // Success resets the status to 0 and the break ends the loop at once.
                            this.OperationStatus = 0;

                            break;
                        }

                    } while (this.scalestate && retry < 2);

                }

            }
            catch (Exception err)
            {
                // A failed read can leave part of a reply in the buffer; discarding it keeps that
                // text out of the next command's reply.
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
            // Returns 0 once the tare command is written, or NaN when the port is closed or the
            // write throws; no reply is checked.
            double weight = Double.NaN;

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

                    weight = 0;

                    //5 Port收发状态断裂，无法确认通讯状态
                    this.OperationStatus = 5;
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
            // True only when the zero command was written; false when the port is closed or the
            // write throws.
            bool state = false;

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

                    state = true;

                    //5 Port收发状态断裂，无法确认通讯状态
                    this.OperationStatus = 5;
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
            // Here only GetWeight's read loop checks this flag; the tare, zero and power methods
            // ignore it.
            this.scalestate = false;
        }

        /// <summary>
        /// 清除掉当前秤Port的输入缓冲区
        /// </summary>
        private void DiscardInBuffer()
        {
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
