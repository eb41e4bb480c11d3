/*
 * Holds the four XML configuration documents of one dispenser (CCA, CAL, PT and LEV) in memory,
 * loaded on construction from <dispensers root>\<code>\<code> plus each extension. Callers edit
 * the public documents and call the matching Save method, which marks the document updated and
 * writes it. If the write fails, the document is reloaded from disk and the edits are discarded.
 * Only the LEV file is backed up to a .BAK copy on load and restored or recreated when it cannot
 * be read. CheckAndUpdateConfigs migrates old CAL and PT calibration points by subtracting the
 * channel suck-back step.
 */
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    class DriverConfigFiles
    {
        #region Properties
        /// <summary>
        /// 设备配置文件
        /// </summary>
        public XDocument CcaXdoc { get; private set; }
        private string ccapath;
        /// <summary>
        /// 校准配置文件
        /// </summary>
        public XDocument CalXdoc { get; private set; }
        private string calpath;
        /// <summary>
        /// PT配置文件
        /// </summary>
        public XDocument PtXdoc { get; private set; }
        private string ptpath;
        /// <summary>
        /// LEV配置文件
        /// </summary>
        public XDocument LevXdoc { get; private set; }
        private string levpath;
        #endregion

        #region Initialize
        /// <summary>
        /// Appended to the full LEV path, extension included, to name its backup.
        /// </summary>
        static string baksuffix = ".BAK";
        public DriverConfigFiles(string dispensercode)
        {
            string dpath = Configuration.DispensersPath + "\\" + dispensercode + "\\" + dispensercode;
            ccapath = dpath + Configuration.CCAExtension;
            calpath = dpath + Configuration.CALExtension;
            ptpath = dpath + Configuration.PTExtension;
            levpath = dpath + Configuration.LEVExtension;
            LoadConfigs();
        }
        #endregion

        #region 公共方法
        public void CheckAndUpdateConfigs(bool flag)
        {
            if (!flag)
                return;
            XmlHelper.WriteSystemLog("Start check and update configs.");
            int channelsuckback = XmlHelper.GetItemValue(CcaXdoc.Root.Element("Channels").Element("BaseInfo"), "SuckBackStep", 0);
            if (channelsuckback <= 0)
                return;
            XmlHelper.WriteSystemLog("Start check cal config.");
            if (new Version(XmlHelper.GetAttributeValue(CalXdoc.Root, "Version", "2.0.0.0")) <= new Version("2.0.0.0"))
            {
                XmlHelper.WriteSystemLog("Start update cal config.");
                UpdateCalConfig(channelsuckback);
            }
            XmlHelper.WriteSystemLog("Start check pt config.");
            if (new Version(XmlHelper.GetAttributeValue(PtXdoc.Root, "Version", "2.0.0.0")) <= new Version("2.0.0.0"))
            {
                XmlHelper.WriteSystemLog("Start update pt config.");
                UpdatePtConfig(channelsuckback);
            }
        }
        /// <summary>
        /// On failure, the reload replaces CcaXdoc, so any reference a caller still holds points to
        /// the discarded document rather than the live one. CalSave, PtSave and LevSave follow the
        /// same pattern.
        /// </summary>
        public bool CcaSave()
        {
            bool retflag = false;
            try
            {
                XmlHelper.SetUpdateAttribute(CcaXdoc, true);
                XmlHelper.SaveXDocument(CcaXdoc, ccapath);
                retflag = true;
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
                CcaXdoc = XmlHelper.LoadXDocument(ccapath, true);
            }
            return retflag;
        }
        public bool CalSave()
        {
            bool retflag = false;
            try
            {
                XmlHelper.SetUpdateAttribute(CalXdoc, true);
                XmlHelper.SaveXDocument(CalXdoc, calpath);
                retflag = true;
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
                CalXdoc = XmlHelper.LoadXDocument(calpath, true);
            }
            return retflag;
        }
        public bool PtSave()
        {
            bool retflag = false;
            try
            {
                XmlHelper.SetUpdateAttribute(PtXdoc, true);
                XmlHelper.SaveXDocument(PtXdoc, ptpath);
                retflag = true;
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
                PtXdoc = XmlHelper.LoadXDocument(ptpath, true);
            }
            return retflag;
        }
        public bool LevSave()
        {
            bool retflag = false;
            try
            {
                XmlHelper.SetUpdateAttribute(LevXdoc, true);
                XmlHelper.SaveXDocument(LevXdoc, levpath);
                retflag = true;
            }
            catch (Exception exp)
            {
                XmlHelper.WriteErrorLog(exp);
                LevXdoc = XmlHelper.LoadXDocument(levpath, true);
            }
            return retflag;
        }
        #endregion

        #region 私有方法
        private void LoadConfigs()
        {
            CcaXdoc = XmlHelper.LoadXDocument(ccapath, true);
            CalXdoc = XmlHelper.LoadXDocument(calpath, true);
            PtXdoc = XmlHelper.LoadXDocument(ptpath, true);
            LevXdoc = LoadLevXDoc(levpath);
        }
        /// <summary>
        /// Reads the LEV file and, on success, refreshes its .BAK copy. If the read fails and the
        /// file exists, the backup is loaded and written back over it; if the file is missing, a
        /// fresh one is created. A fresh file is also created if the recovery itself throws. If the
        /// read succeeded but the backup write failed, the loaded document is kept.
        /// </summary>
        private XDocument LoadLevXDoc(string levfpath)
        {
            XDocument levxdoc = null;
            try
            {
                levxdoc = XmlHelper.LoadXDocument(levfpath, false);
                XmlHelper.SaveXDocument(levxdoc, levfpath + baksuffix);
            }
            catch (Exception exp)
            {
                try
                {
                    XmlHelper.WriteErrorLog(exp);
                    if (levxdoc == null)
                    {
                        if (File.Exists(levfpath))
                        {
                            levxdoc = XmlHelper.LoadXDocument(levfpath + baksuffix, false);
                            XmlHelper.SaveXDocument(levxdoc, levfpath);
                        }
                        else
                        {
                            levxdoc = CreateLevXml(levfpath);
                        }
                    }
                }
                catch (Exception exp1)
                {
                    levxdoc = CreateLevXml(levfpath);
                    XmlHelper.WriteErrorLog(exp1);
                }
            }
            return levxdoc;
        }
        private XDocument CreateLevXml(string levfpath)
        {
            // Removes the existing backup, then writes a new Level document with DispensedTimes 0
            // and empty Canisters and Channels.
            File.Delete(levfpath + baksuffix);
            XDocument levxdoc = XmlHelper.CreateXDocument("Level");
            levxdoc.Root.Add(new XElement("Dispenser", new XElement("DispensedTimes", 0)));
            levxdoc.Root.Add(new XElement("Canisters"));
            levxdoc.Root.Add(new XElement("Channels"));
            XmlHelper.SaveXDocument(levxdoc, levfpath);
            return levxdoc;
        }
        /// <summary>
        /// Corrects the Calibration of every Channel in the CAL file, then saves only if
        /// SetUpdateAttribute returns true when stamping version 2.0.0.1.
        /// </summary>
        private void UpdateCalConfig(int suckbackstep)
        {
            foreach (XElement channel in CalXdoc.Root.Elements("Channel"))
            {
                XElement calsxe = channel.Element("Calibration");
                if (calsxe != null)
                {
                    CorrectCalDatas(calsxe, suckbackstep);
                }
            }
            if (XmlHelper.SetUpdateAttribute(CalXdoc, "2.0.0.1", true))
                XmlHelper.SaveXDocument(CalXdoc, calpath);
        }
        /// <summary>
        /// Applies the same correction to the DefCalDatas of every pump model in the PT file,
        /// saving under the same condition as the CAL update.
        /// </summary>
        private void UpdatePtConfig(int suckbackstep)
        {
            foreach (XElement pumptype in PtXdoc.Root.Elements("PumpType"))
            {
                foreach (XElement pumpmodel in pumptype.Element("PumpModels").Elements("PumpModel"))
                {
                    XElement defcaldatasxe = pumpmodel.Element("DefCalDatas");
                    if (defcaldatasxe != null)
                    {
                        CorrectCalDatas(defcaldatasxe, suckbackstep);
                    }
                }
            }
            if (XmlHelper.SetUpdateAttribute(PtXdoc, "2.0.0.1", true))
                XmlHelper.SaveXDocument(PtXdoc, ptpath);
        }
        /// <summary>
        /// Each Point is comma-separated text whose first field is an integer. With a step of 100,
        /// "500,1.2" becomes "400,1.2", and empty fields are dropped before rejoining. The first
        /// point whose first field is at or below the step ends the loop, leaving that point and
        /// any later points in the element unchanged. A non-numeric first field makes int.Parse
        /// throw to the caller.
        /// </summary>
        private void CorrectCalDatas(XElement calsxe, int suckbackstep)
        {
            foreach (XElement pointxe in calsxe.Elements("Point"))
            {
                string[] pointvalue = pointxe.Value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                int p0 = int.Parse(pointvalue[0]);
                if (p0 <= suckbackstep)
                {
                    return;
                }
                pointvalue[0] = (p0 - suckbackstep).ToString();
                pointxe.Value = string.Join(",", pointvalue);
            }
        }
        #endregion
    }
}
