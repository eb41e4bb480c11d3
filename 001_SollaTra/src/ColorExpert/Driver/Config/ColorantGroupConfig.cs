/*
 * Keeps one shared, lazily built copy of the colorant group settings read from an XML file, and
 * lets callers look up, add, change and remove groups in memory before writing them back. The
 * first read of Instance loads the file, or builds and writes a default one if loading fails, then
 * parses the General section and the ColorantGroups list. Edits set one of two dirty flags, and
 * SaveConfig writes only the flagged sections into the XML document, validating groups before
 * writing them, then saves the file. After a save attempt, or on CancelSaveConfig, both flags are
 * cleared, and on failure the flagged sections are re-read from the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SollaTra.ColorExpert.Driver.Config
{
    internal class ColorantGroupConfig
    {
        /// <summary>
        /// Single shared instance, created on the first read of Instance; lockobj guards that
        /// creation.
        /// </summary>
        private static ColorantGroupConfig _colorantgroupconfig = null;
        private static object lockobj = new object();

        private XDocument _xdoc = null;

        /// <summary>
        /// Last GroupId handed out. LoadColorantGroups resets it and numbers groups 1..n in file
        /// order, and AddGroup continues from there, so added IDs do not clash with loaded ones
        /// until the next reload renumbers everything.
        /// </summary>
        private int groupindex = 0;

        /// <summary>
        /// Dirty flags for the General section and the group list; SaveConfig writes only flagged
        /// sections and CancelSave clears both.
        /// </summary>
        private bool generalchanged = false;
        private bool colorantgroupschanged = false;

        private int _componentgrouping;
        public int ComponentGrouping
        {
            get
            {
                return _componentgrouping;
            }
            set
            {
                // Only a real change marks the General section dirty, so assigning the current
                // value again does not set generalchanged.
                if (_componentgrouping != value)
                {
                    _componentgrouping = value;
                    generalchanged = true;
                }
            }
        }

        private List<Model.ColorantGroup> _colorantgroupset;
        public List<Model.ColorantGroup> ColorantGroupSet
        {
            get
            {
                return _colorantgroupset;
            }
        }

        private ColorantGroupConfig()
        {
            LoadConfigFile();
            LoadConfigDatas();
        }

        public static ColorantGroupConfig Instance
        {
            get
            {
                // Locking on every read stops two threads from each building an instance on first
                // use; the constructor, with its file load, runs inside the lock.
                lock (lockobj)
                {
                    if (_colorantgroupconfig == null)
                    {
                        _colorantgroupconfig = new ColorantGroupConfig();
                    }
                }

                return _colorantgroupconfig;
            }
        }

        /// <summary>
        /// Get colorant's group code : if no correspondent, return same value.
        /// </summary>
        public string GetGroupCode(string colorantcode)
        {
            var result = colorantcode;

            if (_colorantgroupset != null && _colorantgroupset.Count > 0 && !string.IsNullOrEmpty(colorantcode))
            {
                // The first group in list order wins when a colorant is in several groups. The
                // list is sorted by GroupCode after loads and adds, but UpdateGroup changes codes
                // without re-sorting. Example: groups "A" and "B" both holding "K1" map "K1" to
                // "A"; an unknown "K9" comes back as "K9".
                var item = _colorantgroupset.FirstOrDefault(s => s.ColorantCodeSet.Contains(colorantcode));
                if (item != null)
                {
                    result = item.GroupCode;
                }
            }

            return result;
        }

        /// <summary>
        /// Add a new group to configuration file.
        /// </summary>
        public int AddGroup(Model.ColorantGroup group)
        {
            var groupid = 0;

            if (group != null)
            {
                // IDs come from the running counter, so any GroupId the caller set is overwritten;
                // the returned ID is what UpdateGroup and DeleteGroup match on. A null group
                // returns 0, which no loaded or added group gets.
                groupid = ++groupindex;
                group.GroupId = groupid;
                group.ColorantCodeSet = group.ColorantCodeSet.OrderBy(s => s).ToList();

                _colorantgroupset.Add(group);
                // Re-sorting by GroupCode keeps GetGroupCode and the written XML in code order; it
                // replaces the list object, so a list taken earlier from ColorantGroupSet does not
                // see later changes.
                _colorantgroupset = _colorantgroupset.OrderBy(s => s.GroupCode).ToList();
                colorantgroupschanged = true;
            }

            return groupid;
        }

        /// <summary>
        /// Update group to configuration file.
        /// </summary>
        public bool UpdateGroup(Model.ColorantGroup group, bool updatecolor)
        {
            var flag = false;

            if (group != null)
            {
                // Matches by GroupId only; if no group has that ID, the flags stay untouched and
                // false is returned.
                var item = _colorantgroupset.FirstOrDefault(s => s.GroupId == group.GroupId);
                if (item != null)
                {
                    item.GroupCode = group.GroupCode;
                    item.GroupName = group.GroupName;
                    item.GroupRGB = group.GroupRGB;
                    item.GroupDensity = group.GroupDensity;
                    // With updatecolor false the member list is kept, so a group can be renamed or
                    // recoloured without sending its members.
                    if (updatecolor)
                    {
                        item.ColorantCodeSet = group.ColorantCodeSet.OrderBy(s => s).ToList();
                    }
                    colorantgroupschanged = true;
                    flag = true;
                }
            }

            return flag;
        }

        /// <summary>
        /// Delete group to configuration file.
        /// </summary>
        public bool DeleteGroup(int groupid)
        {
            var flag = false;

            flag = _colorantgroupset.RemoveAll(s => s.GroupId == groupid) > 0;
            // A failed delete leaves any earlier unsaved group change marked.
            colorantgroupschanged |= flag;

            return flag;
        }

        /// <summary>
        /// Clear groups to configuration file.
        /// </summary>
        public bool ClearGroup()
        {
            var flag = false;

            flag = _colorantgroupset.Count > 0;
            // Clearing an already empty set leaves the flag as it was.
            colorantgroupschanged |= flag;

            _colorantgroupset.Clear();

            return flag;
        }

        /// <summary>
        /// The configuration whether has change.
        /// </summary>
        public bool ConfigIsChanged()
        {
            return (generalchanged || colorantgroupschanged);
        }

        /// <summary>
        /// Save configuration file.
        /// </summary>
        public bool SaveConfig()
        {
            var flag = false;

            // Nothing to write counts as a successful save and touches no file.
            if (!generalchanged && !colorantgroupschanged)
            {
                flag = true;
            }
            else
            {
                if (generalchanged)
                {
                    SetGeneral();
                }

                // Groups are written into the document only after they pass CheckColorantGroups;
                // on failure flag stays false and the file is not saved.
                if (colorantgroupschanged)
                {
                    flag = CheckColorantGroups();
                    if (flag)
                        SetColorantGroups();
                }

                // The file is saved when groups passed the check or were not changed. Example:
                // only ComponentGrouping changed, so flag is still false here, but
                // !colorantgroupschanged lets the save run.
                if (flag || !colorantgroupschanged)
                    flag = SaveConfigFile();

                // On success the flags are only cleared; on failure the flagged sections are
                // re-read from _xdoc before the flags are cleared.
                CancelSave(!flag);
            }

            return flag;
        }

        /// <summary>
        /// Cancel save.
        /// </summary>
        public void CancelSaveConfig()
        {
            // Drops unsaved edits by re-reading each flagged section from the in-memory document,
            // then clears both flags.
            CancelSave(true);
        }

        private void LoadConfigFile()
        {
            try
            {
                // Any load failure falls back to building a default document and writing it to
                // disk; the error is logged after that attempt.
                _xdoc = XmlHelper.LoadXDocument(Configuration.ColorantGroupName, true);
            }
            catch (Exception ex)
            {
                CreateConfigFile();
                XmlHelper.WriteErrorLog(ex);
            }
        }

        private void CreateConfigFile()
        {
            try
            {
                // The default document holds the root ColorantGroupConfig with
                // General/ComponentGrouping, taken from the current field value, and an empty
                // ColorantGroups element, the elements LoadGeneral and LoadColorantGroups read.
                _xdoc = XmlHelper.CreateXDocument("ColorantGroupConfig");
                _xdoc.Root.Add(new XElement("General",
                    new XElement("ComponentGrouping", _componentgrouping)));
                    _xdoc.Root.Add(new XElement("ColorantGroups"));

                XmlHelper.SaveXDocument(_xdoc, Configuration.ColorantGroupName);
            }
            catch (Exception ex)
            {
                XmlHelper.WriteErrorLog(ex);
            }
        }

        private bool SaveConfigFile()
        {
            var flag = false;

            try
            {
                XmlHelper.SetUpdateAttribute(_xdoc, true);
                XmlHelper.SaveXDocument(_xdoc, Configuration.ColorantGroupName);
                flag = true;
            }
            catch (Exception ex)
            {
                // After a failed write the document is re-read from disk, so the CancelSave that
                // SaveConfig calls next reloads the flagged sections from the file's contents.
                LoadConfigFile();
                XmlHelper.WriteErrorLog(ex);
            }

            return flag;
        }

        private void LoadConfigDatas()
        {
            LoadGeneral();
            LoadColorantGroups();
        }

        private void LoadGeneral()
        {
            var ele = _xdoc.Root.Element("General");
            _componentgrouping = XmlHelper.GetItemValue(ele, "ComponentGrouping", 0);
        }

        private void LoadColorantGroups()
        {
            // The counter restarts so IDs are 1..n in file order; IDs are not stored in the XML,
            // so an ID a caller kept can point to another group after a reload.
            groupindex = 0;

            var ele = _xdoc.Root.Element("ColorantGroups");
            // Groups are numbered before sorting, so GroupId follows file order while list order
            // follows GroupCode.
            _colorantgroupset = ele.Elements("ColorantGroup").Select(
                s =>
                {
                    var item = new Model.ColorantGroup();
                    item.GroupId = ++groupindex;
                    // Missing values fall back to defaults, and a group lacking GroupCode or
                    // GroupName gets its position. Example: a third ColorantGroup element with
                    // neither gets GroupId 3, code "3" and name "3".
                    item.GroupCode = XmlHelper.GetItemValue(s, "GroupCode", groupindex.ToString());
                    item.GroupName = XmlHelper.GetItemValue(s, "GroupName", groupindex.ToString());
                    item.GroupRGB = XmlHelper.GetItemValue(s, "GroupRGB", "000000");
                    item.GroupDensity = XmlHelper.GetItemValue(s, "GroupDensity", 0.0);
                    // Empty ColorantCode elements are dropped and members sorted, the same order
                    // AddGroup and UpdateGroup keep.
                    item.ColorantCodeSet = s.Elements("ColorantCode").Where(c => !string.IsNullOrEmpty(c.Value)).Select(c => c.Value).OrderBy(c => c).ToList();
                    return item;
                }).OrderBy(s => s.GroupCode).ToList();
        }

        private void SetGeneral()
        {
            var ele = _xdoc.Root.Element("General");
            XmlHelper.SetItemValue(ele, "ComponentGrouping", _componentgrouping, true);
        }

        private void SetColorantGroups()
        {
            var ele = _xdoc.Root.Element("ColorantGroups");
            // All existing group elements are replaced, so the XML mirrors the list in its current
            // order; GroupId is not written.
            ele.Elements("ColorantGroup").Remove();
            _colorantgroupset.ForEach(s =>
            {
                var xele = new XElement("ColorantGroup");
                XmlHelper.SetItemValue(xele, "GroupCode", s.GroupCode, true);
                XmlHelper.SetItemValue(xele, "GroupName", s.GroupName, true);
                XmlHelper.SetItemValue(xele, "GroupRGB", s.GroupRGB, true);
                XmlHelper.SetItemValue(xele, "GroupDensity", s.GroupDensity, true);
                s.ColorantCodeSet.ForEach(c =>
                {
                    xele.Add(new XElement("ColorantCode", c));
                });
                ele.Add(xele);
            });
        }

        /// <summary>
        /// Check whether colorant group is ok for saving.
        /// </summary>
        private bool CheckColorantGroups()
        {
            bool flag = true;

            // A null or empty set passes, so removing every group can be saved. Only the first
            // failing rule is logged, and Distinct compares codes case-sensitively, so "A" and "a"
            // count as different.
            if (_colorantgroupset != null && _colorantgroupset.Count > 0)
            {
                //Check group whether has members.
                if (_colorantgroupset.Exists(s => s.ColorantCodeSet.Count <= 0))
                {
                    flag = false;
                    XmlHelper.WriteSystemLog("Check colorant groups result : group members can not be empty.");
                }
                //Check group whether has same code.
                else if (_colorantgroupset.Select(s => s.GroupCode).Distinct().Count() != _colorantgroupset.Count)
                {
                    flag = false;
                    XmlHelper.WriteSystemLog("Check colorant groups result : the code of the group can not be the same.");
                }
            }

            return flag;
        }

        private void CancelSave(bool flag)
        {
            // True re-reads only the flagged sections from _xdoc; either way both flags are
            // cleared, so ConfigIsChanged then reports false.
            if (flag)
            {
                if (generalchanged)
                {
                    LoadGeneral();
                }
                if (colorantgroupschanged)
                {
                    LoadColorantGroups();
                }
            }

            generalchanged = false;
            colorantgroupschanged = false;
        }
    }
}
