/*
 * Holds the settings of one canister, read from its XML element and written back to an element the
 * caller supplies. The constructor and ReLoadCanisterInfo both go through LoadDatas, and
 * SetCanisterInfo writes the same item names. CanisterId is only read, and the current amount is
 * neither read nor written. Setters raise canisterchanged, which is exposed through the internal
 * CanisterChanged property; nothing in this class clears it. The current amount instead goes
 * through the SaveCurrentAmount callback and never touches the change flag.
 */
using System;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// 当前料框配置
    /// </summary>
    internal partial class CanisterConfig
    {
        #region Field
        // 是否功能参数已改
        private bool canisterchanged = false;

        #region 功能参数
        // 料框组分ID
        private int _canisterid = 1;
        // 料框组分代码
        private string _componentcode = "";
        // 料框组分名称
        private string _componentname = "";
        // 料框彩样
        private string _componentrgb = "";
        // 料框彩样密度
        private double _componentdensity = 1.0d;
        // 料框最小出料量
        private double _minLevel = 0.0d;
        // 料框最大出料量
        private double _maxlevel = 0.0d;
        // 料框闪烁量
        private double _warnlevel = 0.0d;
        // 当前重量
        private double _currentamount = 0;
        #endregion

        #region 特殊场景参数
        // 校准状态 (0：未校准 1：参数未校准 2：已校准)
        private int _calibratstate = 0;
        // 禁用料框标识 0：启用 1：禁用
        private int _disabled = 0;
        // 料框是否仅料塔屏蔽阀开启时取料   0:没有配置阀 1:有配置  2:[备用]
        private int _shieldbs = 0;
        // 是否必须连取 0:不需连取 1:需连取
        private int _pumpseries = 0;
        // 组分电磁阀方向 (-1：NO_Used 0：双方向 1：正方向 2：反方向)
        private int _checkvalvedirection = -1;
        // 是否多喷嘴 (-1：NO_Used 0：多喷嘴 1：小喷嘴 2：大喷嘴)
        private int _ismanypos = -1;

        // 组分打开大喷嘴动作、步数
        private int _openbignozzlestep = 0;
        // 组分关闭大喷嘴动作、步数
        private int _closebignozzlestep = 0;
        // 组分开启小喷嘴动作、步数
        private int _opensmallnozzlestep = 0;
        // 组分关闭小喷嘴动作、步数
        private int _closesmallnozzlestep = 0;
        // 组分喷嘴初始化动作、步数
        private int _nozzleinitstep = 0;
        // 组分喷嘴复位动作、步数
        private int _nozzlehomestep = 0;
        // 组分打开回流动作、步数
        private int _openbackflowstep = 0;
        // 组分关闭回流动作、步数
        private int _closebackflowstep = 0;

        // 组分差最大步数
        private int _diffmaxstep = 0;
        // 组分差误差量
        private double _diffamount = 0.0f;
        #endregion
        #endregion

        /// <summary>
        /// No setter: the value comes only from LoadDatas, defaulting to 1. It is passed as the
        /// first argument to SaveCurrentAmount.
        /// </summary>
        public int CanisterId
        {
            get { return _canisterid; }
        }
        public string ComponentCode
        {
            get { return _componentcode; }
            set
            {
                // Like every setter below except CurrentAmount, this stores the value and raises
                // canisterchanged only when the value differs. String comparison is ordinal and
                // case-sensitive, so "abc" to "ABC" counts as a change.
                if (_componentcode != value)
                {
                    _componentcode = value;
                    canisterchanged = true;
                }
            }
        }
        public string ComponentName
        {
            get { return _componentname; }
            set
            {
                if (_componentname != value)
                {
                    _componentname = value;
                    canisterchanged = true;
                }
            }
        }
        public string ComponentRGB
        {
            get { return _componentrgb; }
            set
            {
                if (_componentrgb != value)
                {
                    _componentrgb = value;
                    canisterchanged = true;
                }
            }
        }
        public double ComponentDensity
        {
            get { return _componentdensity; }
            set
            {
                // Double comparison is exact, so 1.0 to 1.0000001 counts as a change.
                if (_componentdensity != value)
                {
                    _componentdensity = value;
                    canisterchanged = true;
                }
            }
        }
        /// <summary>
        /// Min, max and warn levels are stored independently; no setter relates them to each other.
        /// </summary>
        public double MinLevel
        {
            get { return _minLevel; }
            set
            {
                if (_minLevel != value)
                {
                    _minLevel = value;
                    canisterchanged = true;
                }
            }
        }
        public double MaxLevel
        {
            get { return _maxlevel; }
            set
            {
                if (_maxlevel != value)
                {
                    _maxlevel = value;
                    canisterchanged = true;
                }
            }
        }
        public double WarnLevel
        {
            get { return _warnlevel; }
            set
            {
                if (_warnlevel != value)
                {
                    _warnlevel = value;
                    canisterchanged = true;
                }
            }
        }

        public double CurrentAmount
        {
            get { return _currentamount; }
            set 
            {
                // The amount changes only when it differs, a callback is assigned, and the
                // callback returns true for (canister id, new amount). E.g. setting 12.5 on
                // canister 3 calls SaveCurrentAmount(3, 12.5) and keeps the old value if it
                // returns false. Short-circuiting skips the callback for an unchanged value or a
                // null callback.
                if (_currentamount != value && SaveCurrentAmount != null && SaveCurrentAmount(_canisterid, value))
                {
                    _currentamount = value;
                }
            }
        }

        public int CalibratState
        {
            get { return _calibratstate; }
            set
            {
                if (_calibratstate != value)
                {
                    _calibratstate = value;
                    canisterchanged = true;
                }
            }
        }
        public int Disabled
        {
            get { return _disabled; }
            set
            {
                // Any change of Disabled, enabling as well as disabling, also resets code, name
                // and colour sample to empty and density to 1.0. These are the defaults LoadDatas
                // passes for those items. Levels, steps and other settings are kept.
                if (_disabled != value)
                {
                    _disabled = value;
                    _componentcode = string.Empty;
                    _componentname = string.Empty;
                    _componentrgb = string.Empty;
                    _componentdensity = 1.0f;
                    canisterchanged = true;
                }
            }
        }
        public int ShieldBS
        {
            get { return _shieldbs; }
            set
            {
                if (_shieldbs != value)
                {
                    _shieldbs = value;
                    canisterchanged = true;
                }
            }
        }
        public int PumpSeries
        {
            get { return _pumpseries; }
            set
            {
                if (_pumpseries != value)
                {
                    _pumpseries = value;
                    canisterchanged = true;
                }
            }
        }
        public int CheckValveDirection
        {
            get { return _checkvalvedirection; }
            set
            {
                // The initial -1 is the default LoadDatas passes as well. SetCanisterInfo's flag
                // for this item is true only at 0 and above.
                if (_checkvalvedirection != value)
                {
                    _checkvalvedirection = value;
                    canisterchanged = true;
                }
            }
        }
        public int IsManyPos
        {
            get { return _ismanypos; }
            set
            {
                if (_ismanypos != value)
                {
                    _ismanypos = value;
                    canisterchanged = true;
                }
            }
        }
        public int OpenBigNozzleStep
        {
            get { return _openbignozzlestep; }
            set
            {
                // The eight step properties share one pattern: a default of 0 and a save flag in
                // SetCanisterInfo that is true only for positive values.
                if (_openbignozzlestep != value)
                {
                    _openbignozzlestep = value;
                    canisterchanged = true;
                }
            }
        }
        public int CloseBigNozzleStep
        {
            get { return _closebignozzlestep; }
            set
            {
                if (_closebignozzlestep != value)
                {
                    _closebignozzlestep = value;
                    canisterchanged = true;
                }
            }
        }
        public int OpenSmallNozzleStep
        {
            get { return _opensmallnozzlestep; }
            set
            {
                if (_opensmallnozzlestep != value)
                {
                    _opensmallnozzlestep = value;
                    canisterchanged = true;
                }
            }
        }
        public int CloseSmallNozzleStep
        {
            get { return _closesmallnozzlestep; }
            set
            {
                if (_closesmallnozzlestep != value)
                {
                    _closesmallnozzlestep = value;
                    canisterchanged = true;
                }
            }
        }
        public int NozzleInitStep
        {
            get { return _nozzleinitstep; }
            set
            {
                if (_nozzleinitstep != value)
                {
                    _nozzleinitstep = value;
                    canisterchanged = true;
                }
            }
        }
        public int NozzleHomeStep
        {
            get { return _nozzlehomestep; }
            set
            {
                if (_nozzlehomestep != value)
                {
                    _nozzlehomestep = value;
                    canisterchanged = true;
                }
            }
        }
        public int OpenBackFlowStep
        {
            get { return _openbackflowstep; }
            set
            {
                if (_openbackflowstep != value)
                {
                    _openbackflowstep = value;
                    canisterchanged = true;
                }
            }
        }
        public int CloseBackFlowStep
        {
            get { return _closebackflowstep; }
            set
            {
                if (_closebackflowstep != value)
                {
                    _closebackflowstep = value;
                    canisterchanged = true;
                }
            }
        }
        public int DiffMaxStep
        {
            get { return _diffmaxstep; }
            set
            {
                if (_diffmaxstep != value)
                {
                    _diffmaxstep = value;
                    canisterchanged = true;
                }
            }
        }
        public double DiffAmount
        {
            get { return _diffamount; }
            set
            {
                // _diffamount starts from the float literal 0.0f, which converts exactly to 0.0
                // and equals the LoadDatas default.
                if (_diffamount != value)
                {
                    _diffamount = value;
                    canisterchanged = true;
                }
            }
        }

        /// <summary>
        /// -1 is both the initial value and the LoadDatas default. SetCanisterInfo passes true for
        /// this item's flag only at 0 and above.
        /// </summary>
        private double _critialvalue = -1;
        /// <summary>
        /// 液体比重系数
        /// </summary>
        public double CritialValue
        {
            get { return _critialvalue; }
            set
            {
                if (_critialvalue != value)
                {
                    _critialvalue = value;
                    canisterchanged = true;
                }
            }
        }

        /// <summary>
        /// Receives the canister id and the proposed amount and returns whether CurrentAmount may
        /// keep it. Until a callback is assigned, writes to CurrentAmount are ignored.
        /// </summary>
        internal Func<int, double, bool> SaveCurrentAmount { get; set; }

        #region 构造函数
        /// <summary>
        /// 初始化CanisterConfig的新实例
        /// </summary>
        /// <param name="canisterxe"></param>
        internal CanisterConfig(XElement canisterxe)
        {
            // Fields are filled from the element immediately; canisterchanged stays false and
            // SaveCurrentAmount stays null until assigned.
            LoadDatas(canisterxe);
        }
        #endregion

        internal bool CanisterChanged
        {
            // Neither saving nor reloading resets the flag, so clearing it after SetCanisterInfo
            // or ReLoadCanisterInfo is left to this setter.
            get { return canisterchanged; }
            set { canisterchanged = value; }
        }

        #region 方法
        /// <summary>
        /// 初始化料框自身重量
        /// </summary>
        internal void SetCurrentAmount(double amount)
        {
            // Bypasses both the callback and the change flag, so an amount obtained elsewhere can
            // be set without going back through SaveCurrentAmount.
            _currentamount = amount;
        }

        /// <summary>
        /// 保存当前料框组分信息
        /// </summary>
        /// <returns></returns>
        internal void SetCanisterInfo(XElement canisterxe)
        {
            // Every item is written to the given element, changed or not; CanisterId and the
            // current amount are not written.
            XmlHelper.SetItemValue(canisterxe, "ComponentCode", _componentcode, true);
            XmlHelper.SetItemValue(canisterxe, "ComponentName", _componentname, true);
            XmlHelper.SetItemValue(canisterxe, "ComponentRGB", _componentrgb, true);
            XmlHelper.SetItemValue(canisterxe, "ComponentDensity", _componentdensity, true);
            XmlHelper.SetItemValue(canisterxe, "MinLevel", _minLevel, true);
            XmlHelper.SetItemValue(canisterxe, "MaxLevel", _maxlevel, true);
            XmlHelper.SetItemValue(canisterxe, "WarnLevel", _warnlevel, true);
            XmlHelper.SetItemValue(canisterxe, "CalibratState", _calibratstate, true);
            XmlHelper.SetItemValue(canisterxe, "Disabled", _disabled, true);
            // From here on, the fourth argument is a condition instead of true. It is false
            // whenever the value equals the default LoadDatas uses for that item: 0, or -1 for
            // CheckValveDirection, IsManyPos and CritialValue. E.g. PumpSeries 0 passes false and
            // 1 passes true.
            XmlHelper.SetItemValue(canisterxe, "ShieldBS", _shieldbs, _shieldbs > 0);
            XmlHelper.SetItemValue(canisterxe, "PumpSeries", _pumpseries, _pumpseries > 0);
            XmlHelper.SetItemValue(canisterxe, "CheckValveDirection", _checkvalvedirection, _checkvalvedirection >= 0);
            XmlHelper.SetItemValue(canisterxe, "IsManyPos", _ismanypos, _ismanypos >= 0);
            XmlHelper.SetItemValue(canisterxe, "OpenBigNozzleStep", _openbignozzlestep, _openbignozzlestep > 0);
            XmlHelper.SetItemValue(canisterxe, "CloseBigNozzleStep", _closebignozzlestep, _closebignozzlestep > 0);
            XmlHelper.SetItemValue(canisterxe, "OpenSmallNozzleStep", _opensmallnozzlestep, _opensmallnozzlestep > 0);
            XmlHelper.SetItemValue(canisterxe, "CloseSmallNozzleStep", _closesmallnozzlestep, _closesmallnozzlestep > 0);
            XmlHelper.SetItemValue(canisterxe, "NozzleInitStep", _nozzleinitstep, _nozzleinitstep > 0);
            XmlHelper.SetItemValue(canisterxe, "NozzleHomeStep", _nozzlehomestep, _nozzlehomestep > 0);
            XmlHelper.SetItemValue(canisterxe, "OpenBackFlowStep", _openbackflowstep, _openbackflowstep > 0);
            XmlHelper.SetItemValue(canisterxe, "CloseBackFlowStep", _closebackflowstep, _closebackflowstep > 0);
            XmlHelper.SetItemValue(canisterxe, "DiffMaxStep", _diffmaxstep, _diffmaxstep > 0);
            XmlHelper.SetItemValue(canisterxe, "DiffAmount", _diffamount, _diffamount > 0);
            XmlHelper.SetItemValue(canisterxe, "CritialValue", _critialvalue, _critialvalue >= 0);
        }
        /// <summary>
        /// 重新加载当前料框组分信息
        /// </summary>
        /// <returns></returns>
        internal void ReLoadCanisterInfo(XElement canisterxe)
        {
            // Overwrites every loaded field, CanisterId included, but keeps the current amount and
            // canisterchanged. Pending edits are therefore discarded while the flag may still read
            // true.
            LoadDatas(canisterxe);
        }
        #endregion

        #region 过程方法
        private void LoadDatas(XElement canisterxe)
        {
            // Defaults here match the field initializers, and the item names match
            // SetCanisterInfo. CurrentAmount is not read, so it keeps its previous value or the
            // initial 0.
            _canisterid = XmlHelper.GetItemValue(canisterxe, "CanisterId", 1);
            _componentcode = XmlHelper.GetItemValue(canisterxe, "ComponentCode", "");
            _componentname = XmlHelper.GetItemValue(canisterxe, "ComponentName", "");
            _componentrgb = XmlHelper.GetItemValue(canisterxe, "ComponentRGB", "");
            _componentdensity = XmlHelper.GetItemValue(canisterxe, "ComponentDensity", 1.0d);
            _minLevel = XmlHelper.GetItemValue(canisterxe, "MinLevel", 0.0d);
            _maxlevel = XmlHelper.GetItemValue(canisterxe, "MaxLevel", 0.0d);
            _warnlevel = XmlHelper.GetItemValue(canisterxe, "WarnLevel", 0.0d);
            _calibratstate = XmlHelper.GetItemValue(canisterxe, "CalibratState", 0);
            _disabled = XmlHelper.GetItemValue(canisterxe, "Disabled", 0);
            _shieldbs = XmlHelper.GetItemValue(canisterxe, "ShieldBS", 0);
            _pumpseries = XmlHelper.GetItemValue(canisterxe, "PumpSeries", 0);
            _checkvalvedirection = XmlHelper.GetItemValue(canisterxe, "CheckValveDirection", -1);
            _ismanypos = XmlHelper.GetItemValue(canisterxe, "IsManyPos", -1);
            _openbignozzlestep = XmlHelper.GetItemValue(canisterxe, "OpenBigNozzleStep", 0);
            _closebignozzlestep = XmlHelper.GetItemValue(canisterxe, "CloseBigNozzleStep", 0);
            _opensmallnozzlestep = XmlHelper.GetItemValue(canisterxe, "OpenSmallNozzleStep", 0);
            _closesmallnozzlestep = XmlHelper.GetItemValue(canisterxe, "CloseSmallNozzleStep", 0);
            _nozzleinitstep = XmlHelper.GetItemValue(canisterxe, "NozzleInitStep", 0);
            _nozzlehomestep = XmlHelper.GetItemValue(canisterxe, "NozzleHomeStep", 0);
            _openbackflowstep = XmlHelper.GetItemValue(canisterxe, "OpenBackFlowStep", 0);
            _closebackflowstep = XmlHelper.GetItemValue(canisterxe, "CloseBackFlowStep", 0);
            _diffmaxstep = XmlHelper.GetItemValue(canisterxe, "DiffMaxStep", 0);
            _diffamount = XmlHelper.GetItemValue(canisterxe, "DiffAmount", 0.0d);
            _critialvalue = XmlHelper.GetItemValue(canisterxe, "CritialValue", -1.0d);
        }
        #endregion
    }
}
