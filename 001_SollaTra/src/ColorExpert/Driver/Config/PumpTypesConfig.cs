/*
 * Keeps an in-memory list of pump type entries, built from the PumpType elements of the document
 * held by the DriverConfigFiles instance, and writes edits back into that document. Each entry
 * carries a PumpTypeChanged flag. Saving copies only the flagged entries into the XML elements
 * with the same TypeCode, then asks the file set to persist the document. Cancelling reloads the
 * flagged entries from the document. The flags are cleared on both paths, except when persisting
 * fails: then the document root is rolled back and the flags stay set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using SollaTra.ColorExpert.Driver;
using SollaTra.Common.Utility;

namespace SollaTra.ColorExpert.Driver.Config
{
    /// <summary>
    /// PumpTypes配置管理
    /// </summary>
    internal class PumpTypesConfig
    {
        /// <summary>
        /// 色泵类型  类名称:PumpTypeConfig  变量名称:_pumptypeset
        ///  属性1    属性类型 Int                      ConfigID  key(driverfiles.PtXdoc.Root.Elements("PumpType"), s => s.Element("ConfigID").Value)
        ///  属性2    属性类型 string                    TypeCode  key(driverfiles.PtXdoc.Root.Elements("PumpType"), s => s.Element("TypeCode").Value)
        /// </summary>
        public List<PumpTypeConfig> PumpTypeSet { get { return _pumptypeset; } }

        public int PumpTypeCount
        {
            // A null list counts as empty, so the count reads 0 instead of throwing.
            get { return null == _pumptypeset ? 0 : _pumptypeset.Count; }
        }

        //色泵类型集合
        private DriverConfigFiles driverfiles;                              //配置文件集合
        /// <summary>
        /// Sorted once at load time; entries are later matched to XML by TypeCode, not by position,
        /// so this order does not have to follow the file.
        /// </summary>
        private List<PumpTypeConfig> _pumptypeset;                          //色泵类型集合(按照TypeCode升序排序)

        //构造函数
        internal PumpTypesConfig(DriverConfigFiles driverfiles)
        {
            // LoadDatas reads PtXdoc, so the file set must already hold a loaded document when
            // this constructor runs.
            this.driverfiles = driverfiles;
            //加载PumpTypeSet数据项
            LoadDatas();
        }
        /// <summary>
        /// 检查配置是否发生了改变
        /// </summary>
        /// <returns>bool型，成功返回true,失败返回false;</returns>
        public bool ConfigIsChanged()
        {
            // True as soon as any single entry is flagged; it does not say which entries changed.
            return _pumptypeset.Exists(s => s.PumpTypeChanged);
        }
        /// <summary>
        /// PumpTypeSet集合元素的改变，通过其sender.SaveXXXConfig方法保存对配置文件的修改并对汇总集合进行更新
        /// </summary>
        /// <returns>bool型，成功返回true,失败返回false;</returns>
        public bool SaveConfig()
        {
            bool retflag = false;
            // With nothing flagged there is nothing to write, so this counts as success and the
            // file is not touched.
            if (!_pumptypeset.Exists(s => s.PumpTypeChanged))
            { retflag = true; }
            else
            {
                //PumpTypesConfig
                XElement savedroot = new XElement(driverfiles.PtXdoc.Root);
                // Changes the live document in place; the deep copy of the root taken just above
                // is the only way back if the save fails.
                SetPumpTypeInfos();
                // On failure the root is replaced by the copy, so the document no longer holds the
                // edits. The entries keep their flags and in-memory values, so a later SaveConfig
                // writes them again.
                retflag = driverfiles.PtSave();
                ////恢复标志位状态
                if (retflag)
                { CancelSave(false); }
                else
                { driverfiles.PtXdoc.Root.ReplaceWith(savedroot); }
            }

            return retflag;
        }
        /// <summary>
        /// PumpTypeSet集合元素的改变，放弃对配置文件的修改并对汇总集合进行更新
        /// </summary>
        public void CancelSaveConfig()
        {
            CancelSave(true);
        }
        /// <summary>
        /// 初始化加载色泵类型资料
        /// </summary>
        private void LoadDatas()
        {
            // PumpTypeSet is replaced as a whole, so any references to the old list held elsewhere
            // are not updated.
            IEnumerable<XElement> itemxes = driverfiles.PtXdoc.Root.Elements("PumpType");
            //PumpTypeSet
            _pumptypeset = itemxes.Select(s => new PumpTypeConfig(s)).OrderBy(s => s.TypeCode).ToList();
        }
        /// <summary>
        /// 将修改后所有变化的Item更新到目标对象(Driver对象)
        /// </summary>
        private void SetPumpTypeInfos()
        {
            IEnumerable<XElement> itemxes = driverfiles.PtXdoc.Root.Elements("PumpType");
            //PumpTypeSet
            foreach (PumpTypeConfig item in _pumptypeset)
            {
                if (item.PumpTypeChanged)
                {
                    // The Elements query is run again for each flagged entry, so the first element
                    // whose TypeCode child text equals the entry's TypeCode receives its values.
                    XElement itemxe = itemxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "TypeCode", "") == item.TypeCode);
                    item.SetPumpTypeInfo(itemxe);
                }
            }
        }
        /// <summary>
        /// 取消对配置文件的修改,可以选择是否恢复到修改前状态
        /// </summary>
        private void CancelSave(bool flag)
        {
            // CancelSaveConfig passes true here, so changed items are reloaded from the document and
            // memory matches it again.
            if (flag)
            {
                IEnumerable<XElement> itemxes = driverfiles.PtXdoc.Root.Elements("PumpType");
                //重读PumpTypeSet
                foreach (PumpTypeConfig item in _pumptypeset)
                {
                    if (item.PumpTypeChanged)
                    {
                        XElement itemxe = itemxes.FirstOrDefault(s => XmlHelper.GetItemValue(s, "TypeCode", "") == item.TypeCode);
                        // Only flagged entries are reloaded; unflagged ones already match the
                        // document and keep their state.
                        item.ReLoadPumpTypeInfo(itemxe);
                    }
                }
            }
            //重置PumpTypeSet标志
            _pumptypeset.ForEach(s => s.PumpTypeChanged = false);
        }
    }
}
