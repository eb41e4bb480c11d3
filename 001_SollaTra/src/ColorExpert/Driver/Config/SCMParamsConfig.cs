using System;
using System.Reflection;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// 下位机参数配置
    /// </summary>
    internal class SCMParamsConfig
    {
        /// <summary>
        /// 配置定时阀门开启速度（调整持续时间长短）当前值:256
        /// 配置项默认值 : 256    取值范围[128,256]
        /// </summary>
        public int ValveOpenSpeed { get { return _valveopenspeed; } }
        /// <summary>
        /// 配置定时阀门关闭速度（调整持续时间长短）当前值:256
        /// 配置项默认值 : 256    取值范围[128,256]
        /// </summary>
        public int ValveCloseSpeed { get { return _valveclosespeed; } }
        /// <summary>
        /// 配置电磁阀开闭延迟 当前值:1
        /// 配置项默认值 : 1    取值范围[1,30]
        /// </summary>
        public int ValveDelayTime { get { return _valvedelaytime; } }
        /// <summary>
        /// 配置抓桶上下运转的高速度 当前值:10
        /// 配置项默认值 : 10    取值范围[3,256]
        /// </summary>
        public int GrailHighSpeed { get { return _grailhighspeed; } }
        /// <summary>
        /// 配置抓桶上下运转的中速度 当前值:100
        /// 配置项默认值 : 100    取值范围[5,768]
        /// </summary>
        public int GrailMiddleSpeed { get { return _grailmiddlespeed; } }
        /// <summary>
        /// 配置抓桶上下运转的慢速度 当前值:280
        /// 配置项默认值 : 280    取值范围[8,768]
        /// </summary>
        public int GrailLowSpeed { get { return _graillowspeed; } }
        /// <summary>
        /// 配置抓桶放置空桶的慢速度 当前值:384
        /// 配置项默认值 : 384    取值范围[8,768]
        /// </summary>
        public int GrailEmptyPosSpeed { get { return _grailemptyposspeed; } }
        /// <summary>
        /// 配置抓桶上下运转时速度渐变脉冲的个数 当前值:16
        /// 配置项默认值 : 16    取值范围[4,64]
        /// </summary>
        public int GrailAddSubSpeedTime { get { return _grailaddsubspeedtime; } }
        /// <summary>
        /// 配置搅拌动作阀门开启时间 当前值:10
        /// 配置项默认值 : 10    取值范围[10,300]
        /// </summary>
        public int AgitationTime { get { return _agitationtime; } }
        /// <summary>
        /// 配置搅拌动作间隔时间 当前值:590
        /// 配置项默认值 : 590    取值范围[10,1800]
        /// </summary>
        public int AgitationIntervalTime { get { return _agitationintervaltime; } }
        /// <summary>
        /// 配置排气动作阀门开启时间 当前值:10
        /// 配置项默认值 : 10    取值范围[10,300]
        /// </summary>
        public int ExhaustAirTime { get { return _exhaustairtime; } }
        /// <summary>
        /// 配置排气动作间隔时间 当前值:590
        /// 配置项默认值 : 590    取值范围[10,1800]
        /// </summary>
        public int ExhaustAirInterval { get { return _exhaustairinterval; } }
        /// <summary>
        /// 配置出油两个动作之间的延迟（步进与笛音后延迟） 当前值:1
        /// 配置项默认值 : 1    取值范围[1,30]
        /// </summary>
        public int StepTopDelay { get { return _steptopdelay; } }
        /// <summary>
        /// 配置清洗控制 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int CleaningContorl { get { return _cleaningcontorl; } }
        /// <summary>
        /// 配置清洗速度 当前值:86
        /// 配置项默认值 : 86    取值范围[68,768]
        /// </summary>
        public int CleanSpeed { get { return _cleanspeed; } }
        /// <summary>
        /// 配置清洗间隔时间 当前值:360
        /// 配置项默认值 : 360    取值范围[10,1800]
        /// </summary>
        public int CleanIntervalTime { get { return _cleanintervaltime; } }
        /// <summary>
        /// 配置清洗次数 当前值:15
        /// 配置项默认值 : 15    取值范围[10,900]
        /// </summary>
        public int CleanNumber { get { return _cleannumber; } }
        /// <summary>
        /// 机器开始工作后，间隔多长时间进行首次清洗(总线关掉不算)，作用与搅拌类似 当前值:1
        /// 配置项默认值 : 1    取值范围[1,199]
        /// </summary>
        public int FirstCleanTime { get { return _firstcleantime; } }
        /// <summary>
        /// 配置回流类型 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int BackFlowType { get { return _backflowtype; } }
        /// <summary>
        /// 配置激光防撞检测控制 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int LaserLightStatus { get { return _laserlightstatus; } }
        /// <summary>
        /// 配置抬桶板控制 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int LiftingPlatform { get { return _liftingplatform; } }
        /// <summary>
        /// 配置抓桶反转控制 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int GrailReversal { get { return _grailreversal; } }
        /// <summary>
        /// 配置抓桶位置数目 当前值:0
        /// 配置项默认值 : 0    取值范围[5,10]
        /// </summary>
        public int PosCount { get { return _poscount; } }
        /// <summary>
        /// 配置抓桶反转位置(与监测下摆到位相关) 当前值:0
        /// 配置项默认值 : 0    取值范围[1,9]
        /// </summary>
        public int ReversalPos { get { return _reversalpos; } }
        /// <summary>
        /// 保温柜温度测定控制开关 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int ThermometryEnable { get { return _thermometryenable; } }
        /// <summary>
        /// 保温柜温度下限 当前值:5
        /// 配置项默认值 : 5    取值范围[5,25]
        /// 配置项含义:该变量只与保温柜报警关联，排气由另外的方法进行,记录温度低于下限视报不报警，取决于该值与ThermometryEnable的值
        /// </summary>
        public int MinTemperature { get { return _mintemperature; } }
        /// <summary>
        /// 保温柜温度上限 当前值:45
        /// 配置项默认值 : 45    取值范围[35,70]
        /// 配置项含义:保温柜温度上限取值，排气由器械配置变量记录温度高于上限排气，取决于该值与DispensingMachineThermometryEnable的值
        /// </summary>
        public int MaxTemperature { get { return _maxtemperature; } }
        /// <summary>
        /// 保温柜报警温度差 当前值:8
        /// 配置项默认值 : 8    取值范围[5,25]
        /// 配置项含义:报警温度差 = 记录温度-环境温度
        /// </summary>
        public int AlarmTemperature { get { return _alarmtemperature; } }
        /// <summary>
        /// 配置滴灯控制 当前值:1
        /// 配置项默认值 : 1    取值范围[0,1]
        /// </summary>
        public int DripBoxEnable { get { return _dripboxenable; } }
        /// <summary>
        /// 配置显示屏控制 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// 其它说明 : 取值含义：0 :关闭；1 :打开
        /// </summary>
        public int DisplayScreenEnable { get { return _displayscreenenable; } }
        /// <summary>
        /// 配置电机往上的速度，默认值 当前值:8
        /// 配置项默认值 : 8    取值范围[0,255]
        /// 配置项含义:配置电机往上的速度,该变量是缺省值，函数调用时根据需求定制速度
        /// </summary>
        public int BackFlowUpSpeed { get { return _backflowupspeed; } }
        /// <summary>
        /// 配置电机往下的速度，默认值 当前值:8
        /// 配置项默认值 : 8    取值范围[0,255]
        /// </summary>
        public int BackFlowDownSpeed { get { return _backflowdownspeed; } }
        /// <summary>
        /// 配置反流坦克电机步数,大小和器械结构相关,每个坦克都一样 当前值:2800
        /// 配置项默认值 : 2800    取值范围[1,10000]
        /// 配置项含义:配置反流坦克电机步数,大小和器械结构相关,每个坦克都一样
        /// </summary>
        public int BackFlowSteps { get { return _backflowsteps; } }
        /// <summary>
        /// 配置摇摆组循环次数，三摇 当前值:8
        /// 配置项默认值 : 8    取值范围[1,8]
        /// </summary>
        public int SwingGroupTimes { get { return _swinggrouptimes; } }
        /// <summary>
        /// 18机型优先级配置 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// 配置项含义:针对18机型,101代:虹膜2桶为高优先级  111代:防爆2桶为高优先级，0:101代，1:111代
        /// </summary>
        public int MaximumPriority { get { return _maximumpriority; } }
        /// <summary>
        /// 下位机配置是否允许出油
        /// 使用位 31
        /// </summary>
        public string PosEnableInfos { get { return _posenableinfos; } }
        /// <summary>
        /// 配置桶位类型 当前值:""
        /// 配置项默认值 : ""    长度:32位
        /// 其它说明 : 色泵类型编码
        /// </summary>
        public string PosTypeInfos { get { return _postypeinfos; } }
        /// <summary>
        /// 不明白的项目
        /// 使用位 3
        /// </summary>
        public string PumpSelect { get { return _pumpselect; } }
        /// <summary>
        /// 数据长度 当前值:31
        /// 配置项默认值 : 31    取值范围[30,32]
        /// 其它说明 : 总线发送字节数
        /// </summary>
        public int DataLength { get { return _datalength; } }
        /// <summary>
        /// 控制变量,电机回流使能 当前值:1
        /// 配置项默认值 : 1    取值范围[0,1]
        /// </summary>
        public int BackFlowEnabled { get { return _backflowenabled; } }
        /// <summary>
        /// 控制变量，是否配置出粉筒 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// </summary>
        public int OutpourBaseEnabled { get { return _outpourbaseenabled; } }
        /// <summary>
        /// 控制变量，出油前是否需要冲孔 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// 配置项含义:该变量与冲孔有关
        /// </summary>
        public int PunchEnabled { get { return _punchenabled; } }
        /// <summary>
        /// 每个出油位置包含的油桶个数 当前值:5
        /// 配置项默认值 : 5    取值范围[5,6]
        /// 配置项含义:1 桶号起到6 桶号起,4 桶号起到9 桶号起,底座电机在遍历油桶出油，这个变量配置每个出油位中包含的油桶个数。
        /// </summary>
        public int OutpourNum { get { return _outpournum; } }
        /// <summary>
        /// 配置搅拌的时间 当前值:1
        /// 配置项默认值 : 1    取值范围[1,30]
        /// </summary>
        public int StirTime { get { return _stirtime; } }
        /// <summary>
        /// 配置两次搅拌的时间间隔 当前值:60
        /// 配置项默认值 : 60    取值范围[30,1800]
        /// </summary>
        public int StirInterval { get { return _stirinterval; } }
        /// <summary>
        /// 配置定时约束回流的时间间隔 当前值:4
        /// 配置项默认值 : 4    取值范围[1,30]
        /// </summary>
        public int BackFlowInterval { get { return _backflowinterval; } }
        /// <summary>
        /// 配置循环清洗的时间间隔 当前值:8
        /// 配置项默认值 : 8    取值范围[1,60]
        /// 其它说明 : 单位：分钟
        /// </summary>
        public int WaterCycleInterval { get { return _watercycleinterval; } }
        /// <summary>
        /// 下摆到位后关双工位柜门的延迟时间 当前值:3
        /// 配置项默认值 : 3    取值范围[1,199]
        /// 其它说明 : 配置项目意义：下摆到位后若不能立即执行DC 被动搅拌或开始出油动作，则关闭双工位柜子矮柜门，并延迟TaskWaitLoop20ms 配置项目长度1 byte
        /// </summary>
        public int CloseHumidorDelay { get { return _closehumidordelay; } }
        /// <summary>
        /// 出油前吸回之前延时(单位秒) 当前值:4
        /// 配置项默认值 : 4    取值范围[4,20]
        /// 其它说明 : 配置项目意义：出油前吸回之前延时 配置项目长度1
        /// </summary>
        public int BeforeSuckbackDelay { get { return _beforesuckbackdelay; } }
        /// <summary>
        /// 配置换挡电机控制开关 当前值:0
        /// 配置项默认值 : 0    取值范围[0,1]
        /// 其它说明 : 取值含义：0 :关闭；1 ：打开
        /// </summary>
        public int ShiftGearEnabled { get { return _shiftgearenabled; } }
        /// <summary>
        /// 是否防爆，0不是防爆机型，1为防爆机型 当前值:1
        /// 配置项默认值 : 1    取值范围[0,1]
        /// 其它说明 : 搅拌动作是否需要注意
        /// </summary>
        public int ShieldHumidor { get { return _shieldhumidor; } }
        /// <summary>
        /// 配置定时出油次数，如果按照桶位脉冲走，则为 5 当前值:5
        /// 配置项默认值 : 5    取值范围[1,16]
        /// </summary>
        public int SingleOutpourNum { get { return _singleoutpournum; } }
        /// <summary>
        /// 喷嘴类型(震荡方式不同,0: 电涡 1：电机) 当前值:1
        /// 配置项默认值 : 1    取值范围[0,1]
        /// </summary>
        public int NozzleType { get { return _nozzletype; } }
        /// <summary>
        /// 配置单次出油之后，需要摇几下 当前值:1
        /// 配置项默认值 : 1    取值范围[0,5]
        /// </summary>
        public int ExpandStirtime { get { return _expandstirtime; } }
        /// <summary>
        /// 配置每次单摇之间的时间间隔 当前值:60
        /// 配置项默认值 : 60    取值范围[30,1800]
        /// </summary>
        public int ExpandStirInterval { get { return _expandstirinterval; } }

        //**********************************************
        //下位机参数驱动配置文件(由外部DriverConfigFiles管理)，内部保护单件类
        private static object lockobj = new object();                       //下位机参数驱动类锁对象
        /// <summary>
        /// Single shared instance created on first use of Instance; every caller sees the
        /// parameters of the last dispenser loaded.
        /// </summary>
        private static SCMParamsConfig _scmparamsconfig;                    //下位机参数驱动类对象(下位机参数驱动)
        //------------------------------
        /// <summary>
        /// 电磁阀阀门开启速度
        /// </summary>
        private int _valveopenspeed = 256;                       //配置定时阀门开启速度（调整持续时间长短）当前值:256
        /// <summary>
        /// 电磁阀阀门关闭速度
        /// </summary>
        private int _valveclosespeed = 256;                      //配置定时阀门关闭速度（调整持续时间长短）当前值:256
        /// <summary>
        /// 电磁阀开闭延迟
        /// </summary>
        private int _valvedelaytime = 1;                         //配置电磁阀开闭延迟 当前值:1
        /// <summary>
        /// 抓桶电机上下运行时服务器脉冲高速间隔
        /// </summary>
        private int _grailhighspeed = 10;                        //配置抓桶上下运转的高速度 当前值:10
        /// <summary>
        /// 抓桶电机上下运行时服务器脉冲中间间隔
        /// </summary>
        private int _grailmiddlespeed = 100;                     //配置抓桶上下运转的中速度 当前值:100
        /// <summary>
        /// 抓桶电机上下运行时服务器脉冲低速间隔
        /// </summary>
        private int _graillowspeed = 280;                        //配置抓桶上下运转的慢速度 当前值:280
        /// <summary>
        /// 抓桶电机上下运行时服务器脉冲空桶转间隔
        /// </summary>
        private int _grailemptyposspeed = 384;                   //配置抓桶放置空桶的慢速度 当前值:384
        /// <summary>
        /// 抓桶电机上下运行时加速和减速时的渐变间隔次数
        /// </summary>
        private int _grailaddsubspeedtime = 16;                  //配置抓桶上下运转时速度渐变脉冲的个数 当前值:16
        /// <summary>
        /// 搅拌开启时间
        /// </summary>
        private int _agitationtime = 10;                         //配置搅拌动作阀门开启时间 当前值:10
        /// <summary>
        /// 搅拌的间隔时间
        /// </summary>
        private int _agitationintervaltime = 590;                //配置搅拌动作间隔时间 当前值:590
        /// <summary>
        /// 排气开启时间
        /// </summary>
        private int _exhaustairtime = 10;                        //配置排气动作阀门开启时间 当前值:10
        /// <summary>
        /// 排气的间隔时间
        /// </summary>
        private int _exhaustairinterval = 590;                   //配置排气动作间隔时间 当前值:590
        /// <summary>
        /// 出油动作电磁阀开启和步进开启的间隔时间
        /// </summary>
        private int _steptopdelay = 1;                           //配置出油两个动作之间的延迟（步进与笛音后延迟） 当前值:1
        /// <summary>
        /// 配置清洗控制
        /// </summary>
        private int _cleaningcontorl;                            //配置清洗控制 当前值:0
        /// <summary>
        /// 清洗速度
        /// </summary>
        private int _cleanspeed = 86;                            //配置清洗速度 当前值:86
        /// <summary>
        /// 清洗间隔时间
        /// </summary>
        private int _cleanintervaltime = 360;                    //配置清洗间隔时间 当前值:360
        /// <summary>
        /// 清洗次数
        /// </summary>
        private int _cleannumber = 15;                           //配置清洗次数 当前值:15
        /// <summary>
        /// 第一次清洗在接通电源之后，多长时间进行清洗，单位是min
        /// </summary>
        private int _firstcleantime = 1;                         //机器开始工作后，间隔多长时间进行首次清洗(总线关掉不算)，作用与搅拌类似 当前值:1
        /// <summary>
        /// 配置回流类型
        /// </summary>
        private int _backflowtype;                               //配置回流类型 当前值:0
        /// <summary>
        /// 配置激光防撞检测控制
        /// </summary>
        private int _laserlightstatus;                           //配置激光防撞检测控制 当前值:0
        /// <summary>
        /// 配置抬桶板控制
        /// </summary>
        private int _liftingplatform;                            //配置抬桶板控制 当前值:0
        /// <summary>
        /// 配置抓桶反转控制
        /// </summary>
        private int _grailreversal;                              //配置抓桶反转控制 当前值:0
        /// <summary>
        /// 配置抓桶位置数目
        /// </summary>
        private int _poscount;                                   //配置抓桶位置数目 当前值:0
        /// <summary>
        /// 配置抓桶反转位置(与监测下摆到位相关)
        /// </summary>
        private int _reversalpos;                                //配置抓桶反转位置(与监测下摆到位相关) 当前值:0
        /// <summary>
        /// 保温柜温度测定控制开关
        /// </summary>
        private int _thermometryenable;                          //保温柜温度测定控制开关 当前值:0
        /// <summary>
        /// 保温柜温度下限
        /// </summary>
        private int _mintemperature = 5;                         //保温柜温度下限 当前值:5
        /// <summary>
        /// 保温柜温度上限
        /// </summary>
        private int _maxtemperature = 45;                        //保温柜温度上限 当前值:45
        /// <summary>
        /// 保温柜温度差设置
        /// </summary>
        private int _alarmtemperature = 8;                       //保温柜报警温度差 当前值:8
        /// <summary>
        /// 滴灯控制开关
        /// </summary>
        private int _dripboxenable = 1;                          //配置滴灯控制 当前值:1
        /// <summary>
        /// 显示屏控制开关
        /// </summary>
        private int _displayscreenenable;                        //配置显示屏控制 当前值:0
        /// <summary>
        /// 电机回流的正向速度，这里指电机往上
        /// </summary>
        private int _backflowupspeed = 8;                        //配置电机往上的速度，默认值 当前值:8
        /// <summary>
        /// 电机回流的反向速度，这个时候电机往下
        /// </summary>
        private int _backflowdownspeed = 8;                      //配置电机往下的速度，默认值 当前值:8
        /// <summary>
        /// 电机回流的运行的步数
        /// </summary>
        private int _backflowsteps = 2800;                       //配置反流坦克电机步数 当前值:2800
        /// <summary>
        /// 摇组振动的次数
        /// </summary>
        private int _swinggrouptimes = 8;                        //配置摇摆组循环次数，三摇 当前值:8
        /// <summary>
        /// 18色机柜不同种类的优先级配置
        /// </summary>
        private int _maximumpriority;                            // 18机型优先级配置 当前值:0
        /// <summary>
        /// 下位机配置是否允许出油 0：不允许 1：允许
        /// </summary>
        private string _posenableinfos = "";                     //下位机配置是否允许出油
        /// <summary>
        /// 配置桶位类型
        /// </summary>
        private string _postypeinfos = "";                       //配置桶位类型 当前值:""
        /// <summary>
        /// Loaded from Simult/PumpSelect and kept as text; 32 characters, one per position.
        /// </summary>
        private string _pumpselect = "00000000000000001111111111111111"; //不明白的项目
        /// <summary>
        /// 下位机配置长度（单位字节）
        /// </summary>
        private int _datalength = 31;                            //数据长度 当前值:31
        /// <summary>
        /// 回流功能是否启动
        /// </summary>
        private int _backflowenabled = 1;                        //控制变量,电机回流使能 当前值:1
        /// <summary>
        /// 出粉拖盘是否使用
        /// </summary>
        private int _outpourbaseenabled;                         //控制变量，是否配置出粉筒 当前值:0
        /// <summary>
        /// 是否在出油前先冲孔再出油
        /// </summary>
        private int _punchenabled;                               //控制变量，出油前是否需要冲孔 当前值:0
        /// <summary>
        /// 出油时步进电机移动位置的桶数量
        /// </summary>
        private int _outpournum = 5;                             //每个出油位置包含的油桶个数 当前值:5
        /// <summary>
        /// 搅拌动作电磁阀开启的时间（单位秒）
        /// </summary>
        private int _stirtime = 1;                               //配置搅拌的时间 当前值:1
        /// <summary>
        /// 两次搅拌的间隔时间（单位秒）
        /// </summary>
        private int _stirinterval = 60;                          //配置两次搅拌的时间间隔 当前值:60
        /// <summary>
        /// 反流的间隔时间（单位分钟）
        /// </summary>
        private int _backflowinterval = 4;                       //配置定时约束回流的时间间隔 当前值:4
        /// <summary>
        /// 腔体冲洗的间隔时间（单位分钟）
        /// </summary>
        private int _watercycleinterval = 8;                     //配置循环清洗的时间间隔 当前值:8
        /// <summary>
        /// 下摆到位后关双工位柜门的延迟时间
        /// </summary>
        private int _closehumidordelay = 3;                      //下摆到位后关双工位柜门的延迟时间 当前值:3
        /// <summary>
        /// 出油前吸回之前延时
        /// </summary>
        private int _beforesuckbackdelay = 4;                    //出油前吸回之前延时(单位秒) 当前值:4
        /// <summary>
        /// 换挡电机控制开关
        /// </summary>
        private int _shiftgearenabled;                           //配置换挡电机控制开关 当前值:0
        /// <summary>
        /// 是否防爆，0不是防爆机型，1为防爆机型
        /// </summary>
        private int _shieldhumidor = 1;                          //是否防爆，0不是防爆机型，1为防爆机型 当前值:1
        /// <summary>
        /// 配置定时出油次数
        /// </summary>
        private int _singleoutpournum = 5;                       //配置定时出油次数，如果按照桶位脉冲走，则为 5 当前值:5
        /// <summary>
        /// 喷嘴类型
        /// </summary>
        private int _nozzletype = 1;                             //喷嘴类型(震荡方式不同,0: 电涡 1：电机) 当前值:1
        /// <summary>
        /// 配置单次出油之后
        /// </summary>
        private int _expandstirtime = 1;                         //配置单次出油之后，需要摇几下 当前值:1
        /// <summary>
        /// 配置每次单摇之间的时间间隔
        /// </summary>
        private int _expandstirinterval = 60;                    // 配置每次单摇之间的时间间隔 当前值:60
        /// <summary>
        /// 下位机参数驱动类构造
        /// </summary>
        private SCMParamsConfig()
        {
            // A null document makes the load fall back to the default parameter file named in
            // Configuration.
            LoadSCMParams(null);
        }
        /// <summary>
        /// 仅使用内置默认值构造
        /// </summary>
        private SCMParamsConfig(bool builtindefaults)
        {
        }
        /// <summary>
        /// 将所有字段恢复为内置默认值
        /// </summary>
        private void ResetToBuiltInDefaults()
        {
            SCMParamsConfig defaults = new SCMParamsConfig(true);
            foreach (FieldInfo field in typeof(SCMParamsConfig).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                field.SetValue(this, field.GetValue(defaults));
            }
        }
        /// <summary>
        /// 获取下位机参数驱动类实例
        /// </summary>
        public static SCMParamsConfig Instance
        {
            get
            {
                // The lock stops two threads from each building an instance and reading the file
                // twice.
                lock (lockobj)
                {
                    if (_scmparamsconfig == null)
                    {
                        _scmparamsconfig = new SCMParamsConfig();
                    }
                }
                // Returned outside the lock; once set, the field never changes back to null.
                return _scmparamsconfig;
            }
        }

        /// <summary>
        /// Code of the dispenser whose file was last loaded; a repeated code skips the reload.
        /// </summary>
        private string currentdrivercode;

        /// <summary>
        /// 根据dispensercode初始化SCM参数
        /// </summary>
        /// <param name="dispensercode"></param>
        public void InitSCMParams(string dispensercode)
        {
            // A failed load leaves the code null, so the next call with the same code tries the
            // file again.
            if (currentdrivercode != dispensercode)
            {
                ResetToBuiltInDefaults();
                XDocument scmpxd = null;
                try
                {
                    // Path pattern is DispensersPath\code\code plus the SCMP extension, one folder
                    // per dispenser.
                    scmpxd = XmlHelper.LoadXDocument(Configuration.DispensersPath + "\\" + dispensercode + "\\" + dispensercode + Configuration.SCMPExtension);
                    currentdrivercode = dispensercode;
                }
                catch
                {
                    // A missing or broken dispenser file falls back to the default parameter file
                    // instead of failing.
                    scmpxd = null;
                    currentdrivercode = null;
                }
                // Fields were reset to the built-in defaults above, so a partial file overlays
                // the built-in defaults, not the previous dispenser's settings.
                LoadSCMParams(scmpxd);
            }
        }
        /// <summary>
        /// 加载下位机配置
        /// </summary>
        private void LoadSCMParams(XDocument xdoc)
        {
            // Any failure is only logged; fields read before the failure keep their new values and
            // the rest keep their old ones.
            try
            {
                if (xdoc == null)
                {
                    xdoc = XmlHelper.LoadXDocument(Configuration.SCMParamsConfigName);
                }
                // Sequence and Simult are read independently; a missing group leaves all of its
                // fields unchanged.
                XElement pexe = xdoc.Root.Element("Sequence");
                if (pexe != null)
                {
                    //电磁阀阀门开启速度 配置定时阀门开启速度（调整持续时间长短）当前值:256
                    _valveopenspeed = XmlHelper.GetItemValue(pexe, "ValveOpenSpeed", _valveopenspeed);
                    //电磁阀阀门关闭速度 配置定时阀门关闭速度（调整持续时间长短）当前值:256
                    _valveclosespeed = XmlHelper.GetItemValue(pexe, "ValveCloseSpeed", _valveclosespeed);
                    //电磁阀开闭延迟 配置电磁阀开闭延迟 当前值:1
                    _valvedelaytime = XmlHelper.GetItemValue(pexe, "ValveDelayTime", _valvedelaytime);
                    //抓桶电机上下运行时服务器脉冲高速间隔 配置抓桶上下运转的高速度 当前值:10
                    _grailhighspeed = XmlHelper.GetItemValue(pexe, "GrailHighSpeed", _grailhighspeed);
                    //抓桶电机上下运行时服务器脉冲中间间隔 配置抓桶上下运转的中速度 当前值:100
                    _grailmiddlespeed = XmlHelper.GetItemValue(pexe, "GrailMiddleSpeed", _grailmiddlespeed);
                    //抓桶电机上下运行时服务器脉冲低速间隔 配置抓桶上下运转的慢速度 当前值:280
                    _graillowspeed = XmlHelper.GetItemValue(pexe, "GrailLowSpeed", _graillowspeed);
                    //抓桶电机上下运行时服务器脉冲空桶转间隔 配置抓桶放置空桶的慢速度 当前值:384
                    _grailemptyposspeed = XmlHelper.GetItemValue(pexe, "GrailEmptyPosSpeed", _grailemptyposspeed);
                    //抓桶电机上下运行时加速和减速时的渐变间隔次数 配置抓桶上下运转时速度渐变脉冲的个数 当前值:16
                    _grailaddsubspeedtime = XmlHelper.GetItemValue(pexe, "GrailAddSubSpeedTime", _grailaddsubspeedtime);
                    //搅拌开启时间 配置搅拌动作阀门开启时间 当前值:10
                    _agitationtime = XmlHelper.GetItemValue(pexe, "AgitationTime", _agitationtime);
                    //搅拌的间隔时间 配置搅拌动作间隔时间 当前值:590
                    _agitationintervaltime = XmlHelper.GetItemValue(pexe, "AgitationIntervalTime", _agitationintervaltime);
                    //排气开启时间 配置排气动作阀门开启时间 当前值:10
                    _exhaustairtime = XmlHelper.GetItemValue(pexe, "ExhaustAirTime", _exhaustairtime);
                    //排气的间隔时间 配置排气动作间隔时间 当前值:590
                    _exhaustairinterval = XmlHelper.GetItemValue(pexe, "ExhaustAirInterval", _exhaustairinterval);
                    //出油动作电磁阀开启和步进开启的间隔时间 配置出油两个动作之间的延迟（步进与笛音后延迟） 当前值:1
                    _steptopdelay = XmlHelper.GetItemValue(pexe, "StepTopDelay", _steptopdelay);
                    //配置清洗控制 配置清洗控制 当前值:0
                    _cleaningcontorl = XmlHelper.GetItemValue(pexe, "CleaningContorl", _cleaningcontorl);
                    //清洗速度 配置清洗速度 当前值:86
                    _cleanspeed = XmlHelper.GetItemValue(pexe, "CleanSpeed", _cleanspeed);
                    //清洗间隔时间 配置清洗间隔时间 当前值:360
                    _cleanintervaltime = XmlHelper.GetItemValue(pexe, "CleanIntervalTime", _cleanintervaltime);
                    //清洗次数 配置清洗次数 当前值:15
                    _cleannumber = XmlHelper.GetItemValue(pexe, "CleanNumber", _cleannumber);
                    //第一次清洗在接通电源之后，多长时间进行清洗，单位是min 机器开始工作后，间隔多长时间进行首次清洗(总线关掉不算)，作用与搅拌类似 当前值:1
                    _firstcleantime = XmlHelper.GetItemValue(pexe, "FirstCleanTime", _firstcleantime);
                    //配置回流类型 配置回流类型 当前值:0
                    _backflowtype = XmlHelper.GetItemValue(pexe, "BackFlowType", _backflowtype);
                    //配置激光防撞检测控制 配置激光防撞检测控制 当前值:0
                    _laserlightstatus = XmlHelper.GetItemValue(pexe, "LaserLightStatus", _laserlightstatus);
                    //配置抬桶板控制 配置抬桶板控制 当前值:0
                    _liftingplatform = XmlHelper.GetItemValue(pexe, "LiftingPlatform", _liftingplatform);
                    //配置抓桶反转控制 配置抓桶反转控制 当前值:0
                    _grailreversal = XmlHelper.GetItemValue(pexe, "GrailReversal", _grailreversal);
                    //配置抓桶位置数目 配置抓桶位置数目 当前值:0
                    _poscount = XmlHelper.GetItemValue(pexe, "PosCount", _poscount);
                    //配置抓桶反转位置(与监测下摆到位相关) 配置抓桶反转位置(与监测下摆到位相关) 当前值:0
                    _reversalpos = XmlHelper.GetItemValue(pexe, "ReversalPos", _reversalpos);
                    //保温柜温度测定控制开关 保温柜温度测定控制开关 当前值:0
                    _thermometryenable = XmlHelper.GetItemValue(pexe, "ThermometryEnable", _thermometryenable);
                    //保温柜温度下限 保温柜温度下限 当前值:5
                    _mintemperature = XmlHelper.GetItemValue(pexe, "MinTemperature", _mintemperature);
                    //保温柜温度上限 保温柜温度上限 当前值:45
                    _maxtemperature = XmlHelper.GetItemValue(pexe, "MaxTemperature", _maxtemperature);
                    //保温柜温度差设置 保温柜报警温度差 当前值:8
                    _alarmtemperature = XmlHelper.GetItemValue(pexe, "AlarmTemperature", _alarmtemperature);
                    //配置滴灯控制 配置滴灯控制 当前值:1
                    _dripboxenable = XmlHelper.GetItemValue(pexe, "DripBoxEnable", _dripboxenable);
                    //配置显示屏控制 配置显示屏控制 当前值:0
                    _displayscreenenable = XmlHelper.GetItemValue(pexe, "DisplayScreenEnable", _displayscreenenable);
                    //配置电机往上的速度，默认值 配置电机往上的速度，默认值 当前值:8
                    _backflowupspeed = XmlHelper.GetItemValue(pexe, "BackFlowUpSpeed", _backflowupspeed);
                    //配置电机往下的速度，默认值 配置电机往下的速度，默认值 当前值:8
                    _backflowdownspeed = XmlHelper.GetItemValue(pexe, "BackFlowDownSpeed", _backflowdownspeed);
                    //配置反流坦克电机步数 配置反流坦克电机步数,大小和器械结构相关,每个坦克都一样 当前值:2800
                    _backflowsteps = XmlHelper.GetItemValue(pexe, "BackFlowSteps", _backflowsteps);
                    //配置摇摆组循环次数，三摇 配置摇摆组循环次数，三摇 当前值:8
                    _swinggrouptimes = XmlHelper.GetItemValue(pexe, "SwingGroupTimes", _swinggrouptimes);
                    //18机型优先级配置 配置18机型优先级,101代:虹膜2桶为高优先级  111代:防爆2桶为高优先级，0:101代，1:111代 当前值:0
                    _maximumpriority = XmlHelper.GetItemValue(pexe, "MaximumPriority", _maximumpriority);
                    //配置桶位出油输出位 这里的配置需要数据库开启权限配置同意改变后才能改变（+预留两位？）
                    _posenableinfos = XmlHelper.GetItemValue(pexe, "PosEnableInfos", _posenableinfos);
                    //配置桶位类型 这里的配置需要数据库开启权限配置同意改变后才能改变（+预留两位？）
                    _postypeinfos = XmlHelper.GetItemValue(pexe, "PosTypeInfos", _postypeinfos);
                }

                // Simult holds the bus settings such as data length and pump selection.
                XElement sexe = xdoc.Root.Element("Simult");
                if (sexe != null)
                {
                    //数据长度 配置总线长度 当前值:31
                    _datalength = XmlHelper.GetItemValue(sexe, "DataLength", _datalength);
                    //0000 0000 0000 0000 1111 1111 1111 1111
                    _pumpselect = XmlHelper.GetItemValue(sexe, "PumpSelect", _pumpselect);
                    //控制变量,电机回流使能 配置允许启动反流 当前值:1
                    _backflowenabled = XmlHelper.GetItemValue(sexe, "BackFlowEnabled", _backflowenabled);
                    //控制变量，是否配置出粉筒 配置不出粉筒 当前值:0
                    _outpourbaseenabled = XmlHelper.GetItemValue(sexe, "OutpourBaseEnabled", _outpourbaseenabled);
                    //控制变量，出油前是否需要冲孔 配置不冲孔 当前值:0
                    _punchenabled = XmlHelper.GetItemValue(sexe, "PunchEnabled", _punchenabled);
                    //每个出油位置包含的油桶个数 这个变量配置每个出油位中包含的油桶个数 当前值:5
                    _outpournum = XmlHelper.GetItemValue(sexe, "OutpourNum", _outpournum);
                    //配置搅拌的时间 配置搅拌的时间 当前值:1
                    _stirtime = XmlHelper.GetItemValue(sexe, "StirTime", _stirtime);
                    //配置两次搅拌的时间间隔 配置两次搅拌的时间间隔 当前值:60
                    _stirinterval = XmlHelper.GetItemValue(sexe, "StirInterval", _stirinterval);
                    //配置定时约束回流的时间间隔 配置定时约束回流的时间间隔 当前值:4
                    _backflowinterval = XmlHelper.GetItemValue(sexe, "BackFlowInterval", _backflowinterval);
                    //配置循环清洗的时间间隔 配置循环清洗的时间间隔 当前值:8
                    _watercycleinterval = XmlHelper.GetItemValue(sexe, "WaterCycleInterval", _watercycleinterval);
                    //下摆到位后关双工位柜门的延迟时间 配置下摆到位后关双工位柜门的延迟时间 当前值:3
                    _closehumidordelay = XmlHelper.GetItemValue(sexe, "CloseHumidorDelay", _closehumidordelay);
                    //出油前吸回之前延时(单位秒) 配置出油延时 当前值:4
                    _beforesuckbackdelay = XmlHelper.GetItemValue(sexe, "BeforeSuckbackDelay", _beforesuckbackdelay);
                    //配置换挡电机控制开关 配置换挡电机控制开关 当前值:0
                    _shiftgearenabled = XmlHelper.GetItemValue(sexe, "ShiftGearEnabled", _shiftgearenabled);
                    //是否防爆，0不是防爆机型，1为防爆机型 配置是否防爆，0不是防爆机型，1为防爆机型 当前值:1
                    _shieldhumidor = XmlHelper.GetItemValue(sexe, "ShieldHumidor", _shieldhumidor);
                    //配置定时出油次数，如果按照桶位脉冲走，则为 5 当前值:5
                    _singleoutpournum = XmlHelper.GetItemValue(sexe, "SingleOutpourNum", _singleoutpournum);
                    //喷嘴类型(震荡方式不同,0: 电涡 1：电机) 喷嘴类型(震荡方式不同,,0: 电涡 1：电机)  当前值:1
                    _nozzletype = XmlHelper.GetItemValue(sexe, "NozzleType", _nozzletype);
                    //配置单次出油之后，需要摇几下 当前值:1
                    _expandstirtime = XmlHelper.GetItemValue(sexe, "ExpandStirtime", _expandstirtime);
                    //配置每次单摇之间的时间间隔 配置每次单摇之间的时间间隔 当前值:60
                    _expandstirinterval = XmlHelper.GetItemValue(sexe, "ExpandStirInterval", _expandstirinterval);
                }
            }
            catch (Exception ex)
            {
                // A failed load leaves the instance usable with whatever values it held.
                XmlHelper.WriteErrorLog(ex);
            }
        }
    }
}
