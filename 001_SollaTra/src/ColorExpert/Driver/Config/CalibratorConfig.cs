/*
 * Holds the process-wide calibrator settings as one lazily created instance, exposing each value
 * as a property that records whether it changed. Calibrator-section properties raise
 * calibratorchanged; CurrentScale, CurrentScaleName and PortMultiplexing raise scalesbasechanged;
 * each ScaleConfig tracks its own ScaleChanged. Callers edit properties or call SetConfigValues,
 * then choose one of two paths. SaveConfig writes only flagged sections into _xdoc and the file,
 * then clears the flags. CancelSaveConfig restores flagged values from the loaded document.
 * Dispose drops the instance, so the next Instance read rebuilds it from the file.
 */
using SollaTra.ColorExpert.Driver.Model;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// 当前称重机配置
    /// </summary>
    internal partial class CalibratorConfig
    {
        #region Field
        /// <summary>
        /// Created on the first Instance read and reset by Dispose, and assigned only while lockobj
        /// is held.
        /// </summary>
        private static CalibratorConfig _calibratorconfig = null;
        /// <summary>
        /// Guards creation and reset of the shared instance.
        /// </summary>
        private static object lockobj = new object();
        // 配置文件对象
        private XDocument _xdoc = null;

        // 是否称重机参数已改
        private bool calibratorchanged = false;
        // 是否scale参数已改
        private bool scalesbasechanged = false;

        #region 称重机全局参数
        // 是否显示皮重
        private int _istare = 0;
        // 显示收重排序   0:组分排序 1:相加排序
        private int _steporder = 0;
        // 开启PRE值功能 0:否 1:是
        private int _ispre = 0;
        // PRE值数值位数
        private int _preround = 0;
        // PRE值
        private double _prevalue = 0.0d;
        // 是否开启BS加载保护      0:不开启   1:弹窗提示  2:直接取料
        private int _bsopenstate = 0;
        // 标定时是否隐藏参数  0:不隐藏 1:拿掉标定台隐藏参数
        private int _reconfirmed = 0;
        // 是否允许红色刻度批次修改  0:不允许修改  1:允许修改
        private int _redcalibratdata = 0;
        // 是否允许红色校准批次修改  0:不允许修改  1:允许修改
        private int _redaccuracydata = 0;
        // 是否备料  0:不备料  1:日配  2:月配
        private int _backcomponents = 0;
        // ControlGrail流程中的校准环数  3：3环校准(三环比对差值 <= AccuracyLevel)    4：. 5：5环校准(五环比对差值 <= AccuracyLevel)
        private int _controlgrailround = 0;
        #endregion

        #region 称重参数
        // 标定加料最大量(如999.99)
        private double _canmaxaount = 200;
        // 外仓限重(如999)
        private double _scalemaxweight = 200;
        // 读取刻度秒数(如5)
        private int _readdegree = 5;
        // 小数点位数(如4)
        private int _decimaldigits = 3;
        // 与称相关操作间隔时间
        private int _delaytime = 300;
        // 出料偏差自动修正比例
        private int _outsideoffset = 1;
        #endregion

        // 当前称重机显示方式
        private ScaleType _currentscale;
        // 当前称重机名称
        private string _currentscalename = "Manual";
        // scale配置串口复用状态
        private int _portmultiplexing = 0;

        // Manual配置参数
        private CustomScaleConfig _customscaleparams = null;
        // scale的配置集合
        private List<ScaleConfig> _scaleset = null;
        // Manual＋二级方案的配置集合
        private List<ScaleConfig> _showscaleset = null;
        #endregion

        #region 属性
        /// <summary>
        /// 标定加料最大量
        /// </summary>
        public double CanMaxAount
        {
            get { return _canmaxaount; }
            set
            {
                // Every setter in this class compares before assigning, so writing the current
                // value leaves the flag untouched. For doubles the comparison is exact, e.g. 200.0
                // written over 200.0 is no change.
                if (_canmaxaount != value)
                {
                    _canmaxaount = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 外仓限重
        /// </summary>
        public double ScaleMaxWeight
        {
            get { return _scalemaxweight; }
            set
            {
                if (_scalemaxweight != value)
                {
                    _scalemaxweight = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 读取刻度秒数
        /// </summary>
        public int ReadDegree
        {
            get { return _readdegree; }
            set
            {
                if (_readdegree != value)
                {
                    _readdegree = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 小数点位数
        /// </summary>
        public int DecimalDigits
        {
            get { return _decimaldigits; }
            set
            {
                if (_decimaldigits != value)
                {
                    _decimaldigits = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 与称相关操作间隔时间
        /// </summary>
        public int DelayTime
        {
            get { return _delaytime; }
            set
            {
                if (_delaytime != value)
                {
                    _delaytime = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 是否显示皮重
        /// </summary>
        public int IsTare
        {
            get { return _istare; }
            set
            {
                if (_istare != value)
                {
                    _istare = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 显示收重排序  0:组分排序 1:相加排序
        /// </summary>
        public int StepOrder
        {
            get { return _steporder; }
            set
            {
                // No range check is made here or in the other setters. A value outside the codes
                // in the summary is stored and later saved as is.
                if (_steporder != value)
                {
                    _steporder = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 出料偏差自动修正比例
        /// </summary>
        public int OutsideOffset
        {
            get { return _outsideoffset; }
            set
            {
                if (_outsideoffset != value)
                {
                    _outsideoffset = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 开启PRE值功能 0:否 1:是
        /// </summary>
        public int IsPre
        {
            get { return _ispre; }
            set
            {
                if (_ispre != value)
                {
                    _ispre = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// PRE值数值位数
        /// </summary>
        public int PreRound
        {
            get { return _preround; }
            set
            {
                if (_preround != value)
                {
                    _preround = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// PRE值
        /// </summary>
        public double PreValue
        {
            get { return _prevalue; }
            set
            {
                if (_prevalue != value)
                {
                    _prevalue = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 是否开启BS加载保护      0:不开启   1:弹窗提示  2:直接取料
        /// </summary>
        public int BSOpenState
        {
            get { return _bsopenstate; }
            set
            {
                if (_bsopenstate != value)
                {
                    _bsopenstate = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 标定时是否隐藏参数  0:不隐藏 1:拿掉标定台隐藏参数
        /// </summary>
        public int ReConfirmed
        {
            get { return _reconfirmed; }
            set
            {
                if (_reconfirmed != value)
                {
                    _reconfirmed = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 是否允许红色刻度批次修改  0:不允许修改  1:允许修改
        /// </summary>
        public int RedCalibratData
        {
            get { return _redcalibratdata; }
            set
            {
                if (_redcalibratdata != value)
                {
                    _redcalibratdata = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 是否允许红色校准批次修改  0:不允许修改  1:允许修改
        /// </summary>
        public int RedAccuracyData
        {
            get { return _redaccuracydata; }
            set
            {
                if (_redaccuracydata != value)
                {
                    _redaccuracydata = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// 是否备料  0:不备料  1:日配  2:月配
        /// </summary>
        public int BackComponents
        {
            get { return _backcomponents; }
            set
            {
                if (_backcomponents != value)
                {
                    _backcomponents = value;
                    calibratorchanged = true;
                }
            }
        }
        /// <summary>
        /// ControlGrail流程中的校准环数。(3：3环校准(三环比对差值 <= AccuracyLevel)    4：. 5：5环校准(五环比对差值 <= AccuracyLevel))
        /// </summary>
        public int ControlGrailRound
        {
            get { return _controlgrailround; }
            set
            {
                if (_controlgrailround != value)
                {
                    _controlgrailround = value;
                    calibratorchanged = true;
                }
            }
        }

        /// <summary>
        /// 当前称重机类型
        /// </summary>
        public ScaleType CurrentScale
        {
            get { return _currentscale; }
            set
            {
                // Keeps name and type consistent. If no scale of the new type carries the current
                // name, the name switches to the first scale of that type in file order
                // (_scaleset, not the sorted ScaleSet). E.g. a type whose scales are X then Y
                // selects X. First throws when no scale has that type, leaving both fields
                // unchanged.
                if (_currentscale != value)
                {
                    if (!_scaleset.Exists(s => s.ScaleType == value && s.ScaleName == _currentscalename))
                    {
                        _currentscalename = _scaleset.First(s => s.ScaleType == value).ScaleName;
                    }
                    _currentscale = value;
                    scalesbasechanged = true;
                }
            }
        }
        /// <summary>
        /// 当前称重机名称
        /// </summary>
        public string CurrentScaleName
        {
            get { return _currentscalename; }
            set
            {
                if (_currentscalename != value)
                {
                    // The type comes from the first scale in file order with that name, so if two
                    // scales share a name the first one's type is taken. An unknown name makes
                    // First throw before either field changes.
                    _currentscale = _scaleset.First(s => s.ScaleName == value).ScaleType;
                    _currentscalename = value;
                    scalesbasechanged = true;
                }
            }
        }

        /// <summary>
        /// scale配置串口复用状态
        /// </summary>
        public int PortMultiplexing
        {
            get { return _portmultiplexing; }
            set
            {
                if (_portmultiplexing != value)
                {
                    _portmultiplexing = value;
                    // Saved with the base scale items, so it raises scalesbasechanged rather than
                    // calibratorchanged.
                    scalesbasechanged = true;
                }
            }
        }

        /// <summary>
        /// Manual配置参数
        /// </summary>
        public CustomScaleConfig CustomScaleParams
        {
            // Built from the CustomScale element, which LoadScaleDatas adds when missing, so it is
            // set once construction ends.
            get { return _customscaleparams; }
        }

        /// <summary>
        /// scale的配置集合
        /// </summary>
        public List<ScaleConfig> ScaleSet
        {
            // Returns the visible, sorted subset built by LoadScaleDatas, not the full _scaleset
            // that saving walks. Hidden scales are absent here but are still written if flagged.
            // ReLoadScaleDatas does not rebuild this list.
            get { return _showscaleset; }
        }
        #endregion

        #region 构造函数
        /// <summary>
        /// 私有构造方法，防止实例化
        /// </summary>
        private CalibratorConfig()
        {
            // The file is loaded first because LoadConfigDatas dereferences _xdoc.Root.
            LoadConfigFile();
            LoadConfigDatas();
        } 
        #endregion

        #region 方法
        /// <summary>
        /// 卸载当前配置
        /// </summary>
        public static void Dispose()
        {
            // Only the shared reference is dropped: an instance a caller already holds keeps
            // working, and its unsaved edits are not written. The next Instance read loads the
            // file anew.
            lock (lockobj)
            {
                _calibratorconfig = null;
            }
        }
        /// <summary>
        /// 读取当前称重机配置信息
        /// </summary>
        public static CalibratorConfig Instance
        {
            get
            {
                // The null check and the construction happen under the same lock, so concurrent
                // first reads build one instance. The constructor's file reading runs while the
                // lock is held.
                lock (lockobj)
                {
                    if (_calibratorconfig == null)
                    {
                        _calibratorconfig = new CalibratorConfig();
                    }
                }
                return _calibratorconfig;
            }
        }
        /// <summary>
        /// 给当前称重机属性赋值
        /// </summary>
        /// <param name="dict"></param>
        public void SetConfigValues(Dictionary<string, string> dict)
        {
            // Entries are applied in dictionary enumeration order through
            // XmlHelper.SetPropertyValue on this object. This method does not save; SaveConfig or
            // CancelSaveConfig still decides the outcome.
            foreach (var item in dict)
            {
                XmlHelper.SetPropertyValue(this, item.Key, item.Value);
            }
        }
        /// <summary>
        /// 称重机和scales参数是否已更改
        /// </summary>
        /// <returns></returns>
        public bool ConfigIsChanged()
        {
            // Same three-part test that SaveConfig uses to decide whether anything is written.
            return calibratorchanged || scalesbasechanged || _scaleset.Exists(s => s.ScaleChanged);
        }
        /// <summary>
        /// 保存当前称重机配置
        /// </summary>
        /// <returns></returns>
        public bool SaveConfig()
        {
            bool resflag = false;
            // 称重机和scales参数无变化时
            if (!calibratorchanged && !scalesbasechanged && !_scaleset.Exists(s => s.ScaleChanged))
            {
                // With nothing flagged, no file is written and the result is true.
                resflag = true;
            }
            else
            {
                if (calibratorchanged)
                {
                    // 设置称重基数据
                    SetCalibratorDatas();
                }
                if (scalesbasechanged || _scaleset.Exists(s => s.ScaleChanged))
                {
                    // 设置称重机scale数据
                    SetScaleDatas();
                }
                // After a successful save, CancelSave only clears the flags. After a failure,
                // SaveConfigFile has already reloaded _xdoc. Fields and changed scales are then
                // restored from that reloaded document, scales are re-bound to its elements, and
                // false is returned.
                resflag = SaveConfigFile();
                CancelSave(!resflag, true);
            }
            return resflag;
        }
        /// <summary>
        /// 取消保存当前称重机配置
        /// </summary>
        public void CancelSaveConfig()
        {
            // reloadfile is false because _xdoc is unchanged since the last load or save, so each
            // changed scale reloads from the element it already holds.
            CancelSave(true, false);
        }
        #endregion  
    }
}
