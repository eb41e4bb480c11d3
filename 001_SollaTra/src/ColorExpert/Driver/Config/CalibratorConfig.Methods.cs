/*
 * Moves the calibrator settings between the XML configuration file, an in-memory XDocument held in
 * _xdoc, and the typed fields of the singleton. Loading reads the file, or creates a default one
 * if reading fails. It then copies the Calibrator element into fields and the Scales element into
 * ScaleConfig objects. Saving copies only the sections whose change flags are set back into _xdoc
 * and writes the file. CancelSave restores fields from _xdoc and clears the flags. _xdoc must be
 * loaded before any Load or Set method runs, because each of them reads _xdoc.Root.
 */
using SollaTra.ColorExpert.Driver.Model;
using System;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    internal partial class CalibratorConfig
    {
        #region 加载、保存配置文件
        /// <summary>
        /// 读取应用程序指定的配置文件
        /// </summary>
        private void LoadConfigFile()
        {
            // Any exception from loading switches to CreateConfigFile, which builds and writes the
            // default skeleton. The error is logged only after that attempt.
            try
            {
                _xdoc = XmlHelper.LoadXDocument(Configuration.CalibratorConfigName, true);
            }
            catch (Exception exp)
            {
                CreateConfigFile();
                XmlHelper.WriteErrorLog(exp);
            }
        }
        /// <summary>
        /// 创建称重机配置文件
        /// </summary>
        private void CreateConfigFile()
        {
            try
            {
                // The skeleton holds an empty Calibrator element and a Scales element containing
                // only CustomScale. LoadScaleDatas therefore finds no Scale elements and builds an
                // empty scale list.
                _xdoc = XmlHelper.CreateXDocument("CalibratorConfig");
                _xdoc.Root.Add(new XElement("Calibrator"));
                _xdoc.Root.Add(new XElement("Scales", new XElement("CustomScale")));
                XmlHelper.SaveXDocument(_xdoc, Configuration.CalibratorConfigName);
            }
            catch (Exception exp)
            {
                // A failed write is only logged; _xdoc keeps whatever was assigned before the
                // exception.
                XmlHelper.WriteErrorLog(exp);
            }
        }
        /// <summary>
        /// 将xdoc生成对应的xml文件，失败时重新加载
        /// </summary>
        /// <returns></returns>
        private bool SaveConfigFile()
        {
            // Returns true only when the write completes. On failure the in-memory document is
            // replaced by reloading the file, so edits that SetCalibratorDatas or SetScaleDatas
            // wrote into _xdoc are lost. The caller must then restore its fields, which SaveConfig
            // does through CancelSave.
            bool resbool = false;
            try
            {
                XmlHelper.SetUpdateAttribute(_xdoc, true);
                XmlHelper.SaveXDocument(_xdoc, Configuration.CalibratorConfigName);
                resbool = true;
            }
            catch (Exception ex)
            {
                // 报错输出
                XmlHelper.WriteErrorLog(ex);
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
            // The two loaders read separate elements of the same document, and both require
            // _xdoc.Root to contain Calibrator and Scales.
            LoadCalibratorDatas();
            LoadScaleDatas();
        }

        /// <summary>
        /// 加载称重机数据信息
        /// </summary>
        /// <returns></returns>
        private void LoadCalibratorDatas()
        {
            XElement calibratorxe = _xdoc.Root.Element("Calibrator");
            // Each default passed here equals the matching field initializer in
            // CalibratorConfig.cs. SetCalibratorDatas writes the same item names back, so both
            // lists must be kept in step when an item is added.
            _canmaxaount = XmlHelper.GetItemValue(calibratorxe, "CanMaxAount", 200.0d);
            _scalemaxweight = XmlHelper.GetItemValue(calibratorxe, "ScaleMaxWeight", 200.0d);
            _readdegree = XmlHelper.GetItemValue(calibratorxe, "ReadDegree", 5);
            _decimaldigits = XmlHelper.GetItemValue(calibratorxe, "DecimalDigits", 3);
            _delaytime = XmlHelper.GetItemValue(calibratorxe, "DelayTime", 300);

            _istare = XmlHelper.GetItemValue(calibratorxe, "IsTare", 0);
            _steporder = XmlHelper.GetItemValue(calibratorxe, "StepOrder", 0);
            _outsideoffset = XmlHelper.GetItemValue(calibratorxe, "OutsideOffset", 1);

            _ispre = XmlHelper.GetItemValue(calibratorxe, "IsPre", 0);
            _preround = XmlHelper.GetItemValue(calibratorxe, "PreRound", 0);
            _prevalue = XmlHelper.GetItemValue(calibratorxe, "PreValue", 0.0d);
            _bsopenstate = XmlHelper.GetItemValue(calibratorxe, "BSOpenState", 0);
            _reconfirmed = XmlHelper.GetItemValue(calibratorxe, "ReConfirmed", 0);
            _redcalibratdata = XmlHelper.GetItemValue(calibratorxe, "RedCalibratData", 0);
            _redaccuracydata = XmlHelper.GetItemValue(calibratorxe, "RedAccuracyData", 0);
            _backcomponents = XmlHelper.GetItemValue(calibratorxe, "BackComponents", 0);
            _controlgrailround = XmlHelper.GetItemValue(calibratorxe, "ControlGrailRound", 0);
        }
        /// <summary>
        /// 加载称重机端口及Scale参数信息
        /// </summary>
        private void LoadScaleDatas()
        {
            XElement scalesxe = _xdoc.Root.Element("Scales");
            // An unparsable CurrentScale value becomes T_Scale through GetScaleType. The name
            // default is derived from the parsed type, e.g. type Manual gives the default name
            // "Manual".
            _currentscale = GetScaleType(XmlHelper.GetItemValue(scalesxe, "CurrentScale", "Manual"));
            _currentscalename = XmlHelper.GetItemValue(scalesxe, "CurrentScaleName", _currentscale.ToString());
            _portmultiplexing = XmlHelper.GetItemValue(scalesxe, "PortMultiplexing", 0);

            // 自定义Scale必须有,防止误删
            XElement customscalexe = scalesxe.Element("CustomScale");
            // The element is added to the in-memory document only. It reaches the file when a
            // later save writes the whole document.
            if (customscalexe == null)
            {
                customscalexe = new XElement("CustomScale");
                scalesxe.Add(customscalexe);
            }
            _customscaleparams = new CustomScaleConfig(customscalexe);

            // _scaleset keeps every Scale element in file order and is the list that change
            // tracking and saving walk. _showscaleset drops entries whose ScaleIsHide is 1 and
            // sorts by ScaleOrder, then ScaleName. E.g. entries (2,B), (1,C), (1,A) become A, C,
            // B.
            _scaleset = scalesxe.Elements("Scale").Select(s => new ScaleConfig(s)).ToList();
            _showscaleset = _scaleset.Where(s => s.ScaleIsHide != 1).OrderBy(s => s.ScaleOrder).ThenBy(s => s.ScaleName).ToList();
        }

        /// <summary>
        /// 重新加载当前称重机Scale配置信息
        /// </summary>
        /// <param name="reloadfile">是否重新加载
        /// <para>true：重新加载；false：沿用内存对象</para></param>
        private void ReLoadScaleDatas(bool reloadfile)
        {
            XElement scalesxe = _xdoc.Root.Element("Scales");
            // Unlike LoadScaleDatas, the current values serve as defaults here. Only the base
            // values and the scales flagged as changed are refreshed; _scaleset, _showscaleset and
            // the custom scale are not rebuilt.
            if (scalesbasechanged)
            {
                _currentscale = GetScaleType(XmlHelper.GetItemValue(scalesxe, "CurrentScale", _currentscale.ToString()));
                _currentscalename = XmlHelper.GetItemValue(scalesxe, "CurrentScaleName", _currentscale.ToString());
                _portmultiplexing = XmlHelper.GetItemValue(scalesxe, "PortMultiplexing", _portmultiplexing);
            }
            foreach (ScaleConfig config in _scaleset)
            {
                if (config.ScaleChanged)
                {
                    // reloadfile is true after a failed save, when _xdoc has been replaced by a
                    // reload. The matching element is then looked up by ScaleType and ScaleName,
                    // and FirstOrDefault hands null to ReSetScaleXE when nothing matches.
                    if (reloadfile)
                    {
                        // Because config.ScaleName is also the default for the name lookup, an
                        // element yielding that default compares equal on name.
                        var options = scalesxe.Elements("Scale").Where(s => XmlHelper.GetItemValue(s, "ScaleType", "") == config.ScaleType.ToString() && XmlHelper.GetItemValue(s, "ScaleName", config.ScaleName) == config.ScaleName);
                        var optionsarr = options.FirstOrDefault();
                        config.ReSetScaleXE(optionsarr);
                    }
                    config.ReLoadScaleInfo();
                }
            }
        }
        #endregion

        #region 保存配置信息
        /// <summary>
        /// 保存当前称重机基础信息
        /// </summary>
        /// <returns></returns>
        private void SetCalibratorDatas()
        {
            // Runs only when calibratorchanged is set. It writes every calibrator item, not just
            // the changed ones, using the names LoadCalibratorDatas reads.
            XElement calibratorxe = _xdoc.Root.Element("Calibrator");
            XmlHelper.SetItemValue(calibratorxe, "CanMaxAount", _canmaxaount, true);
            XmlHelper.SetItemValue(calibratorxe, "ScaleMaxWeight", _scalemaxweight, true);
            XmlHelper.SetItemValue(calibratorxe, "ReadDegree", _readdegree, true);
            XmlHelper.SetItemValue(calibratorxe, "DecimalDigits", _decimaldigits, true);
            XmlHelper.SetItemValue(calibratorxe, "DelayTime", _delaytime, true);

            XmlHelper.SetItemValue(calibratorxe, "IsTare", _istare, true);
            XmlHelper.SetItemValue(calibratorxe, "StepOrder", _steporder, true);
            XmlHelper.SetItemValue(calibratorxe, "OutsideOffset", _outsideoffset, true);

            XmlHelper.SetItemValue(calibratorxe, "IsPre", _ispre, true);
            XmlHelper.SetItemValue(calibratorxe, "PreRound", _preround, true);
            XmlHelper.SetItemValue(calibratorxe, "PreValue", _prevalue, true);
            XmlHelper.SetItemValue(calibratorxe, "BSOpenState", _bsopenstate, true);
            XmlHelper.SetItemValue(calibratorxe, "ReConfirmed", _reconfirmed, true);
            XmlHelper.SetItemValue(calibratorxe, "RedCalibratData", _redcalibratdata, true);
            XmlHelper.SetItemValue(calibratorxe, "RedAccuracyData", _redaccuracydata, true);
            XmlHelper.SetItemValue(calibratorxe, "BackComponents", _backcomponents, true);
            XmlHelper.SetItemValue(calibratorxe, "ControlGrailRound", _controlgrailround, true);
        }
        /// <summary>
        /// 保存当前称重机scale信息
        /// </summary>
        /// <returns></returns>
        private void SetScaleDatas()
        {
            XElement scalesxe = _xdoc.Root.Element("Scales");
            // The base items are written only when CurrentScale, CurrentScaleName or
            // PortMultiplexing changed. Each flagged ScaleConfig then writes itself through
            // SetScaleInfo.
            if (scalesbasechanged)
            {
                XmlHelper.SetItemValue(scalesxe, "CurrentScale", _currentscale.ToString(), true);
                XmlHelper.SetItemValue(scalesxe, "CurrentScaleName", _currentscalename, true);
                XmlHelper.SetItemValue(scalesxe, "PortMultiplexing", _portmultiplexing, true);
            }
            foreach (ScaleConfig config in _scaleset)
            {
                if (config.ScaleChanged)
                {
                    config.SetScaleInfo();
                }
            }
        }
        /// <summary>
        /// 取消保存当前称重机
        /// </summary>
        private void CancelSave(bool reloadconfig, bool reloadfile)
        {
            // Fields are restored from _xdoc, which holds the last loaded or saved values because
            // the Set methods only run inside SaveConfig. E.g. DelayTime changed from 300 to 500
            // and then cancelled reads 300 back.
            if (reloadconfig)
            {
                if (calibratorchanged)
                {
                    LoadCalibratorDatas();
                }
                if (scalesbasechanged || _scaleset.Exists(s => s.ScaleChanged))
                {
                    ReLoadScaleDatas(reloadfile);
                }
            }

            // Flags are cleared in both modes; after a successful save, clearing them is the only
            // work done here.
            calibratorchanged = false;
            scalesbasechanged = false;
            _scaleset.ForEach(s => { s.ScaleChanged = false; });
        }
        /// <summary>
        /// 获取Scale枚举类型
        /// </summary>
        /// <param name="scaletypestr"></param>
        /// <returns></returns>
        private ScaleType GetScaleType(string scaletypestr)
        {
            // Parsing ignores case, so "manual" and "Manual" give the same value. Null, empty or
            // unknown text throws inside the try, is logged, and yields T_Scale. Enum.Parse also
            // accepts numeric text.
            ScaleType scaletype = ScaleType.T_Scale;
            try
            {
                scaletype = (ScaleType)Enum.Parse(typeof(ScaleType), scaletypestr, true);
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
            }
            return scaletype;
        }
        #endregion
    }
}
