/*
 * Holds one dispenser's driver settings in memory, loaded from the XML documents that
 * DriverConfigFiles opens for a dispenser code, and writes changes back to them. The constructor
 * reads each section (Dispenser, Agitation, AutoDensity, Punch, ElectronScale, ReTryError) into
 * private fields, then builds the canister, channel and pump-type sub-configs from the same file
 * set. Most property setters only update a field and raise one of six section flags. Nothing
 * reaches the document until SaveConfig copies the flagged sections into it and saves, while
 * CancelSaveConfig reloads the flagged sections from it. PortCode through SavePortCode,
 * DispensedTimes and MaintenanceTime are written and saved at once instead. Two scale threshold
 * strings are also parsed into sorted lists, which GetRepairPercent and GetRangeTolerance search
 * by target amount.
 */
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// An instance is usable only after the constructor has run LoadFiles and then LoadDatas.
    /// Canisters, Channels, PumpTypes and StartParameter depend on objects created at the very end
    /// of LoadDatas. Each instance creates its own DriverConfigFiles object in LoadFiles.
    /// </summary>
    internal class DispenserConfig
    {
        // 驱动配置相关文件
        private DriverConfigFiles driverfiles;
        // 配色仪配置是否有改变
        private bool dispenserchanged = false;
        /// <summary>
        /// Together with dispenserchanged, each of these six flags tracks one XML section:
        /// Dispenser, Agitation, AutoDensity, Punch, ElectronScale and ReTryError. Setters raise a
        /// flag only on a real value change. SaveConfig writes only the flagged sections, and
        /// CancelSave reloads only the flagged ones. A setter that raised the wrong flag would
        /// leave its value unsaved or unreverted.
        /// </summary>
        private bool agitationchanged = false;
        private bool autodensitychanged = false;
        private bool punchchanged = false;
        private bool scalechanged = false;
        private bool retrychchanged = false;


        #region Properties
        // 配色仪名称
        private string _dispensercode = "";
        /// <summary>
        /// Read-only. It starts as the constructor argument, which LoadFiles uses to open the
        /// files. LoadDriverBaseDatas then replaces it with the DispenserCode item of the Dispenser
        /// section, or "" when that item is absent. SetDriverBaseDatas never writes it back.
        /// </summary>
        public string DispenserCode
        {
            get { return _dispensercode; }
        }
        // 配色仪型号
        private string _dispensermodel = "";
        /// <summary>
        /// Loaded from the Dispenser section only. It has no setter and SetDriverBaseDatas does not
        /// write it, so nothing in this class changes it after loading.
        /// </summary>
        public string DispenserModel
        {
            get { return _dispensermodel; }
        }
        /// <summary>
        /// Raw text of the DispenserType item. SetDispenserType parses it, ignoring case, into the
        /// dispensertype enum field, and that enum field is what the DispenserType property and
        /// LoadDatas use. The text is not written back on save.
        /// </summary>
        private string _dispensertype = "SingleSequenceDispense";
        // 配色仪类型
        private DispenserType dispensertype;
        public DispenserType DispenserType
        {
            get { return dispensertype; }
        }
        // 协议  
        private string _protocol = "SerialPort";
        /// <summary>
        /// Sets the pattern for the Dispenser-section setters below. Assigning the same value does
        /// nothing, so dispenserchanged is raised only on a real change, and re-entering unchanged
        /// values leaves ConfigIsChanged false. The value is not checked here; CheckPortType checks
        /// it against PortType only when the section is loaded.
        /// </summary>
        public string Protocol
        {
            get { return _protocol; }
            set
            {
                if (_protocol != value)
                {
                    _protocol = value;
                    dispenserchanged = true;
                }
            }
        }
        // 端口
        private string _portcode = "";
        /// <summary>
        /// Setting this property leaves the file write to SaveConfig. SavePortCode instead writes
        /// and saves the file at once, and it does not raise dispenserchanged.
        /// </summary>
        public string PortCode
        {
            get { return _portcode; }
            set
            {
                if (_portcode != value)
                {
                    _portcode = value;
                    dispenserchanged = true;
                }
            }
        }
        // Pos头数量
        private int _poscount = 16;
        public int PosCount
        {
            get { return _poscount; }
            set
            {
                if (_poscount != value)
                {
                    _poscount = value;
                    dispenserchanged = true;
                }
            }
        }
        // 半自动
        private int _semiautomatic = 0;
        public int Semiautomatic
        {
            get { return _semiautomatic; }
            set
            {
                if (_semiautomatic != value)
                {
                    _semiautomatic = value;
                    dispenserchanged = true;
                }
            }
        }
        // 单头击穿标志
        private int _singleposflag = 0;
        public int SinglePosFlag
        {
            get { return _singleposflag; }
            set
            {
                if (_singleposflag != value)
                {
                    _singleposflag = value;
                    dispenserchanged = true;
                }
            }
        }
        // 击穿弹框
        private int _displaylaserposdialog = 0;
        public int DisplayLaserPosDialog
        {
            get { return _displaylaserposdialog; }
            set
            {
                if (_displaylaserposdialog != value)
                {
                    _displaylaserposdialog = value;
                    dispenserchanged = true;
                }
            }
        }
        // 需要配色中止ACK
        private int _abortack = 0;
        public int AbortACK
        {
            get { return _abortack; }
            set
            {
                if (_abortack != value)
                {
                    _abortack = value;
                    dispenserchanged = true;
                }
            }
        }
        // 配色仪是否安装搅拌装置 (1：装有搅拌装置)
        private int _agitation = 1;
        /// <summary>
        /// This flag belongs to the Dispenser section and raises dispenserchanged. The separate
        /// AgitationInstalled property belongs to the Agitation section and raises
        /// agitationchanged.
        /// </summary>
        public int Agitation
        {
            get { return _agitation; }
            set
            {
                if (_agitation != value)
                {
                    _agitation = value;
                    dispenserchanged = true;
                }
            }
        }
        // 是否安装进排风装置(1：装有进排风装置)
        private int _exhaustair = 0;
        public int ExhaustAir
        {
            get { return _exhaustair; }
            set
            {
                if (_exhaustair != value)
                {
                    _exhaustair = value;
                    dispenserchanged = true;
                }
            }
        }
        // 内部排风风机
        private int _innerexhaustair = 0;
        public int InnerExhaustAir
        {
            get { return _innerexhaustair; }
            set
            {
                if (_innerexhaustair != value)
                {
                    _innerexhaustair = value;
                    dispenserchanged = true;
                }
            }
        }
        // 是否安装回洗装置
        private int _backflow = 0;
        public int BackFlow
        {
            get { return _backflow; }
            set
            {
                if (_backflow != value)
                {
                    _backflow = value;
                    dispenserchanged = true;
                }
            }
        }
        // 回洗装置分组
        private int _backflowgroupcount = 4;
        public int BackFlowGroupCount
        {
            get { return _backflowgroupcount; }
            set
            {
                if (_backflowgroupcount != value)
                {
                    _backflowgroupcount = value;
                    dispenserchanged = true;
                }
            }
        }
        // 是否安装通道清洗装置(1：装有通道清洗装置)
        private int _purge = 0;
        public int Purge
        {
            get { return _purge; }
            set
            {
                if (_purge != value)
                {
                    _purge = value;
                    dispenserchanged = true;
                }
            }
        }
        // 通道清洗装置分组
        private int _purgegroupcount = 32;
        public int PurgeGroupCount
        {
            get { return _purgegroupcount; }
            set
            {
                if (_purgegroupcount != value)
                {
                    _purgegroupcount = value;
                    dispenserchanged = true;
                }
            }
        }
        // 是否安装补水装置 (1:装有补水装置)
        private int _humidor = 1;
        public int Humidor
        {
            get { return _humidor; }
            set
            {
                if (_humidor != value)
                {
                    _humidor = value;
                    dispenserchanged = true;
                }
            }
        }
        // 紧急清洗
        private int _rushcleansing = 0;
        public int RushCleansing
        {
            get { return _rushcleansing; }
            set
            {
                if (_rushcleansing != value)
                {
                    _rushcleansing = value;
                    dispenserchanged = true;
                }
            }
        }
        // 紧急清洗吸排圈数
        private int _rushturnsnumber = 4;
        public int RushTurnsNumber
        {
            get { return _rushturnsnumber; }
            set
            {
                if (_rushturnsnumber != value)
                {
                    _rushturnsnumber = value;
                    dispenserchanged = true;
                }
            }
        }
        // 吸液深度控制
        private int _suckbackmoto = 0;
        public int SuckBackMoto
        {
            get { return _suckbackmoto; }
            set
            {
                if (_suckbackmoto != value)
                {
                    _suckbackmoto = value;
                    dispenserchanged = true;
                }
            }
        }
        // 紧排风装置
        private int _exhaustwind = 0;
        public int ExhaustWind
        {
            get { return _exhaustwind; }
            set
            {
                if (_exhaustwind != value)
                {
                    _exhaustwind = value;
                    dispenserchanged = true;
                }
            }
        }
        // 转盘功能
        private int _rotateturntable = 0;
        public int RotateTurntable
        {
            get { return _rotateturntable; }
            set
            {
                if (_rotateturntable != value)
                {
                    _rotateturntable = value;
                    dispenserchanged = true;
                }
            }
        }
        // 无响应超时时间(s)
        private int _noresponsetimeout = 6;
        public int NoResponseTimeout
        {
            get { return _noresponsetimeout; }
            set
            {
                if (_noresponsetimeout != value)
                {
                    _noresponsetimeout = value;
                    dispenserchanged = true;
                }
            }
        }
        // 门打开提示
        private int _showdooropendtips = 0;
        public int ShowDoorOpendTips
        {
            get { return _showdooropendtips; }
            set
            {
                if (_showdooropendtips != value)
                {
                    _showdooropendtips = value;
                    dispenserchanged = true;
                }
            }
        }
        // 锁门感应开关信号 (1:锁门感应开关信号为厂常开,0:默认厂常闭)
        private int _checkdoorsingal = 1;
        /// <summary>
        /// This value is also the first digit after the leading 1 in StartParameter. Any value
        /// other than 0 or 1 makes that getter throw.
        /// </summary>
        public int CheckDoorSingal
        {
            get { return _checkdoorsingal; }
            set
            {
                if (_checkdoorsingal != value)
                {
                    _checkdoorsingal = value;
                    dispenserchanged = true;
                }
            }
        }
        // 检测罐的位置  0:不检测. 1:检测
        private int _checkcanpostion = 1;
        /// <summary>
        /// This value is the third of the four digits after the leading 1 in StartParameter. Like
        /// CheckDoorSingal, it must stay at 0 or 1 for that getter to parse.
        /// </summary>
        public int CheckCanPostion
        {
            get { return _checkcanpostion; }
            set
            {
                if (_checkcanpostion != value)
                {
                    _checkcanpostion = value;
                    dispenserchanged = true;
                }
            }
        }
        // 允许工控机下发系统参数 0:不允许. 1:允许
        private int _canmodifyparams = 1;
        public int CanModifyParams
        {
            get { return _canmodifyparams; }
            set
            {
                if (_canmodifyparams != value)
                {
                    _canmodifyparams = value;
                    dispenserchanged = true;
                }
            }
        }
        // 是否需要判断接收数据的校验位 (1:默认判.灯箱的校验位到2:签名即可的修改为0)
        private int _checkparitybit = 1;
        public int CheckParityBit
        {
            get { return _checkparitybit; }
            set
            {
                if (_checkparitybit != value)
                {
                    _checkparitybit = value;
                    dispenserchanged = true;
                }
            }
        }
        // 限制工控机下发机器的最大量
        private int _limitcomputer = 0;
        public int LimitComputer
        {
            get { return _limitcomputer; }
            set
            {
                if (_limitcomputer != value)
                {
                    _limitcomputer = value;
                    dispenserchanged = true;
                }
            }
        }
        // 检测配色仪与工控机的配置版本
        private int _checkversion = 0;
        public int CheckVersion
        {
            get { return _checkversion; }
            set
            {
                if (_checkversion != value)
                {
                    _checkversion = value;
                    dispenserchanged = true;
                }
            }
        }
        // SCM程序版本
        private int _scmversion = 0;
        public int SCMVersion
        {
            get { return _scmversion; }
            set
            {
                if (_scmversion != value)
                {
                    _scmversion = value;
                    dispenserchanged = true;
                }
            }
        }
        // 显示计划调色次数
        private int _planneddispensetimes = 0;
        public int PlannedDispenseTimes
        {
            get { return _planneddispensetimes; }
            set
            {
                if (_planneddispensetimes != value)
                {
                    _planneddispensetimes = value;
                    dispenserchanged = true;
                }
            }
        }
        // 调色仪已调色调色次数
        private int _dispensetimes = 0;
        /// <summary>
        /// Unlike the flagged setters, this writes the count into the separate Lev document and
        /// saves it at once through SaveDispensedTimes. The field changes only when that save
        /// succeeds, so a failed save keeps the old count and leaves nothing pending. No section
        /// flag is raised for it.
        /// </summary>
        public int DispensedTimes
        {
            get { return _dispensetimes; }
            set
            {
                if (_dispensetimes != value)
                {
                    if (SaveDispensedTimes(value))
                    {
                        _dispensetimes = value;
                    }
                }
            }
        }
        // 配色补偿
        private int _backflowafteraddcolor = 0;
        public int BackFlowAfterAddColor
        {
            get { return _backflowafteraddcolor; }
            set
            {
                if (_backflowafteraddcolor != value)
                {
                    _backflowafteraddcolor = value;
                    dispenserchanged = true;
                }
            }
        }
        // 配色前回洗
        private int _backflowbeforedispense = 0;
        public int BackFlowBeforeDispense
        {
            get { return _backflowbeforedispense; }
            set
            {
                if (_backflowbeforedispense != value)
                {
                    _backflowbeforedispense = value;
                    dispenserchanged = true;
                }
            }
        }
        // 电机反转 
        private int _grailreversal = 0;
        public int GrailReversal
        {
            get { return _grailreversal; }
            set
            {
                if (_grailreversal != value)
                {
                    _grailreversal = value;
                    dispenserchanged = true;
                }
            }
        }
        // 通知灯箱下发配方
        private int _notifydispenser = 0;
        public int NotifyDispenser
        {
            get { return _notifydispenser; }
            set
            {
                if (_notifydispenser != value)
                {
                    _notifydispenser = value;
                    dispenserchanged = true;
                }
            }
        }
        // 预混罐检测开关
        private int _prefillcanchecked = 0;
        public int PrefillCanChecked
        {
            get { return _prefillcanchecked; }
            set
            {
                if (_prefillcanchecked != value)
                {
                    _prefillcanchecked = value;
                    dispenserchanged = true;
                }
            }
        }
        // 罐存量检查开关
        private int _productchecked = 0;
        public int ProductChecked
        {
            get { return _productchecked; }
            set
            {
                if (_productchecked != value)
                {
                    _productchecked = value;
                    dispenserchanged = true;
                }
            }
        }
        // 配色扫描加漆
        private int _scanaddingcolor = 0;
        public int ScanAddingColor
        {
            get { return _scanaddingcolor; }
            set
            {
                if (_scanaddingcolor != value)
                {
                    _scanaddingcolor = value;
                    dispenserchanged = true;
                }
            }
        }
        // 配方分段策略
        private int _jobsplitmethod = 0;
        public int JobSplitMethod
        {
            get { return _jobsplitmethod; }
            set
            {
                if (_jobsplitmethod != value)
                {
                    _jobsplitmethod = value;
                    dispenserchanged = true;
                }
            }
        }
        // 推车开关
        private int _openbs = 0;
        public int OpenBS
        {
            get { return _openbs; }
            set
            {
                if (_openbs != value)
                {
                    _openbs = value;
                    dispenserchanged = true;
                }
            }
        }
        // 推车稳定临界值
        private double _openbscritialvalue = 0.308;
        /// <summary>
        /// The setter raises dispenserchanged. When SetDriverBaseDatas writes this item, however,
        /// it passes OpenBS &gt; 0 as the last argument rather than a test of this value.
        /// </summary>
        public double OpenBSCritialValue
        {
            get { return _openbscritialvalue; }
            set
            {
                if (_openbscritialvalue != value)
                {
                    _openbscritialvalue = value;
                    dispenserchanged = true;
                }
            }
        }
        // 推车容量值
        private double _barrelmodelvalue = 4000;
        public double BarrelModelValue
        {
            get { return _barrelmodelvalue; }
            set
            {
                if (_barrelmodelvalue != value)
                {
                    _barrelmodelvalue = value;
                    dispenserchanged = true;
                }
            }
        }
        // 保养间隔
        private int _maintenanceinterval = 72;
        public int MaintenanceInterval
        {
            get { return _maintenanceinterval; }
            set
            {
                if (_maintenanceinterval != value)
                {
                    _maintenanceinterval = value;
                    dispenserchanged = true;
                }
            }
        }
        // 保养时间
        private DateTime _maintenancetime;
        /// <summary>
        /// Written into the Dispenser section and saved through CcaSave at once, and the field
        /// updates only after that save succeeds. Edits still held only in fields are not part of
        /// that save, because they reach the document only in SaveConfig.
        /// </summary>
        public DateTime MaintenanceTime
        {
            get { return _maintenancetime; }
            set
            {
                if (_maintenancetime != value)
                {
                    if (SaveMaintenanceTime(value))
                    {
                        _maintenancetime = value;
                    }
                }
            }
        }
        // 回洗计时器
        private int _backflowtimer = 0;
        public int BackflowTimer
        {
            get { return _backflowtimer; }
            set
            {
                if (_backflowtimer != value)
                {
                    _backflowtimer = value;
                    dispenserchanged = true;
                }
            }
        }
        // 回洗时间点
        private string _backflowtime = "8:00";
        /// <summary>
        /// GetBackflowTime parses this as a time of day, such as "8:00" or "21:30". Text that does
        /// not parse makes GetBackflowInterval count toward 8:00 instead. SetDriverBaseDatas passes
        /// BackflowTimer &gt; 0 as the last argument when it writes this item.
        /// </summary>
        public string BackflowTime
        {
            get { return _backflowtime; }
            set
            {
                if (_backflowtime != value)
                {
                    _backflowtime = value;
                    dispenserchanged = true;
                }
            }
        }
        // SCM程序类型
        private string _scmprogramtype = "";
        public string SCMProgramType
        {
            get { return _scmprogramtype; }
            set
            {
                if (_scmprogramtype != value)
                {
                    _scmprogramtype = value;
                    dispenserchanged = true;
                }
            }
        }
        // 启动参数 (字符串 要转换成二进制转10进制)
        public int StartParameter
        {
            // Builds a five-character binary string and reads it in base 2. The string is a fixed
            // 1 followed by the door-signal, canister-position, can-position and pump-position
            // check values. With all four at 1, "11111" gives 31; with all at 0, "10000" gives 16.
            // The result is therefore 16 to 31 whenever every value is 0 or 1. A value such as 2
            // puts a non-binary digit in the string, and Convert.ToInt32 throws FormatException.
            // It needs Canisters and Channels, which exist only after LoadDatas.
            get
            {
                return Convert.ToInt32("1"
                    + _checkdoorsingal.ToString() //checkdoor
                    + _canisters.CheckCanisterPostion.ToString() // checkcan
                    + _checkcanpostion.ToString() // CheckCanPostion
                    + _channels.CheckPumpPostion.ToString(), // checkchannel
                    2);
            }
        }
        // 默认启动参数
        public int DefStartParameter { get; set; }

        // 搅拌装置是否安装
        private int _agitationinstalled = 0;
        /// <summary>
        /// First of the Agitation-section properties. They raise agitationchanged, and
        /// SetAgitationDatas writes all three items whenever that flag is set.
        /// </summary>
        public int AgitationInstalled
        {
            get { return _agitationinstalled; }
            set
            {
                if (_agitationinstalled != value)
                {
                    _agitationinstalled = value;
                    agitationchanged = true;
                }
            }
        }
        // 搅拌装置慢速搅拌时间(s) 
        private int _agitationduration = 10;
        public int AgitationDuration
        {
            get { return _agitationduration; }
            set
            {
                if (_agitationduration != value)
                {
                    _agitationduration = value;
                    agitationchanged = true;
                }
            }
        }
        // 搅拌装置快速搅拌间隔(ms)
        private int _agitationinterval = 100;
        public int AgitationInterval
        {
            get { return _agitationinterval; }
            set
            {
                if (_agitationinterval != value)
                {
                    _agitationinterval = value;
                    agitationchanged = true;
                }
            }
        }
        // 自动调相容量
        private double _autodensityvolume = 50;
        /// <summary>
        /// The AutoDensity-section properties, including the two pump delays below, raise
        /// autodensitychanged. SetAutoDensityDatas writes them together.
        /// </summary>
        public double AutoDensityVolume
        {
            get { return _autodensityvolume; }
            set
            {
                if (_autodensityvolume != value)
                {
                    _autodensityvolume = value;
                    autodensitychanged = true;
                }
            }
        }
        // 自动调相次数
        private int _autodensitytimes = 3;
        public int AutoDensityTimes
        {
            get { return _autodensitytimes; }
            set
            {
                if (_autodensitytimes != value)
                {
                    _autodensitytimes = value;
                    autodensitychanged = true;
                }
            }
        }
        // 自动调相速度
        private int _autodensityspeed = 9;
        public int AutoDensitySpeed
        {
            get { return _autodensityspeed; }
            set
            {
                if (_autodensityspeed != value)
                {
                    _autodensityspeed = value;
                    autodensitychanged = true;
                }
            }
        }
        // 注射泵排液前延时(ms)
        private int _beforeouputdelay = 50;
        public int BeforeOuputDelay
        {
            get { return _beforeouputdelay; }
            set
            {
                if (_beforeouputdelay != value)
                {
                    _beforeouputdelay = value;
                    autodensitychanged = true;
                }
            }
        }
        // 注射泵排液后延时(ms)
        private int _afterouputdelay = 30;
        public int AfterOuputDelay
        {
            get { return _afterouputdelay; }
            set
            {
                if (_afterouputdelay != value)
                {
                    _afterouputdelay = value;
                    autodensitychanged = true;
                }
            }
        }
        // 配色仪是否安装击穿装置
        private int _punchinstalled = 0;
        /// <summary>
        /// The Punch-section properties, including IsShowCanSize and CanSizeType, raise
        /// punchchanged. SetPunchDatas writes them together.
        /// </summary>
        public int PunchInstalled
        {
            get { return _punchinstalled; }
            set
            {
                if (_punchinstalled != value)
                {
                    _punchinstalled = value;
                    punchchanged = true;
                }
            }
        }
        // 配色仪不击穿 
        private int _ispunch = 0;
        public int IsPunch
        {
            get { return _ispunch; }
            set
            {
                if (_ispunch != value)
                {
                    _ispunch = value;
                    punchchanged = true;
                }
            }
        }
        // 定点击穿弹窗提示
        private int _punchdialog = 0;
        public int PunchDialog
        {
            get { return _punchdialog; }
            set
            {
                if (_punchdialog != value)
                {
                    _punchdialog = value;
                    punchchanged = true;
                }
            }
        }
        // 显示罐分类
        private int _isshowcansize = 0;
        public int IsShowCanSize
        {
            get { return _isshowcansize; }
            set
            {
                if (_isshowcansize != value)
                {
                    _isshowcansize = value;
                    punchchanged = true;
                }
            }
        }
        // 罐分类方式
        private int _cansizetype = 0;
        public int CanSizeType
        {
            get { return _cansizetype; }
            set
            {
                if (_cansizetype != value)
                {
                    _cansizetype = value;
                    punchchanged = true;
                }
            }
        }
        // 破封延时(*10ms)
        private int _punchdelay = 10;
        public int PunchDelay
        {
            get { return _punchdelay; }
            set
            {
                if (_punchdelay != value)
                {
                    _punchdelay = value;
                    punchchanged = true;
                }
            }
        }
        // 升降架停止破封时距离最高点的距离(step)
        private int _punchposition = 25;
        public int PunchPosition
        {
            get { return _punchposition; }
            set
            {
                if (_punchposition != value)
                {
                    _punchposition = value;
                    punchchanged = true;
                }
            }
        }
        // 一桶漆以上步数
        private int _punchbigstep = 20000;
        /// <summary>
        /// No setter checks the order of the big, mid and small step counts against each other.
        /// Their defaults descend: 20000, 19000, 18000.
        /// </summary>
        public int PunchBigStep
        {
            get { return _punchbigstep; }
            set
            {
                if (_punchbigstep != value)
                {
                    _punchbigstep = value;
                    punchchanged = true;
                }
            }
        }
        // 二到一桶漆步数
        private int _punchmidstep = 19000;
        public int PunchMidStep
        {
            get { return _punchmidstep; }
            set
            {
                if (_punchmidstep != value)
                {
                    _punchmidstep = value;
                    punchchanged = true;
                }
            }
        }
        // 二桶漆以下步数
        private int _punchsmallstep = 18000;
        public int PunchSmallStep
        {
            get { return _punchsmallstep; }
            set
            {
                if (_punchsmallstep != value)
                {
                    _punchsmallstep = value;
                    punchchanged = true;
                }
            }
        }
        // 升降台升起速度
        private int _punchupspeed = 5;
        public int PunchUpSpeed
        {
            get { return _punchupspeed; }
            set
            {
                if (_punchupspeed != value)
                {
                    _punchupspeed = value;
                    punchchanged = true;
                }
            }
        }
        // 升降台降低速度
        private int _punchdownspeed = 5;
        public int PunchDownSpeed
        {
            get { return _punchdownspeed; }
            set
            {
                if (_punchdownspeed != value)
                {
                    _punchdownspeed = value;
                    punchchanged = true;
                }
            }
        }

        // 启用调色称量功能 (1:启用)
        private int _weighingenable = 0;
        /// <summary>
        /// The ElectronScale-section properties raise scalechanged. SetScaleDatas writes them and
        /// creates the section if the document lacks it.
        /// </summary>
        public int WeighingEnable
        {
            get { return _weighingenable; }
            set
            {
                if (_weighingenable != value)
                {
                    _weighingenable = value;
                    scalechanged = true;
                }
            }
        }
        // 屏蔽调色称量中的修正
        private int _isshieldrepair = 0;
        public int IsShieldRepair
        {
            get { return _isshieldrepair; }
            set
            {
                if (_isshieldrepair != value)
                {
                    _isshieldrepair = value;
                    scalechanged = true;
                }
            }
        }
        // 忽略色差
        private int _skipwarningcolor = 1;
        public int SkipWarningColor
        {
            get { return _skipwarningcolor; }
            set
            {
                if (_skipwarningcolor != value)
                {
                    _skipwarningcolor = value;
                    scalechanged = true;
                }
            }
        }
        // 预先调整
        private int _prerepairenable = 0;
        public int PreRepairEnable
        {
            get { return _prerepairenable; }
            set
            {
                if (_prerepairenable != value)
                {
                    _prerepairenable = value;
                    scalechanged = true;
                }
            }
        }
        // 预先调整方式
        private int _prerepairtype = 0;
        public int PreRepairType
        {
            get { return _prerepairtype; }
            set
            {
                if (_prerepairtype != value)
                {
                    _prerepairtype = value;
                    scalechanged = true;
                }
            }
        }
        // 根据配比调整
        private int _ratiorepairscene = 0;
        public int RatioRepairScene
        {
            get { return _ratiorepairscene; }
            set
            {
                if (_ratiorepairscene != value)
                {
                    _ratiorepairscene = value;
                    scalechanged = true;
                }
            }
        }
        // 小喷头调色
        private int _smallnozzlerepair = 1;
        public int SmallNozzleRepair
        {
            get { return _smallnozzlerepair; }
            set
            {
                if (_smallnozzlerepair != value)
                {
                    _smallnozzlerepair = value;
                    scalechanged = true;
                }
            }
        }
        // 小量修正阈值
        private double _repairthreshold = 1;
        public double RepairThreshold
        {
            get { return _repairthreshold; }
            set
            {
                if (_repairthreshold != value)
                {
                    _repairthreshold = value;
                    scalechanged = true;
                }
            }
        }
        // 小量修正偏移量
        private double _repairamount = 0.5;
        public double RepairAmount
        {
            get { return _repairamount; }
            set
            {
                if (_repairamount != value)
                {
                    _repairamount = value;
                    scalechanged = true;
                }
            }
        }
        // 二次倍数阈值
        private double _iterationamount = 50;
        public double IterationAmount
        {
            get { return _iterationamount; }
            set
            {
                if(_iterationamount != value)
                {
                    _iterationamount = value;
                    scalechanged = true;
                }
            }
        }
        // 正常修正值
        private double _repairpercent = 0.5;
        public double RepairPercent
        {
            get { return _repairpercent; }
            set
            {
                if (_repairpercent != value)
                {
                    _repairpercent = value;
                    scalechanged = true;
                }
            }
        }
        // 提示阈值
        private double _warningpercent = 0.9;
        public double WarningPercent
        {
            get { return _warningpercent; }
            set
            {
                if (_warningpercent != value)
                {
                    _warningpercent = value;
                    scalechanged = true;
                }
            }
        }
        // 调整系数范围  0,0.1;100,0.2
        private string _repairratios = "";
        /// <summary>
        /// SetRepairRatioSet parses the text first. The string is stored and scalechanged raised
        /// only when parsing succeeds, so text such as "0,0.1;100" is rejected and leaves both the
        /// string and RepairRatioSet unchanged. An empty string is accepted and empties
        /// RepairRatioSet, after which GetRepairPercent always returns RepairPercent.
        /// </summary>
        public string RepairRatios
        {
            get { return _repairratios; }
            set
            {
                if (_repairratios != value)
                {
                    if (SetRepairRatioSet(value))
                    {
                        _repairratios = value;
                        scalechanged = true;
                    }
                }
            }
        }
        // 误差范围
        private string _tolerances = "5,0.02;10,0.1";
        /// <summary>
        /// Works like RepairRatios, with one difference: SetToleranceSet also rejects text that
        /// yields no pairs, such as an empty string. ToleranceSet is therefore never left empty.
        /// </summary>
        public string Tolerances
        {
            get { return _tolerances; }
            set
            {
                if (_tolerances != value)
                {
                    if (SetToleranceSet(value))
                    {
                        _tolerances = value;
                        scalechanged = true;
                    }
                }
            }
        }
        // 电子秤类型
        private string _scalename = "Manual";
        /// <summary>
        /// Free text that defaults on load to the name of the parsed ScaleType. It is stored apart
        /// from ScaleType, and nothing here keeps the two in step.
        /// </summary>
        public string ScaleName
        {
            get { return _scalename; }
            set
            {
                if (_scalename != value)
                {
                    _scalename = value;
                    scalechanged = true;
                }
            }
        }
        // 电子秤类型
        private ScaleType _scaletype;
        /// <summary>
        /// SetScaleDatas writes the enum name, which GetScaleType parses back on load. A name that
        /// does not parse loads as T_Scale.
        /// </summary>
        public ScaleType ScaleType
        {
            get { return _scaletype; }
            set
            {
                if (_scaletype != value)
                {
                    _scaletype = value;
                    scalechanged = true;
                }
            }
        }
        // 电子秤通讯口
        private string _scaleport = "";
        public string ScalePort
        {
            get { return _scaleport; }
            set
            {
                if (_scaleport != value)
                {
                    _scaleport = value;
                    scalechanged = true;
                }
            }
        }
        // 读取电子秤延时
        private int _readscaledelayed = 1;
        public int ReadScaleDelayed
        {
            get { return _readscaledelayed; }
            set
            {
                if (_readscaledelayed != value)
                {
                    _readscaledelayed = value;
                    scalechanged = true;
                }
            }
        }
        // 调整系数范围
        private List<KeyValuePair<double, double>> _repairratioset = new List<KeyValuePair<double, double>>();
        /// <summary>
        /// Returns the live list itself, sorted by key in ascending order. Setting RepairRatios or
        /// reloading the scale section assigns a new list, so a reference taken earlier no longer
        /// reflects the current set.
        /// </summary>
        public List<KeyValuePair<double, double>> RepairRatioSet
        {
            get { return _repairratioset; }
        }
        // 修正阈值范围
        private List<KeyValuePair<double, double>> _toleranceset = new List<KeyValuePair<double, double>>
        {
            new KeyValuePair<double,double>(5, 0.02),
            new KeyValuePair<double,double>(10, 0.1)
        };
        /// <summary>
        /// Starts with the pairs (5, 0.02) and (10, 0.1), which match the default Tolerances
        /// string. GetRangeTolerance therefore has data even when loading never replaces the list.
        /// </summary>
        public List<KeyValuePair<double, double>> ToleranceSet
        {
            get { return _toleranceset; }
        }
        // 是否需要重新配色
        private int _isretry = 1;
        /// <summary>
        /// Only the value 1 enables CheckReTryDispense; any other value makes it return false for
        /// every code. Its flag, retrychchanged, also covers edits to the error-code list.
        /// </summary>
        public int IsReTry
        {
            get { return _isretry; }
            set
            {
                if (_isretry != value)
                {
                    _isretry = value;
                    retrychchanged = true;
                }
            }
        }
        /// <summary>
        /// Sorted error codes from the ReTryError section, null until LoadReTryDatas runs.
        /// AddErrorCode replaces the field with a new sorted list, so a list obtained earlier from
        /// ErrorSet does not show the addition.
        /// </summary>
        private List<string> _errorset;
        public List<string> ErrorSet
        {
            get { return _errorset; }
        }
        /// <summary>
        /// The three sub-configs are created at the end of LoadDatas from this instance's
        /// DriverConfigFiles. CancelSave does not rebuild them.
        /// </summary>
        private CanistersConfig _canisters;
        public CanistersConfig Canisters
        {
            get { return _canisters; }
        }
        private ChannelsConfig _channels;
        public ChannelsConfig Channels
        {
            get { return _channels; }
        }
        private PumpTypesConfig _pumptypes;
        public PumpTypesConfig PumpTypes
        {
            get { return _pumptypes; }
        }
        #endregion

        /// <summary>
        /// LoadFiles must run before LoadDatas, because every loader reads the documents that
        /// LoadFiles opens. An exception from opening the files or from a loader escapes the
        /// constructor. One example is LoadReTryDatas when the ReTryError section is missing.
        /// </summary>
        public DispenserConfig(string dispensercode)
        {
            this._dispensercode = dispensercode;
            LoadFiles();
            LoadDatas();
        }

        /// <summary>
        /// 保存端口设置到配置文件中
        /// </summary>
        /// <param name="portcode"></param>
        /// <returns></returns>
        public bool SavePortCode(string portcode)
        {
            // An unchanged port returns true without touching the file. Otherwise PortCode is
            // written into the Dispenser section and the cca file is saved right away. The field
            // updates only if both calls report success, and dispenserchanged is left as it is.
            // Exceptions are logged and reported as false.
            bool result = false;
            try
            {
                if (this._portcode == portcode)
                {
                    result = true;
                    return result;
                }
                // 存储到Config配置文件中
                if (XmlHelper.SetItemValue(this.driverfiles.CcaXdoc.Root.Element("Dispenser"), "PortCode", portcode, true)
                    && this.driverfiles.CcaSave())
                {
                    this._portcode = portcode;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }

            return result;
        }

        #region Public Method
        /// <summary>
        /// 根据错误码检测是否需要重新调色
        /// </summary>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public bool CheckReTryDispense(string errorcode)
        {
            // Returns true only when IsReTry is 1 and the code is in the error set. List.Contains
            // compares strings exactly, so "e01" does not match "E01". With IsReTry at 0 the set
            // is not consulted.
            bool result = false;
            if (_isretry == 1)
            {
                result = _errorset.Contains(errorcode);
            }

            return result;
        }

        /// <summary>
        /// 根据调色量选择调整的修正范围
        /// </summary>
        /// <param name="targetamount"></param>
        /// <returns></returns>
        public double GetRepairPercent(double targetamount)
        {
            // Scans the ratio pairs in ascending key order and takes the value of the first key at
            // or above the target. A target above every key, or an empty set, falls back to
            // RepairPercent. With "0,0.1;100,0.2", a target of 0 gives 0.1, 50 gives 0.2, and 150
            // gives RepairPercent (0.5 by default).
            double repairpercent = this._repairpercent;

            foreach (var kvpercent in this._repairratioset)
            {
                if (targetamount <= kvpercent.Key)
                {
                    repairpercent = kvpercent.Value;
                    break;
                }
            }

            return repairpercent;
        }
        /// <summary>
        /// 根据调色量选择调整的误差范围
        /// </summary>
        /// <param name="targetamount"></param>
        /// <returns></returns>
        public double GetRangeTolerance(double targetamount)
        {
            // Because the list is sorted, the fallback is the value of the largest key. Last()
            // would throw on an empty list, but SetToleranceSet never stores one. With the default
            // "5,0.02;10,0.1", a target of 3 or 5 gives 0.02, 7 gives 0.1, and 20 falls back to
            // 0.1.
            var kvtolerance = this._toleranceset.Last();
            double tolerance = kvtolerance.Value;

            foreach (var kv in this._toleranceset)
            {
                if (targetamount <= kv.Key)
                {
                    tolerance = kv.Value;
                    break;
                }
            }

            return tolerance;
        }

        /// <summary>
        /// 获取回洗即将相隔多少分钟
        /// </summary>
        /// <returns></returns>
        public int GetBackflowInterval()
        {
            // Counts the minutes until the backflow time, today or, once it has passed, tomorrow.
            // At 9:30 with "8:00", the target moves to 8:00 tomorrow, 1350 minutes away; at 7:45
            // the result is 15. Exactly at the time the difference is 0 and no day is added.
            // Math.Round rounds to even, so 14.5 minutes gives 14.
            DateTime now = DateTime.Now;
            DateTime backflowtime = GetBackflowTime();
            if (backflowtime < now)
            {
                backflowtime = backflowtime.AddDays(1);
            }
            return (int)Math.Round((backflowtime - now).TotalMinutes);
        }

        /// <summary>
        /// 添加不需要重新调色的错误码
        /// </summary>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public bool AddErrorCode(string errorcode)
        {
            // Duplicates are refused and return false. A new code is appended, and the whole list
            // is re-sorted into a new list so that SetReTryDatas writes it in order.
            // retrychchanged is raised so that SaveConfig rewrites the section. The default string
            // ordering puts "E10" before "E9".
            bool result = false;
            if (!_errorset.Contains(errorcode))
            {
                _errorset.Add(errorcode);
                _errorset = _errorset.OrderBy(s => s).ToList();
                retrychchanged = true;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// 删除不需要重新调色的错误码
        /// </summary>
        /// <param name="errorcode"></param>
        /// <returns></returns>
        public bool DeleteErrorCode(string errorcode)
        {
            // Remove deletes only the first match, so a code listed twice in the loaded file needs
            // two calls. The remaining order is kept, so no re-sort is needed.
            bool result = false;
            if (_errorset.Contains(errorcode))
            {
                _errorset.Remove(errorcode);
                retrychchanged = true;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 批量设置配置值
        /// </summary>
        /// <param name="dict"></param>
        public void SetConfigValues(Dictionary<string, string> dict)
        {
            // Applies the pairs in dictionary enumeration order. PurgeInterval is copied to every
            // channel in Channels.ChannelSet. Any other key is offered to this object, then to
            // Canisters, then to Channels, moving on only when XmlHelper.SetPropertyValue returns
            // false. A key that none of them accepts is dropped without notice.
            foreach (KeyValuePair<string, string> kv in dict)
            {
                switch (kv.Key)
                {
                    case "PurgeInterval":
                        // int.Parse throws on empty or non-numeric text. The exception is not
                        // caught here, so it ends the loop with the earlier pairs already applied.
                        int interval = int.Parse(kv.Value);
                        _channels.ChannelSet.ForEach(s =>
                        {
                            s.PurgeInterval = interval;
                        });
                        break;
                    default:
                        if (!XmlHelper.SetPropertyValue(this, kv.Key, kv.Value))
                        {
                            if (!XmlHelper.SetPropertyValue(this._canisters, kv.Key, kv.Value))
                            {
                                XmlHelper.SetPropertyValue(this._channels, kv.Key, kv.Value);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 检测配置配置文件是否被改变
        /// </summary>
        /// <returns></returns>
        public bool ConfigIsChanged()
        {
            // Covers only this class's six section flags; Canisters, Channels and PumpTypes are
            // not consulted.
            return dispenserchanged || agitationchanged || autodensitychanged || punchchanged || scalechanged || retrychchanged;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <returns></returns>
        public bool SaveConfig()
        {
            // With no flag set it reports success without saving. Otherwise only the flagged
            // sections are rewritten into the live cca document, which is then saved once as a
            // whole.
            bool result = false;
            if (!dispenserchanged && !agitationchanged && !autodensitychanged && !punchchanged && !scalechanged && !retrychchanged)
            {
                result = true;
            }
            else
            {
                // new XElement(XElement) copies the whole subtree before the Set methods below
                // edit the live root in place. The copy is therefore untouched by those edits and
                // can be swapped back with ReplaceWith.
                XElement savedroot = new XElement(this.driverfiles.CcaXdoc.Root);
                if (dispenserchanged)
                {
                    // 将设置写入到Xml中 (driver文件)
                    SetDriverBaseDatas();
                }
                if (agitationchanged)
                {
                    SetAgitationDatas();
                }
                if (autodensitychanged)
                {
                    SetAutoDensityDatas();
                }
                if (punchchanged)
                {
                    SetPunchDatas();
                }
                if (scalechanged)
                {
                    SetScaleDatas();
                }
                if (retrychchanged)
                {
                    SetReTryDatas();
                }
                result = this.driverfiles.CcaSave();
                // After a successful save, CancelSave only clears the flags. After a failed one,
                // the document is put back and the edits and their flags are kept.
                if (result) CancelSave(false);
                else this.driverfiles.CcaXdoc.Root.ReplaceWith(savedroot);
            }
            return result;
        }
        /// <summary>
        ///  取消保存
        /// </summary>
        public void CancelSaveConfig()
        {
            // Reloads each flagged section from the in-memory cca document, not from disk, then
            // clears every flag. Setter edits reach that document only in SaveConfig, so reloading
            // discards them.
            CancelSave(true);
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 得到配置文件
        /// </summary>
        private void LoadFiles()
        {
            // Opens the driver documents for the code passed to the constructor.
            // LoadDriverBaseDatas later replaces _dispensercode with the file's value, so this is
            // the only place the argument is used.
            driverfiles = new DriverConfigFiles(_dispensercode);
        }
        // 读取所有配置项
        private void LoadDatas()
        {
            // LoadDriverBaseDatas must run before CheckAndUpdateConfigs, because it sets the
            // dispenser type that decides the argument passed there. The sub-configs are created
            // last, so they receive the DriverConfigFiles object after that update has run.
            LoadDriverBaseDatas();
            LoadAgitationDatas();
            LoadAutoDensityDatas();
            LoadPunchDatas();
            LoadScaleDatas();
            LoadReTryDatas();

            // 出可能改变属性值或新增配置的方法必须在driverfiles保存前调用
            driverfiles.CheckAndUpdateConfigs(DispenserType == DispenserType.DoubleSequenceDispense);

            _canisters = new CanistersConfig(driverfiles);
            _channels = new ChannelsConfig(driverfiles);
            _pumptypes = new PumpTypesConfig(driverfiles);
        }
        // 读取配色仪配置
        private void LoadDriverBaseDatas()
        {
            #region Config
            // Reads every Dispenser-section item, using the same defaults as the field
            // initializers. It assigns fields directly, so no flag is raised, and CancelSave
            // relies on this to reload without marking changes again. SetDispenserType and
            // CheckPortType then turn the raw type and protocol text into checked values.
            XElement ccapxe = driverfiles.CcaXdoc.Root.Element("Dispenser");
            _dispensercode = XmlHelper.GetItemValue(ccapxe, "DispenserCode", "");
            _dispensermodel = XmlHelper.GetItemValue(ccapxe, "DispenserModel", "");
            _dispensertype = XmlHelper.GetItemValue(ccapxe, "DispenserType", "SingleSequenceDispense");
            _protocol = XmlHelper.GetItemValue(ccapxe, "Protocol", "SerialPort");
            _portcode = XmlHelper.GetItemValue(ccapxe, "PortCode", "");
            _poscount = XmlHelper.GetItemValue(ccapxe, "PosCount", 16);
            _semiautomatic = XmlHelper.GetItemValue(ccapxe, "Semiautomatic", 0);
            _singleposflag = XmlHelper.GetItemValue(ccapxe, "SinglePosFlag", 0);
            _displaylaserposdialog = XmlHelper.GetItemValue(ccapxe, "DisplayLaserPosDialog", 0);
            _abortack = XmlHelper.GetItemValue(ccapxe, "AbortACK", 0);
            _agitation = XmlHelper.GetItemValue(ccapxe, "Agitation", 1);
            _exhaustair = XmlHelper.GetItemValue(ccapxe, "ExhaustAir", 0);
            _innerexhaustair = XmlHelper.GetItemValue(ccapxe, "InnerExhaustAir", 0);
            _backflow = XmlHelper.GetItemValue(ccapxe, "BackFlow", 0);
            _backflowgroupcount = XmlHelper.GetItemValue(ccapxe, "BackFlowGroupCount", 4);
            _purge = XmlHelper.GetItemValue(ccapxe, "Purge", 0);
            _purgegroupcount = XmlHelper.GetItemValue(ccapxe, "PurgeGroupCount", 32);
            _humidor = XmlHelper.GetItemValue(ccapxe, "Humidor", 1);
            _rushcleansing = XmlHelper.GetItemValue(ccapxe, "RushCleansing", 0);
            _rushturnsnumber = XmlHelper.GetItemValue(ccapxe, "RushTurnsNumber", 4);
            _suckbackmoto = XmlHelper.GetItemValue(ccapxe, "SuckBackMoto", 0);
            _exhaustwind = XmlHelper.GetItemValue(ccapxe, "ExhaustWind", 0);
            _rotateturntable = XmlHelper.GetItemValue(ccapxe, "RotateTurntable", 0);
            _noresponsetimeout = XmlHelper.GetItemValue(ccapxe, "NoResponseTimeout", 6);
            _showdooropendtips = XmlHelper.GetItemValue(ccapxe, "ShowDoorOpendTips", 0);
            _checkdoorsingal = XmlHelper.GetItemValue(ccapxe, "CheckDoorSingal", 1);
            _checkcanpostion = XmlHelper.GetItemValue(ccapxe, "CheckCanPostion", 1);
            _canmodifyparams = XmlHelper.GetItemValue(ccapxe, "CanModifyParams", 1);
            _checkparitybit = XmlHelper.GetItemValue(ccapxe, "CheckParityBit", 1);
            _limitcomputer = XmlHelper.GetItemValue(ccapxe, "LimitComputer", 0);
            _checkversion = XmlHelper.GetItemValue(ccapxe, "CheckVersion", 0);
            _scmversion = XmlHelper.GetItemValue(ccapxe, "SCMVersion", 0);
            _planneddispensetimes = XmlHelper.GetItemValue(ccapxe, "PlannedDispenseTimes", 0);
            _backflowafteraddcolor = XmlHelper.GetItemValue(ccapxe, "BackFlowAfterAddColor", 0);
            _backflowbeforedispense = XmlHelper.GetItemValue(ccapxe, "BackFlowBeforeDispense", 0);
            _prefillcanchecked = XmlHelper.GetItemValue(ccapxe, "PrefillCanChecked", 0);
            _productchecked = XmlHelper.GetItemValue(ccapxe, "ProductChecked", 0);
            _scanaddingcolor = XmlHelper.GetItemValue(ccapxe, "ScanAddingColor", 0);
            _grailreversal = XmlHelper.GetItemValue(ccapxe, "GrailReversal", 0);
            _notifydispenser = XmlHelper.GetItemValue(ccapxe, "NotifyDispenser", 0);
            _jobsplitmethod = XmlHelper.GetItemValue(ccapxe, "JobSplitMethod", 0);
            _openbs = XmlHelper.GetItemValue(ccapxe, "OpenBS", 0);
            _openbscritialvalue = XmlHelper.GetItemValue(ccapxe, "OpenBSCritialValue", 0.308);
            _barrelmodelvalue = XmlHelper.GetItemValue(ccapxe, "BarrelModelValue", 4000d);
            _maintenanceinterval = XmlHelper.GetItemValue(ccapxe, "MaintenanceInterval", 72);
            _maintenancetime = XmlHelper.GetItemValue(ccapxe, "MaintenanceTime", new DateTime());
            _backflowtimer = XmlHelper.GetItemValue(ccapxe, "BackflowTimer", 0);
            _backflowtime = XmlHelper.GetItemValue(ccapxe, "BackflowTime", "8:00");
            _scmprogramtype = XmlHelper.GetItemValue(ccapxe, "SCMProgramType", "");

            // DispensedTimes is kept in the Lev document, apart from the cca settings. This
            // matches where SaveDispensedTimes writes it.
            XElement levpxe = driverfiles.LevXdoc.Root.Element("Dispenser");
            _dispensetimes = XmlHelper.GetItemValue(levpxe, "DispensedTimes", 0);
            SetDispenserType();
            CheckPortType();
            #endregion
        }
        /// <summary>
        /// 加载搅拌配置
        /// </summary>
        private void LoadAgitationDatas()
        {
            // Like the other section loaders, it assigns fields directly, so reloading through
            // CancelSave raises no flag.
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("Agitation");
            _agitationinstalled = XmlHelper.GetItemValue(ccaXe, "AgitationInstalled", 0);
            _agitationduration = XmlHelper.GetItemValue(ccaXe, "AgitationDuration", 10);
            _agitationinterval = XmlHelper.GetItemValue(ccaXe, "AgitationInterval", 100);
        }
        /// <summary>
        /// 加载自动调相配置
        /// </summary>
        private void LoadAutoDensityDatas()
        {
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("AutoDensity");
            _autodensityvolume = XmlHelper.GetItemValue(ccaXe, "AutoDensityVolume", 50d);
            _autodensitytimes = XmlHelper.GetItemValue(ccaXe, "AutoDensityTimes", 3);
            _autodensityspeed = XmlHelper.GetItemValue(ccaXe, "AutoDensitySpeed", 9);
            _beforeouputdelay = XmlHelper.GetItemValue(ccaXe, "BeforeOuputDelay", 50);
            _afterouputdelay = XmlHelper.GetItemValue(ccaXe, "AfterOuputDelay", 30);
        }
        /// <summary>
        /// 加载击穿配置
        /// </summary>
        private void LoadPunchDatas()
        {
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("Punch");
            _punchinstalled = XmlHelper.GetItemValue(ccaXe, "PunchInstalled", 0);
            _ispunch = XmlHelper.GetItemValue(ccaXe, "IsPunch", 0);
            _punchdialog = XmlHelper.GetItemValue(ccaXe, "PunchDialog", 0);
            _isshowcansize = XmlHelper.GetItemValue(ccaXe, "IsShowCanSize", 0);
            _cansizetype = XmlHelper.GetItemValue(ccaXe, "CanSizeType", 0);
            _punchdelay = XmlHelper.GetItemValue(ccaXe, "PunchDelay", 10);
            _punchposition = XmlHelper.GetItemValue(ccaXe, "PunchPosition", 25);
            _punchbigstep = XmlHelper.GetItemValue(ccaXe, "PunchBigStep", 20000);
            _punchmidstep = XmlHelper.GetItemValue(ccaXe, "PunchMidStep", 19000);
            _punchsmallstep = XmlHelper.GetItemValue(ccaXe, "PunchSmallStep", 18000);
            _punchupspeed = XmlHelper.GetItemValue(ccaXe, "PunchUpSpeed", 5);
            _punchdownspeed = XmlHelper.GetItemValue(ccaXe, "PunchDownSpeed", 5);

        }
        /// <summary>
        /// 加载电子秤配置 
        /// </summary>
        private void LoadScaleDatas()
        {
            // ScaleType is parsed before ScaleName is read, because the type's name serves as
            // ScaleName's default. The two threshold strings are parsed last and their results are
            // ignored. Malformed text in the file therefore keeps the string field but leaves the
            // previous list in place. For tolerances on first load, that list is the built-in pair
            // set.
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("ElectronScale");
            _weighingenable = XmlHelper.GetItemValue(ccaXe, "WeighingEnable", 0);
            _isshieldrepair = XmlHelper.GetItemValue(ccaXe, "IsShieldRepair", 0);
            _skipwarningcolor = XmlHelper.GetItemValue(ccaXe, "SkipWarningColor", 1);
            _prerepairenable = XmlHelper.GetItemValue(ccaXe, "PreRepairEnable", 0);
            _prerepairtype = XmlHelper.GetItemValue(ccaXe, "PreRepairType", 0);
            _ratiorepairscene = XmlHelper.GetItemValue(ccaXe, "RatioRepairScene", 0);
            _smallnozzlerepair = XmlHelper.GetItemValue(ccaXe, "SmallNozzleRepair", 0);
            _repairthreshold = XmlHelper.GetItemValue(ccaXe, "RepairThreshold", 1.0);
            _repairamount = XmlHelper.GetItemValue(ccaXe, "RepairAmount", 0.5);
            _iterationamount = XmlHelper.GetItemValue(ccaXe, "IterationAmount", 50.0);
            _repairpercent = XmlHelper.GetItemValue(ccaXe, "RepairPercent", 0.5);
            _warningpercent = XmlHelper.GetItemValue(ccaXe, "WarningPercent", 0.9);
            _repairratios = XmlHelper.GetItemValue(ccaXe, "RepairRatios", "");
            _tolerances = XmlHelper.GetItemValue(ccaXe, "Tolerances", "5,0.02;10,0.1");
            _scaletype = GetScaleType(XmlHelper.GetItemValue(ccaXe, "ScaleType", "Manual"));
            _scalename = XmlHelper.GetItemValue(ccaXe, "ScaleName", _scaletype.ToString());
            _scaleport = XmlHelper.GetItemValue(ccaXe, "ScalePort", "");
            _readscaledelayed = XmlHelper.GetItemValue(ccaXe, "ReadScaleDelayed", 1);
            SetRepairRatioSet(_repairratios);
            SetToleranceSet(_tolerances);
        }

        /// <summary>
        /// 加载出错是否重新配色设置
        /// </summary>
        private void LoadReTryDatas()
        {
            // Needs the ReTryError section, because Elements is called on it directly and a
            // missing section throws. Codes are sorted on load, so the list matches the order that
            // AddErrorCode keeps.
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("ReTryError");
            _isretry = XmlHelper.GetItemValue(ccaXe, "IsReTry", 1);
            _errorset = ccaXe.Elements("Error").Select(s => s.Value).OrderBy(s => s).ToList();
        }
        /// <summary>
        /// 将配色仪基础配置设置到ccaXdoc中
        /// </summary>
        private void SetDriverBaseDatas()
        {
            // Copies the editable Dispenser fields into the live section; DispenserCode,
            // DispenserModel, DispenserType and DispensedTimes are not written. The last argument
            // to SetItemValue is true for most items. For others it is computed from the value
            // against zero or against the load default (Humidor != 1, RushTurnsNumber != 4,
            // BarrelModelValue != 4000). Three items take it from a related field:
            // OpenBSCritialValue from OpenBS, MaintenanceTime from MaintenanceInterval, and
            // BackflowTime from BackflowTimer.
            XElement ccapxe = driverfiles.CcaXdoc.Root.Element("Dispenser");
            XmlHelper.SetItemValue(ccapxe, "Protocol", _protocol, true);
            XmlHelper.SetItemValue(ccapxe, "PortCode", _portcode, true);
            XmlHelper.SetItemValue(ccapxe, "PosCount", _poscount, true);
            XmlHelper.SetItemValue(ccapxe, "Semiautomatic", _semiautomatic, _semiautomatic > 0);
            XmlHelper.SetItemValue(ccapxe, "SinglePosFlag", _singleposflag, _singleposflag > 0);
            XmlHelper.SetItemValue(ccapxe, "DisplayLaserPosDialog", _displaylaserposdialog, _displaylaserposdialog > 0);
            XmlHelper.SetItemValue(ccapxe, "AbortACK", _abortack, true);
            XmlHelper.SetItemValue(ccapxe, "Agitation", _agitation, true);
            XmlHelper.SetItemValue(ccapxe, "ExhaustAir", _exhaustair, true);
            XmlHelper.SetItemValue(ccapxe, "InnerExhaustAir", _innerexhaustair, true);
            XmlHelper.SetItemValue(ccapxe, "BackFlow", _backflow, true);
            XmlHelper.SetItemValue(ccapxe, "BackFlowGroupCount", _backflowgroupcount, true);
            XmlHelper.SetItemValue(ccapxe, "Purge", _purge, true);
            XmlHelper.SetItemValue(ccapxe, "PurgeGroupCount", _purgegroupcount, true);
            XmlHelper.SetItemValue(ccapxe, "Humidor", _humidor, _humidor != 1);
            XmlHelper.SetItemValue(ccapxe, "RushCleansing", _rushcleansing, _rushcleansing > 0);
            XmlHelper.SetItemValue(ccapxe, "RushTurnsNumber", _rushturnsnumber, _rushturnsnumber != 4);
            XmlHelper.SetItemValue(ccapxe, "SuckBackMoto", _suckbackmoto, _suckbackmoto > 0);
            XmlHelper.SetItemValue(ccapxe, "ExhaustWind", _exhaustwind, _exhaustwind > 0);
            XmlHelper.SetItemValue(ccapxe, "RotateTurntable", _rotateturntable, _rotateturntable > 0);
            XmlHelper.SetItemValue(ccapxe, "NoResponseTimeout", _noresponsetimeout, true);
            XmlHelper.SetItemValue(ccapxe, "ShowDoorOpendTips", _showdooropendtips, true);
            XmlHelper.SetItemValue(ccapxe, "CheckDoorSingal", _checkdoorsingal, _checkdoorsingal != 1);
            XmlHelper.SetItemValue(ccapxe, "CheckCanPostion", _checkcanpostion, true);
            XmlHelper.SetItemValue(ccapxe, "CanModifyParams", _canmodifyparams, true);
            XmlHelper.SetItemValue(ccapxe, "CheckParityBit", _checkparitybit, _checkparitybit != 1);
            XmlHelper.SetItemValue(ccapxe, "LimitComputer", _limitcomputer, _limitcomputer > 0);
            XmlHelper.SetItemValue(ccapxe, "CheckVersion", _checkversion, _checkversion > 0);
            XmlHelper.SetItemValue(ccapxe, "SCMVersion", _scmversion, true);
            XmlHelper.SetItemValue(ccapxe, "PlannedDispenseTimes", _planneddispensetimes, _planneddispensetimes > 0);
            XmlHelper.SetItemValue(ccapxe, "BackFlowAfterAddColor", _backflowafteraddcolor, _backflowafteraddcolor > 0);
            XmlHelper.SetItemValue(ccapxe, "BackFlowBeforeDispense", _backflowbeforedispense, _backflowbeforedispense > 0);
            XmlHelper.SetItemValue(ccapxe, "GrailReversal", _grailreversal, _grailreversal > 0);
            XmlHelper.SetItemValue(ccapxe, "NotifyDispenser", _notifydispenser, _notifydispenser > 0);
            XmlHelper.SetItemValue(ccapxe, "PrefillCanChecked", _prefillcanchecked, _prefillcanchecked > 0);
            XmlHelper.SetItemValue(ccapxe, "ProductChecked", _productchecked, _productchecked > 0);
            XmlHelper.SetItemValue(ccapxe, "ScanAddingColor", _scanaddingcolor, _scanaddingcolor > 0);
            XmlHelper.SetItemValue(ccapxe, "JobSplitMethod", _jobsplitmethod, _jobsplitmethod > 0);
            XmlHelper.SetItemValue(ccapxe, "OpenBS", _openbs, _openbs > 0);
            XmlHelper.SetItemValue(ccapxe, "OpenBSCritialValue", _openbscritialvalue, _openbs > 0);
            XmlHelper.SetItemValue(ccapxe, "BarrelModelValue", _barrelmodelvalue, _barrelmodelvalue != 4000);
            XmlHelper.SetItemValue(ccapxe, "MaintenanceInterval", _maintenanceinterval, _maintenanceinterval != 72);
            XmlHelper.SetItemValue(ccapxe, "MaintenanceTime", _maintenancetime, _maintenanceinterval > 0);
            XmlHelper.SetItemValue(ccapxe, "BackflowTimer", _backflowtimer, _backflowtimer > 0);
            XmlHelper.SetItemValue(ccapxe, "BackflowTime", _backflowtime, _backflowtimer > 0);
            XmlHelper.SetItemValue(ccapxe, "SCMProgramType", _scmprogramtype, true);
        }
        private void SetAgitationDatas()
        {
            // Like SetAutoDensityDatas and SetPunchDatas, it writes every item of its section with
            // true as the last argument. Unlike SetScaleDatas, it does not create the section
            // element when it is missing.
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("Agitation");
            XmlHelper.SetItemValue(ccaXe, "AgitationInstalled", _agitationinstalled, true);
            XmlHelper.SetItemValue(ccaXe, "AgitationDuration", _agitationduration, true);
            XmlHelper.SetItemValue(ccaXe, "AgitationInterval", _agitationinterval, true);
        }
        private void SetAutoDensityDatas()
        {
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("AutoDensity");
            XmlHelper.SetItemValue(ccaXe, "AutoDensityVolume", _autodensityvolume, true);
            XmlHelper.SetItemValue(ccaXe, "AutoDensityTimes", _autodensitytimes, true);
            XmlHelper.SetItemValue(ccaXe, "AutoDensitySpeed", _autodensityspeed, true);
            XmlHelper.SetItemValue(ccaXe, "BeforeOuputDelay", _beforeouputdelay, true);
            XmlHelper.SetItemValue(ccaXe, "AfterOuputDelay", _afterouputdelay, true);
        }


        private void SetPunchDatas()
        {
            XElement ccaXe = driverfiles.CcaXdoc.Root.Element("Punch");
            XmlHelper.SetItemValue(ccaXe, "PunchInstalled", _punchinstalled, true);
            XmlHelper.SetItemValue(ccaXe, "IsPunch", _ispunch, true);
            XmlHelper.SetItemValue(ccaXe, "PunchDialog", _punchdialog, true);
            XmlHelper.SetItemValue(ccaXe, "IsShowCanSize", _isshowcansize, true);
            XmlHelper.SetItemValue(ccaXe, "CanSizeType", _cansizetype, true);
            XmlHelper.SetItemValue(ccaXe, "PunchDelay", _punchdelay, true);
            XmlHelper.SetItemValue(ccaXe, "PunchPosition", _punchposition, true);
            XmlHelper.SetItemValue(ccaXe, "PunchBigStep", _punchbigstep, true);
            XmlHelper.SetItemValue(ccaXe, "PunchMidStep", _punchmidstep, true);
            XmlHelper.SetItemValue(ccaXe, "PunchSmallStep", _punchsmallstep, true);
            XmlHelper.SetItemValue(ccaXe, "PunchUpSpeed", _punchupspeed, true);
            XmlHelper.SetItemValue(ccaXe, "PunchDownSpeed", _punchdownspeed, true);
        }

        private void SetScaleDatas()
        {
            // Creates an empty ElectronScale section when the document lacks one, so the items
            // have a parent to be written into. ScaleType is written as the enum name that
            // GetScaleType reads back.
            XElement ccaXe = this.driverfiles.CcaXdoc.Root.Element("ElectronScale");
            if (ccaXe == null)
            {
                ccaXe = new XElement("ElectronScale");
                this.driverfiles.CcaXdoc.Root.Add(ccaXe);
            }
            XmlHelper.SetItemValue(ccaXe, "WeighingEnable", _weighingenable, true);
            XmlHelper.SetItemValue(ccaXe, "IsShieldRepair", _isshieldrepair, true);
            XmlHelper.SetItemValue(ccaXe, "SkipWarningColor", _skipwarningcolor, true);
            XmlHelper.SetItemValue(ccaXe, "PreRepairEnable", _prerepairenable, true);
            XmlHelper.SetItemValue(ccaXe, "PreRepairType", _prerepairtype, true);
            XmlHelper.SetItemValue(ccaXe, "RatioRepairScene", _ratiorepairscene, true);
            XmlHelper.SetItemValue(ccaXe, "SmallNozzleRepair", _smallnozzlerepair, true);
            XmlHelper.SetItemValue(ccaXe, "RepairThreshold", _repairthreshold, true);
            XmlHelper.SetItemValue(ccaXe, "RepairAmount", _repairamount, true);
            XmlHelper.SetItemValue(ccaXe, "IterationAmount", _iterationamount, true);
            XmlHelper.SetItemValue(ccaXe, "RepairPercent", _repairpercent, true);
            XmlHelper.SetItemValue(ccaXe, "WarningPercent", _warningpercent, true);
            XmlHelper.SetItemValue(ccaXe, "RepairRatios", _repairratios, true);
            XmlHelper.SetItemValue(ccaXe, "Tolerances", _tolerances, true);
            XmlHelper.SetItemValue(ccaXe, "ScaleType", _scaletype.ToString(), true);
            XmlHelper.SetItemValue(ccaXe, "ScaleName", _scalename, true);
            XmlHelper.SetItemValue(ccaXe, "ScalePort", _scaleport, true);
            XmlHelper.SetItemValue(ccaXe, "ReadScaleDelayed", _readscaledelayed, true);
        }
        private void SetReTryDatas()
        {
            // Rewrites the Error list from scratch. Every existing Error child is removed, then
            // one is added for each code in the current list order, so deletions reach the file.
            XElement ccapxe = driverfiles.CcaXdoc.Root.Element("ReTryError");
            XmlHelper.SetItemValue(ccapxe, "IsReTry", _isretry, true);
            ccapxe.Elements("Error").Remove();
            _errorset.ForEach(s =>
            {
                ccapxe.Add(new XElement("Error", s));
            });
        }

        // 保存调色次数 到levXdoc
        private bool SaveDispensedTimes(int value)
        {
            // Writes to the Lev document and saves it only when SetItemValue reports success. Any
            // exception is logged and reported as false, and a false result makes the
            // DispensedTimes setter keep the old count.
            bool result = false;
            try
            {
                // 存储到Config配置文件中
                if (XmlHelper.SetItemValue(driverfiles.LevXdoc.Root.Element("Dispenser"), "DispensedTimes", value, true))
                {
                    result = driverfiles.LevSave();
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return result;
        }

        private bool SaveMaintenanceTime(DateTime value)
        {
            // Same shape as SaveDispensedTimes, but it uses the cca Dispenser section and CcaSave.
            // Here the item is written with true as the last argument, whereas SetDriverBaseDatas
            // passes MaintenanceInterval > 0.
            bool result = false;
            try
            {
                // 存储到Config配置文件中
                if (XmlHelper.SetItemValue(driverfiles.CcaXdoc.Root.Element("Dispenser"), "MaintenanceTime", value, true))
                {
                    result = driverfiles.CcaSave();
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return result;
        }

        private void CancelSave(bool flag)
        {
            // With flag true, each flagged section is reloaded from the in-memory documents before
            // the flags are cleared. The reload must come first, because the flags decide which
            // sections to reload. With flag false, as after a successful save, the fields already
            // match the document and only the flags are cleared. Reloading the Dispenser section
            // also re-reads DispensedTimes and re-runs the type and protocol checks.
            if (flag)
            {
                if (dispenserchanged)
                {
                    LoadDriverBaseDatas();
                }
                if (agitationchanged)
                {
                    LoadAgitationDatas();
                }
                if (autodensitychanged)
                {
                    LoadAutoDensityDatas();
                }
                if (punchchanged)
                {
                    LoadPunchDatas();
                }
                if (scalechanged)
                {
                    LoadScaleDatas();
                }
                if (retrychchanged)
                {
                    LoadReTryDatas();
                }
            }
            dispenserchanged = false;
            agitationchanged = false;
            autodensitychanged = false;
            punchchanged = false;
            scalechanged = false;
            retrychchanged = false;
        }
        /// <summary>
        /// 设置配色仪类型
        /// </summary>
        private void SetDispenserType()
        {
            try
            {
                // Enum.Parse ignores case and also accepts a numeric string, which loads as that
                // number even when no member has it. Text that fails to parse, including empty
                // text, falls back to SingleSequenceDispense and is logged. The raw string field
                // keeps the original text.
                dispensertype = (DispenserType)Enum.Parse(typeof(DispenserType), _dispensertype, true);
            }
            catch (Exception ex)
            {
                dispensertype = DispenserType.SingleSequenceDispense;
                XmlHelper.WriteErrorLog(ex);
            }
        }
        private void CheckPortType()
        {
            try
            {
                // Only checks the value; the parsed result is discarded. An unknown protocol is
                // replaced by "SerialPort" in the field, but no flag is raised. The file keeps the
                // old text until a Dispenser change makes SaveConfig write the section.
                _ = (PortType)Enum.Parse(typeof(PortType), _protocol, true);
            }
            catch (Exception ex)
            {
                _protocol = PortType.SerialPort.ToString();
                XmlHelper.WriteErrorLog(ex);
            }
        }

        // 设置电子秤类型
        private ScaleType GetScaleType(string scaletypestr)
        {
            // Any parse failure, whether from null, empty or an unknown name, returns T_Scale.
            // Unlike SetDispenserType, nothing is logged.
            ScaleType scaletype = ScaleType.T_Scale;
            try
            {
                scaletype = (ScaleType)Enum.Parse(typeof(ScaleType), scaletypestr, true);
            }
            catch { }
            return scaletype;
        }

        /// <summary>
        /// 设置修正调整范围
        /// </summary>
        /// <param name="repairratiosstr">0,0.4;100,0.3;200,0.2</param>
        private bool SetRepairRatioSet(string repairratiosstr)
        {
            // Splits on ';' into pairs and on ',' into key and value, dropping empty pieces, so
            // "0,0.1;;100,0.2;" still yields two pairs. Only the first two parts of each pair are
            // used. The list is built aside and assigned only at the end. An item without a value,
            // or a null string, therefore throws, is caught, and leaves the current set untouched
            // with a false result. An empty string gives an empty set and true. Pairs are sorted
            // by key for the first-match search in GetRepairPercent.
            bool result = false;
            try
            {
                List<KeyValuePair<double, double>> repairratioset = new List<KeyValuePair<double, double>>();
                var items = repairratiosstr.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    var pairs = item.Split(",".ToArray(), StringSplitOptions.RemoveEmptyEntries);

                    repairratioset.Add(new KeyValuePair<double, double>(LanguageLocal.ConvertStringToDoubleWithEn(pairs[0], -1), LanguageLocal.ConvertStringToDoubleWithEn(pairs[1], -1)));
                }
                repairratioset = repairratioset.OrderBy(s => s.Key).ToList();

                this._repairratioset = repairratioset;

                result = true;
            }
            catch { }
            return result;
        }

        /// <summary>
        /// 设置误差范围
        /// </summary>
        /// <param name="tolerancesstr">0,0.4;100,0.3;200,0.2</param>
        private bool SetToleranceSet(string tolerancesstr)
        {
            // Parses like SetRepairRatioSet, but replaces the set only when at least one pair was
            // read. An empty or separator-only string returns false and keeps the old set, so
            // Last() in GetRangeTolerance never runs on an empty list. Sorting by key makes
            // "10,0.1;5,0.02" behave the same as the default order.
            bool result = false;
            try
            {
                List<KeyValuePair<double, double>> toleranceset = new List<KeyValuePair<double, double>>();
                var items = tolerancesstr.Split(";".ToArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in items)
                {
                    var pairs = item.Split(",".ToArray(), StringSplitOptions.RemoveEmptyEntries);

                    toleranceset.Add(new KeyValuePair<double, double>(LanguageLocal.ConvertStringToDoubleWithEn(pairs[0], -1), LanguageLocal.ConvertStringToDoubleWithEn(pairs[1], -1)));
                }
                if (toleranceset.Count > 0)
                {
                    toleranceset = toleranceset.OrderBy(s => s.Key).ToList();

                    this._toleranceset = toleranceset;

                    result = true;
                }
            }
            catch { }
            return result;
        }

        // 得到回洗时间
        private DateTime GetBackflowTime()
        {
            // Returns today at the configured hour and minute. DateTime.TryParse gives a time-only
            // string such as "8:00" today's date, so that result is returned as parsed. Text that
            // carries another date is moved to today, keeping hour and minute and dropping
            // seconds. Unparseable text gives today at 8:00.
            DateTime result = new DateTime();
            try
            {
                if (DateTime.TryParse(this._backflowtime, out result))
                {
                    if (result.Date != DateTime.Today)
                    {
                        result = DateTime.Today.AddHours(result.Hour).AddMinutes(result.Minute);
                    }
                }
                else
                {
                    result = DateTime.Today.AddHours(8);
                }
            }
            catch
            {
                result = DateTime.Today.AddHours(8);
            }
            return result;
        }
        #endregion
    }

}
