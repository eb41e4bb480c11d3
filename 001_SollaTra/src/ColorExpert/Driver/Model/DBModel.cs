using System;
using System.Collections.Generic;

namespace SollaTra.ColorExpert.Driver.Model
{
    /// <summary>
    /// 膏体模型
    /// </summary>
    internal class PasteModel
    {
        /// <summary>
        /// 膏体代码
        /// </summary>
        public string PasteCode { get; set; }

        /// <summary>
        /// 膏体名称
        /// </summary>
        public string PasteName { get; set; }

        /// <summary>
        /// 膏体RGB码
        /// </summary>
        public string PasteRGB { get; set; }

        /// <summary>
        /// 膏体密度
        /// </summary>
        public double PasteDensity { get; set; }

        /// <summary>
        /// 膏体类型
        /// </summary>
        public string PasteType { get; set; }
    }

    /// <summary>
    /// 色剂组数据模型
    /// </summary>
    internal class ColorantGroup
    {
        /// <summary>
        /// 品色编号
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// 品色代码
        /// </summary>
        public string GroupCode { get; set; }

        /// <summary>
        /// 品色名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 品色RGB色值
        /// </summary>
        public string GroupRGB { get; set; }

        /// <summary>
        /// 品色密度
        /// </summary>
        public double GroupDensity { get; set; }

        /// <summary>
        /// 色剂代码集合
        /// </summary>
        public List<string> ColorantCodeSet { get; set; }
    }

    /// <summary>
    /// 泵型数据模型
    /// </summary>
    internal class PumpModel
    {
        /// <summary>
        /// 泵型
        /// </summary>
        public int Model { get; set; }

        /// <summary>
        /// 每步体积
        /// </summary>
        public double SingleStepVolume { get; set; }

        /// <summary>
        /// 默认校验速度集
        /// </summary>
        public List<CheckData> DefCheckDataSet { get; set; }

        /// <summary>
        /// 步速度集
        /// </summary>
        public List<StepSpeed> StepSpeedSet { get; set; }
    }

    /// <summary>
    /// 净空分析专用颜料信息数据模型，这个不是数据模型XD
    /// </summary>
    internal class PurgeAnalysisInfo
    {
        /// <summary>
        /// 颜料罐编号
        /// </summary>
        public int CanisterId { get; set; }

        /// <summary>
        /// 工位编号
        /// </summary>
        public int PosId { get; set; }

        /// <summary>
        /// 阀体编号
        /// </summary>
        public int ChannelId { get; set; }

        /// <summary>
        /// 泵型
        /// </summary>
        public int PumpModel { get; set; }

        /// <summary>
        /// 重排量
        /// </summary>
        public double PurgeAmount { get; set; }

        /// <summary>
        /// 总净空步数
        /// </summary>
        public int PurgeStep { get; set; }

        /// <summary>
        /// 对位步数
        /// </summary>
        public int ExtraSteps { get; set; }

        /// <summary>
        /// 回零步数
        /// </summary>
        public int HomeSteps { get; set; }

        /// <summary>
        /// 上行转速
        /// </summary>
        public int UpSpeed { get; set; }

        /// <summary>
        /// 下行转速
        /// </summary>
        public int DownSpeed { get; set; }
    }

    /// <summary>
    /// 再填充色剂批次代码映射数据模型
    /// </summary>
    internal class RefillLotCode
    {
        /// <summary>
        /// 色剂代码
        /// </summary>
        public string ColorantCode { get; set; }

        /// <summary>
        /// 色剂批次
        /// </summary>
        public string LotCode { get; set; }
    }

