using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SollaTra.ColorExpert.Driver.Common
{
    /// <summary>
    /// 加样器通讯命令定义
    /// Frame format, as the readers take it (virtual drivers, DriverCommon, DriverController,
    /// SerialPortManage/SocketPortManage):
    /// - Command/reply frame: STX(0x02) + text + 2 check chars + ETX(0x03). Readers drop the first
    ///   character and the last three to get the text. The check is the XOR of the text characters
    ///   as two upper-case hex digits. Reply texts start with S (status, e.g. "SSS06", "SRC1A0000"),
    ///   E (fault, e.g. "EVA41") or T (progress "TP"/"TB" + position + 7-digit cumulative steps).
    /// - Handshake frame: STX + one control character + ETX, 3 characters, no check; compared
    ///   whole (SYN, ACK, BYE, busy, abort, continue, online query/answer, task done ...).
    /// - Fields: register values 4 hex digits (XC/SRC), block lengths 3 hex digits (WD/SRD),
    ///   steps 7 decimal digits, motor speeds 1 hex digit each, positions 2 digits (3 digits
    ///   when the dispenser has 100 positions or more), counts and times decimal.
    /// </summary>
    static class CmdDefine
    {
        private const char STX = (char)0x02;
        private const char ETX = (char)0x03;

        #region 握手命令
        /// <summary>
        /// 握手(SYN)
        /// </summary>
        public static readonly string HandSYN = BuildHandCmd((char)0x16);
        /// <summary>
        /// 应答(ACK)
        /// </summary>
        public static readonly string HandACK = BuildHandCmd((char)0x06);
        /// <summary>
        /// 命令发送完毕，开始执行(ETB)
        /// </summary>
        public static readonly string HandBYE = BuildHandCmd((char)0x17);
        /// <summary>
        /// 设备忙(DC3)
        /// </summary>
        public static readonly string HandBusy = BuildHandCmd((char)0x13);
        /// <summary>
        /// 缓冲区溢出(EM)
        /// </summary>
        public static readonly string HandDOF = BuildHandCmd((char)0x19);
        /// <summary>
        /// 询问是否在线(ENQ)
        /// </summary>
        public static readonly string HandIfOnline = BuildHandCmd((char)0x05);
        /// <summary>
        /// 在线应答(DLE)
        /// </summary>
        public static readonly string HandIsOnline = BuildHandCmd((char)0x10);
        /// <summary>
        /// 要求重发(NAK)
        /// </summary>
        public static readonly string HandResend = BuildHandCmd((char)0x15);
        /// <summary>
        /// 吸回完成(DC2)
        /// </summary>
        public static readonly string HandSuckBack = BuildHandCmd((char)0x12);
        /// <summary>
        /// 急停(CAN)
        /// </summary>
        public static readonly string AbortCmd = BuildHandCmd((char)0x18);
        /// <summary>
        /// 继续(DC1)
        /// </summary>
        public static readonly string ContinueCmd = BuildHandCmd((char)0x11);
        /// <summary>
        /// 任务完成(EOT)
        /// </summary>
        public static readonly string TaskDone = BuildHandCmd((char)0x04);
        /// <summary>
        /// 设备刚上电(SOH)
        /// </summary>
        public static readonly string TurnOnPower = BuildHandCmd((char)0x01);
        #endregion

        #region 固定命令
        /// <summary>
        /// 暂停，等待继续命令
        /// </summary>
        public static readonly string SuspendCmd = BuildCmd("SP");
        /// <summary>
        /// 暂停定时回流
        /// </summary>
        public static readonly string SuspendBackFlow = BuildCmd("RS");
        /// <summary>
        /// 添色解锁
        /// </summary>
        public static readonly string AddColorUnlock = BuildCmd("UL");
        /// <summary>
        /// 转到空位
        /// </summary>
        public static readonly string CanisterToEmptyPosition = BuildCmd("GE");
        public static readonly string CloseBS = BuildCmd("BS0");
        public static readonly string OpenBS = BuildCmd("BS1");
        /// <summary>
        /// 关阀(回复SVC：一次出液完成)
        /// </summary>
        public static readonly string CloseValve = BuildCmd("VC");
        public static readonly string OpenValve = BuildCmd("VO");
        public static readonly string CutterOff = BuildCmd("CT0");
        /// <summary>
        /// 下位机归位
        /// </summary>
        public static readonly string DownMachine = BuildCmd("DM");
        /// <summary>
        /// 轨道转一圈
        /// </summary>
        public static readonly string GrailCircumrotate = BuildCmd("GC");
        public static readonly string InitializeGrail = BuildCmd("GI");
        /// <summary>
        /// 步进电机(Z轴)归零
        /// </summary>
        public static readonly string InitializeStepMotor = BuildCmd("ZI");
        /// <summary>
        /// 阀门归零(回复SVI：一次出液完成)
        /// </summary>
        public static readonly string InitializeValve = BuildCmd("VI");
        public static readonly string InnerExhaustingAir = BuildCmd("PI");
        /// <summary>
        /// 批量校色结束标记
        /// </summary>
        public static readonly string MultiCalibrator = BuildCmd("MC");
        public static readonly string NotPutBack = BuildCmd("NB");
        /// <summary>
        /// 读机器编号(回复SMN+14位编号)
        /// </summary>
        public static readonly string ReadMachineNumber = BuildCmd("MN0");
        /// <summary>
        /// 读增强参数(回复SRD+3位十六进制长度+内容)
        /// </summary>
        public static readonly string ReadSequenceParameter = BuildCmd("RD");
        /// <summary>
        /// 读同时模式参数块(回复SRP+3位长度+内容)
        /// </summary>
        public static readonly string ReadSimultParameter = BuildCmd("RP");
        /// <summary>
        /// 读版本(回复SVR...)
        /// </summary>
        public static readonly string ReadVersionNumber = BuildCmd("VR");
        #endregion

        #region 命令生成
        /// <summary>
        /// 开始摇匀
        /// </summary>
        public static string AgitationStart(int time)
        {
            return BuildCmd("MR1" + time.ToString("D4"));
        }

        /// <summary>
        /// 停止摇匀，间隔为负时不带间隔
        /// </summary>
        public static string AgitationStop(int interval)
        {
            return BuildCmd("MR0" + (interval >= 0 ? interval.ToString("D4") : ""));
        }

        /// <summary>
        /// 全部回流
        /// </summary>
        public static string BackflowAllCommand(int times)
        {
            return BuildCmd("RA" + times.ToString("D2"));
        }

        public static string BrushRinseValve(int state)
        {
            return BuildCmd("BR" + state.ToString());
        }

        /// <summary>
        /// 转到位置(回复SGT+位置)
        /// </summary>
        public static string CanisterToPosition(int posid)
        {
            return BuildCmd("GT" + posid.ToString("D2"));
        }

        /// <summary>
        /// 转到位置，istwodigit为真时位置2位，否则3位
        /// </summary>
        public static string CanisterToPosition(int posid, bool istwodigit)
        {
            return BuildCmd("GT" + FormatPos(posid, istwodigit));
        }

        /// <summary>
        /// 转到位置并选阀门：1小阀门，0或2大阀门(进度回复TP带此位)
        /// </summary>
        public static string CanisterToPosition(int posid, int pumpmodel)
        {
            return BuildCmd("GT" + posid.ToString("D2") + pumpmodel.ToString());
        }

        public static string CanisterToPosition(int posid, int pumpmodel, bool istwodigit)
        {
            return BuildCmd("GT" + FormatPos(posid, istwodigit) + pumpmodel.ToString());
        }

        public static string CheckSensor(int sensor)
        {
            return BuildCmd("SS" + sensor.ToString("D2"));
        }

        public static string CheckSoftVersionCommond(string version)
        {
            return BuildCmd("CV" + version);
        }

        /// <summary>
        /// 检查阀门方向：0正转，1反转，2小阀门复位
        /// </summary>
        public static string CheckValve(int direction)
        {
            return BuildCmd("VD" + direction.ToString());
        }

        /// <summary>
        /// 延时
        /// </summary>
        public static string Delay(int time)
        {
            return BuildCmd("DL" + time.ToString("D4"));
        }

        public static string DEParameters(int dripdelay, int motordelay, int vacuumminstep)
        {
            return BuildCmd("DE" + dripdelay.ToString("D4") + motordelay.ToString("D4") + vacuumminstep.ToString("D4"));
        }

        public static string DEParameters(int dripdelay, int motordelay, int vacuumminstep, int resetsteps)
        {
            return BuildCmd("DE" + dripdelay.ToString("D4") + motordelay.ToString("D4") + vacuumminstep.ToString("D4") + resetsteps.ToString("D4"));
        }

        /// <summary>
        /// 出液：DS + 上升速度 + 下降速度 + 7位步数 + 标记(转圈/空位) + 背挡 + 阀门开、关步数。
        /// iscompact为真时阀门步数各2位十六进制(双车道控制器的格式)，否则各4位十进制。
        /// </summary>
        public static string DispenseCommand(int upspeed, int downspeed, int steps, int flag, int shield, int opensteps, int closesteps, bool iscompact = false)
        {
            return BuildCmd("DS" + FormatSpeed(upspeed) + FormatSpeed(downspeed) + steps.ToString("D7") + flag.ToString() + shield.ToString()
                + FormatValveSteps(opensteps, iscompact) + FormatValveSteps(closesteps, iscompact));
        }

        /// <summary>
        /// 预处理：PR + 3位个数 + 位置串
        /// </summary>
        public static string DispensePrepareCmd(int count, string posset)
        {
            return BuildCmd("PR" + count.ToString("D3") + posset);
        }

        /// <summary>
        /// 染杯号(进度回复里跟在位置后面)
        /// </summary>
        public static string DyedCupNumber(int cupnumber)
        {
            return BuildCmd("DN" + cupnumber.ToString("D2"));
        }

        public static string ExhaustWindStart(int time)
        {
            return BuildCmd("EW1" + time.ToString("D4"));
        }

        public static string ExhaustWindStop()
        {
            return BuildCmd("EW0");
        }

        /// <summary>
        /// 排气：PK + 上升速度 + 下降速度 + 2位次数(每次回复SPK)
        /// </summary>
        public static string ExhaustingAirCommand(int upspeed, int downspeed, int times)
        {
            return BuildCmd("PK" + FormatSpeed(upspeed) + FormatSpeed(downspeed) + times.ToString("D2"));
        }

        public static string GrailTurnRound(int count, int allowbreak)
        {
            return BuildCmd("GR" + count.ToString("D2") + allowbreak.ToString());
        }

        public static string LimitComputerCommond(string code)
        {
            return BuildCmd("LC" + code);
        }

        public static string NotifyMaintenance(int state)
        {
            return BuildCmd("NM" + state.ToString());
        }

        public static string PressOrLoosenBucket(int state)
        {
            return BuildCmd("BK" + state.ToString());
        }

        /// <summary>
        /// 读参数(回复SRC + 参数号 + 4位十六进制值)
        /// </summary>
        public static string ReadDispenserParameter(string code)
        {
            return BuildCmd("RC" + code);
        }

        /// <summary>
        /// 回流
        /// </summary>
        public static string RecirculationCommand(int times)
        {
            return BuildCmd("RF" + times.ToString("D2"));
        }

        /// <summary>
        /// 补液并继续：JS + 位置 + 阀门 + 上升速度 + 下降速度 + 7位步数 + 空位 + 背挡 + 阀门开、关步数
        /// (2位位置的紧凑格式共20位)
        /// </summary>
        public static string RepairContinue(int posid, int pumpmodel, int upspeed, int downspeed, int steps, int emptyposition, int shield, int opensteps, int closesteps, bool istwodigit, bool iscompact)
        {
            return BuildCmd("JS" + FormatPos(posid, istwodigit) + pumpmodel.ToString() + FormatSpeed(upspeed) + FormatSpeed(downspeed) + steps.ToString("D7")
                + emptyposition.ToString() + shield.ToString() + FormatValveSteps(opensteps, iscompact) + FormatValveSteps(closesteps, iscompact));
        }

        /// <summary>
        /// 屏蔽传感器(PB03：不检查桶位)
        /// </summary>
        public static string ShieldSensor(int sensor)
        {
            return BuildCmd("PB" + sensor.ToString("D2"));
        }

        public static string StepMotorAscend(int speed, int steps)
        {
            return BuildCmd("ZU" + FormatSpeed(speed) + steps.ToString("D7"));
        }

        public static string StepMotorDescend(int speed, int steps)
        {
            return BuildCmd("ZD" + FormatSpeed(speed) + steps.ToString("D7"));
        }

        /// <summary>
        /// 任务顺序：3首尾，2首，1尾
        /// </summary>
        public static string TaskOrder(int order)
        {
            return BuildCmd("TO" + order.ToString());
        }

        public static string ValveForward(int steps)
        {
            return BuildCmd("VF" + steps.ToString("D4"));
        }

        public static string ValveReverse(int steps)
        {
            return BuildCmd("VB" + steps.ToString("D4"));
        }

        /// <summary>
        /// 工作模式：0加样，1校色，2清洗，3排气，14添色，18添色(桶在外)
        /// </summary>
        public static string WorksModel(int model)
        {
            return BuildCmd("WM" + model.ToString("D2"));
        }

        /// <summary>
        /// 写参数：XC + 参数号 + 4位十六进制值
        /// </summary>
        public static string WriteDispenserParameter(string code, int value)
        {
            return BuildCmd("XC" + code + value.ToString("X4"));
        }

        /// <summary>
        /// 写增强参数：WD + 3位十六进制长度 + 内容
        /// </summary>
        public static string WriteDispenserParameter(int length, string data)
        {
            return BuildCmd("WD" + length.ToString("X3") + data);
        }

        /// <summary>
        /// 写启动参数(同一参数表，开机读回SRC1A)
        /// </summary>
        public static string WriteStartupParameter(string code, int value)
        {
            return WriteDispenserParameter(code, value);
        }

        /// <summary>
        /// 位置使能：从串尾起每4位十六进制一个寄存器，依次为2D、2E…
        /// </summary>
        public static List<KeyValuePair<string, int>> SplitHexString(string hexstring, int count)
        {
            List<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
            string hex = hexstring.PadLeft(count * 4, '0');
            for (int i = 0; i < count; i++)
            {
                string word = hex.Substring(hex.Length - (i + 1) * 4, 4);
                result.Add(new KeyValuePair<string, int>((0x2D + i).ToString("X2"), int.Parse(word, NumberStyles.HexNumber)));
            }
            return result;
        }
        #endregion

        #region 帧处理
        /// <summary>
        /// 组帧(虚拟加样器用它回复)
        /// </summary>
        public static string BuildVirtualCmd(string cmd)
        {
            return BuildCmd(cmd);
        }

        /// <summary>
        /// 校验回复帧；顺序型加样器按7位字符计算(第8位是校验位)
        /// </summary>
        public static bool CheckParityBit(string cmd, bool issequence)
        {
            if (cmd == null || cmd.Length < 5)
            {
                return false;
            }
            return GetParity(cmd.Substring(1, cmd.Length - 4), issequence) == cmd.Substring(cmd.Length - 3, 2);
        }

        /// <summary>
        /// 转为十六进制显示，如"02 56 52 ..."
        /// </summary>
        public static string ConvertCmdToHex(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
            {
                return "";
            }
            return string.Join(" ", cmd.Select(s => ((int)s).ToString("X2")));
        }

        private static string BuildCmd(string cmd)
        {
            return STX + cmd + GetParity(cmd, false) + ETX;
        }

        private static string BuildHandCmd(char code)
        {
            return new string(new char[] { STX, code, ETX });
        }

        private static string GetParity(string cmd, bool sevenbit)
        {
            int parity = 0;
            foreach (char c in cmd)
            {
                parity ^= c & (sevenbit ? 0x7F : 0xFF);
            }
            return parity.ToString("X2");
        }

        private static string FormatPos(int posid, bool istwodigit)
        {
            return posid.ToString(istwodigit ? "D2" : "D3");
        }

        private static string FormatSpeed(int speed)
        {
            return speed.ToString("X");
        }

        private static string FormatValveSteps(int steps, bool iscompact)
        {
            return steps.ToString(iscompact ? "X2" : "D4");
        }
        #endregion
    }
}
