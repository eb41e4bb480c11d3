/*
 * Holds one pump type's settings read from an XML element: base values, a list of pump models each
 * with its own step-to-speed table and default check data, an amount-to-threshold table, and named
 * correction schemes of calibrator points. The constructor parses all sections. The public lookups
 * answer speed, threshold and step-volume queries from the in-memory lists, and the edit methods
 * change those lists and raise one of four change flags. SetPumpTypeInfo writes back only the
 * flagged sections, ReLoadPumpTypeInfo rereads only the flagged sections, and PumpTypeChanged
 * reports or resets all flags at once. The step and threshold lookups rely on their tables staying
 * sorted ascending, which every load and add path keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SollaTra.Common;
using SollaTra.Common.Utility;
using SollaTra.ColorExpert;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;

namespace SollaTra.ColorExpert.Driver.Config
{
    class PumpTypeConfig
    {
        #region 修改标记
        /// <summary>
        /// Four dirty flags, one per section. Each is set by the matching setter or edit method and
        /// decides which sections SetPumpTypeInfo writes and ReLoadPumpTypeInfo rereads.
        /// </summary>
        private bool pumptypebasechanged;
        private bool stepspeedschanged;
        private bool thresholdschanged;
        private bool correctionschanged;
        #endregion

        #region 电机类型-基础信息
        private string _typecode = "P1-60";//型号代码
        private string _unit = "ML";//电机单位
        private double _maxamount;//每个滴定仪器容量
        private double _minamount;//每次加色量最小排量
        /// <summary>
        /// -1 marks the value as not configured. SetBaseInfo passes a false flag to SetItemValue
        /// while the value is below 0.
        /// </summary>
        private double _defcritialvalue = -1;//默认临界值,-1就是未配置
        #endregion

        #region 电机类型-电机型号表
        private List<PumpModel> _pumpmodels;//所有的电机型号信息
        #endregion

        #region 电机类型-色精临界表
        private List<AmountThreshold> _amountthresholds;//色精临界表
        #endregion

        #region 电机类型-修正曲线
        private List<CorrectionScheme> _correctionschemes;
        #endregion

        #region 获取设置的方法
        public string TypeCode
        {
            get
            {
                return _typecode;
            }
            set
            {
                // Only a real change marks the base section dirty; assigning the current value
                // leaves pumptypebasechanged as it was. The other base setters follow the same
                // rule.
                if (_typecode != value)
                {
                    _typecode = value;
                    pumptypebasechanged = true;
                }
            }
        }
        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    pumptypebasechanged = true;
                }
            }
        }
        public double MaxAmount
        {
            get
            {
                return _maxamount;
            }
            set
            {
                // Doubles are compared exactly, so 0.1 and 0.1000000001 count as a change.
                if (_maxamount != value)
                {
                    _maxamount = value;
                    pumptypebasechanged = true;
                }
            }
        }
        public double MinAmount
        {
            get
            {
                return _minamount;
            }
            set
            {
                if (_minamount != value)
                {
                    _minamount = value;
                    pumptypebasechanged = true;
                }
            }
        }
        public double DefCritialValue
        {
            get
            {
                return _defcritialvalue;
            }
            set
            {
                if (_defcritialvalue != value)
                {
                    _defcritialvalue = value;
                    pumptypebasechanged = true;
                }
            }
        }

        /// <summary>
        /// Returns the live list. Changes made directly on it or its items set no change flag, so
        /// SetPumpTypeInfo skips them unless an edit method also marks the section.
        /// </summary>
        public List<PumpModel> PumpModels
        {
            get
            {
                return _pumpmodels;
            }
        }

        /// <summary>
        /// AddAmountThreshold and LoadAmountThresholds replace this field with a new sorted list,
        /// so a reference taken earlier no longer sees later changes.
        /// </summary>
        public List<AmountThreshold> AmountThresholds
        {
            get
            {
                return _amountthresholds;
            }
        }

        /// <summary>
        /// AddCorrectionScheme and LoadCorrectionSchemes replace this field with a new sorted list,
        /// so a reference taken earlier no longer sees later changes.
        /// </summary>
        public List<CorrectionScheme> CorrectionSchemes
        {
            get
            {
                return _correctionschemes;
            }
        }
        #endregion

        #region 颜色专家内部调用
        internal bool PumpTypeChanged
        {
            // True when any of the four sections has unsaved edits. Setting it writes the same
            // value to all four flags, for example false after the element has been saved or
            // reloaded.
            get { return (pumptypebasechanged || stepspeedschanged || thresholdschanged || correctionschanged); }
            set
            {
                pumptypebasechanged = value;
                stepspeedschanged = value;
                thresholdschanged = value;
                correctionschanged = value;
            }
        }

        /// <summary>
        /// Reads all four sections from the same element; step speeds arrive through
        /// LoadPumpModels, so LoadStepSpeeds is not called here. PumpModels and CorrectionSchemes
        /// must be present, while AmountThresholds is created when absent.
        /// </summary>
        internal PumpTypeConfig(XElement pumptypexe)
        {
            LoadBaseInfo(pumptypexe);
            LoadPumpModels(pumptypexe);
            LoadAmountThresholds(pumptypexe);
            LoadCorrectionSchemes(pumptypexe);
        }
        #endregion

        #region 公共方法
        //取对应型号的单步体积
        public double GetSingleStepVolume(int pumpmodel = 2)
        {
            // Looks up the model first. If it is absent but exactly one model exists, that model's
            // volume is used; otherwise 0 is returned. Example: models {2} with a request for 3
            // give model 2's volume, and models {2, 3} with a request for 4 give 0.
            double ssv = 0;
            PumpModel pm = _pumpmodels.FirstOrDefault(s => s.Model == pumpmodel);
            if (pm != null)
            {
                ssv = pm.SingleStepVolume;
            }
            else if (_pumpmodels.Count == 1)
            {
                ssv = _pumpmodels[0].SingleStepVolume;
            }
            return ssv;
        }
        //根据步数及电机型号获取对应速度
        public KeyValuePair<int, int> GetSpeedsByStep(int step, int pumpmodel)
        {
            // Fallback speeds of 5 up and 5 down are used when there are no models, the model is
            // missing, or it has no steps.
            KeyValuePair<int, int> speeds = new KeyValuePair<int, int>(5, 5);
            if (_pumpmodels != null && _pumpmodels.Count > 0)
            {
                PumpModel pm = _pumpmodels.FirstOrDefault(s => s.Model == pumpmodel);
                if (pm != null && pm.StepSpeedSet.Count > 0)
                {
                    // StepSpeedSet is kept sorted by step, so the last entry has the largest step,
                    // and a request above it takes that entry's speeds.
                    StepSpeed ss = pm.StepSpeedSet.Last();
                    if (ss.Step < step)
                    {
                        speeds = new KeyValuePair<int, int>(ss.UpSpeed, ss.DownSpeed);
                    }
                    else
                    {
                        // Otherwise the first entry whose step is at least the request wins.
                        // Example: with entries 100:(3,3) and 200:(2,2), step 150 gives (2,2),
                        // step 50 gives (3,3), and step 250 gives (2,2) through the branch above.
                        foreach (var s in pm.StepSpeedSet)
                        {
                            if (s.Step >= step)
                            {
                                speeds = new KeyValuePair<int, int>(s.UpSpeed, s.DownSpeed);
                                break;
                            }
                        }
                    }
                }
            }
            return speeds;
        }
        //设置步数速度(修改或新增)
        public bool AddStepSpeed(StepSpeed stepspeed, int pumpmodel)
        {
            bool issuccess = false;
            try
            {
                // Returns false if the model is not loaded. Any exception is logged and also
                // yields false.
                PumpModel pm = _pumpmodels.FirstOrDefault(s => s.Model == pumpmodel);
                if (pm != null)
                {
                    StepSpeed orgss = pm.StepSpeedSet.FirstOrDefault(s => s.Step == stepspeed.Step);
                    if (orgss == null)
                    {
                        // A new step is appended and the list is rebuilt in step order, which
                        // GetSpeedsByStep depends on. An existing step keeps its place and only
                        // its speeds change.
                        pm.StepSpeedSet.Add(stepspeed);
                        pm.StepSpeedSet = pm.StepSpeedSet.OrderBy(s => s.Step).ToList();
                    }
                    else
                    {
                        orgss.UpSpeed = stepspeed.UpSpeed;
                        orgss.DownSpeed = stepspeed.DownSpeed;
                    }
                    stepspeedschanged = true;
                    issuccess = true;
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return issuccess;
        }
        //删除步数速度
        public bool DeleteStepSpeed(int step, int pumpmodel)
        {
            bool issuccess = false;
            try
            {
                PumpModel pm = _pumpmodels.FirstOrDefault(s => s.Model == pumpmodel);
                if (pm != null)
                {
                    // True only when at least one entry with that step existed. A missing model or
                    // step returns false and leaves the flag alone.
                    if ((pm.StepSpeedSet.RemoveAll(s => s.Step == step)) > 0)
                    {
                        stepspeedschanged = true;
                        issuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return issuccess;
        }

        //获取对应色精量临界值
        public double GetThreshold(double amount)
        {
            // 0.1 is returned when the table is missing or empty.
            double thr = 0.1;
            if (_amountthresholds != null && _amountthresholds.Count > 0)
            {
                // The list is sorted by amount, so the last entry holds the largest amount.
                // Amounts above it take its threshold; others take the first entry whose amount is
                // at least the requested one. Example: with entries 0.005:5 and 0.1:2, 0.001 gives
                // 5, 0.05 gives 2 and 1 gives 2.
                AmountThreshold at = _amountthresholds.Last();
                if (at.Amount < amount)
                {
                    thr = at.Threshold;
                }
                else
                {
                    foreach (AmountThreshold amt in _amountthresholds)
                    {
                        if (amt.Amount >= amount)
                        {
                            thr = amt.Threshold;
                            break;
                        }
                    }
                }
            }
            return thr;
        }
        //设置色精量临界值(修改或新增)
        public bool AddAmountThreshold(AmountThreshold amountthreshold)
        {
            bool issuccess = false;
            try
            {
                // Amounts are matched exactly as doubles. A match keeps its place and gets the new
                // threshold. A new amount is added and the field is replaced with a list re-sorted
                // by amount.
                AmountThreshold orgat = _amountthresholds.FirstOrDefault(s => s.Amount == amountthreshold.Amount);
                if (orgat == null)
                {
                    _amountthresholds.Add(amountthreshold);
                    _amountthresholds = _amountthresholds.OrderBy(s => s.Amount).ToList();
                }
                else
                {
                    orgat.Amount = amountthreshold.Amount;
                    orgat.Threshold = amountthreshold.Threshold;
                }
                thresholdschanged = true;
                issuccess = true;
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return issuccess;
        }
        //删除色精量临界值
        public bool DeleteAmountThreshold(double amount)
        {
            bool issuccess = false;
            try
            {
                // Removes every entry with exactly this amount; returns false when none matched.
                if ((_amountthresholds.RemoveAll(s => s.Amount == amount)) > 0)
                {
                    thresholdschanged = true;
                    issuccess = true;
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return issuccess;
        }

        //增加修正方案
        public FuncResult AddCorrectionScheme(CorrectionScheme scheme)
        {
            // Success is assumed and only changed by the name check, CheckCorrection or an
            // exception. The name test is an exact, case-sensitive comparison, and on a duplicate
            // the list is left untouched.
            FuncResult fr = new FuncResult();
            fr.IsSuccess = true;
            try
            {
                //校验方案名称
                if (_correctionschemes.Exists(s => s.SchemeName == scheme.SchemeName))
                {
                    fr.IsSuccess = false;
                    fr.ErrorCode = DACCValidKeys.CalibratNameRepeat;
                    fr.ErrorText = "Correction scheme name repeat, please specify.";
                    return fr;
                }
                //检查方案信息
                fr = CheckCorrection(ref scheme);
                // CheckCorrection has replaced fr and has also set the scheme's point list to one
                // sorted by model and amount. A failure result from it is returned as is.
                if (!fr.IsSuccess)
                {
                    return fr;
                }
                //添加修正方案
                _correctionschemes.Add(scheme);
                // Schemes are kept sorted by name, matching LoadCorrectionSchemes; the field
                // receives a new list.
                _correctionschemes = _correctionschemes.OrderBy(s => s.SchemeName).ToList();
                correctionschanged = true;
            }
            catch (Exception ex)
            {
                fr.IsSuccess = false;
                // An exception yields an empty error code with the exception message as text.
                fr.ErrorCode = "";
                fr.ErrorText = ex.Message;
                XmlHelper.WriteErrorLog(ex);
            }
            return fr;
        }
        //更新修正方案
        public FuncResult UpdateCorrectionScheme(CorrectionScheme scheme)
        {
            FuncResult fr = new FuncResult();
            fr.IsSuccess = true;
            try
            {
                // Schemes are found by exact name, so this method cannot rename one.
                CorrectionScheme orgscheme = _correctionschemes.FirstOrDefault(s => s.SchemeName == scheme.SchemeName);
                //不存在
                if (orgscheme == null)
                {
                    fr.IsSuccess = false;
                    fr.ErrorCode = DACCValidKeys.CalibratSchemeNotExist;
                    fr.ErrorText = "Correction scheme does not exist.";
                    return fr;
                }
                //检查方案信息
                fr = CheckCorrection(ref scheme);
                // On success, only the stored scheme's point list is swapped for the sorted list
                // CheckCorrection produced. The stored object stays in place in the list.
                if (!fr.IsSuccess)
                {
                    return fr;
                }
                //更新修正方案
                orgscheme.CalibratorPoints = scheme.CalibratorPoints;
                correctionschanged = true;
            }
            catch (Exception ex)
            {
                fr.IsSuccess = false;
                fr.ErrorCode = "";
                fr.ErrorText = ex.Message;
                XmlHelper.WriteErrorLog(ex);
            }
            return fr;
        }
        //删除修正方案
        public bool DeleteCorrectionScheme(string schemename)
        {
            bool issuccess = false;
            try
            {
                // Removes every scheme with that exact name. Returns false when none matched or
                // when an exception was logged.
                if ((_correctionschemes.RemoveAll(s => s.SchemeName == schemename)) > 0)
                {
                    correctionschanged = true;
                    issuccess = true;
                }
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
            return issuccess;
        }
        #endregion

        #region 读写Xml文件
        /// <summary>
        /// Writes only the sections whose flag is set into the given element and does not clear the
        /// flags; PumpTypeChanged can reset them afterwards.
        /// </summary>
        internal void SetPumpTypeInfo(XElement pumptypexe)
        {
            //保存模板的基础信息
            if (pumptypebasechanged)
            {
                SetBaseInfo(pumptypexe);
            }
            //保存电机型号信息
            if (stepspeedschanged)
            {
                SetStepSpeeds(pumptypexe);
            }
            //保存色精临界量列表
            if (thresholdschanged)
            {
                SetAmountThresholds(pumptypexe);
            }
            //保存修正曲线方案
            if (correctionschanged)
            {
                SetCorrectionSchemes(pumptypexe);
            }
        }
        #endregion

        #region 内部加载XML数据
        /// <summary>
        /// Rereads only the flagged sections, discarding the in-memory edits in them. Flags are
        /// left as they are here.
        /// </summary>
        internal void ReLoadPumpTypeInfo(XElement pumptypexe)
        {
            //读取模板的基础信息
            if (pumptypebasechanged)
            {
                LoadBaseInfo(pumptypexe);
            }
            //加载电机型号信息
            if (stepspeedschanged)
            {
                // Step speeds are rebuilt into the existing PumpModel objects rather than
                // reloading the model list, so model numbers, volumes and check data stay as first
                // loaded.
                LoadStepSpeeds(pumptypexe);
            }
            //加载色精临界量列表
            if (thresholdschanged)
            {
                LoadAmountThresholds(pumptypexe);
            }
            //加载修正曲线方案
            if (correctionschanged)
            {
                LoadCorrectionSchemes(pumptypexe);
            }
        }
        //读取基础信息
        private void LoadBaseInfo(XElement pumptypexe)
        {
            // Each item falls back to the same default the fields start with; DefCritialValue
            // falls back to -1, meaning not configured.
            _typecode = pumptypexe.GetItemValue("TypeCode", "P1-60");
            _unit = pumptypexe.GetItemValue("Unit", "ML");
            _maxamount = pumptypexe.GetItemValue("MaxAmount", 0d);
            _minamount = pumptypexe.GetItemValue("MinAmount", 0d);
            _defcritialvalue = pumptypexe.GetItemValue("DefCritialValue", -1d);
        }
        //电机型号表
        private void LoadPumpModels(XElement pumptypexe)
        {
            XElement pmsxe = pumptypexe.Element("PumpModels");
            var pmxes = pmsxe.Elements("PumpModel");
            // Each model takes its own StepSpeeds element and falls back to the type-level
            // StepSpeeds when it has none. Models are kept ascending by model number.
            _pumpmodels = (from pmxe in pmxes
                           select new PumpModel
                           {
                               Model = pmxe.GetItemValue("Model", 2),
                               SingleStepVolume = pmxe.GetItemValue("SingleStepVolume", 0.0),
                               DefCheckDataSet = GetDefCheckDatas(pmxe.Element("DefCalDatas")),
                               StepSpeedSet = GetStepSpeeds(pmxe.Element("StepSpeeds"), pumptypexe.Element("StepSpeeds"))
                           }).OrderBy(s => s.Model).ToList();
        }
        //加载步数速度（因为StepSpeeds挪到了PumpModel下，原来为配置兼容原代码，此时将StepSpeeds赋值给所有的PumpModel）
        private void LoadStepSpeeds(XElement pumptypexe)
        {
            var pmxes = pumptypexe.Element("PumpModels").Elements("PumpModel");
            foreach (PumpModel pm in _pumpmodels)
            {
                // First throws if no PumpModel element carries this model number, so the element
                // must still list every loaded model.
                var pmxe = pmxes.First(s => s.GetItemValue("Model", 2) == pm.Model);
                pm.StepSpeedSet = GetStepSpeeds(pmxe.Element("StepSpeeds"), pumptypexe.Element("StepSpeeds"));
            }
        }
        //色精临界量
        private void LoadAmountThresholds(XElement pumptypexe)
        {
            // A missing AmountThresholds element is added to the XML itself. Loading can therefore
            // change the element, and the table then starts empty.
            if (pumptypexe.Element("AmountThresholds") == null)
            {
                pumptypexe.Add(new XElement("AmountThresholds"));
            }
            var atxes = pumptypexe.Element("AmountThresholds").Elements("Amount");
            // Each Amount element holds "amount,threshold"; the list is sorted by amount for
            // GetThreshold.
            _amountthresholds = (from atxe in atxes
                                 select GetAmountThreshold(atxe.Value)).OrderBy(s => s.Amount).ToList();
        }
        //修正方案
        private void LoadCorrectionSchemes(XElement pumptypexe)
        {
            // Each Scheme child becomes one scheme, and the schemes are sorted by name.
            var schemexes = pumptypexe.Element("CorrectionSchemes").Elements("Scheme");
            _correctionschemes = (from schemexe in schemexes
                                  select GetCorrectionScheme(schemexe)).OrderBy(s => s.SchemeName).ToList();
        }
        #endregion

        #region 保存设置
        //设置基础信息
        private void SetBaseInfo(XElement pumptypexe)
        {
            pumptypexe.SetItemValue("TypeCode", _typecode, true);
            pumptypexe.SetItemValue("Unit", _unit, true);
            pumptypexe.SetItemValue("MaxAmount", _maxamount, true);
            pumptypexe.SetItemValue("MinAmount", _minamount, true);
            // The last argument is true for every other item, but here it is true only while the
            // value is 0 or more, so the unconfigured -1 is passed with false.
            pumptypexe.SetItemValue("DefCritialValue", _defcritialvalue, _defcritialvalue >= 0);
        }
        //保存步数速度（将StepSpeeds写入每个PumpModel下）
        private void SetStepSpeeds(XElement pumptypexe)
        {
            // Each model's table is written under its own PumpModel element, creating StepSpeeds
            // there if absent. The type-level StepSpeeds element is not touched, and GetStepSpeeds
            // ignores it once a model has its own.
            var pmxes = pumptypexe.Element("PumpModels").Elements("PumpModel");
            foreach (PumpModel pm in _pumpmodels)
            {
                var pmxe = pmxes.First(s => s.GetItemValue("Model", 2) == pm.Model);
                XElement stepspeedxe = pmxe.Element("StepSpeeds");
                if (stepspeedxe == null)
                {
                    stepspeedxe = new XElement("StepSpeeds");
                    pmxe.Add(stepspeedxe);
                }
                // Clearing before the rewrite keeps deleted steps from surviving in the element.
                stepspeedxe.RemoveAll();
                foreach (var ss in pm.StepSpeedSet)
                {
                    stepspeedxe.Add(CreateStepSpeedXe(ss));
                }
            }
        }
        //色精临界量
        private void SetAmountThresholds(XElement pumptypexe)
        {
            XElement amountxe = pumptypexe.Element("AmountThresholds");
            if (amountxe == null)
            {
                amountxe = new XElement("AmountThresholds");
                pumptypexe.Add(amountxe);
            }
            // The element is created when missing; old Amount children are cleared and rewritten
            // from the sorted list.
            amountxe.RemoveAll();
            foreach (var at in _amountthresholds)
            {
                amountxe.Add(CreateAmountThresholdXe(at));
            }
        }
        //修正方案
        private void SetCorrectionSchemes(XElement pumptypexe)
        {
            XElement schemesxe = pumptypexe.Element("CorrectionSchemes");
            // XElement.RemoveAll drops attributes as well as children. Unlike the thresholds, this
            // element is not created when missing.
            schemesxe.RemoveAll();
            foreach (CorrectionScheme scheme in _correctionschemes)
            {
                schemesxe.Add(CreateSchemeXe(scheme));
            }
        }
        #endregion

        #region 辅助方法
        //提取修正方案
        private CorrectionScheme GetCorrectionScheme(XElement schemexe)
        {
            // A missing Name attribute yields "Calibration". Points are ordered by model then
            // amount, the same order CheckCorrection imposes.
            return new CorrectionScheme
            {
                SchemeName = schemexe.GetAttributeValue("Name", "Calibration"),
                CalibratorPoints = (from ptxe in schemexe.Elements("Point")
                                    select GetCalibratorPoint(ptxe)).OrderBy(s => s.PumpModel).ThenBy(s => s.Amount).ToList()
            };
        }
        //默认校验值
        private List<CheckData> GetDefCheckDatas(XElement defdatasxe)
        {
            List<CheckData> checkdatas = new List<CheckData>();
            if (defdatasxe != null)
            {
                // Every child element is read regardless of its name, as
                // "step,amount,upspeed,downspeed". ChannelId is always 0 here.
                foreach (var checkxe in defdatasxe.Elements())
                {
                    CheckData chkdata = new CheckData();
                    // Empty entries are dropped, so "200,,5,2" gives only three parts and shifts
                    // the fields; fewer than four parts makes the indexing below throw.
                    var stepspeedstrs = checkxe.Value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    chkdata.ChannelId = 0;
                    chkdata.Step = int.Parse(stepspeedstrs[0]);
                    chkdata.Amount = LanguageLocal.ConvertStringToDoubleWithEn(stepspeedstrs[1], 3);
                    chkdata.UpSpeed = int.Parse(stepspeedstrs[2]);
                    chkdata.DownSpeed = int.Parse(stepspeedstrs[3]);
                    checkdatas.Add(chkdata);
                }
            }
            return checkdatas;
        }
        //电机与步数速度关系
        private List<StepSpeed> GetStepSpeeds(XElement stepspeedsxe, XElement oldstepspeedsxe)
        {
            List<StepSpeed> stepspeeds = new List<StepSpeed>();
            if (stepspeedsxe != null || oldstepspeedsxe != null)
            {
                // The model's own element is preferred, and the older type-level one is read only
                // when the model has none. An empty list results when both are missing.
                foreach (var ssxe in stepspeedsxe != null ? stepspeedsxe.Elements("Step") : oldstepspeedsxe.Elements("Step"))
                {
                    //<Step>200,2,2</Step>
                    StepSpeed ss = new StepSpeed();
                    // For example, "200,2,2" gives step 200, up speed 2 and down speed 2.
                    var stepspeedstrs = ssxe.Value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    ss.Step = int.Parse(stepspeedstrs[0]);
                    ss.UpSpeed = int.Parse(stepspeedstrs[1]);
                    ss.DownSpeed = int.Parse(stepspeedstrs[2]);
                    stepspeeds.Add(ss);
                }
                // Sorted by step so GetSpeedsByStep can treat the last entry as the largest.
                stepspeeds = stepspeeds.OrderBy(s => s.Step).ToList();
            }
            return stepspeeds;
        }
        //色精量临界值
        private AmountThreshold GetAmountThreshold(string amountstr)
        {
            AmountThreshold at = new AmountThreshold();
            // Expects "amount,threshold"; for example, "0.005,5" gives amount 0.005 and threshold
            // 5.
            var amounts = amountstr.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            at.Amount = LanguageLocal.ConvertStringToDoubleWithEn(amounts[0], 3);
            at.Threshold = LanguageLocal.ConvertStringToDoubleWithEn(amounts[1], 3);
            return at;
        }
        //校准点
        private CalibratorPoint GetCalibratorPoint(XElement pointxe)
        {
            //<Point Model="2">100.000,3,0,0,2</Point>					
            CalibratorPoint cp = new CalibratorPoint();
            var modelxa = pointxe.Attribute("Model");
            var ptranges = pointxe.Value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // A missing Model attribute gives pump model 0, which CreateSchemeXe writes back
            // without the attribute.
            cp.PumpModel = modelxa == null ? 0 : int.Parse(modelxa.Value);
            // Fields come in order as amount, degree, offset, variability and round. For example,
            // "100.000,3,0,0,2" gives amount 100, degree 3, offset 0, variability 0 and round 2.
            cp.Amount = LanguageLocal.ConvertStringToDoubleWithEn(ptranges[0], 3);
            cp.Degree = int.Parse(ptranges[1]);
            cp.Offset = LanguageLocal.ConvertStringToDoubleWithEn(ptranges[2], -1);
            cp.Variability = LanguageLocal.ConvertStringToDoubleWithEn(ptranges[3], -1);
            cp.Round = int.Parse(ptranges[4]);
            return cp;
        }
        //步数速度
        private XElement CreateStepSpeedXe(StepSpeed ss)
        {
            //<Step>200,2,2</Step>
            return new XElement("Step", ss.Step.ToString() + "," + ss.UpSpeed.ToString() + "," + ss.DownSpeed.ToString());
        }
        //创建色精量临界值节点
        private XElement CreateAmountThresholdXe(AmountThreshold at)
        {
            //<Amount>0.005,5</Amount>
            return new XElement("Amount", LanguageLocal.ConvertDoubleToStringWithEn(at.Amount, 3) + "," + LanguageLocal.ConvertDoubleToStringWithEn(at.Threshold, 3));
        }
        //生成方案节点
        private XElement CreateSchemeXe(CorrectionScheme cs)
        {
            // Points are written in list order, which after a load or CheckCorrection is model
            // then amount.
            XElement schemexe = new XElement("Scheme", new XAttribute("Name", cs.SchemeName));
            foreach (CalibratorPoint cp in cs.CalibratorPoints)
            {
                //<Point Model="2">100.000,3,0,0,2</Point>					
                XElement pointxe = new XElement("Point", LanguageLocal.ConvertDoubleToStringWithEn(cp.Amount, 3) + "," + cp.Degree + "," +
                    LanguageLocal.ConvertDoubleToStringWithEn(cp.Offset, -1) + "," + LanguageLocal.ConvertDoubleToStringWithEn(cp.Variability, -1) + "," + cp.Round);
                // Model is written only when positive, so model 0 round-trips as an absent
                // attribute.
                if (cp.PumpModel > 0)
                {
                    pointxe.Add(new XAttribute("Model", cp.PumpModel));
                }
                schemexe.Add(pointxe);
            }
            return schemexe;
        }
        //检查补正方案
        private FuncResult CheckCorrection(ref CorrectionScheme scheme)
        {
            FuncResult fr = new FuncResult();
            fr.IsSuccess = true;
            try
            {
                // A null scheme, an empty name, or fewer than two points all fail with the same
                // CalibratSchemeNull code and the same text.
                if (scheme == null || string.IsNullOrEmpty(scheme.SchemeName) || scheme.CalibratorPoints == null || scheme.CalibratorPoints.Count <= 1)
                {
                    fr.IsSuccess = false;
                    fr.ErrorCode = DACCValidKeys.CalibratSchemeNull;
                    fr.ErrorText = "Check correction failed:calibrator points count<=1.";
                    XmlHelper.WriteSystemLog("Check correction failed:calibrator points count<=1.");
                    return fr;
                }
                //检查校准点中的量是否越界，梯度大于0
                scheme.CalibratorPoints = (from s in scheme.CalibratorPoints
                                           orderby s.PumpModel, s.Amount
                                           select s).ToList();

                // The caller's scheme now holds the sorted point list. The first point's amount
                // must not be negative and the last point's must not exceed _maxamount. With
                // MaxAmount 100, amounts 5 and 120 fail with CalPointOutOfRange, and with
                // MaxAmount left at 0 any positive last amount fails.
                if (scheme.CalibratorPoints[0].Amount < 0 || scheme.CalibratorPoints[scheme.CalibratorPoints.Count - 1].Amount > _maxamount)
                {
                    fr.IsSuccess = false;
                    fr.ErrorCode = DACCValidKeys.CalPointOutOfRange;
                    fr.ErrorText = "Check correction failed:amount<0 or amount>maxamount.";
                    XmlHelper.WriteSystemLog("Check correction failed:amount<0 or amount>maxamount.");
                    return fr;
                }
                // Every point needs a degree of at least 1.
                if (scheme.CalibratorPoints.Exists(s => s.Degree <= 0))
                {
                    fr.IsSuccess = false;
                    fr.ErrorCode = DACCValidKeys.CalDegreeOutOfRange;
                    fr.ErrorText = "Check correction failed:degree<=0.";
                    XmlHelper.WriteSystemLog("Check correction failed:degree<=0.");
                    return fr;
                }
            }
            catch (Exception ex)
            {
                // An exception becomes a failure with an empty error code and the exception
                // message, as in the public callers.
                fr.IsSuccess = false;
                fr.ErrorCode = "";
                fr.ErrorText = ex.Message;
                XmlHelper.WriteErrorLog(ex);
            }
            return fr;
        }
        #endregion
    }
}