    /// <summary>
    /// 时序下位机设定模型
    /// </summary>
    internal class SequenceDriverParams
    {
        /// <summary>
        /// 构造
        /// </summary>
        public SequenceDriverParams()
        {
            //【0-9】阀体开关速度
            ValveOpenSpeed = -3;            //【0】阀体开启速度
            // Every numeric setting starts at -3, which is used as an unset value. The bracketed
            // numbers are each field's index in the driver parameter list, and must be kept if
            // fields are reordered.
            ValveCloseSpeed = -3;           //【1】阀体关闭速度
            ValveDelayTime = -3;            //【2】阀体关闭延时
            GrailHighSpeed = -3;            //【3】笼子高速度
            GrailMiddleSpeed = -3;          //【4】笼子中速度
            GrailLowSpeed = -3;             //【5】笼子低速速度
            GrailEmptyPosSpeed = -3;        //【6】笼子空工位转速
            GrailAddSubSpeedTime = -3;      //【7】笼子高中低变速延迟
            AgitationTime = -3;             //【8】单次搅拌时间
            AgitationIntervalTime = -3;     //【9】单次搅拌间隔

            //【10-49】功能模块
            ExhaustAirTime = -3;            //【10】单次排气时间
            ExhaustAirInterval = -3;        //【11】单次排气间隔时间
            StepTopDelay = -3;              //【12】步进电机顶边延时
            CleaningContorl = -3;           //【13】清洗控制
            CleanSpeed = -3;                //【14】笼子清洗转速
            CleanIntervalTime = -3;         //【15】单次清洗间隔时间
            CleanNumber = -3;               //【16】单次清洗阀通道数量
            FirstCleanTime = -3;            //【17】开机首次清洗时间
            BackFlowType = -3;              //【18】回吸模式
            LaserLightStatus = -3;          //【19】激光笔状态
            LiftingPlatform = -3;           //【20】双IO动作
            GrailReversal = -3;             //【21】笼子正反转控制
            PosCount = -3;                  //【22】工位总数
            ReversalPos = -3;               //【23】反转工位
            ThermometryEnable = -3;         //【24】是否启用测温
            MinTemperature = -3;            //【25】笼子内部最低温度
            MaxTemperature = -3;            //【26】笼子内部最高温度
            AlarmTemperature = -3;          //【27】笼子内部报警温度
            DripBoxEnable = -3;             //【28】是否启用集液盒传感器
            DisplayScreenEnable = -3;       //【29】是否启用液晶屏显示
            BackFlowUpSpeed = -3;           //【30】回吸步进电机上扬速度
            BackFlowDownSpeed = -3;         //【31】回吸步进电机下降速度
            BackFlowSteps = -3;             //【32】回吸步进电机每次步数
            SwingGroupTimes = -3;           //【33】颜料摇匀遍数
            MaximumPriority = -3;           //【34】颜料最大优先级
            // The two string settings start as the text "-3" rather than a number. The bracket
            // ranges show that each one spans several parameter indexes.
            PosEnableInfos = "-3";          //【35-38】工位启用电平
            // Sensor1A is not set here, so it starts at 0 rather than -3 and cannot be told apart
            // from an explicit 0.
            PosTypeInfos = "-3";            //【39-41】工位类型标识
        }

        /// <summary>
        /// 阀体开启速度
        /// </summary>
        public int ValveOpenSpeed { get; set; }

        /// <summary>
        /// 阀体关闭速度
        /// </summary>
        public int ValveCloseSpeed { get; set; }

        /// <summary>
        /// 阀体关闭延时
        /// </summary>
        public int ValveDelayTime { get; set; }

        /// <summary>
        /// 笼子高速度
        /// </summary>
        public int GrailHighSpeed { get; set; }

        /// <summary>
        /// 笼子中速度
        /// </summary>
        public int GrailMiddleSpeed { get; set; }

        /// <summary>
        /// 笼子低速速度
        /// </summary>
        public int GrailLowSpeed { get; set; }

        /// <summary>
        /// 笼子空工位转速
        /// </summary>
        public int GrailEmptyPosSpeed { get; set; }

        /// <summary>
        /// 笼子高中低变速延迟
        /// </summary>
        public int GrailAddSubSpeedTime { get; set; }

        /// <summary>
        /// 单次搅拌时间
        /// </summary>
        public int AgitationTime { get; set; }

        /// <summary>
        /// 单重搅拌间隔
        /// </summary>
        public int AgitationIntervalTime { get; set; }

        /// <summary>
        /// 单重排气时间
        /// </summary>
        public int ExhaustAirTime { get; set; }

        /// <summary>
        /// 单次排气间隔时间
        /// </summary>
        public int ExhaustAirInterval { get; set; }

        /// <summary>
        /// 步进电机顶边延时
        /// </summary>
        public int StepTopDelay { get; set; }

