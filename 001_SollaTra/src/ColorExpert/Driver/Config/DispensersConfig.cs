/*
 * Holds the settings shared by all dispensers on the workstation as one lazily created object
 * backed by an XML document whose values sit under a Dispensers element. The constructor loads the
 * file, or builds a new one when loading throws, then copies every setting and list into private
 * fields. Property setters go through SetChanged, which raises one change flag; SaveConfig copies
 * the fields back into the document and saves it only when that flag is set, re-reading document
 * and fields when saving fails. IsDoFunction matches the special-function list against a model
 * name and a controller version.
 */
using SollaTra.ColorExpert.Driver.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// 工作站全局配置(所有调色机共用)
    /// </summary>
    internal class DispensersConfig
    {
        #region Field
        /// <summary>
        /// Lazily created singleton, loaded from Configuration.DispensersConfigName on first use.
        /// </summary>
        private static DispensersConfig _dispensersconfig = null;
        /// <summary>
        /// Locked by Instance around the null check and construction, so two threads reaching
        /// Instance first still get one object and the file is read once.
        /// </summary>
        private static object lockobj = new object();
        // 配置文件对象
        private XDocument _xdoc = null;
        // 是否基础参数已改
        private bool dispenserschanged = false;

        // 默认调色机
        private string _defdispenser = "";
        // 语言
        private string _language = "";
        // 显示放桶/移桶提示 0:否 1:是
        private int _displayputormovedialog = 0;
        // 缓存调色作业 0:否 1:是
        private int _cachedispensejob = 0;
        // 多台调色机 0:单台 1:多台
        private int _multidispense = 0;
        // 基础漆出漆 0:否 1:是
        private int _usestate = 0;
        // 接口模式 0:否 1:是
        private int _isinterface = 0;
        // 辅料拆分 0:否 1:是
        private int _excipientsplit = 0;
        // 大量拆分 0:否 1:按量 2:按色剂数
        private int _bigamountsplit = 0;
        // 调色前检查色剂 0:否 1:是
        private int _checkcolorbeforedispense = 0;
        // 调色后检查色剂 0:否 1:是
        private int _checkcolorafterdispense = 0;
        // 多机合并调色 0:否 1:是
        private int _integrated = 0;
        // 上传下位机数据 0:否 1:是
        private int _uploaddriverdata = 0;
        // 拆分排气作业 0:否 1:是
        private int _splitexhaustairjob = 0;
        // 智能排污 0:否 1:是
        private int _smartpurge = 0;
        // 显示出基础漆对话框 0:否 1:是
        private int _showoutputbasedlg = 0;
        // 显示色剂批次 0:否 1:是
        private int _showlotcode = 0;
        // 询问是否加色剂 0:否 1:是
        private int _showaskifaddingcolor = 0;
        // 强制排污 0:否 1:是
        private int _forcedpugure = 0;
        // 启用色剂黑名单 0:否 1:是
        private int _enabledstate = 0;
        // 控制加湿器 0:否 1:是
        private int _controlhumidor = 0;
        // 基础漆与色剂混合 0:否 1:是
        private int _blendbase = 0;
        // 最小出液量规则(十位:0体积 1重量；个位:0拒绝 1去除 2去除并提示)
        private int _mindispenserule = 0;
        // 按色剂数拆分的数量
        private int _splitcount = 0;
        // 提示框锁定时长
        private int _lockedduration = 0;
        // 最小出液量
        private double _mindispenseamount = 0.0d;
        // 按量拆分的量
        private double _splitamount = 0.0d;
        // 基础漆比例(%)
        private double _proportion = 0.0d;

        // 维护计量单位
        private DriverUnit _maintainunit;
        // 色剂计量单位
        private DriverUnit _colorantunit;

        // 调色机集合
        private List<string> _dispenserset = null;
        // 色剂黑名单
        private List<string> _colorantset = null;
        // 基础漆集合
        private List<string> _printbaseset = null;
        // 色剂批次集合
        private List<RefillLotCode> _refilllotcodeset = null;
        // 特殊功能集合
        private List<SpecialFunction> _specialfunctionset = null;
        #endregion

        #region 属性
        /// <summary>
        /// 默认调色机
        /// </summary>
        public string DefDispenser
        {
            get { return _defdispenser; }
            // Each setter goes through SetChanged: assigning "en" while the field already holds
            // "en" changes nothing, while any different value marks the whole configuration for
            // the next SaveConfig.
            set { SetChanged(ref _defdispenser, value); }
        }
        /// <summary>
        /// 语言
        /// </summary>
        public string Language
        {
            get { return _language; }
            set { SetChanged(ref _language, value); }
        }
        /// <summary>
        /// 显示放桶/移桶提示
        /// </summary>
        public int DisplayPutOrMoveDialog
        {
            get { return _displayputormovedialog; }
            // Flag settings like this one are plain ints; the setter stores any value, not only
            // the 0 and 1 named in the field comment, and SaveConfig writes it as given.
            set { SetChanged(ref _displayputormovedialog, value); }
        }
        /// <summary>
        /// 缓存调色作业
        /// </summary>
        public int CacheDispenseJob
        {
            get { return _cachedispensejob; }
            set { SetChanged(ref _cachedispensejob, value); }
        }
        /// <summary>
        /// 多台调色机
        /// </summary>
        public int MultiDispense
        {
            get { return _multidispense; }
            set { SetChanged(ref _multidispense, value); }
        }
        /// <summary>
        /// 基础漆出漆
        /// </summary>
        public int UseState
        {
            get { return _usestate; }
            set { SetChanged(ref _usestate, value); }
        }
        /// <summary>
        /// 接口模式
        /// </summary>
        public int IsInterface
        {
            get { return _isinterface; }
            set { SetChanged(ref _isinterface, value); }
        }
        /// <summary>
        /// 辅料拆分
        /// </summary>
        public int ExcipientSplit
        {
            get { return _excipientsplit; }
            set { SetChanged(ref _excipientsplit, value); }
        }
        /// <summary>
        /// 大量拆分
        /// </summary>
        public int BigAmountSplit
        {
            get { return _bigamountsplit; }
            // Choosing a split mode here does not touch SplitCount or SplitAmount; all three are
            // stored and saved independently.
            set { SetChanged(ref _bigamountsplit, value); }
        }
        /// <summary>
        /// 调色前检查色剂
        /// </summary>
        public int CheckColorBeforeDispense
        {
            get { return _checkcolorbeforedispense; }
            set { SetChanged(ref _checkcolorbeforedispense, value); }
        }
        /// <summary>
        /// 调色后检查色剂
        /// </summary>
        public int CheckColorAfterDispense
        {
            get { return _checkcolorafterdispense; }
            set { SetChanged(ref _checkcolorafterdispense, value); }
        }
        /// <summary>
        /// 多机合并调色
        /// </summary>
        public int Integrated
        {
            get { return _integrated; }
            set { SetChanged(ref _integrated, value); }
        }
        /// <summary>
        /// 上传下位机数据
        /// </summary>
        public int UploadDriverData
        {
            get { return _uploaddriverdata; }
            set { SetChanged(ref _uploaddriverdata, value); }
        }
        /// <summary>
        /// 拆分排气作业
        /// </summary>
        public int SplitExhaustAirJob
        {
            get { return _splitexhaustairjob; }
            set { SetChanged(ref _splitexhaustairjob, value); }
        }
        /// <summary>
        /// 智能排污
        /// </summary>
        public int SmartPurge
        {
            get { return _smartpurge; }
            set { SetChanged(ref _smartpurge, value); }
        }
        /// <summary>
        /// 显示出基础漆对话框
        /// </summary>
        public int ShowOutputBaseDlg
        {
            get { return _showoutputbasedlg; }
            set { SetChanged(ref _showoutputbasedlg, value); }
        }
        /// <summary>
        /// 显示色剂批次
        /// </summary>
        public int ShowLotCode
        {
            get { return _showlotcode; }
            set { SetChanged(ref _showlotcode, value); }
        }
        /// <summary>
        /// 询问是否加色剂
        /// </summary>
        public int ShowAskIfAddingColor
        {
            get { return _showaskifaddingcolor; }
            set { SetChanged(ref _showaskifaddingcolor, value); }
        }
        /// <summary>
        /// 强制排污
        /// </summary>
        public int ForcedPugure
        {
            get { return _forcedpugure; }
            set { SetChanged(ref _forcedpugure, value); }
        }
        /// <summary>
        /// 启用色剂黑名单
        /// </summary>
        public int EnabledState
        {
            // Only the on/off value lives here; the blacklisted names themselves are in
            // ColorantSet.
            get { return _enabledstate; }
            set { SetChanged(ref _enabledstate, value); }
        }
        /// <summary>
        /// 控制加湿器
        /// </summary>
        public int ControlHumidor
        {
            get { return _controlhumidor; }
            set { SetChanged(ref _controlhumidor, value); }
        }
        /// <summary>
        /// 基础漆与色剂混合
        /// </summary>
        public int BlendBase
        {
            get { return _blendbase; }
            set { SetChanged(ref _blendbase, value); }
        }
        /// <summary>
        /// 最小出液量规则
        /// </summary>
        public int MinDispenseRule
        {
            // Both digits live in this one int, so 12 reads as tens digit 1 and units digit 2
            // under the rule in the field comment; the setter does not check the digits.
            get { return _mindispenserule; }
            set { SetChanged(ref _mindispenserule, value); }
        }
        /// <summary>
        /// 按色剂数拆分的数量
        /// </summary>
        public int SplitCount
        {
            get { return _splitcount; }
            set { SetChanged(ref _splitcount, value); }
        }
        /// <summary>
        /// 提示框锁定时长
        /// </summary>
        public int LockedDuration
        {
            get { return _lockedduration; }
            set { SetChanged(ref _lockedduration, value); }
        }
        /// <summary>
        /// 最小出液量
        /// </summary>
        public double MinDispenseAmount
        {
            get { return _mindispenseamount; }
            // Doubles compare exactly in SetChanged, so a value differing only in a late decimal
            // place still marks the configuration as changed.
            set { SetChanged(ref _mindispenseamount, value); }
        }
        /// <summary>
        /// 按量拆分的量
        /// </summary>
        public double SplitAmount
        {
            get { return _splitamount; }
            set { SetChanged(ref _splitamount, value); }
        }
        /// <summary>
        /// 基础漆比例(%)
        /// </summary>
        public double Proportion
        {
            get { return _proportion; }
            set { SetChanged(ref _proportion, value); }
        }
        /// <summary>
        /// 维护计量单位
        /// </summary>
        public DriverUnit MaintainUnit
        {
            get { return _maintainunit; }
            // Assigning a unit object goes through SetChanged; SaveConfig then writes its five
            // values into the MaintainUnit element, creating that element when missing.
            set { SetChanged(ref _maintainunit, value); }
        }
        /// <summary>
        /// 色剂计量单位
        /// </summary>
        public DriverUnit ColorantUnit
        {
            get { return _colorantunit; }
            set { SetChanged(ref _colorantunit, value); }
        }
        /// <summary>
        /// 调色机集合
        /// </summary>
        public List<string> DispenserSet
        {
            // Returns the list held by this instance; adding or removing items raises no change
            // flag and SetDispensersDatas writes no set, so such edits live in memory until
            // LoadConfigDatas replaces the list.
            get { return _dispenserset; }
        }
        /// <summary>
        /// 色剂黑名单
        /// </summary>
        public List<string> ColorantSet
        {
            get { return _colorantset; }
        }
        /// <summary>
        /// 基础漆集合
        /// </summary>
        public List<string> PrintBaseSet
        {
            get { return _printbaseset; }
        }
        /// <summary>
        /// 色剂批次集合
        /// </summary>
        public List<RefillLotCode> RefillLotCodeSet
        {
            // Each entry pairs a colorant code with a lot code read from a RefillLotCodeSet child;
            // the list is rebuilt, not updated, on every reload.
            get { return _refilllotcodeset; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 私有构造方法，防止实例化
        /// </summary>
        private DispensersConfig()
        {
            // The document must be in place before LoadConfigDatas runs, because every field is
            // read from its Dispensers element; if loading fails a new document is built first.
            LoadConfigFile();
            LoadConfigDatas();
        }
        #endregion

        #region 方法
        /// <summary>
        /// 读取工作站全局配置
        /// </summary>
        public static DispensersConfig Instance
        {
            // Getter only, with no reset, so once created the same object serves the rest of the
            // process and later reloads happen inside it.
            get
            {
                // The lock is taken on every read, not only the first, and the first caller
                // constructs and loads the file while holding it, so other threads block until
                // loading ends.
                lock (lockobj)
                {
                    if (_dispensersconfig == null)
                    {
                        _dispensersconfig = new DispensersConfig();
                    }
                }
                return _dispensersconfig;
            }
        }
        /// <summary>
        /// 给全局配置属性赋值
        /// </summary>
        /// <param name="dict"></param>
        public void SetConfigValues(Dictionary<string, string> dict)
        {
            // Values reach fields only through the property setters; nothing is written to disk
            // until SaveConfig is called afterwards.
            foreach (var item in dict)
            {
                // Each key is matched to a property by name, so values pass through the setters
                // and raise the change flag.
                XmlHelper.SetPropertyValue(this, item.Key, item.Value);
            }
        }
        /// <summary>
        /// 保存全局配置
        /// </summary>
        /// <returns></returns>
        public bool SaveConfig()
        {
            // Nothing changed, so the file is not rewritten and the call counts as success.
            if (!dispenserschanged) return true;
            // Fields are copied into the in-memory document first, so the save below writes the
            // current values.
            SetDispensersDatas();
            // SaveConfigFile reports failure instead of throwing, and by the time it returns false
            // it has already re-read the file into _xdoc.
            bool resflag = SaveConfigFile();
            // On failure the memory values are reloaded from the re-read file.
            if (!resflag) LoadConfigDatas();
            // The flag is cleared on failure too, since after the reload the fields again match
            // the file and nothing is pending.
            dispenserschanged = false;
            return resflag;
        }
        /// <summary>
        /// 特殊功能是否适用于该机型及下位机版本
        /// </summary>
        /// <param name="functionid">功能编号</param>
        /// <param name="dispensermodel">设备型号</param>
        /// <param name="scmversion">下位机版本</param>
        /// <returns></returns>
        public bool IsDoFunction(int functionid, string dispensermodel, int scmversion)
        {
            // A function entry names the model and the lowest controller version that supports
            // it; a model without an entry does not have the function.
            return _specialfunctionset.Exists(s => s.Id == functionid
                && string.Equals(s.Dispenser, dispensermodel, StringComparison.OrdinalIgnoreCase)
                && scmversion >= s.Version);
        }
        #endregion

        #region 加载、保存配置文件
        /// <summary>
        /// Called by the constructor and again by SaveConfigFile after a failed save, so both paths
        /// rely on it leaving _xdoc set.
        /// </summary>
        private void LoadConfigFile()
        {
            try
            {
                // Any exception thrown while loading sends control to CreateConfigFile, which
                // replaces _xdoc with a new document.
                _xdoc = XmlHelper.LoadXDocument(Configuration.DispensersConfigName, true);
            }
            catch (Exception exp)
            {
                // The replacement document is also saved, so the next start finds a file with an
                // empty Dispensers element unless that save fails too.
                CreateConfigFile();
                XmlHelper.WriteErrorLog(exp);
            }
        }
        private void CreateConfigFile()
        {
            try
            {
                // A new document holds only an empty Dispensers element, which LoadConfigDatas
                // needs; with no child elements every list set comes out empty.
                _xdoc = XmlHelper.CreateXDocument("DispensersConfig");
                _xdoc.Root.Add(new XElement("Dispensers"));
                XmlHelper.SaveXDocument(_xdoc, Configuration.DispensersConfigName);
            }
            catch (Exception exp)
            {
                // If the save fails the document still lives in memory, so loading continues with
                // defaults.
                XmlHelper.WriteErrorLog(exp);
            }
        }
        /// <summary>
        /// Writes the document as it stands and copies no fields, which is why SaveConfig calls
        /// SetDispensersDatas first.
        /// </summary>
        private bool SaveConfigFile()
        {
            // Stays false unless SaveXDocument returns without throwing.
            bool resbool = false;
            try
            {
                XmlHelper.SetUpdateAttribute(_xdoc, true);
                XmlHelper.SaveXDocument(_xdoc, Configuration.DispensersConfigName);
                resbool = true;
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
                // Re-reading the file makes _xdoc match the disk again, discarding the values
                // SetDispensersDatas had just written; when the file cannot be read,
                // LoadConfigFile builds a new document instead.
                LoadConfigFile();
            }
            return resbool;
        }
        #endregion

        #region 设置配置信息
        /// <summary>
        /// 初始化配置信息
        /// </summary>
        private void LoadConfigDatas()
        {
            // Requires a Dispensers element under the root, as CreateConfigFile provides; every
            // field is overwritten here, which is how unsaved edits are dropped after a failed
            // save.
            XElement basexe = _xdoc.Root.Element("Dispensers");
            _defdispenser = XmlHelper.GetItemValue(basexe, "DefDispenser", "");
            _language = XmlHelper.GetItemValue(basexe, "Language", "");
            // The type of the third argument selects the value type read: ints pass 0, doubles
            // pass 0.0d and strings pass an empty string.
            _displayputormovedialog = XmlHelper.GetItemValue(basexe, "DisplayPutOrMoveDialog", 0);
            _cachedispensejob = XmlHelper.GetItemValue(basexe, "CacheDispenseJob", 0);
            _multidispense = XmlHelper.GetItemValue(basexe, "MultiDispense", 0);
            _usestate = XmlHelper.GetItemValue(basexe, "UseState", 0);
            _isinterface = XmlHelper.GetItemValue(basexe, "IsInterface", 0);
            _excipientsplit = XmlHelper.GetItemValue(basexe, "ExcipientSplit", 0);
            _bigamountsplit = XmlHelper.GetItemValue(basexe, "BigAmountSplit", 0);
            _checkcolorbeforedispense = XmlHelper.GetItemValue(basexe, "CheckColorBeforeDispense", 0);
            _checkcolorafterdispense = XmlHelper.GetItemValue(basexe, "CheckColorAfterDispense", 0);
            _integrated = XmlHelper.GetItemValue(basexe, "Integrated", 0);
            _uploaddriverdata = XmlHelper.GetItemValue(basexe, "UploadDriverData", 0);
            _splitexhaustairjob = XmlHelper.GetItemValue(basexe, "SplitExhaustAirJob", 0);
            _smartpurge = XmlHelper.GetItemValue(basexe, "SmartPurge", 0);
            _showoutputbasedlg = XmlHelper.GetItemValue(basexe, "ShowOutputBaseDlg", 0);
            _showlotcode = XmlHelper.GetItemValue(basexe, "ShowLotCode", 0);
            _showaskifaddingcolor = XmlHelper.GetItemValue(basexe, "ShowAskIfAddingColor", 0);
            _forcedpugure = XmlHelper.GetItemValue(basexe, "ForcedPugure", 0);
            _enabledstate = XmlHelper.GetItemValue(basexe, "EnabledState", 0);
            _controlhumidor = XmlHelper.GetItemValue(basexe, "ControlHumidor", 0);
            _blendbase = XmlHelper.GetItemValue(basexe, "BlendBase", 0);
            _mindispenserule = XmlHelper.GetItemValue(basexe, "MinDispenseRule", 0);
            _splitcount = XmlHelper.GetItemValue(basexe, "SplitCount", 0);
            _lockedduration = XmlHelper.GetItemValue(basexe, "LockedDuration", 0);
            _mindispenseamount = XmlHelper.GetItemValue(basexe, "MinDispenseAmount", 0.0d);
            _splitamount = XmlHelper.GetItemValue(basexe, "SplitAmount", 0.0d);
            _proportion = XmlHelper.GetItemValue(basexe, "Proportion", 0.0d);
            // Units come from child elements of Dispensers; a new DriverUnit is built on every
            // load, replacing any unit object held earlier.
            _maintainunit = LoadDriverUnit(basexe.Element("MaintainUnit"));
            // ColorantUnit is read the same way from its own element, independent of MaintainUnit.
            _colorantunit = LoadDriverUnit(basexe.Element("ColorantUnit"));

            // Each set is a list of child elements; a missing list element gives an empty set.
            _dispenserset = LoadItems(basexe, "DispenserSet");
            // Duplicate entries are kept as they appear; nothing here removes repeats or empty
            // values.
            _colorantset = LoadItems(basexe, "ColorantSet");
            _printbaseset = LoadItems(basexe, "PrintBaseSet");
            // Every child of RefillLotCodeSet becomes one entry whatever its element name, taking
            // ColorantCode and LotCode from its own items.
            _refilllotcodeset = basexe.Elements("RefillLotCodeSet").Elements().Select(s => new RefillLotCode()
            {
                ColorantCode = XmlHelper.GetItemValue(s, "ColorantCode", ""),
                LotCode = XmlHelper.GetItemValue(s, "LotCode", "")
            }).ToList();
            // These entries are what IsDoFunction searches; an entry with Id 5, Dispenser "M1" and
            // Version 120 makes IsDoFunction(5, "m1", 130) true and IsDoFunction(5, "m1", 110)
            // false, as the model compare ignores case.
            _specialfunctionset = basexe.Elements("SpecialFunctionSet").Elements().Select(s => new SpecialFunction()
            {
                Id = XmlHelper.GetItemValue(s, "Id", 0),
                Dispenser = XmlHelper.GetItemValue(s, "Dispenser", ""),
                Version = XmlHelper.GetItemValue(s, "Version", 0)
            }).ToList();
        }
        /// <summary>
        /// 保存全局基础信息
        /// </summary>
        private void SetDispensersDatas()
        {
            // Writes the same items LoadConfigDatas reads, in the same order, plus both unit
            // elements; the list sets are not written here.
            XElement basexe = _xdoc.Root.Element("Dispensers");
            XmlHelper.SetItemValue(basexe, "DefDispenser", _defdispenser, true);
            XmlHelper.SetItemValue(basexe, "Language", _language, true);
            XmlHelper.SetItemValue(basexe, "DisplayPutOrMoveDialog", _displayputormovedialog, true);
            XmlHelper.SetItemValue(basexe, "CacheDispenseJob", _cachedispensejob, true);
            XmlHelper.SetItemValue(basexe, "MultiDispense", _multidispense, true);
            XmlHelper.SetItemValue(basexe, "UseState", _usestate, true);
            XmlHelper.SetItemValue(basexe, "IsInterface", _isinterface, true);
            XmlHelper.SetItemValue(basexe, "ExcipientSplit", _excipientsplit, true);
            XmlHelper.SetItemValue(basexe, "BigAmountSplit", _bigamountsplit, true);
            XmlHelper.SetItemValue(basexe, "CheckColorBeforeDispense", _checkcolorbeforedispense, true);
            XmlHelper.SetItemValue(basexe, "CheckColorAfterDispense", _checkcolorafterdispense, true);
            XmlHelper.SetItemValue(basexe, "Integrated", _integrated, true);
            XmlHelper.SetItemValue(basexe, "UploadDriverData", _uploaddriverdata, true);
            XmlHelper.SetItemValue(basexe, "SplitExhaustAirJob", _splitexhaustairjob, true);
            XmlHelper.SetItemValue(basexe, "SmartPurge", _smartpurge, true);
            XmlHelper.SetItemValue(basexe, "ShowOutputBaseDlg", _showoutputbasedlg, true);
            XmlHelper.SetItemValue(basexe, "ShowLotCode", _showlotcode, true);
            XmlHelper.SetItemValue(basexe, "ShowAskIfAddingColor", _showaskifaddingcolor, true);
            XmlHelper.SetItemValue(basexe, "ForcedPugure", _forcedpugure, true);
            XmlHelper.SetItemValue(basexe, "EnabledState", _enabledstate, true);
            XmlHelper.SetItemValue(basexe, "ControlHumidor", _controlhumidor, true);
            XmlHelper.SetItemValue(basexe, "BlendBase", _blendbase, true);
            XmlHelper.SetItemValue(basexe, "MinDispenseRule", _mindispenserule, true);
            XmlHelper.SetItemValue(basexe, "SplitCount", _splitcount, true);
            XmlHelper.SetItemValue(basexe, "LockedDuration", _lockedduration, true);
            XmlHelper.SetItemValue(basexe, "MinDispenseAmount", _mindispenseamount, true);
            XmlHelper.SetItemValue(basexe, "SplitAmount", _splitamount, true);
            XmlHelper.SetItemValue(basexe, "Proportion", _proportion, true);
            SetDriverUnit(basexe, "MaintainUnit", _maintainunit);
            SetDriverUnit(basexe, "ColorantUnit", _colorantunit);
        }
        /// <summary>
        /// For a DispenserSet element with two children holding A and B the result is A then B;
        /// child element names are ignored, and when the set element appears more than once the
        /// children of all of them are joined in document order.
        /// </summary>
        private static List<string> LoadItems(XElement basexe, string setname)
        {
            return basexe.Elements(setname).Elements().Select(s => s.Value).ToList();
        }
        private static DriverUnit LoadDriverUnit(XElement unitxe)
        {
            // Without an element the unit is millilitres with three decimals and ratio 1.
            return new DriverUnit()
            {
                UnitId = XmlHelper.GetItemValue(unitxe, "UnitId", 0),
                UnitName = XmlHelper.GetItemValue(unitxe, "UnitName", "ml"),
                UnitPrecision = XmlHelper.GetItemValue(unitxe, "UnitPrecision", 3),
                UnitRatio = XmlHelper.GetItemValue(unitxe, "UnitRatio", 1.0d),
                UnitType = XmlHelper.GetItemValue(unitxe, "UnitType", 0)
            };
        }
        private static void SetDriverUnit(XElement basexe, string unitname, DriverUnit unit)
        {
            // A file built by CreateConfigFile has no unit elements, so the first save adds them
            // here; later saves update the existing element in place.
            XElement unitxe = basexe.Element(unitname);
            if (unitxe == null)
            {
                unitxe = new XElement(unitname);
                // The new element is appended after the existing items of Dispensers and filled
                // below.
                basexe.Add(unitxe);
            }
            // All five members are written on every save, so whatever values LoadDriverUnit
            // produced end up stored explicitly in the file.
            XmlHelper.SetItemValue(unitxe, "UnitId", unit.UnitId, true);
            XmlHelper.SetItemValue(unitxe, "UnitName", unit.UnitName, true);
            XmlHelper.SetItemValue(unitxe, "UnitPrecision", unit.UnitPrecision, true);
            XmlHelper.SetItemValue(unitxe, "UnitRatio", unit.UnitRatio, true);
            XmlHelper.SetItemValue(unitxe, "UnitType", unit.UnitType, true);
        }
        /// <summary>
        /// Assigning the same value leaves the change flag untouched, so SaveConfig skips writing.
        /// </summary>
        private void SetChanged<T>(ref T field, T value)
        {
            // EqualityComparer<T>.Default compares by the type's own Equals, so for ints 3 over 3
            // is ignored while 3 over 4 stores the value and raises the flag.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                // One flag covers every setting, so a single change makes SaveConfig rewrite all
                // of them.
                dispenserschanged = true;
            }
        }
        #endregion
    }
}
