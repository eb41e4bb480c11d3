/*
 * Keeps one shared catalogue of dispenser templates, built once from the template folder, and uses
 * it to create or remove per-dispenser configuration folders. Instance builds the catalogue under
 * a lock on first use, and the constructor scans every subfolder of the template root, treating
 * each folder name as a model. CreateDispenser rejects a folder that already exists and fills in a
 * missing pump type from the catalogue. CreateDriverFiles then writes the CCA file, the CAL file
 * and the remaining files in that order, stopping at the first failure. Exceptions from these
 * writers surface in CreateDispenser, which logs them and deletes the half-built folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using SollaTra.ColorExpert.Driver.Model;
using System.Data;

namespace SollaTra.ColorExpert.Driver.Config
{
    class DispenserTemplate
    {
        #region 构造函数和变量
        /// <summary>
        /// Guards the first construction in Instance so that concurrent callers cannot build two
        /// catalogues.
        /// </summary>
        static object lockobj = new object();
        static DispenserTemplate _dispensertemplate;
        /// <summary>
        /// LoadDriverTemps fills this with one entry per template folder whose CCA file loaded.
        /// DriverTempInfoSet hands out this same list, not a copy.
        /// </summary>
        List<DriverTempInfo> _drivertempinfoset;
        /// <summary>
        /// 设备模板集合
        /// </summary>
        public List<DriverTempInfo> DriverTempInfoSet { get { return _drivertempinfoset; } }
        /// <summary>
        /// 默认罐子数量为16罐
        /// </summary>
        int _poscount = 16;
        /// <summary>
        /// Loading happens here, so the catalogue reflects the template folder as it was on the
        /// first access to Instance.
        /// </summary>
        private DispenserTemplate()
        {
            LoadDriverTemps();
        }
        public static DispenserTemplate Instance
        {
            get
            {
                // Both the null check and the construction sit inside the lock, so the template
                // scan runs at most once even when several threads reach Instance together.
                lock (lockobj)
                {
                    if (_dispensertemplate == null)
                    {
                        _dispensertemplate = new DispenserTemplate();
                    }
                }
                return _dispensertemplate;
            }
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 获取指定设备型号支持的全部泵头类型
        /// </summary>
        /// <param name="dispensermodel"></param>
        /// <returns></returns>
        public List<string> GetPumpTypes(string dispensermodel)
        {
            List<string> pumpTypes = new List<string>();
            try
            {
                // The path is <template root>\<model>\<model> plus the PT extension, the same
                // layout CreateDriverFiles uses for its template path.
                string pumpTypeFilePath = Configuration.DispenserTempsPath + "\\" + dispensermodel + "\\" + dispensermodel + Configuration.PTExtension;
                XDocument xdoc = XmlHelper.LoadXDocument(pumpTypeFilePath, true);
                // Takes one TypeCode per PumpType element, sorted, with a missing TypeCode read as
                // an empty string. pumpTypes is replaced only after the whole query succeeds, so
                // any exception leaves the result empty.
                pumpTypes = xdoc.Root.Elements("PumpType").Select(s => XmlHelper.GetItemValue(s, "TypeCode", "")).OrderBy(s => s).ToList();
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
            }
            return pumpTypes;
        }
        /// <summary>
        /// 创建设备文件
        /// </summary>
        /// <param name="dispensercode">设备简称</param>
        /// <param name="dispensermodel">设备型号</param>
        /// <param name="pumptype">泵头类型</param>
        /// <returns>true 成功创建设备文件；false 创建设备文件失败</returns>
        public bool CreateDispenser(string dispensercode, string dispensermodel, string pumptype, int canistercount)
        {
            bool retflag = false;
            string dispenserpath = Configuration.DispensersPath + "\\" + dispensercode;
            try
            {
                // An existing folder returns false from inside the try, which skips the cleanup at
                // the end, so an existing dispenser is never deleted here.
                if (Directory.Exists(dispenserpath))
                {
                    //如果存在，则返回false，创建文件失败
                    retflag = false;
                    return retflag;
                }
                if (string.IsNullOrEmpty(pumptype))
                {
                    // An empty pump type falls back to the model's default, which is the PumpType
                    // of its template's first Channel. First throws when the model is not in the
                    // catalogue; the catch below handles this before any folder has been created.
                    pumptype = _drivertempinfoset.First(s => s.DispenserModel == dispensermodel).DefPumpType;
                }
                Directory.CreateDirectory(dispenserpath);
                retflag = CreateDriverFiles(dispensercode, dispensermodel, pumptype, canistercount);
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
            }
            // Removes the partly written folder so that a later call with the same code is not
            // rejected by the existence check.
            if (!retflag && Directory.Exists(dispenserpath))
            {
                Directory.Delete(dispenserpath, true);
            }
            return retflag;
        }
        /// <summary>
        /// 删除设备文件
        /// </summary>
        /// <param name="dispensercode"></param>
        /// <returns></returns>
        public bool DeleteDispenser(string dispensercode)
        {
            bool retflag = false;
            try
            {
                // A missing folder still counts as success; only an exception from the delete
                // returns false.
                string dispenserpath = Configuration.DispensersPath + "\\" + dispensercode;
                if (Directory.Exists(dispenserpath))
                {
                    Directory.Delete(dispenserpath, true);
                }
                retflag = true;
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
            }
            return retflag;
        }
        #endregion

        #region 方法
        /// <summary>
        /// Each template folder is loaded in its own try, so one malformed template is logged and
        /// skipped while the rest still load. A failure listing the template root leaves the
        /// catalogue empty.
        /// </summary>
        private void LoadDriverTemps()
        {
            try
            {
                _drivertempinfoset = new List<DriverTempInfo>();
                string[] tempfolders = Directory.GetDirectories(Configuration.DispenserTempsPath);
                foreach (string folder in tempfolders)
                {
                    try
                    {
                        string model = Path.GetFileName(folder);
                        XDocument xdoc = XmlHelper.LoadXDocument(folder + "\\" + model + Configuration.CCAExtension, true);
                        DriverTempInfo _drivertempinfo = new DriverTempInfo();
                        _drivertempinfo.DispenserModel = model;
                        // The default pump type comes from the first Channel under Channels. The
                        // default canister count comes from Dispenser/PosCount, falling back to
                        // 16.
                        _drivertempinfo.DefPumpType = XmlHelper.GetItemValue(xdoc.Root.Element("Channels").Elements("Channel").First(), "PumpType", "");
                        _drivertempinfo.DefCanisterCount = XmlHelper.GetItemValue(xdoc.Root.Element("Dispenser"), "PosCount", _poscount);
                        _drivertempinfo.ImgPath = folder + "\\" + model + Configuration.PNGExtension;
                        _drivertempinfoset.Add(_drivertempinfo);
                    }
                    catch (Exception exp)
                    {
                        XmlHelper.WriteErrorLog(exp);
                    }
                }
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
            }
        }
        /// <summary>
        /// driverpath and temppath carry no extension, and each writer appends its own. For
        /// example, code D1 and model M2 produce &lt;dispensers root&gt;\D1\D1 and &lt;template
        /// root&gt;\M2\M2. The CAL file is written only after the CCA file succeeds, and the other
        /// files only after both.
        /// </summary>
        private bool CreateDriverFiles(string dispensercode, string dispensermodel, string pumptype, int canistercount)
        {
            bool bb = false;
            string driverpath = Configuration.DispensersPath + "\\" + dispensercode + "\\" + dispensercode;
            string temppath = Configuration.DispenserTempsPath + "\\" + dispensermodel + "\\" + dispensermodel;
            bb = CreateCcaFile(driverpath + Configuration.CCAExtension, temppath, pumptype, canistercount);
            if (bb)
            {
                bb = CreateCalFile(driverpath + Configuration.CALExtension, temppath, pumptype, canistercount);
                if (bb)
                {
                    bb = CreateOtherFiles(driverpath, temppath);
                }
            }
            return bb;
        }
        private bool CreateCcaFile(string driverpath, string temppath, string pumptype, int canistercount)
        {
            XDocument ccaxdoc = XmlHelper.LoadXDocument(temppath + Configuration.CCAExtension, true);
            XDocument ptxdoc = XmlHelper.LoadXDocument(temppath + Configuration.PTExtension, true);
            XElement dispenserxe = ccaxdoc.Root.Element("Dispenser");
            XElement punchxe = ccaxdoc.Root.Element("Punch");
            string dispensercode = Path.GetFileNameWithoutExtension(driverpath);
            // PosCount never shrinks below the template's value. For example, 12 canisters with a
            // template PosCount of 16 keep 16 and put the punch at 17, while 24 canisters give
            // PosCount 24 and punch 25.
            int poscount = Math.Max(canistercount, XmlHelper.GetItemValue(dispenserxe, "PosCount", _poscount));
            XmlHelper.SetItemValue(dispenserxe, "DispenserCode", dispensercode, true);
            XmlHelper.SetItemValue(dispenserxe, "PosCount", poscount, true);
            XmlHelper.SetItemValue(punchxe, "PunchPosition", poscount + 1, true);
            XElement canistersxe = ccaxdoc.Root.Element("Canisters");
            XElement channelsxe = ccaxdoc.Root.Element("Channels");
            IEnumerable<XElement> orgcanistersxe = canistersxe.Elements("Canister");
            IEnumerable<XElement> orgchannelsxe = channelsxe.Elements("Channel");
            // The first Canister, and the Channels that share its CanisterId, are deep-copied
            // before the originals are removed below, so they survive as patterns. The channel
            // list is materialised with ToList for the same reason and sorted by PumpModel. First
            // throws if the template has no Canister.
            XElement ctempxe = new XElement(orgcanistersxe.First());
            List<XElement> ctempchannelsxe = orgchannelsxe.Where(s => XmlHelper.GetItemValue(s, "CanisterId", 1) == XmlHelper.GetItemValue(ctempxe, "CanisterId", 1)).Select(s => new XElement(s)).OrderBy(s => XmlHelper.GetItemValue(s, "PumpModel", 2)).ToList();
            //清除原始配置文件中CHANNEL和CANISTER的默认配置
            orgcanistersxe.Remove();
            orgchannelsxe.Remove();
            //循环添加CANISTER和CHANNEL配置
            int channelid = 0;
            // Canisters get ids 1 to canistercount, and channel ids run on across canisters. For
            // example, with two pattern channels and three canisters, canister 2 gets channels 3
            // and 4. Every channel is set to the chosen pump type and to a Pos equal to its
            // canister id. A count of zero leaves both lists empty.
            for (int i = 1; i <= canistercount; i++)
            {
                XElement canisterxe = new XElement(ctempxe);
                XmlHelper.SetItemValue(canisterxe, "CanisterId", i, true);
                canistersxe.Add(canisterxe);
                foreach (XElement ctempchannelxe in ctempchannelsxe)
                {
                    channelid++;
                    XElement channelxe = new XElement(ctempchannelxe);
                    XmlHelper.SetItemValue(channelxe, "ChannelId", channelid, true);
                    XmlHelper.SetItemValue(channelxe, "CanisterId", i, true);
                    XmlHelper.SetItemValue(channelxe, "Pos", i, true);
                    XmlHelper.SetItemValue(channelxe, "PumpType", pumptype, true);
                    channelsxe.Add(channelxe);
                }
            }
            //设置临界值
            double dftcritialvalue = XmlHelper.GetItemValue(ptxdoc.Root.Elements("PumpType").FirstOrDefault(s => XmlHelper.GetItemValue(s, "TypeCode", "") == pumptype), "DefCritialValue", -1.0);
            if (dftcritialvalue >= 0)
            {
                XmlHelper.SetItemValue(canistersxe.Element("BaseInfo"), "CritialValue", dftcritialvalue, true);
            }
            XmlHelper.SaveXDocument(ccaxdoc, driverpath);
            return true;
        }
        private bool CreateCalFile(string driverpath, string temppath, string pumptype, int canistercount)
        {
            XDocument calxdoc = XmlHelper.LoadXDocument(temppath + Configuration.CALExtension, true);
            XDocument ptxdoc = XmlHelper.LoadXDocument(temppath + Configuration.PTExtension, true);
            List<XElement> tempchannels = new List<XElement>();
            // Builds the per-canister channel pattern from the chosen pump type's PumpModels,
            // ordered by Model, with 2 used when Model is missing. Each model becomes a Channel
            // with ChannelId 1, a fixed calibration date and the children of DefCalDatas as its
            // Calibration.
            XElement tempchannel = ptxdoc.Root.Elements("PumpType").FirstOrDefault(s => XmlHelper.GetItemValue(s, "TypeCode", "") == pumptype);
            if (tempchannel != null)
            {
                IEnumerable<XElement> pumpmodels = tempchannel.Element("PumpModels").Elements("PumpModel").OrderBy(s => XmlHelper.GetItemValue(s, "Model", 2)).ToList();
                foreach (XElement pumpmodel in pumpmodels)
                {
                    XElement defcaldatasxe = pumpmodel.Element("DefCalDatas");
                    //如果该泵头类型没有配置默认校准数据，则取消所有临时修改
                    if (defcaldatasxe == null || defcaldatasxe.Elements().Count() <= 0)
                    {
                        tempchannels.Clear();
                        break;
                    }
                    else
                    {
                        XElement tempchannelxe = new XElement("Channel");
                        XElement calibrationxe = new XElement("Calibration", defcaldatasxe.Elements().ToArray());
                        tempchannelxe.Add(new XElement("ChannelId", "1"));
                        tempchannelxe.Add(new XElement("CalibrationDate", "01/01/2000 00:00:00"));
                        tempchannelxe.Add(calibrationxe);
                        tempchannels.Add(tempchannelxe);
                    }
                }
            }
            // Pads the pattern from the template's own channels up to at most three, sorted by
            // ChannelId and skipping as many as were already built. For example, with one built
            // and five in the template, the second and third are appended; with none built, the
            // first three are used. AddRange copies them immediately, before the originals are
            // removed on the next line.
            int addtcount = Math.Min(calxdoc.Root.Elements("Channel").Count(), 3);
            if (tempchannels.Count < addtcount)
                tempchannels.AddRange(calxdoc.Root.Elements("Channel").Select(s => new XElement(s)).OrderBy(s => XmlHelper.GetItemValue(s, "ChannelId", 1)).Skip(tempchannels.Count).Take(addtcount - tempchannels.Count));
            calxdoc.Root.Elements("Channel").Remove();
            //生成通道校准数据
            int ccount = 0;
            // Repeats the pattern once per canister, numbering ChannelId straight through, so
            // three pattern channels and four canisters give ids 1 to 12.
            for (int i = 0; i < canistercount; i++)
            {
                foreach (var channel in tempchannels)
                {
                    ccount++;
                    XElement newchannelxe = new XElement(channel);
                    XmlHelper.SetItemValue(newchannelxe, "ChannelId", ccount, true);
                    calxdoc.Root.Add(newchannelxe);
                }
            }
            XmlHelper.SaveXDocument(calxdoc, driverpath);
            return true;
        }
        /// <summary>
        /// The PT file is always copied; the LEV, SCMP and PNG files are copied only when the
        /// template has them.
        /// </summary>
        private bool CreateOtherFiles(string driverpath, string temppath)
        {
            XmlHelper.CopyConfigFile(temppath + Configuration.PTExtension, driverpath + Configuration.PTExtension);
            if (File.Exists(temppath + Configuration.LEVExtension))
                XmlHelper.CopyConfigFile(temppath + Configuration.LEVExtension, driverpath + Configuration.LEVExtension);
            if (File.Exists(temppath + Configuration.SCMPExtension))
                XmlHelper.CopyConfigFile(temppath + Configuration.SCMPExtension, driverpath + Configuration.SCMPExtension);
            if (File.Exists(temppath + Configuration.PNGExtension))
                XmlHelper.CopyConfigFile(temppath + Configuration.PNGExtension, driverpath + Configuration.PNGExtension);
            return true;
        }
        #endregion
    }
}