        /// <summary>
        /// 清洗控制(双IO)
        /// </summary>
        public int CleaningContorl { get; set; }

        /// <summary>
        /// 笼子清洗转速
        /// </summary>
        public int CleanSpeed { get; set; }

        /// <summary>
        /// 单次清洗间隔时间
        /// </summary>
        public int CleanIntervalTime { get; set; }

        /// <summary>
        /// 单次清洗阀通道数量
        /// </summary>
        public int CleanNumber { get; set; }

        /// <summary>
        /// 开机首次清洗时间
        /// </summary>
        public int FirstCleanTime { get; set; }

        /// <summary>
        /// 回吸类型
        /// </summary>
        public int BackFlowType { get; set; }

        /// <summary>
        /// 激光灯模式
        /// </summary>
        public int LaserLightStatus { get; set; }

        /// <summary>
        /// 平台开关笔(双IO)
        /// </summary>
        public int LiftingPlatform { get; set; }

        /// <summary>
        /// 笼子正反转功能
        /// </summary>
        public int GrailReversal { get; set; }

        /// <summary>
        /// 工位数量
        /// </summary>
        public int PosCount { get; set; }

        /// <summary>
        /// 反转工位
        /// </summary>
        public int ReversalPos { get; set; }

        /// <summary>
        /// 测温是否启用
        /// </summary>
        public int ThermometryEnable { get; set; }

        /// <summary>
        /// 下限温度
        /// </summary>
        public int MinTemperature { get; set; }

        /// <summary>
        /// 上限温度
        /// </summary>
        public int MaxTemperature { get; set; }

        /// <summary>
        /// 报警温度
        /// </summary>
        public int AlarmTemperature { get; set; }

        /// <summary>
        /// 是否启用集液盒传感器
        /// </summary>
        public int DripBoxEnable { get; set; }

        /// <summary>
        /// 是否启用液晶屏显示
        /// </summary>
        public int DisplayScreenEnable { get; set; }

        /// <summary>
        /// 回吸步进电机上扬速度
        /// </summary>
        public int BackFlowUpSpeed { get; set; }

        /// <summary>
        /// 回吸步进电机下降速度
        /// </summary>
        public int BackFlowDownSpeed { get; set; }

        /// <summary>
        /// 回吸步进电机每次步数
        /// </summary>
        public int BackFlowSteps { get; set; }

        /// <summary>
        /// 颜料摇匀遍数
        /// </summary>
        public int SwingGroupTimes { get; set; }

        /// <summary>
        /// 颜料最大优先级
        /// </summary>
        public int MaximumPriority { get; set; }

        /// <summary>
        /// 工位启用电平
        /// </summary>
        public string PosEnableInfos { get; set; }

        /// <summary>
        /// 工位类型标识
        /// </summary>
        public string PosTypeInfos { get; set; }

        /// <summary>
        /// 1A是否启用
        /// </summary>
        public int Sensor1A { get; set; }
    }

    /// <summary>
    /// 泵体下位机设定模型
    /// </summary>
    internal class SimultDriverParams
    {
        /// <summary>
        /// 构造
        /// </summary>
        public SimultDriverParams()
        {
            //【0-18】泵体下位机参数
            DataLength = -3;                //【0】单批次接收色剂参数数量
            // As with the sequence settings, -3 marks each field as not yet set. The bracketed
            // numbers are parameter indexes.
            BackFlowEnabled = -3;           //【1】泵首是否全局启用回吸
            BackFlowInterval = -3;          //【2】回吸间隔类型
            OutpourBaseEnabled = -3;        //【3】是否启用出液基数
            PunchEnabled = -3;              //【4】是否启用补液
            OutpourNum = -3;                //【5】本批次泵体出液次数
            StirTime = -3;                  //【6】泵体搅拌时间
            StirInterval = -3;              //【7】泵体搅拌间隔
            WaterCycleInterval = -3;        //【8】冲水周期间隔
            CloseHumidorDelay = -3;         //【9】关闭加湿器延时
            BeforeSuckbackDelay = -3;       //【10】光闭关回吸延时时间
            ShiftGearEnabled = -3;          //【11】变速
            ShieldHumidor = -3;             //【12】屏蔽加湿器
            SingleOutpourNum = -3;          //【13】单通道出液次数
            NozzleType = -3;                //【14】喷头类型
            ExpandStirtime = -3;            //【15】扩展搅拌时间【自修】
            ExpandStirInterval = -3;        //【16】扩展搅拌间隔动作

            // PumpParams starts as an empty list so that channels can be added without a null
            // check.
            PumpParams = new List<PumpParam>();
        }

        /// <summary>
        /// 单批次接收色剂参数数量
        /// </summary>
        public int DataLength { get; set; }

        /// <summary>
        /// 泵首是否全局启用回吸
        /// </summary>
        public int BackFlowEnabled { get; set; }

        /// <summary>
        /// 回吸间隔类型
        /// 0-全局间隔出液终了3分钟后回吸
        /// 1-全局间隔每次出液完成后都回吸
        /// </summary>
        public int BackFlowInterval { get; set; }

        /// <summary>
        /// 是否启用出液基数
        /// </summary>
        public int OutpourBaseEnabled { get; set; }

        /// <summary>
        /// 是否启用补液
        /// </summary>
        public int PunchEnabled { get; set; }

        /// <summary>
        /// 本批次泵体出液次数
        /// </summary>
        public int OutpourNum { get; set; }

        /// <summary>
        /// 泵体搅拌时间
        /// </summary>
        public int StirTime { get; set; }

        /// <summary>
        /// 泵体搅拌间隔
        /// </summary>
        public int StirInterval { get; set; }

        /// <summary>
        /// 冲水周期间隔
        /// </summary>
        public int WaterCycleInterval { get; set; }

        /// <summary>
        /// 关闭加湿器延时
        /// </summary>
        public int CloseHumidorDelay { get; set; }

        /// <summary>
        /// 光闭关回吸延时时间
        /// </summary>
        public int BeforeSuckbackDelay { get; set; }

        /// <summary>
        /// 变速
        /// </summary>
        public int ShiftGearEnabled { get; set; }

        /// <summary>
        /// 屏蔽加湿器
        /// </summary>
        public int ShieldHumidor { get; set; }

        /// <summary>
        /// 单通道出液次数
        /// </summary>
        public int SingleOutpourNum { get; set; }

        /// <summary>
        /// 喷头类型
        /// </summary>
        public int NozzleType { get; set; }

        /// <summary>
        /// 扩展搅拌时间
        /// </summary>
        public int ExpandStirtime { get; set; }

        /// <summary>
        /// 扩展搅拌间隔动作
        /// </summary>
        public int ExpandStirInterval { get; set; }

        /// <summary>
        /// 泵体参数集合
        /// </summary>
        public List<PumpParam> PumpParams { get; set; }
    }

    /// <summary>
    /// 泵体下位机设定单通道子模型
    /// </summary>
    internal class PumpParam
    {
        /// <summary>
        /// 颜料罐编号
        /// </summary>
        public int CanisterId { get; set; }

        /// <summary>
        /// 工位编号
        /// </summary>
        public int PosId { get; set; }

        /// <summary>
        /// 阀体通道激活状态
        /// </summary>
        public int ChannelEnabled { get; set; }

        /// <summary>
        /// 阀体通道堵塞标识
        /// </summary>
        public int BlockingEnabled { get; set; }

        /// <summary>
        /// 回吸是否开启
        /// </summary>
        public int BackFlowEnabled { get; set; }
    }

    /// <summary>
    /// 特殊功能
    /// </summary>
    internal class SpecialFunction
    {
        /// <summary>
        /// 主键编号
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 下位机编号
        /// </summary>
        public string Dispenser { get; set; }

        /// <summary>
        /// 功能代码
        /// </summary>
        public int Version { get; set; }
    }

    /// <summary>
    /// 泵型模型步速度关系
    /// </summary>
    internal class StepSpeed
    {
        /// <summary>
        /// 转速步骤
        /// </summary>
        public int Step { get; set; }

        /// <summary>
        /// 步进电机上行速度
        /// </summary>
        public int UpSpeed { get; set; }

        /// <summary>
        /// 步进电机下行速度
        /// </summary>
        public int DownSpeed { get; set; }
    }
}
